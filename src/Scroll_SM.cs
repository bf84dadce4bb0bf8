/*
 * Runs a scroll panel as a five-state machine. SHOW pauses game time, plays the roll-open
 * animation through tweened callbacks and then focuses SC.child. CLOSE either swaps back to
 * SC.oldGui, or rolls the animation backwards, unpauses and refocuses the main or menu GUI. SWAP
 * fades the container out, replaces SC.child with SC.newchild and fades it back in. Scroll_SC.Open
 * is set true after the unroll and false as the roll-up starts, and each sequence ends by changing
 * to IDLE.
 */
using UnityEngine;
using Drakkar;

public class Scroll_SM : StateMachine
{
	public enum STATES : int
	{
		HIDE = 0,
		IDLE,
		SHOW,
		CLOSE,
		SWAP,
		
		NUM_STATES
	}
	
	public STATES InitialState;
	
	private Scroll_SC SC;
	
	private void Awake()
	{
		// NUM_STATES sizes the machine, and the inspector-set InitialState is the state it starts
		// in.
		Init_StateMachine( (byte)STATES.NUM_STATES, (byte)InitialState );
	}
	
	protected override void Setup_States()
	{
		// IDLE gets no enter handler, so changing to it only marks the end of a transition.
		Set_Event( SM_MACHINE_EVENT.FIRST_BOOT, FirstBoot );
		
		Edit_State( (byte)STATES.HIDE );
		Set_State_Event( SM_STATE_EVENT.ON_ENTER, Hide_StateEnter );
		
		Edit_State( (byte)STATES.SHOW );
		Set_State_Event( SM_STATE_EVENT.ON_ENTER, Show_StateEnter );
		
		Edit_State( (byte)STATES.CLOSE );
		Set_State_Event( SM_STATE_EVENT.ON_ENTER, Close_StateEnter );
		
		Edit_State( (byte)STATES.SWAP );
		Set_State_Event( SM_STATE_EVENT.ON_ENTER, Swap_StateEnter );
	}
	
	
	
	
	void FirstBoot()
	{
		SC = sc as Scroll_SC;
		// Publishes this panel as the shared instance so the static Show, Close, Hide and Swap calls reach it.
		Scroll_SC.instance = SC;
		
		SC.gui = GetComponent<DrakkarGUI>();
	}
	
	
	
	
	void Hide_StateEnter()
	{
		// A 0.001-second fade makes the hide practically immediate.
		SC.gui.FadeOut( 0.001f, true );
		
		D_DrakkarGUI.Table[ "GUI_ScrollCont" ].Hide();
	}
	
	void Show_StateEnter()
	{
		D_DrakkarGUI.currentGUI = SC.child;
		
		// Game time stays paused for as long as the scroll is up; Closed lifts the pause.
		DrakkarTime.SetPause( true );
		
		// Starts from the rolled-up pose so nothing shows open during the 0.2-second fade-in
		// before Unroll.
		SC._animation.Play( "closed" );
		SC.gui.FadeIn( 0.2f );
		
		SC.gui.SpriteTable[ "scrollBack" ].SetState( 0 );
		SC.gui.SpriteTable[ "child" ].ChildGUI = SC.child;
		SC.child.Show();
		SC.child.Focus = false;
		
		D_DrakkarGUI.Table[ "GUI_ScrollCont" ].FadeIn( 0.1f );
		
		Tweener.LerpCall( SC, null, Unroll, 0.2f );
		
		Tree_SC.instance.Audio.AddSound( Tree_SC.instance.Sounds.Scroll );
	}
	
	void Unroll( float t )
	{
		SC._animation[ "open" ].normalizedTime = 0;
		SC._animation[ "open" ].speed = 1;
		SC._animation.Play( "open" );
		// Opening then drives normalizedTime from the tween's t, and Opened fires once the clip's
		// length has elapsed.
		Tweener.LerpCall( SC, Opening, Opened, SC._animation[ "open" ].length );
		
		SC.gui.SpriteTable[ "scrollBack" ].LerpToState( 1, 0.5f );
		D_DrakkarGUI.Table[ "GUI_ScrollCont" ].Sprites[ 0 ].LerpToState( 1, 0.5f );
	}
	
	void Opening( float t )
	{
		SC._animation[ "open" ].normalizedTime = t;
	}
	
