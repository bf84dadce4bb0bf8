// Replacement for the studio's framework (Drakkar): GUI sprites, rectangles in their GUI's units.
using System;
using System.Collections;
using UnityEngine;

namespace Drakkar
{
	/// <summary>One look of a sprite: centre, full width and height in GUI units, roll in degrees, colour, frame.</summary>
	[Serializable]
	public class SpriteState
	{
		public Vector2 Position;
		public float SizeX, SizeY, Roll;
		public Color color = Color.white;
		public int CurrentFrame;

		public SpriteState(Vector2 position, float sizeX, float sizeY)
		{
			Position = position;
			SizeX = sizeX;
			SizeY = sizeY;
		}
	}

	/// <summary>
	/// A rectangle of its GUI: Position is the centre and SizeX, SizeY the full width and height, in GUI units
	/// (origin at the screen centre, y up, CameraSize units from the centre to the top edge).
	/// Pixel positions have their origin at the top left, as DrakkarInput gives them.
	/// </summary>
	[Serializable]
	public class Sprite
	{
		public string name;
		public SpriteState[] States;
		public bool IsButton;
		public float TouchScale = 1f;
		public bool UseFrames;
		public bool enabled = true;
		public bool ButtonEnabled = true;
		/// <summary>The text shown, null when the sprite has no text.</summary>
		public string Text;

		public Vector2 Position;
		public float SizeX, SizeY;
		public Color color = Color.white;
		public int CurrentFrame;
		public int CurrentState;
		public Vector2 Scale = new Vector2(1f, 1f);
		public Vector2 UVScale = new Vector2(1f, 1f);

		[NonSerialized] public D_DrakkarGUI gui;
		[NonSerialized] public int touchID = -1;
		[NonSerialized] public bool touchedOn;
		[NonSerialized] public bool clicked;

		float roll;
		int lerpStamp;
		D_DrakkarGUI childGUI;

		public Sprite(string name, Vector2 position, float sizeX, float sizeY)
		{
			this.name = name;
			Position = position;
			SizeX = sizeX;
			SizeY = sizeY;
			States = new SpriteState[] { new SpriteState(position, sizeX, sizeY) };
		}

		public float Roll { get { return roll; } }

		/// <summary>The GUI shown inside this sprite (the scroll's page); setting it readies that GUI to be seen.</summary>
		public D_DrakkarGUI ChildGUI
		{
			get { return childGUI; }
			set
			{
				childGUI = value;
				if (value)
					value.ShowInside();
			}
		}

		#region Looks

		public void SetText(string text) { Text = text; }
		public void SetEnable(bool on) { enabled = on; }
		public void SetEnableButton(bool on) { ButtonEnabled = on; }
		public void SetColor(Color c) { color = c; }
		public void SetAlpha(float a) { color.a = a; }
		public void SetScale(float x, float y) { Scale = new Vector2(x, y); }
		public void SetSize(float x, float y) { SizeX = x; SizeY = y; }
		public void SetRoll(float degrees) { roll = degrees; }
		public void SetFrame(int frame) { CurrentFrame = frame; }
		public void SetUVScale(float x, float y) { UVScale = new Vector2(x, y); }
		public void SetPosition(float x, float y) { Position = new Vector2(x, y); }

		public void SetState(int state)
		{
			if (States == null || state < 0 || state >= States.Length)
				return;
			lerpStamp++;
			CurrentState = state;
			Apply(States[state], States[state], 1f);
		}

		/// <summary>Moves every look of the sprite to that state's over the time (frame time, pause or not).</summary>
		public void LerpToState(int state, float seconds)
		{
			if (States == null || state < 0 || state >= States.Length)
				return;
			CurrentState = state;
			SpriteState from = new SpriteState(Position, SizeX, SizeY) { Roll = roll, color = color, CurrentFrame = CurrentFrame };
			DrakkarRunner.Run(LerpTo(++lerpStamp, from, States[state], seconds));
		}

		IEnumerator LerpTo(int stamp, SpriteState from, SpriteState to, float seconds)
		{
			for (float time = 0f; time < seconds; time += Time.deltaTime)
			{
				if (stamp != lerpStamp)
					yield break;
				Apply(from, to, time / seconds);
				yield return null;
			}
			if (stamp == lerpStamp)
				Apply(from, to, 1f);
		}

		void Apply(SpriteState a, SpriteState b, float t)
		{
			Position = Vector2.Lerp(a.Position, b.Position, t);
			SizeX = Mathf.Lerp(a.SizeX, b.SizeX, t);
			SizeY = Mathf.Lerp(a.SizeY, b.SizeY, t);
			roll = Mathf.Lerp(a.Roll, b.Roll, t);
			color = Color.Lerp(a.color, b.color, t);
			CurrentFrame = Mathf.RoundToInt(Mathf.Lerp(a.CurrentFrame, b.CurrentFrame, t));
		}

		#endregion

		#region Pixels and touches

		float UnitsPerPixel()
		{
			float half = gui ? gui.CameraSize : Screen.height * 0.5f;
			return Screen.height > 0 ? 2f * half / Screen.height : 1f;
		}

		public Vector2 ToPixels(Vector2 units)
		{
			float upp = UnitsPerPixel();
			return new Vector2(Screen.width * 0.5f + units.x / upp, Screen.height * 0.5f - units.y / upp);
		}

		public Vector2 ToUnits(Vector2 pixels)
		{
			float upp = UnitsPerPixel();
			return new Vector2((pixels.x - Screen.width * 0.5f) * upp, (Screen.height * 0.5f - pixels.y) * upp);
		}

		/// <summary>The centre in pixels, origin at the top left.</summary>
		public Vector2 GetPixelPosition()
		{
			return ToPixels(Position);
		}

		public void SetPixelPosition(Vector2 pixels)
		{
			Position = ToUnits(pixels);
		}

		/// <summary>True when the pixel point (top-left origin) lies in the rectangle grown by scale, whatever the state of sprite and GUI.</summary>
		public bool Contains(Vector2 pixels, float scale)
		{
			Vector2 d = ToUnits(pixels) - Position;
			if (roll != 0f)
			{
				float r = -roll * Mathf.Deg2Rad, c = Mathf.Cos(r), s = Mathf.Sin(r);
				d = new Vector2(d.x * c - d.y * s, d.x * s + d.y * c);
			}
			return Mathf.Abs(d.x) <= SizeX * Scale.x * scale * 0.5f && Mathf.Abs(d.y) <= SizeY * Scale.y * scale * 0.5f;
		}

		/// <summary>Whether a touch can reach it: enabled, button not switched off, its GUI shown and focused.</summary>
		public bool Touchable
		{
			get { return enabled && ButtonEnabled && gui && gui.IsShown && gui.Focus; }
		}

		public bool IsInside(Vector2 pixels)
		{
			return IsInside(pixels, 1f, null);
		}

		public bool IsInside(Vector2 pixels, float scale)
		{
			return IsInside(pixels, scale, null);
		}

		public bool IsInside(Vector2 pixels, float scale, Sprite container)
		{
			return Touchable && Contains(pixels, scale) && (container == null || container.Contains(pixels, 1f));
		}

		public bool IsInsideButton(Vector2 pixels, float scale)
		{
			return IsButton && IsInside(pixels, scale, null);
		}

		#endregion
	}
}
