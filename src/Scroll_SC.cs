/*
 * Static entry points that open, close and swap panels inside the scroll by driving its state
 * machine; instance must be set before any call. Piece reads Open to mute fuzzy stones.
 */
using UnityEngine;

using Drakkar;

public class Scroll_SC : State_Controller
{
	public static Scroll_SC instance = null;
	
	public static bool Open;
	
	internal DrakkarGUI gui,child,newchild,oldGui,currentGui;

	public static void Show(DrakkarGUI child)
	{
		instance.gameObject.active = true;
		instance.child = child;
		
		instance.oldGui = null;
		instance.currentGui = child;
		// Takes focus from the main GUI and fades it out over 0.2 only if it had focus.
		if(D_DrakkarGUI.MainGUI.Focus)
		{
			D_DrakkarGUI.MainGUI.Focus = false; D_DrakkarGUI.MainGUI.FadeOut(0.2f,false);
		}
		instance.Change_State((byte)Scroll_SM.STATES.SHOW);
	}

	public static void Close()
	{
		instance.Change_State((byte)Scroll_SM.STATES.CLOSE);
	}
	
	/// <summary>
	/// Unlike Close, clears oldGui first, so CLOSE sees no previous panel.
	/// </summary>
	public static void Hide()
	{
		instance.oldGui = null;
		instance.Change_State((byte)Scroll_SM.STATES.CLOSE);
	}
	
	public static void Swap(DrakkarGUI child)
	{
		// Swap keeps the current panel as oldGui and forces the SWAP state, unlike Show and Close.
		instance.oldGui = instance.currentGui;
		instance.newchild = child;
		instance.State_Machine.Force_Change_State((byte)Scroll_SM.STATES.SWAP);
	}
}