	void Opened( float t )
	{
		Scroll_SC.Open = true;
		
		// SC.child was unfocused in Show_StateEnter, so it takes input only after the unroll
		// completes.
		SC.child.Focus = true;
		
		Change_State( (byte)STATES.IDLE );
	}
	
	
	
	
	void Close_StateEnter()
	{
		// A stored SC.oldGui means another page was swapped in; closing returns to it instead of
		// rolling the scroll up.
		if ( SC.oldGui!= null )
		{
			Scroll_SC.Swap( SC.oldGui );
			SC.oldGui = null;
		}
		else
		{
			Scroll_SC.Open = false;
			
			SC._animation.Play( "open" );
			// Speed 0 freezes the clip at its open end; Closing then sets normalizedTime to 1 - t,
			// playing it backwards.
			SC._animation[ "open" ].normalizedTime = 1;
			SC._animation[ "open" ].speed = 0;
			
			SC.child.Focus = false;
			
			Tweener.LerpCall( SC, Closing, null, SC._animation[ "open" ].length );
			Tweener.LerpCall( SC, null, darkenBack, 0.5f );
			// Closed runs after the same duration as the roll-up, while darkenBack dims the
			// backdrop after 0.5 seconds.
			Tweener.LerpCall( SC, null, Closed, Mathf.Abs( SC._animation[ "open" ].length ) );
			
			Tree_SC.instance.Audio.AddSound( Tree_SC.instance.Sounds.TurnPage );
		}
	}
	
	void darkenBack( float t )
	{
		SC.gui.SpriteTable[ "scrollBack" ].LerpToState( 0, 0.5f );
		D_DrakkarGUI.Table[ "GUI_ScrollCont" ].Sprites[ 0 ].LerpToState( 0, 0.5f );
	}
	
	void Closing( float t )
	{
		SC._animation[ "open" ].normalizedTime = 1 - t;
	}
	
	void Closed( float t )
	{
		DrakkarTime.SetPause( false ); // Time is back
		
		SC.child.Hide();
		
		D_DrakkarGUI.Hide( "GUI_ScrollCont" );
		
		SC.gui.FadeOut( 0.2f, true );
		
		Change_State( (byte)STATES.IDLE );
		
		// The main GUI is refocused in Play or Bonus and the menu in Main_Menu, each 0.25 s later;
		// in any other state focus is left as it is.
		if ( Game.State == Game.GAMESTATES.Play || Game.State == Game.GAMESTATES.Bonus )
		{
			// Focus MainGUI
			D_DrakkarGUI.MainGUI.FadeIn( 0.2f );
			Tweener.LerpCall( null, null, FocusMainGUI, 0.25f );
		}
		
		if ( Game.State == Game.GAMESTATES.Main_Menu )
		{
			// Focus menu GUI
			Tweener.LerpCall( null, null, FocusMenuGUI, 0.25f );
		}
	}
	
	void FocusMenuGUI( float t )
	{
		D_DrakkarGUI.Table[ "GUI_Menu" ].Focus = true;
		D_DrakkarGUI.currentGUI = D_DrakkarGUI.Table[ "GUI_Menu" ];
	}
	
	void FocusMainGUI( float t )
	{
		D_DrakkarGUI.MainGUI.Focus = true;
		D_DrakkarGUI.currentGUI = D_DrakkarGUI.MainGUI;
	}
	
	
	
	
	void Swap_StateEnter()
	{
		SC.child.Focus = false;
		
		D_DrakkarGUI.Table[ "GUI_ScrollCont" ].FadeOut( 0.2f );
		
		Tweener.LerpCall( SC, null, changeGUI, 0.2f );
		
		Tree_SC.instance.Audio.AddSound( Tree_SC.instance.Sounds.TurnPage );
	}
	
	void changeGUI( float t )
	{
		// The old child is deactivated before SC.child is reassigned, since afterwards nothing
		// here refers to it.
		SC.child.gameObject.SetActiveRecursively( false );
		SC.child = SC.newchild;
		SC.child.Focus = false;
		SC.gui.SpriteTable[ "child" ].ChildGUI = SC.child;
		SC.child.gameObject.SetActiveRecursively( true );
		
		D_DrakkarGUI.Table[ "GUI_ScrollCont" ].FadeIn( 0.2f );
		
		Tweener.LerpCall( SC, null, changed, 0.2f );
	}
	
	void changed( float t )
	{
		SC.child.Focus = true;
		Change_State( (byte)STATES.IDLE );
		D_DrakkarGUI.currentGUI = SC.child;
	}
}
