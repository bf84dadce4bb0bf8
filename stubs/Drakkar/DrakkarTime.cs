// Replacement for the studio's framework (Drakkar): game time, tweens and the camera rumble.
using System;
using System.Collections;
using UnityEngine;

namespace Drakkar
{
	public static class DrakkarTime
	{
		public static bool Pause { get; private set; }

		/// <summary>The frame time of the GUI, running on while play is paused; set by Update_GUI_DeltaTime.</summary>
		public static float GUIdeltaTime;

		public static void SetPause(bool pause)
		{
			Pause = pause;
		}

		public static float DeltaTime()
		{
			return Pause ? 0f : Time.deltaTime;
		}

		public static void Update_GUI_DeltaTime()
		{
			GUIdeltaTime = Time.deltaTime;
		}
	}

	public enum TimeSlices { curveTime, GUI }

	/// <summary>The framework's own object for coroutines that have no owner (tweens, GUI fades).</summary>
	public class DrakkarRunner : MonoBehaviour
	{
		static DrakkarRunner runner;

		public static void Run(IEnumerator routine)
		{
			if (!runner)
				runner = new GameObject("DrakkarRunner").AddComponent<DrakkarRunner>();
			runner.StartCoroutine(routine);
		}
	}

	public static class Tweener
	{
		/// <summary>
		/// Calls update(t) each frame with t going 0..1 over the time (through the curve, if any), then end once.
		/// Runs as a coroutine of owner, or of the framework's runner when owner is null; pause does not stop it.
		/// </summary>
		public static void LerpCall(MonoBehaviour owner, Action<float> update, Action<float> end, float seconds, AnimationCurve curve = null, TimeSlices slices = TimeSlices.curveTime)
		{
			IEnumerator routine = Lerp(update, end, seconds, curve, slices);
			if (ReferenceEquals(owner, null))
				DrakkarRunner.Run(routine);
			else if (owner)
				owner.StartCoroutine(routine);
		}

		public static void LerpCallGUI(MonoBehaviour owner, Action<float> update, Action<float> end, float seconds, AnimationCurve curve = null)
		{
			LerpCall(owner, update, end, seconds, curve, TimeSlices.GUI);
		}

		public static void DelayCall(MonoBehaviour owner, Action<float> end, float seconds)
		{
			LerpCall(owner, null, end, seconds);
		}

		static IEnumerator Lerp(Action<float> update, Action<float> end, float seconds, AnimationCurve curve, TimeSlices slices)
		{
			float time = 0f;
			while (time < seconds)
			{
				if (update != null)
					update(Eval(curve, time / seconds));
				yield return null;
				time += slices == TimeSlices.GUI ? DrakkarTime.GUIdeltaTime : Time.deltaTime;
			}
			float last = Eval(curve, 1f);
			if (update != null)
				update(last);
			if (end != null)
				end(last);
		}

		static float Eval(AnimationCurve curve, float t)
		{
			return curve != null ? curve.Evaluate(t) : t;
		}
	}

	public static class Rumbler
	{
		/// <summary>Shakes target's local position by up to strength, fading out over the time, then puts it back.</summary>
		public static void Play_Rumble(MonoBehaviour owner, Transform target, float seconds, float strength)
		{
			if (!target)
				return;
			Vector3 rest = target.localPosition;
			Tweener.LerpCall(owner, t =>
			{
				if (!target)
					return;
				float s = strength * (1f - t);
				target.localPosition = rest + new Vector3(UnityEngine.Random.Range(-s, s), UnityEngine.Random.Range(-s, s), UnityEngine.Random.Range(-s, s));
			}, t =>
			{
				if (target)
					target.localPosition = rest;
			}, seconds);
		}
	}
}
