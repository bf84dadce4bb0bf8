// Stand-in for the Unity engine (UnityEngine): time, log, input, screen, application, player prefs and GUI
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
	// Advanced by Engine.Frame, one Engine.FrameTime a frame.
	public static class Time
	{
		public static float deltaTime { get; internal set; }
		public static float time { get; internal set; }
		public static float realtimeSinceStartup { get; internal set; }
		public static int frameCount { get; internal set; }
	}

	public static class Debug
	{
		public static void Log(object message) { Console.WriteLine(message != null ? message.ToString() : "Null"); }
		public static void LogError(object message) { Console.Error.WriteLine(message); }
		public static void DrawLine(Vector3 start, Vector3 end) { }
	}

	public enum TouchPhase { Began, Moved, Stationary, Ended }

	// Position in pixels with the origin at the bottom left.
	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public Vector2 deltaPosition { get; set; }
		public float deltaTime { get; set; }
		public TouchPhase phase { get; set; }
	}

	public enum KeyCode
	{
		Escape = 27, A = 97, K = 107, L
	}

	// What the host put in Engine.Touches and Engine.KeysDown for the frame being run.
	public static class Input
	{
		// A device lying face up; the host may set it.
		public static Vector3 acceleration { get; set; } = new Vector3(0, 0, -1);
		public static int touchCount => Engine.Touches.Count;
		public static Touch GetTouch(int index) => Engine.Touches[index];
		public static Touch[] touches => Engine.Touches.ToArray();
		public static bool GetKeyDown(KeyCode key) => Engine.KeysDown.Contains(key);
	}

	public static class Screen
	{
		public static int width = 640, height = 960;
	}

	public static class Application
	{
		// PERSISTENT_DATA_PATH when set, else a folder under the user's local data folder.
		public static string persistentDataPath
		{
			get
			{
				string p = Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH");
				if (string.IsNullOrEmpty(p))
					p = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "Garden");
				Directory.CreateDirectory(p);
				return p;
			}
		}
		// Done at the end of the current frame.
		public static void LoadLevel(string name) { Engine.pendingScene = name; }
		public static void Quit() { Engine.QuitRequested = true; }
	}

	// Kept in PlayerPrefs.txt in persistentDataPath, a key and its value a line: read on first use, written on each change.
	public static class PlayerPrefs
	{
		static Dictionary<string, string> data;
		static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");
		static Dictionary<string, string> Data
		{
			get
			{
				if (data != null) return data;
				data = new Dictionary<string, string>();
				if (File.Exists(FilePath))
					foreach (string line in File.ReadAllLines(FilePath, Encoding.UTF8))
					{
						int tab = line.IndexOf('\t');
						if (tab > 0) data[Unescape(line.Substring(0, tab))] = Unescape(line.Substring(tab + 1));
					}
				return data;
			}
		}
		static string Escape(string s) => s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
		static string Unescape(string s)
		{
			var sb = new StringBuilder();
			for (int i = 0; i < s.Length; i++)
			{
				char c = s[i];
				if (c == '\\' && i + 1 < s.Length) { c = s[++i]; c = c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c; }
				sb.Append(c);
			}
			return sb.ToString();
		}
		public static void Save()
		{
			var sb = new StringBuilder();
			foreach (var kv in Data) sb.Append(Escape(kv.Key)).Append('\t').Append(Escape(kv.Value)).Append('\n');
			File.WriteAllText(FilePath, sb.ToString(), new UTF8Encoding(false));
		}
		public static bool HasKey(string key) => Data.ContainsKey(key);
		public static void DeleteKey(string key) { if (Data.Remove(key)) Save(); }
		public static string GetString(string key, string defaultValue = "") => Data.TryGetValue(key, out string v) ? v : defaultValue;
		public static void SetString(string key, string value) { Data[key] = value ?? ""; Save(); }
		public static int GetInt(string key, int defaultValue = 0) => Data.TryGetValue(key, out string v) && int.TryParse(v, out int i) ? i : defaultValue;
		public static void SetInt(string key, int value) { SetString(key, value.ToString(Mathf.Inv)); }
	}

	// Each Button records its rect (top-left origin) and label for the host; the first one whose label
	// the host clicked (Engine.ClickLabel) returns true.
	public static class GUI
	{
		static bool clickUsed;
		internal static void BeginFrame() { clickUsed = false; Engine.GuiButtons.Clear(); }
		public static bool Button(Rect position, string text)
		{
			Engine.GuiButtons.Add(new KeyValuePair<Rect, string>(position, text));
			if (clickUsed) return false;
			return clickUsed = Engine.ClickLabel != null && Engine.ClickLabel == text;
		}
	}

	public static class Gizmos
	{
		public static void DrawWireSphere(Vector3 center, float radius) { }
	}
}
