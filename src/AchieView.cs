/*
 * Builds and runs a scrollable achievement list. Start caches the view's sprites and scroll
 * transforms, then calls Create, which links each text-table row to a bit of the achievement
 * BitArray through its "<id>" name, instantiates one AchiItem per row under the scroller and sums
 * their heights into Ysize. Show refreshes every icon from those bits and writes the
 * unlocked/total count; Update scrolls within Ysize and handles the exit button.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

using Drakkar;

public class AchieView : MonoBehaviour {

	/// <summary>
	/// Maps each row's trimmed "&lt;id&gt;" to its table row; cleared and refilled by Create.
	/// </summary>
	public static Dictionary<string, int> Name_Index = new Dictionary<string, int>();
	public static bool Online = false;
	public static bool Open = false;

	public GameObject Item;
	public SoundFX BackSound;

	internal AudioManager Audio;
	internal DrakkarGUI gui;
	internal Drakkar.Sprite viewport,back,count;

	internal Transform scroller;
	internal Transform top;
	internal Transform bottom;
	internal Camera scrollcam;

	internal float initialY;
	internal float Ysize;

	internal Drakkar.BitArray Achi_bits;

	public static AchieView instance;
	public static AchiItem[] items;
	/// <summary>
	/// For each table row, the ACHIEVEMENTS value whose bit says whether that row is unlocked.
	/// </summary>
	public static int[] AchiLookup;

	static int i;
	Vector2 v2;

	State_Controller state_c;

	void Start () {
		instance = this;
		Audio = new AudioManager( gameObject , 1);
		gui = GetComponent<DrakkarGUI>();
		viewport = gui.GetSprite("viewport");
		back = gui.GetSprite("Exit");
		count = gui.GetSprite("Count");
		scrollcam = transform.Find("scroll_camera").camera;
		scroller = transform.Find("scroll_camera/scroller");
		top = transform.Find("scroll_camera/top");
		bottom = transform.Find("scroll_camera/bottom");
		initialY = scroller.localPosition.y;
		Create(Game.Achievements, "Achievements");
	}

	public static void Create ( Drakkar.BitArray bits , string table ) {
		instance.Achi_bits = bits;
		Dictionary<string,string>[] items_text = DrakkarText.Tables[table];
		Dictionary<string,int> enumIndexByName = new Dictionary<string,int>();
		int len = items_text.Length;
		items = new AchiItem[len];
		instance.Ysize = 0;

		instance.camera.depth = 80;
		instance.scrollcam.depth = 81;

		AchiLookup = new int[len];
		for ( i = 0 ; i < len ; i++ ) {
			enumIndexByName.Add( ((ACHIEVEMENTS)i).ToString(), i );
		}
		Name_Index.Clear();
		for ( i = 0 ; i < len ; i++ ) {
			// An "<id>" with no matching ACHIEVEMENTS name throws here; a repeated "<id>" throws
			// in the Add below.
			AchiLookup[i] = enumIndexByName[ items_text[i]["<id>"].ToString().Trim() ];
			Name_Index.Add(items_text[i]["<id>"].ToString().Trim(), i);
		}

		for ( i = 0 ; i < len ; i++ ) {
			items[i] = (Instantiate( instance.Item ) as GameObject).GetComponent<AchiItem>();
			items[i].Setup(bits[AchiLookup[i]], items_text[i]["<title>"], items_text[i]["<desc>"] );
			items[i]._transform.parent = instance.scroller;
			// Rows stack downward by their own height: with rows 1 unit tall, row 2 sits at y =
			// -2.
			items[i]._transform.localPosition = Vector3.down * ( i *  items[i].renderer.bounds.size.y );
			instance.Ysize += items[i].renderer.bounds.size.y;
		}
		System.GC.Collect();
		Online = true;
		Open = false;
	}

	public static void Show( State_Controller sc ) {
		instance.state_c = sc;
		instance.gui.FadeIn(0.2f);
		int count_items = 0;
		// Assumes Create built at least ACHIEVEMENT_NUM rows.
		for ( i = 0 ; i < (int)ACHIEVEMENTS.ACHIEVEMENT_NUM ; i++ ) {
			if (instance.Achi_bits[AchiLookup[i]])
				count_items++;
			items[i].update(instance.Achi_bits[AchiLookup[i]]);
		}
		instance.count.SetText( count_items.ToString().Trim() + "/" + ((int)ACHIEVEMENTS.ACHIEVEMENT_NUM).ToString().Trim() );
		Open = true;
	}

	void OnDisable() {
		Open = false;
	}

	public static void Destroy () {
		if (!Online)
			return;
		if (items != null) {
			for ( i = 0 ; i < items.Length ; i++ ) {
				Destroy(items[i].gameObject);
			}
			items = null;
		}
	}

	void Update () {
		v2 = Vector2.zero;
		if ( DrakkarInput.IsInside( viewport ) && DrakkarInput.IsDragging(0) ) {
			v2 = DrakkarInput.drag;
			// Turns the pixel drag into a fraction of the scroll camera's height, then scales it
			// by 2/aspect into scroller units.
			v2.y /= Screen.height*scrollcam.rect.height;
			v2.y *= 2f/gui.cam.aspect;
			// Keeps the list between initialY and the point where its end meets the window bottom:
			// with Ysize 10 and a window of 4, y stays in initialY..initialY+6.
			scroller.localPosition = new Vector3( 0, Mathf.Clamp( scroller.localPosition.y + v2.y ,  initialY , initialY + Ysize - (top.localPosition.y-bottom.localPosition.y) ), 0.1f );
		}
		if ( DrakkarInput.IsInside( back , 1 , 0 ) )  {
			if (state_c)
				state_c.Get_Msg( "CloseAchievements" , state_c );
			gui.FadeOut(0.2f, true);
			Audio.PlaySound(BackSound);
		}
	}

}
