/*
 * Declares the game's enumerations for play mode, graphics detail level and spawn pattern.
 */
using UnityEngine;

using System;

public enum GAMEMODE
{
	CHALLENGE,
	ZEN	
}

public enum GFX_LOD
{
	
	POOR = 20,
	LOW	= 50,
	MID = 80,
	HIGH = 100
}

public enum SpawnType
{
	Center,
	Single,
	Double,
	Triple
}
