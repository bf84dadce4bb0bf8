/*
 * Menu-registered component; all behaviour comes from the D_GUI_Tracker base.
 */
using UnityEngine;

[AddComponentMenu("Drakkar/GUI/GUI_Tracker")]
public class GUI_Tracker : Drakkar.D_GUI_Tracker
{
}
