/*
 * Menu-registered GUI component needing a mesh renderer, mesh filter and camera; behaviour
 * inherited from D_DrakkarGUI.
 */
using UnityEngine;
using System;

[Serializable]
[RequireComponent(typeof(MeshRenderer))]
[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(Camera))]
[AddComponentMenu("Drakkar/GUI/DrakkarGUI")]
public class DrakkarGUI : Drakkar.D_DrakkarGUI
{

}
