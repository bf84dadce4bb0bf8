/*
 * Adds GetSandbox, which joins a file name onto Unity's persistent data folder.
 */
using Drakkar;

using UnityEngine;

public class TextFiles : D_TextFiles
{
    public static string GetSandbox(string filename)
    {
        return Application.persistentDataPath + "/" + filename;
    }
}
