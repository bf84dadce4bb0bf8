// Stand-in for the rate-this-app plug-in: a use counter in PlayerPrefs; the dialog prints its texts to standard output.
using System;
using UnityEngine;

namespace Drakkar.RateApp
{
	public class RateAppManager
	{
		public static event Action dialogDidShowEvent;
		public static event Action resetSuccessfulEvent;
#pragma warning disable 67 // nobody presses the dialog's buttons here
		public static event Action buttonRatePressedEvent;
		public static event Action buttonLaterPressedEvent;
		public static event Action buttonNeverPressedEvent;
#pragma warning restore 67

		internal static void DialogShown()
		{
			if (dialogDidShowEvent != null)
				dialogDidShowEvent();
		}

		internal static void ResetDone()
		{
			if (resetSuccessfulEvent != null)
				resetSuccessfulEvent();
		}
	}

	public static class RateApp
	{
		public const string CounterKey = "RateApp.counter";
		public const int Threshold = 3;

		static string title = "Rate this game";
		static string message = "If you enjoy playing, would you take a moment to rate it?";
		static string rate = "Rate it now";
		static string later = "Remind me later";
		static string never = "No, thanks";

		public static void Init()
		{
		}

		public static void IncCounter()
		{
			PlayerPrefs.SetInt(CounterKey, PlayerPrefs.GetInt(CounterKey, 0) + 1);
		}

		public static void Show()
		{
			Show(false);
		}

		/// <summary>
		/// A real rate dialog stays up until the user picks a button; here dialogDidShowEvent fires
		/// at once and the call returns.
		/// </summary>
		public static void Show(bool force)
		{
			if (!force && PlayerPrefs.GetInt(CounterKey, 0) < Threshold)
				return;
			Console.WriteLine("Rate dialog: " + title + " | " + message + " | [" + rate + "] [" + later + "] [" + never + "]");
			RateAppManager.DialogShown();
		}

		public static void Reset()
		{
			PlayerPrefs.DeleteKey(CounterKey);
			RateAppManager.ResetDone();
		}

		public static void ChangeText(string title, string message, string rate, string later, string never)
		{
			RateApp.title = title;
			RateApp.message = message;
			RateApp.rate = rate;
			RateApp.later = later;
			RateApp.never = never;
		}
	}
}
