// Replacement for the studio's framework (Drakkar): GUIs (a camera and its sprites), their table, fades and focus.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Drakkar
{
	/// <summary>
	/// A GUI is shown while its object is active, its render is on and its alpha is above 0;
	/// its sprites take touches only while it is shown and focused.
	/// </summary>
	public class D_DrakkarGUI : MonoBehaviour
	{
		/// <summary>Every GUI by its object's name, registered in Awake.</summary>
		public static Dictionary<string, DrakkarGUI> Table = new Dictionary<string, DrakkarGUI>();
		public static DrakkarGUI MainGUI;
		public static DrakkarGUI currentGUI;

		public Camera cam;
		public List<Sprite> Sprites = new List<Sprite>();
		public Transform[] CustomTransforms = new Transform[0];
		public bool IsMainGUI;
		public bool ShownAtStart = true;
		public bool Focus = true;

		float alpha = 1f;
		bool render = true;
		int fadeStamp;
		Dictionary<string, Sprite> table;

		/// <summary>Half the screen height in GUI units: the camera's orthographic size.</summary>
		public float CameraSize
		{
			get
			{
				if (cam && cam.orthographicSize > 0f)
					return cam.orthographicSize;
				return Screen.height * 0.5f;
			}
		}

		public bool IsShown { get { return this && gameObject.active && render && alpha > 0f; } }

		/// <summary>The sprites by name, built from Sprites on first use (so it answers from any Awake).</summary>
		public Dictionary<string, Sprite> SpriteTable
		{
			get
			{
				if (table == null)
				{
					table = new Dictionary<string, Sprite>();
					foreach (Sprite s in Sprites)
					{
						s.gui = this;
						table[s.name] = s;
					}
				}
				return table;
			}
		}

		public static IEnumerable<D_DrakkarGUI> ShownGUIs()
		{
			return Table.Values.Where(g => g && g.IsShown);
		}

		protected void Awake()
		{
			if (!cam)
				cam = GetComponent<Camera>();
			Table[gameObject.name] = this as DrakkarGUI;
			if (IsMainGUI)
				MainGUI = this as DrakkarGUI;
			table = null;
			foreach (Sprite s in SpriteTable.Values)
				s.gui = this;
			if (!ShownAtStart)
			{
				alpha = 0f;
				render = false;
			}
		}

		public Sprite GetSprite(string name)
		{
			Sprite s;
			return name != null && SpriteTable.TryGetValue(name, out s) ? s : null;
		}

		public void SetRender(bool on)
		{
			render = on;
			Renderer r = GetComponent<Renderer>();
			if (r)
				r.enabled = on;
		}

		public void Show()
		{
			fadeStamp++;
			gameObject.SetActiveRecursively(true);
			SetRender(true);
			alpha = 1f;
		}

		public void Hide()
		{
			fadeStamp++;
			gameObject.SetActiveRecursively(false);
		}

		/// <summary>Activates the object and raises the alpha from 0 to 1 over the time.</summary>
		public void FadeIn(float seconds)
		{
			gameObject.SetActiveRecursively(true);
			SetRender(true);
			alpha = 0f;
			DrakkarRunner.Run(Fade(++fadeStamp, 0f, 1f, seconds, false));
		}

		/// <summary>Lowers the alpha to 0 over the time, then deactivates the object when off is true.</summary>
		public void FadeOut(float seconds, bool off = false)
		{
			DrakkarRunner.Run(Fade(++fadeStamp, alpha, 0f, seconds, off));
		}

		/// <summary>Readies a page that a sprite shows inside it (Sprite.ChildGUI): render on, full alpha.</summary>
		internal void ShowInside()
		{
			fadeStamp++;
			SetRender(true);
			alpha = 1f;
		}

		IEnumerator Fade(int stamp, float from, float to, float seconds, bool off)
		{
			for (float time = 0f; time < seconds; time += Time.deltaTime)
			{
				if (stamp != fadeStamp || !this)
					yield break;
				alpha = Mathf.Lerp(from, to, time / seconds);
				yield return null;
			}
			if (stamp != fadeStamp || !this)
				yield break;
			alpha = to;
			if (off)
				gameObject.SetActiveRecursively(false);
		}

		#region By name

		static DrakkarGUI Get(string name)
		{
			DrakkarGUI g;
			if (name != null && Table.TryGetValue(name, out g) && g)
				return g;
			Debug.Log("Drakkar: no GUI named " + name);
			return null;
		}

		public static void SetGUI(string name)
		{
			DrakkarGUI g = Get(name);
			if (g)
				currentGUI = g;
		}

		static readonly Dictionary<string, Sprite> missing = new Dictionary<string, Sprite>();

		/// <summary>
		/// That sprite of the current GUI. When the current GUI has none (it changed earlier in the frame),
		/// a detached, disabled sprite of that name that no touch reaches.
		/// </summary>
		public static Sprite SPRITE(string name)
		{
			Sprite s = currentGUI ? currentGUI.GetSprite(name) : null;
			if (s == null && name != null && !missing.TryGetValue(name, out s))
				missing[name] = s = new Sprite(name, Vector2.zero, 0f, 0f) { enabled = false };
			return s;
		}

		public static void Show(string name)
		{
			DrakkarGUI g = Get(name);
			if (g) g.Show();
		}

		public static void Hide(string name)
		{
			DrakkarGUI g = Get(name);
			if (g) g.Hide();
		}

		public static void FadeIn(string name, float seconds)
		{
			DrakkarGUI g = Get(name);
			if (g) g.FadeIn(seconds);
		}

		public static void FadeOut(string name, float seconds, bool off = false)
		{
			DrakkarGUI g = Get(name);
			if (g) g.FadeOut(seconds, off);
		}

		#endregion
	}

	/// <summary>Marks a transform that a GUI drives (the scroll's trackers).</summary>
	public class D_GUI_Tracker : MonoBehaviour
	{
	}
}
