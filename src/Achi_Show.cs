/*
 * Shows a pop-up for each newly earned achievement, one at a time. Set marks the bit in
 * Game.Achievements and queues that achievement's row in the Achievements text table. Update takes
 * one row whenever no pop-up is busy and starts the tween chain Showing, Waiting, Returning,
 * Hiding, Reset, and Reset clears busy at the end. Set works through the static instance, so Awake
 * must have run first.
 */
using UnityEngine;
using Drakkar;

using System.Collections;
using System.Collections.Generic;

public class Achi_Show : MonoBehaviour 
{
	public static Achi_Show instance;
	public AnimationCurve ShowCurve;
	public AnimationCurve HideCurve;
	
	internal DrakkarGUI gui;
	internal Drakkar.Sprite icona;
	
	/// <summary>
	/// Static and shared, this queue holds row indexes of the Achievements table, not enum values.
	/// The 10 is only a starting capacity and the queue grows past it.
	/// </summary>
	public static Queue Coda = new Queue(10);
	internal bool busy = false;
	internal int current_achi;
	
	internal int[] AchiLookup;
	internal Dictionary<string,int> conv = new Dictionary<string, int>();
	internal Dictionary<string,int> Name_Index = new Dictionary<string, int>();
	
	public string bundle = string.Empty;
	private int length;
	private Dictionary<string,string>[] dic;
	
	private void Awake()
	{
		instance = this;
		gui = GetComponent<DrakkarGUI>();
		
		icona = gui.GetSprite("icona");
	}
	
	public static void Set(ACHIEVEMENTS achi)
	{
		// Each achievement is queued at most once, because the bit is tested before it is set.
		// With show_achievements off, the bit is still set but nothing is queued.
		if(!Game.Achievements[(int)achi])
		{
			Game.Achievements[(int)achi]= true;
			if(Game.show_achievements)
			{
				if(instance.gui == null)
					instance.gui = instance.GetComponent<DrakkarGUI>();
				instance.gui.Show();
				// The lookup tables are built on first use. Example: if table row 3 has an id
				// equal to an enum name whose value is 7, AchiLookup[3] becomes 7 and Name_Index
				// maps that name to 3, so Set enqueues 3. A repeated row id, or an id that is not
				// an enum name, throws here.
				if(instance.Name_Index.Count==0)
				{
					instance.dic = DrakkarText.Tables["Achievements"];
					instance.length = (int)ACHIEVEMENTS.ACHIEVEMENT_NUM;
					instance.AchiLookup = new int[instance.length];
					
					instance.conv = new Dictionary<string, int>();
					
					for(int i = 0; i < instance.length;i++)
					{
						instance.conv.Add(((ACHIEVEMENTS)i).ToString(),i);
					}
					
					instance.Name_Index.Clear();
					
					for(int i = 0; i < instance.length;i++)
					{
						instance.AchiLookup[i]=instance.conv[instance.dic[i]["<id>"].ToString().Trim()];
						instance.Name_Index.Add(instance.dic[i]["<id>"].ToString().Trim(),i);
					}
				}
				Coda.Enqueue(instance.Name_Index[achi.ToString().Trim()]);
			}
		}
	}
	
	private void Update()
	{
		if(busy)
			return;
		
		if( Coda.Count > 0 )
		{
			busy = true;
			current_achi = (int)Coda.Dequeue();

			icona.SetText(DrakkarText.Tables["Achievements"][current_achi]["<title>"]);

			Tweener.LerpCallGUI(Tree_SC.instance,Showing,Waiting,1,ShowCurve);
		}
	}
	
	
	private void Showing(float t)
	{
		gui.CustomTransforms[0].localPosition = Vector3.Lerp(
		                                                     gui.CustomTransforms[1].localPosition,
		                                                     gui.CustomTransforms[2].localPosition,
		                                                     t);
	}
	
	private void Waiting(float t)
	{
		Tweener.LerpCallGUI(Tree_SC.instance, null,Returning,1.5f);
	}
	
	private void Returning(float t)
	{
		Tweener.LerpCallGUI(Tree_SC.instance,Hiding,Reset,1,HideCurve);
	}
	
	private void Hiding(float t)
	{
		gui.CustomTransforms[0].localPosition = Vector3.Lerp(
		                                                     gui.CustomTransforms[2].localPosition,
		                                                     gui.CustomTransforms[1].localPosition,
		                                                     t);
	}
	
	private void Reset(float t)
	{
		busy = false;
		// The panel is hidden only once the queue is empty, so queued pop-ups follow on without it
		// closing.
		if(Coda.Count <=0)
			gui.Hide();
	}
}
