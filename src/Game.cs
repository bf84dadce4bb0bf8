/*
 * Holds the game's shared static state: the current-run counters cleared by Reset, and the
 * persistent Statistics and achievement bits that Save stores in PlayerPrefs and Load reads back.
 * Reset relies on Tree_SC.instance existing and ends by calling Load, so every reset reloads saved
 * stats over the defaults.
 */
using UnityEngine;
using System.Collections;

using System.Xml.Serialization;
using System;

using Drakkar;

public class Game
{
	private const string secretKey = "YOUR_SECRET_KEY";
	
	public enum GAMESTATES
	{
		Init,
		Main_Menu,
		Play,
		Bonus,
		Pause,
		GameOver
	};
	
	public enum LEVELTYPE
	{
		Normal,
		Turn_The_Tree,
		Single_Color,
		Tap_To_Heal,
		Tap_To_Change,
		Slot_Machine,
		Random
	}
	
	/// <summary>
	/// Achi_Show.Set indexes these bits by ACHIEVEMENTS value, and Save stores them under the key
	/// achi.
	/// </summary>
	public static Drakkar.BitArray Achievements = new Drakkar.BitArray(256);
	public static bool show_achievements = true;
	
	public static float GameLife = 0;
	public static float GameSpeed = 1;
	public static float GameSpeedMod = 1f;
	public static float Score;
	
	
	
	public class Statistics
	{
		public GFX_LOD Lod;
		public bool Tutorials;
		public bool FB;
		public bool Twitter;
		public bool FuzzyTut;
		public bool BonusTut;
		public bool FirstWarn;
			
		public int MaxLevel;
		public int MaxMultiplier;
		public int MaxCorrect;
		public int MaxCorrectDouble;
		public int MaxCorrectTriple;
		public int BestScore;
		public int MaxErrors;
		public int HealedStones;
		public int BestZenScore;
		public int PlayNum;
		public int TreeRotations;
		public int LuckyTests;
		
		public float MusicVolume;
		public float SfxVolume;
		
		public int ReplayScore;
		public int ReplayLevel;
		
		public Statistics()
		{
			MaxErrors = 3;
			Lod= GFX_LOD.HIGH;
			Tutorials = true;
			FuzzyTut = false;
			BonusTut = false;
			FB = true;
			Twitter = true;
			MusicVolume = 1f;
			SfxVolume = 1f;
			HealedStones = 0;
			PlayNum = 0;
			TreeRotations = 0;
			LuckyTests = 0;
			
			ReplayLevel = 0;
			ReplayScore = 0;
		
			// Constructing any Statistics, including the Stats initializer, clears every
			// achievement bit. Achievement state therefore has to be applied after a Statistics is
			// built, which is why Load reads achi after replacing Stats.
			Achievements.Reset(false);
		}
	}
	
	public static Statistics Stats = new Statistics();
	
	[System.Serializable]
	public class LevelDetails
	{
		//info
		public int ScoreCap;
		//Gizmo
		public float GameSpeed;
		public float SpawnFrequency;
		//Spawns
		public SpawnType Spawn;
		//Fuzzy
		public int FuzzyCount;
		public float FuzzyChance;
		//Bonus
		public bool HasBonus;
		//level type
		public LEVELTYPE EndOfLevel;
		
	}
	
	/// <summary>
	/// Starts at 0.5 and is moved in steps of 0.2 by the order and chaos bonuses in Piece.
	/// </summary>
	public static float Balance = 0.5f;
	public static float curBalance = 0.5f;
	
	public static int ComboCorrect;
	public static int lastComboCorrect;
	public static int Correct;
	public static int localMaxCorrect;
	public static int CorrectDouble;
	public static int CorrectTriple;
	
	public static int CurrentLevel;
	public static int lastLevelScore;
	
	public static int BestScore;
	public static int Errors;
	
	public static bool Gameplay = true;
	public static bool NeverRotated = true;
	
	public static LEVELTYPE Type;
	public static float PointMultiplier = 1f;
	public static float RotDir = 1f;
	
	public static bool BonusActive = false;
	
	public static GAMESTATES State = GAMESTATES.Init;
	
	public static void Load()
	{
		// Without a data key nothing is loaded, and the current Stats and achievement bits stay as
		// they are.
		if(PlayerPrefs.HasKey("data"))
		{
			Stats = DrakkarXml.CryptedDeserialize<Statistics>(PlayerPrefs.GetString("data"),secretKey);
			if(PlayerPrefs.HasKey("achi"))
				Achievements.FromString(PlayerPrefs.GetString("achi"));
			DDebug.Log("Loaded");
		}
		System.GC.Collect();
	}
	
	public static void Save()
	{
		// Stats is encrypted with secretKey, and Load must use the same key to read it back.
		// Achievements are saved as the BitArray's string form.
		PlayerPrefs.SetString("data", DrakkarXml.CryptedSerialize(Stats,secretKey));
		PlayerPrefs.SetString("achi", Achievements.ToString());
		DDebug.Log("Saved");
	}
	
	public static void Reset()
	{
		CurrentLevel = 0;
		GameSpeed = 0.8f;
		GameSpeedMod = 1f;
		GameLife = 0;
		Score = 0;
		
		
		CorrectTriple =
		CorrectDouble =
		Correct = 0;
		ComboCorrect = lastComboCorrect = localMaxCorrect = 0;
		Score = 0;
		Errors = 0;
		
		Balance = 0.5f;
		curBalance = 0.5f;
		lastLevelScore = 0;
		
		PointMultiplier = 1f;
		
		RotDir = 1f;
		State = GAMESTATES.Main_Menu;
		
		NeverRotated = true;
		
		// The rotation hints are turned back on only when tutorials are enabled; otherwise the
		// gizmos keep their current state.
		if(Stats.Tutorials)
		{
			Tree_SC.instance.RotationGizmo.active = true;
			Tree_SC.instance.RotationGizmo2.active = true;
			
			Tree_SC.instance.RotationGizmoColor.a = 1f;
			Tree_SC.instance.RotationGizmoMaterial.color = Tree_SC.instance.RotationGizmoColor;
		}
		
		Tree_SC.instance.TurnTheTree = 0;
		Tree_SC.instance.OneColor = 0;
		Tree_SC.instance.StoneHealer = 0;
		Tree_SC.instance.ColorSwitch = 0;
		Tree_SC.instance.LuckTest =0;
		
		// Load runs after the run counters are reset and before the two tutorial flags are
		// cleared. FuzzyTut and BonusTut are therefore false after every Reset, whatever was
		// saved, so the tutorial signals in Piece can fire again.
		Load();
		
		Stats.FuzzyTut = false;
		Stats.BonusTut = false;
	}




	
	
}
