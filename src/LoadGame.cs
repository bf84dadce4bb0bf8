/*
 * Loads the Garden scene as soon as this component starts.
 */
using UnityEngine;
using Drakkar;

public class LoadGame : MonoBehaviour
{
	void Start ()
	{
		Application.LoadLevel("Garden");
	}
}
