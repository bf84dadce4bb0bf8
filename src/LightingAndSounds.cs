/*
 * Two serializable data holders for the Unity inspector. The first groups a light's colour and
 * intensity, ambient and fog settings, specular values, a leaf tint and a particle system. The
 * second groups sound effects and three volume curves. Tree_SC holds three LightingCondition
 * fields (Order, Balance, Chaos) and one TreeSounds field.
 */
using UnityEngine;
using System;
using Drakkar;

[System.Serializable]
public class LightingCondition
{
	public Color LightColor;
	public float LightIntensity;
	public Color Ambient;
	public ParticleSystem Particles;
	
	public Vector4 SpecSettings;
	
	public Color FogColor;
	public float FogOffset;
	public float FogScale;
	
	public Color LeavesTint;
}

[System.Serializable]
public class TreeSounds
{
	public SoundFX Button;
	public SoundFX Heal;
	public SoundFX StoneBreak;
	
	public SoundFX Scroll;
	public SoundFX TurnPage;
	
	public SoundFX NewLevel;
	public SoundFX BonusLevel;
	public SoundFX BonusScore;
	
	public SoundFX MainTheme;
	public SoundFX NeutralLoop;
	public SoundFX GoodLoop;
	public SoundFX EvilLoop;
	
	public SoundFX TimeTic;
	public SoundFX TimeOver;
	
	public SoundFX GoodBonus;
	public SoundFX BadBonus;
	
	public AnimationCurve NeutralVolume;
	public AnimationCurve GoodVolume;
	public AnimationCurve EvilVolume;
}
