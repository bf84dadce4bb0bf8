// Replacement for the studio's framework (Drakkar): sound channels and effects, kept as state (no audio device).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Drakkar
{
	[Serializable]
	public class SoundFX
	{
		public enum TYPE { Music, Sfx }

		public string name;
		public TYPE type;
		public float volume = 1f;

		public override string ToString()
		{
			return name;
		}
	}

	/// <summary>Per channel the sound playing (music or a loop) and its volume; one-shots are only counted.</summary>
	public class AudioManager
	{
		static readonly Dictionary<SoundFX.TYPE, float> typeVolumes = new Dictionary<SoundFX.TYPE, float>();

		public readonly GameObject Owner;
		public readonly SoundFX[] Playing;
		public readonly float[] Volumes;
		public SoundFX LastOneShot;
		public int OneShots;

		public AudioManager(GameObject owner, int channels)
		{
			Owner = owner;
			Playing = new SoundFX[Math.Max(channels, 1)];
			Volumes = new float[Playing.Length];
			for (int i = 0; i < Volumes.Length; i++)
				Volumes[i] = 1f;
		}

		public static float GetTypeVolume(SoundFX.TYPE type)
		{
			float v;
			return typeVolumes.TryGetValue(type, out v) ? v : 1f;
		}

		public static void SetTypeVolume(SoundFX.TYPE type, float volume)
		{
			typeVolumes[type] = Mathf.Clamp01(volume);
		}

		bool Has(int channel)
		{
			return channel >= 0 && channel < Playing.Length;
		}

		public void PlaySound(SoundFX sound)
		{
			PlaySound(sound, 0);
		}

		public void PlaySound(SoundFX sound, int channel)
		{
			if (Has(channel))
				Playing[channel] = sound;
		}

		public void AddSound(SoundFX sound)
		{
			AddSound(sound, 0);
		}

		public void AddSound(SoundFX sound, int channel)
		{
			if (sound == null)
				return;
			LastOneShot = sound;
			OneShots++;
		}

		public void StopSound(int channel)
		{
			if (Has(channel))
				Playing[channel] = null;
		}

		public void SetVolume(int channel, float volume)
		{
			if (Has(channel))
				Volumes[channel] = Mathf.Clamp01(volume);
		}
	}
}
