/*
 * Static touch-input helpers for Drakkar sprites, read each frame from Unity's Input touches. Raw
 * queries (down, up, held, by finger id, drag deltas, tilt) feed immediate-mode widgets: buttons,
 * sliders, toggles, radio groups, draggable sprites and a rotary control. The widgets are meant to
 * be called every frame. They keep per-widget state on the Sprite itself (clicked, touchID,
 * touchedOn) and write results straight back through SetState, SetColor, SetPosition and similar
 * calls. Scratch vectors, the loop counter i and the last drag are static fields shared by every
 * method, so each call overwrites what the previous call left there.
 */
using UnityEngine;
using System.Collections.Generic;
using Drakkar;
using Sprite = Drakkar.Sprite;

public static class DrakkarInput 
{
	/// <summary>
	/// Gates GetTouch, GetTouchDown, GetTouchUp, GetTouchNum, GetAnyTouchDown, the by-id queries
	/// and the GetDrag methods; Button and the IsInside overloads read Input directly and keep
	/// reacting when it is false.
	/// </summary>
	public static bool active = true;

	public static bool GetBack ()
	{
		return Input.GetKeyDown(KeyCode.Escape);
	}
	
	/// <summary>
	/// Returns the touch with y measured down from the top of the screen: on a 1080-pixel-high
	/// screen a touch at y 1000 becomes 80. With fewer touches than the index it returns whatever
	/// the shared v2 last held.
	/// </summary>
	public static Vector2 GetPosition(int touch)
	{
		if (Input.touchCount > touch)
		{
			 v2.x = Input.GetTouch(touch).position.x;
			 v2.y = Screen.height - Input.GetTouch(touch).position.y;
		} 
		return v2;
	}

	/// <summary>
	/// Unity screen coordinates without the y flip; a missing touch again yields the stale shared
	/// v2.
	/// </summary>
	public static Vector2 GetPositionRaw(int touch)
	{
		if (Input.touchCount > touch) return Input.GetTouch(touch).position;
		else return v2;
	}

	public static Vector2 GetPosition()
	{
		return GetPosition(0);
	}

	static Vector3 v3;
	static Vector3 vv3;


	/// <summary>
	/// Uses the raw, unflipped position, and z keeps whatever the shared v3 held, which
	/// GetAcceleration also writes.
	/// </summary>
	public static Vector3 GetPositionV3(int touch)
	{
		v2 = GetPositionRaw(touch);
		v3.x = v2.x;
		v3.y = v2.y;
		return v3;
	}	
	
	#region Button
	
	/// <summary>
	/// Reports a tap: true only when a touch ends inside the sprite with the same finger id that
	/// began inside it. A touch that moves while inside resets touchID to -1, so dragging across
	/// the sprite cancels the press. Returns at the first ended touch found inside, whether true or
	/// false.
	/// </summary>
	public static bool Button(Sprite s)
	{
		for (i = 0; i < Input.touchCount; i++)
		{
			bool result;
			
			touch = Input.GetTouch(i);
			v2.x = touch.position.x;
			v2.y = Screen.height - touch.position.y;
			result = s.IsInside(v2, s.TouchScale);
			if (result)
			{
				if (touch.phase == TouchPhase.Began)
				{
					s.touchID = touch.fingerId;
				}
				else if (touch.phase == TouchPhase.Moved)
				{
					s.touchID = -1;
				}

				if (touch.phase == TouchPhase.Ended)
				{
					result = (touch.fingerId == s.touchID);
					s.touchID = -1;
		            return result;				
				}
			}
		}
		return false;
	}
	
	/// <summary>
	/// Same tap rule, but also drives the sprite's look: every touch sets stateON or stateOFF, so
	/// with several touches the last one examined decides the state. Unlike the plain Button,
	/// movement does not cancel the press.
	/// </summary>
	public static bool Button(Sprite s, int stateON, int stateOFF)
	{
		bool result = false;
		
		for (i = 0; i < Input.touchCount; i++)
		{
			touch = Input.GetTouch(i);
			v2.x = touch.position.x;
			v2.y = Screen.height - touch.position.y;
			result = s.IsInside(v2, s.TouchScale);
			
			s.SetState (result? stateON : stateOFF);
			
			if (result)
			{
				if (touch.phase == TouchPhase.Began)
					s.touchID = touch.fingerId;
				else if (touch.phase == TouchPhase.Ended && touch.fingerId==s.touchID)
				{
					s.SetState(stateOFF);
					return true;
				}
			}
		}
		
		// Resets only sprites flagged as buttons, and only when the last touch is not inside.
		if (s.IsButton && !result) s.SetState(stateOFF);
		
		return false;
	}
	
	#endregion
	
	#region IsInside
	
	public static bool IsInside(Sprite s)
	{
		return IsInside (s, s.TouchScale);
	}
	
	public static bool IsInside(Sprite s, int touch)
	{
		return IsInside (s, s.TouchScale, touch);
	}
	
	public static bool IsInside(Sprite s, int touch, Sprite container)
	{
		return IsInside (s, s.TouchScale, touch, container);
	}
	
	/// <summary>
	/// Reports a touch ending inside the sprite this frame; button selects the sprite's
	/// IsInsideButton test instead of IsInside.
	/// </summary>
	public static bool IsInside(Sprite s, float scale, bool button)
	{
		for (i = 0; i < Input.touchCount; i++)
		{
			v2 = GetPosition(i);
			
			if (button)
			{
				if  (s.IsInsideButton(v2, scale) && Input.touches[i].phase == TouchPhase.Ended) return true;
			}
			else
			{
				if (s.IsInside(v2, scale))
				if (Input.GetTouch(i).phase == TouchPhase.Ended)
				{
					return true;
				}
			}
		}

		return false;		
	}
	
	/// <summary>
	/// Hit-tests only the touch at the given index, in any phase.
	/// </summary>
	public static bool IsInside(Sprite s, float scale, int touch)
	{
		if (Input.touchCount > touch)
		{
			v2 = GetPosition(touch);
			if (s.IsInside(v2,scale)) return true;
		}
		return false;
	}
	
	/// <summary>
	/// Hit-tests the touch at the given index, passing the container to the sprite's own test.
	/// </summary>
	public static bool IsInside(Sprite s, float scale, int touch, Sprite container)
	{
		if (Input.touchCount > touch)
		{
			v2 = GetPosition (touch);
			return (s.IsInside (v2, scale, container));
		}
		return false;
	}
	
	/// <summary>
	/// True while any touch, in any phase, is over the sprite.
	/// </summary>
	public static bool IsInside(Sprite s, float scale)
	{
		for (i = 0; i < Input.touchCount; i++)
		{
			v2 = GetPosition(i);
			if (s.IsInside(v2, scale))  return true;
		}
		return false;
	}
	
	/// <summary>
	/// Hover-and-release button for sprites flagged IsButton; others always return false and keep
	/// their colour. Each touch recolours the sprite, so the last touch examined wins; true when a
	/// touch ends inside.
	/// </summary>
	public static bool IsInside(Sprite s, float scale, Color on, Color off)
	{
		if (!s.IsButton) return false;

		
		for (i = 0; i < Input.touchCount; i++)
		{
			v2 = GetPosition(i);
			if (s.IsInside(v2, scale))
			{
				s.SetColor(on);
				if (Input.GetTouch(i).phase == TouchPhase.Ended) return true;
			}
			else s.SetColor(off);
		}
		
		// With no touches the loop never runs, so the idle colour is restored here.
		if (Input.touchCount == 0) s.SetColor(off);
		return false;
	}
	
	/// <summary>
	/// Adds scaling: scaleON while a touch is inside, 1 when a touch is outside, and scaleOFF only
	/// when there are no touches at all.
	/// </summary>
	public static bool IsInside(Sprite s, float scale, Color on, Color off, float scaleON, float scaleOFF)
	{
		if (!s.IsButton) return false;

		
		for (i = 0; i < Input.touchCount; i++)
		{
			v2 = GetPosition(i);
			if (s.IsInside(v2, scale))
			{
				s.SetColor(on);
				s.SetScale (scaleON, scaleON);
				if (Input.GetTouch(i).phase == TouchPhase.Ended) return true;
			}
			else 
			{
				s.SetColor(off);
				s.SetScale(1, 1);
			}
		}
		
		if (Input.touchCount == 0) 
		{
			s.SetColor(off);
			s.SetScale(scaleOFF, scaleOFF);
		}
		return false;
	}
	
	/// <summary>
	/// Instead of scaling the sprite, scales the separate transform tr to textSize while pressed
	/// and back to one otherwise.
	/// </summary>
	public static bool IsInside(Sprite s, float scale, Color on, Color off, Transform tr, Vector2 textSize)
	{
		if (!s.IsButton) return false;

		
		for (i = 0; i < Input.touchCount; i++)
		{
			v2 = GetPosition(i);
			if (s.IsInside(v2, scale))
			{
				s.SetColor(on);
				tr.localScale = new Vector3(textSize.x, textSize.y, 1);
				if (Input.GetTouch(i).phase == TouchPhase.Ended) return true;
			}
			else 
			{
				s.SetColor(off);
				tr.localScale = Vector3.one;
			}
		}
		
		if (Input.touchCount == 0) 
		{
			s.SetColor(off);
			tr.localScale = Vector3.one;
		}
		return false;
	}
	
	/// <summary>
	/// touchedOn records that a press started on the sprite; any active touch outside it clears the
	/// flag, so true comes only from a press that began on the sprite and ends on it. Returns at
	/// the first touch inside; the final state reset runs only when no touch is inside and only for
	/// IsButton sprites.
	/// </summary>
	public static bool IsInside(Sprite s, int stateON, int stateOFF)
	{
		for (i = 0; i < Input.touchCount; i++)
		{
			v2 = GetPosition(i);
			
			
			if (s.IsInside(v2))
			{
				if (DrakkarInput.GetTouchDown(i)) s.touchedOn = true;
				s.SetState(stateON);
				return (s.touchedOn && Input.touches[i].phase == TouchPhase.Ended);
			}
			else if (DrakkarInput.GetTouchDown(i) || DrakkarInput.GetTouch(i))
				s.touchedOn = false;
			
		}
		
		if (s.IsButton) s.SetState(stateOFF);


		return false;
	}
	
	
	/// <summary>
	/// Container variant of the state button; the hit test uses the sprite's TouchScale.
	/// </summary>
	public static bool IsInside(Sprite s, Sprite Container, int stateON, int stateOFF)
	{
		for (i = 0; i < Input.touchCount; i++)
		{
			v2 = GetPosition(i);
			
			
			if (s.IsInside(v2, s.TouchScale, Container))
			{
				if (GetTouchDown(i)) s.touchedOn = true;
				s.SetState(stateON);
				return (s.touchedOn && Input.touches[i].phase == TouchPhase.Ended);
			}
			else if (GetTouchDown(i) || GetTouch(i))
				s.touchedOn = false;
			
		}
		
		if (s.IsButton) s.SetState(stateOFF);
		
		
		return false;
	}
	
	#endregion
	
	#region Touch
    /// <summary>
    /// Copy of the last touch that GetTouchDown saw begin.
    /// </summary>
    public static Touch touch;
	public static bool GetTouch()
	{
		return GetTouch(0);
	}
	
	/// <summary>
	/// True while a touch exists at this index, whatever its phase.
	/// </summary>
	public static bool GetTouch(int touch)
	{
		return (Input.touchCount > touch && active);
	}
	
	public static bool GetTouchDown()
	{
		return GetTouchDown(0);
	}
	
	/// <summary>
	/// True only on the frame a touch begins; also stores that touch in the shared touch field.
	/// </summary>
	public static bool GetTouchDown(int touch)
	{
		if (Input.touchCount > touch)
		{
			if(Input.GetTouch(touch).phase == TouchPhase.Began && active) 
			{
				DrakkarInput.touch = Input.GetTouch(touch);
				return true;
			}
		}
		return false;
	}
	
	public static bool GetAnyTouchDown()
	{
		if (!active) return false;
		
		for (i = 0; i < Input.touchCount; i++)
		{
			if(Input.GetTouch(i).phase == TouchPhase.Began)
			{
				return true;
			}
		}
		return false;
	}
	
	public static bool GetTouchUp()
	{
		return GetTouchUp(0);
	}
	
	public static bool GetTouchUp(int touch)
	{
		return (Input.touchCount > touch && Input.GetTouch(touch).phase == TouchPhase.Ended && active);
	}
	
	/// <summary>
	/// Zero while input is inactive, so loops bounded by it skip every touch.
	/// </summary>
	public static int GetTouchNum()
	{
		return (active? Input.touchCount : 0); 
	}
	
	
	/// <summary>
	/// Finger ids stay with one finger for its whole contact, while indexes can shift as other
	/// fingers lift; these look the touch up by id.
	/// </summary>
	public static bool GetTouchByID ( int id)
	{
		if (active)
			foreach (Touch t in Input.touches)
				if (t.fingerId == id) return true;
		
		return false;
	}
	
	public static bool GetTouchUpByID ( int id)
	{
		if (active)
			foreach (Touch t in Input.touches)
				if (t.fingerId == id && t.phase == TouchPhase.Ended) return true;
		
		return false;
	}

	#endregion

	
	#region IsDragging
	
	public static Vector2 drag;
	/// <summary>
	/// Sets the shared drag to this frame's time-scaled delta when the touch moved, or to zero when
	/// it did not. With no touches, drag keeps its previous value.
	/// </summary>
	public static bool IsDragging(int touch)
	{
		if (Input.touchCount == 0)
		{
			return false;
		}
		
		if (Input.GetTouch(touch).phase == TouchPhase.Moved)
		{
			drag = GetDrag(touch);
			return true;
		}
		
		drag = Vector2.zero;
		return false;
	}
	
	/// <summary>
	/// Same, using the container-scaled delta from GetDrag(touch, container).
	/// </summary>
	public static bool IsDragging(int touch, Sprite container)
	{
		if (Input.touchCount == 0)
		{
			return false;
		}
		
		if (Input.GetTouch(touch).phase == TouchPhase.Moved)
		{
			drag = GetDrag(touch, container);
			return true;
		}
		
		drag = Vector2.zero;
		return false;
	}
	
	/// <summary>
	/// Rescales the delta from the touch's own frame time to the GUI frame time: a 10-pixel move
	/// over 0.032 s with GUIdeltaTime 0.016 gives 5 pixels. The clamp keeps a zero deltaTime from
	/// dividing by zero.
	/// </summary>
	public static Vector2 GetDrag(int touch)
	{
		if (Input.touchCount > touch && active)
		{
		
			Touch t = Input.GetTouch(touch);
			if (t.phase == TouchPhase.Moved)
				return (t.deltaPosition * (DrakkarTime.GUIdeltaTime / Mathf.Clamp(t.deltaTime, 0.001f, 10.0f)));
		}
		
		return Vector2.zero;
	}
	
	/// <summary>
	/// Last position per touch index for the container drag; both arrays cover indexes 0 to 9.
	/// </summary>
	static Vector2[] oldPos = new Vector2[10] { new Vector2(0, 0), new Vector2(0, 0), new Vector2(0, 0),
													new Vector2(0, 0), new Vector2(0, 0), new Vector2(0, 0),
													new Vector2(0, 0), new Vector2(0, 0), new Vector2(0, 0),
													new Vector2(0, 0)};
	static bool[] clicked = new bool[10];
	/// <summary>
	/// Converts pixel movement into container units: SizeX 2, aspect 1.5 and CameraSize 4 give 2 /
	/// 6, so a 30-pixel move becomes 10. The first frame of a touch only records its position and
	/// returns zero; once the touch is gone the flag is cleared so the next contact starts fresh.
	/// </summary>
	public static Vector2 GetDrag(int touch, Sprite container)
	{	
		float containerX = container.SizeX / (container.gui.cam.aspect * container.gui.CameraSize);
		float containerY = container.SizeY / container.gui.CameraSize;

		
		if (GetTouchNum() > touch && active)
		{
			Touch t = Input.GetTouch(touch);
			
			if (!clicked[touch])
			{
				clicked[touch] = true;
				oldPos[touch] = t.position;
				return Vector2.zero;
			}
			
			v2 = t.position - oldPos[touch];
			v2.x *= containerX;
			v2.y *= containerY;
			oldPos[touch] = t.position;
			return (v2);
		}
		clicked[touch] = false;
		return Vector2.zero;
	}
	
	
	#endregion
	
	/// <summary>
	/// Checks movement on touch 0's phase and stores the given touch's raw delta in drag, without
	/// time scaling; drag is left unchanged when nothing moved.
	/// </summary>
	public static bool IsDragging2(int touch)
	{
		if (Input.touchCount == 0)
		{
			return false;
		}
		
		if (Input.GetTouch(0).phase == TouchPhase.Moved)
		{
			drag = GetDrag2(touch);
			return true;
		}
		
		return false;
	}
	
	public static Vector2 GetDrag2(int touch)
	{
		if (Input.touchCount > touch && active)
		{
			return Input.GetTouch(touch).deltaPosition;
		}
		
		return Vector2.zero;
	}
	
	/// <summary>
	/// Swaps the device axes: x takes the negated y reading, y takes x, z is unchanged, so a
	/// reading of (0, 1, 0) becomes (-1, 0, 0). The result is the shared v3.
	/// </summary>
	public static Vector3 GetAcceleration()
	{
		v3.x = -Input.acceleration.y;
		v3.y = Input.acceleration.x;
		v3.z = Input.acceleration.z;
		return v3;
	}
	
	#region Slider
	
    /// <summary>
    /// Shifts the range to start at zero and uses max - min + 1 steps: min 10, max 14 and val 12
    /// become Slider(spr, 2, 5), which returns 2, plus 10 gives 12.
    /// </summary>
    public static int SliderRange(Sprite spr, int val, int min, int max)
    {
        return Slider(spr, val - min, 1 + max - min) + min;
    }

    /// <summary>
    /// Normalises val into 0..1 (InverseLerp clamps) and maps the slider's result back into
    /// min..max.
    /// </summary>
    public static float SliderRange(Sprite spr, float val, float min, float max)
    {
        return Slider(spr, Mathf.InverseLerp(min, max, val)) * (max - min) + min;
    }

	
	/// <summary>
	/// Converts a step index to a fraction and back: discrete 5 and val 2 give 0.25 * 2 = 0.5, and
	/// a returned 0.5 rounds to step 2. Fewer than two steps always yields 0.
	/// </summary>
	public static int Slider(Sprite spr, int val, int discrete)
    {		
		float  d = 0;
        if (discrete > 1) {
            d = (1f/(discrete - 1))*val;
            d = Slider(spr, d, discrete);
            return (Mathf.RoundToInt( d *(discrete - 1)));
        }
        return 0;
    }
	
	 public static int Slider(Sprite spr, int val, int discrete, Sprite container)
    {		
		float  d = 0;
        if (discrete > 1) {
            d = (1f/(discrete - 1))*val;
            d = Slider(spr, d, discrete, container);
            return (Mathf.RoundToInt( d *(discrete - 1)));
        }
        return 0;
    }

    /// <summary>
    /// Slider action. The value must be between 0 and 1, the sprite must have at least 2 states
    /// </summary>
    /// <param name="spr"></param>
    /// <param name="val"></param>
    /// <returns>float</returns>
	
	public static float Slider (Sprite spr, float val)
	{
		return Slider(spr, val, 0);
	}
	
	/// <summary>
	/// Scratch values shared by both float sliders.
	/// </summary>
	static bool isV;
	static Vector2 currentPosition;
	static Vector3 newPosition;
    /// <summary>
    /// Per frame: a touch beginning inside the handle captures it by finger id and returns val
    /// unchanged; while that finger is held the handle follows the drag along the axis between
    /// States[0] and States[1], and v is read back from where it landed; when it lifts, v snaps and
    /// is returned. Frames that return early skip the visual update at the end, so the sprite keeps
    /// its last drawn pose.
    /// </summary>
    public static float Slider(Sprite spr, float val, int discrete)
    {
        float v = val;

		
		for (i = 0; i < Input.touchCount; i++)
		{
        	int t = Input.GetTouch(i).fingerId;
			
			if (GetTouchDown(i) && IsInside(spr, i))
			{
				spr.clicked = true;
				drag = (Vector2.zero);
				spr.touchID = t;
				return v;
			}
				
			if (spr.clicked && GetTouchUp(i)  && spr.touchID == t)
			{
				spr.clicked = false;
				
				// Snapping prefers the frame count when the sprite animates frames: frames 0 to 3
				// give steps of 1/3, so v 0.6 becomes round(1.8) = 2, which is 0.667. Otherwise
				// discrete 5 turns 0.6 into round(2.4) = 2, which is 0.5. With discrete 0 or 1 and
				// no frames, v is left as it is.
				if (spr.UseFrames && (spr.States[1].CurrentFrame - spr.States[0].CurrentFrame) > 0 && discrete > 0)
				{
					float frameCount = 1 + spr.States[1].CurrentFrame - spr.States[0].CurrentFrame;
					float d = (1f/(frameCount -1 ));
					v = Mathf.RoundToInt(Mathf.Lerp(0, frameCount-1, v)) * d ;
				}
				else
                if (discrete > 1)
				{
					float d = (1f/(discrete - 1));
					v = Mathf.RoundToInt(Mathf.Lerp(0,discrete-1, v)) * d ;
				}
				
				
				return v;
			}
				
			
			if (spr.clicked && GetTouch(i)  && spr.touchID == t)
			{
				// The slider counts as vertical when its two states differ more in y than in x; a
				// tie counts as horizontal.
				isV = (Mathf.Abs(spr.States[0].Position.x - spr.States[1].Position.x) <
                    Mathf.Abs(spr.States[0].Position.y - spr.States[1].Position.y) ); 
								
        		currentPosition = spr.GetPixelPosition();
				
				if (!IsDragging(i)) drag = (Vector2.zero);
				
				if (isV)
				{
					// y is subtracted while x is added, the same pairing Drag uses, since touch
					// deltas have y growing upward.
					currentPosition.y -= drag.y;

					spr.SetPixelPosition(currentPosition);
					v = Mathf.InverseLerp(spr.States[0].Position.y, spr.States[1].Position.y, spr.Position.y);
				}
				else
				{
					currentPosition.x += drag.x;
					spr.SetPixelPosition(currentPosition);
					v = Mathf.InverseLerp(spr.States[0].Position.x, spr.States[1].Position.x, spr.Position.x);
				}
			}
		}	
		
		// Clamping pins a drag past either end to that end; size, roll, colour, position and frame
		// are then interpolated between the two states, which also puts the handle back onto the
		// track.
		v = Mathf.Clamp01(v);
		
		spr.SetSize(Mathf.Lerp(spr.States[0].SizeX, spr.States[1].SizeX, v), Mathf.Lerp(spr.States[0].SizeY, spr.States[1].SizeY, v));
        spr.SetRoll(Mathf.Lerp(spr.States[0].Roll, spr.States[1].Roll, v));
        spr.SetColor( Color.Lerp(spr.States[0].color, spr.States[1].color, v));
        newPosition = Vector3.Lerp(spr.States[0].Position, spr.States[1].Position, v);
        spr.SetPosition(newPosition.x, newPosition.y);
		
		if (spr.UseFrames && (spr.States[1].CurrentFrame - spr.States[0].CurrentFrame) > 0)
			spr.SetFrame(Mathf.RoundToInt(Mathf.Lerp(spr.States[0].CurrentFrame, spr.States[1].CurrentFrame, v)));
		
        return v;
    }
	
	/// <summary>
	/// Container variant; it clears clicked[i] on capture so the container drag starts from the new
	/// touch position.
	/// </summary>
	public static float Slider(Sprite spr, float val, int discrete, Sprite container)
    {
        float v = val;

		
		for (i = 0; i < Input.touchCount; i++)
		{
        	int t = Input.GetTouch(i).fingerId;
			
			if (GetTouchDown(i) && IsInside(spr, i, container))
			{
				spr.clicked = true;
				drag = (Vector2.zero);
				clicked[i] = false;
				spr.touchID = t;
				return v;
			}
				
			if (spr.clicked && GetTouchUp(i)  && spr.touchID == t)
			{
				spr.clicked = false;
				
				if (spr.UseFrames && (spr.States[1].CurrentFrame - spr.States[0].CurrentFrame) > 0 && discrete > 0)
				{
					float frameCount = 1 + spr.States[1].CurrentFrame - spr.States[0].CurrentFrame;
					float d = (1f/(frameCount -1 ));
					v = Mathf.RoundToInt(Mathf.Lerp(0, frameCount-1, v)) * d ;
				}
				else
                if (discrete > 1)
				{
					float d = (1f/(discrete - 1));
					v = Mathf.RoundToInt(Mathf.Lerp(0,discrete-1, v)) * d ;
				}
				
				
				return v;
			}
				
			
			if (spr.clicked && GetTouch(i)  && spr.touchID == t)
			{
				isV = (Mathf.Abs(spr.States[0].Position.x - spr.States[1].Position.x) <
                    Mathf.Abs(spr.States[0].Position.y - spr.States[1].Position.y) ); 
							
        		currentPosition = spr.GetPixelPosition();
				
				if (!IsDragging(i, container)) drag = (Vector2.zero);
				
				if (isV)
				{
					currentPosition.y -= drag.y;
					spr.SetPixelPosition(currentPosition);
					v = Mathf.InverseLerp(spr.States[0].Position.y, spr.States[1].Position.y, spr.Position.y);
				}
				else
				{
					currentPosition.x += drag.x;
					spr.SetPixelPosition(currentPosition);
					v = Mathf.InverseLerp(spr.States[0].Position.x, spr.States[1].Position.x, spr.Position.x);
				}
			}
		}	
		
		v = Mathf.Clamp01(v);
		
		spr.SetSize(Mathf.Lerp(spr.States[0].SizeX, spr.States[1].SizeX, v), Mathf.Lerp(spr.States[0].SizeY, spr.States[1].SizeY, v));
        spr.SetRoll(Mathf.Lerp(spr.States[0].Roll, spr.States[1].Roll, v));
        spr.SetColor( Color.Lerp(spr.States[0].color, spr.States[1].color, v));
        newPosition = Vector3.Lerp(spr.States[0].Position, spr.States[1].Position, v);
        spr.SetPosition(newPosition.x, newPosition.y);
		
		if (spr.UseFrames && (spr.States[1].CurrentFrame - spr.States[0].CurrentFrame) > 0)
			spr.SetFrame(Mathf.RoundToInt(Mathf.Lerp(spr.States[0].CurrentFrame, spr.States[1].CurrentFrame, v)));
		
        return v;
    }	
	
	
	/// <summary>
	/// Keeps index inside the array, then lets each new touch select the sprite it lands on; when
	/// several overlap, the one latest in the array wins. The old selection is switched off and the
	/// current one set on every frame.
	/// </summary>
	public static int RadioButtons(Sprite[] sprs, int index, int stateOn, int stateOff)
    {
		int n = sprs.Length;
		
        if (index < 0) index = 0;
        if (index >= n) index = n-1;

		for (i = 0; i < Input.touchCount; i++)
		{

	        if (DrakkarInput.GetTouchDown(i))
	        {
	            for (int j = 0; j < n; j++)
	            {
	                if (DrakkarInput.IsInside(sprs[j], i))
	                {
	                    if (index != j)
	                    {
	                        sprs[index].SetState(stateOff);
	                        index = j;
	                    }
	                }
	            }
	        }
		}



        sprs[index].SetState(stateOn);
        return index;

    }

    /// <summary>
    /// ToggleButton. Sprites MUST have 2 states and isButton=true
    /// </summary>
    /// <param name="spr"></param>
    /// <param name="isOn"></param>
    /// <param name="stateOn"></param>
    /// <param name="stateOff"></param>
    /// <returns>new bool</returns>
    public static bool ToggleButton(Sprite spr, bool isOn, int stateOn, int stateOff)
    {
		// A new touch inside flips the value from the sprite's current state, not from isOn. The
		// state is applied after the loop, so two fingers landing together toggle once.
		for (i = 0; i < Input.touchCount; i++)
		{
	        if (DrakkarInput.GetTouchDown(i) && DrakkarInput.IsInside(spr, i))
		        isOn = (spr.CurrentState == stateOff);
		}
	        spr.SetState(isOn ? stateOn : stateOff);
	        return isOn;
		

	}
	
	    /// <summary>
	    /// ToggleButton. Sprites MUST have 2 states and isButton=true
	    /// </summary>
	    /// <param name="spr"></param>
	    /// <param name="isOn"></param>
	    /// <param name="stateOn"></param>
	    /// <param name="stateOff"></param>
	    /// <param name="container"></param>
	    /// <returns>new bool</returns>
	public static bool ToggleButton(Sprite spr, bool isOn, int stateOn, int stateOff, Sprite container)
    {
		// Same toggle, hit-testing through the container.
		for (i = 0; i < Input.touchCount; i++)
		{
	        if (DrakkarInput.GetTouchDown(i) && DrakkarInput.IsInside(spr, i, container))
		        isOn = (spr.CurrentState == stateOff);
			
		}
		spr.SetState(isOn ? stateOn : stateOff);
	        return isOn;
		
    }
	
    /// <summary>
    /// Drag a sprite
    /// </summary>
    /// <param name="spr"></param>
    /// <returns>isClicked</returns>
	public static bool Drag(Sprite spr)
	{
		//for every touch
		for (i = 0; i < Input.touchCount; i++)
		{
			// Grabbing returns true on that frame and release returns false; otherwise the result
			// is spr.clicked after the held finger has moved the sprite by the time-scaled drag.
			int t = Input.GetTouch(i).fingerId;
			
			
			if (GetTouchDown(i) && IsInside(spr, i))
			{
				spr.clicked = true;
				drag = (Vector2.zero);
				spr.touchID = t;
				return true;
			}
				
			if (spr.clicked && GetTouchUp(i)  && spr.touchID == t)
			{
				spr.clicked = false;
				return false;
			}
				
			
			if (spr.clicked && GetTouch(i)  && spr.touchID == t)
			{
				currentPosition = spr.GetPixelPosition();
				if (!IsDragging(i)) 
				{
					drag = (Vector2.zero);
				}
        		currentPosition.x += drag.x ;
				currentPosition.y -= drag.y ;
        		spr.SetPixelPosition(currentPosition);
			}
		}
		return spr.clicked;
	}
	
	/// <summary>
	/// Drag a sprite with the given touch
	/// </summary>
	/// <param name="spr"></param>
	/// <param name="touch"></param>
	/// <returns>isClicked</returns>
	public static bool Drag(Sprite spr, int touch)
	{
		// With too few touches it returns false without changing spr.clicked, so a grabbed sprite
		// stays grabbed.
		if (Input.touchCount < touch+1 ) return false;
		int t = Input.GetTouch(touch).fingerId;

		if (GetTouchDown(touch) && IsInside(spr, touch)) 
		{
			spr.clicked = true;
			drag = (Vector2.zero);
			spr.touchID = t;
			return true;
		}
		if (spr.clicked && GetTouchUp(touch)  && spr.touchID == t) 
		{
			spr.clicked = false;
			
			return false;
		}
			
		
		if (spr.clicked && GetTouch(touch) && spr.touchID == t) 
		{
			currentPosition = spr.GetPixelPosition();
			if (!IsDragging(touch))
			{
                 drag = (Vector2.zero);
			}
    		currentPosition.x += drag.x ;
			currentPosition.y -= drag.y ;
    		spr.SetPixelPosition(currentPosition);
		}
		return spr.clicked;
	}
	
	
    /// <summary>
    /// Drag an array of objects
    /// </summary>
    /// <param name="sprs"></param>
    /// <returns></returns>
    public static bool Drag(Sprite[] sprs)
    {
        // r is true when any sprite grabbed or still holds a touch this frame, including one the
        // dedupe below releases.
        bool r = false;
        int j;
        int maxIndex = sprs.Length - 1;

        //The sprites at the end of the array will have priority

        for (int i = 0; i < Input.touchCount; i++)
        {
            for (j = maxIndex; j >= 0; j--)
            {
                r |= Drag(sprs[j], i);
            }
        }

        //Fix for two consecutive objects receiving the same touch, only the last object in the array will keep this touch.
        //If two objects share the same touch, we remove it from all of them.
        if (claimedTouchIDs == null) claimedTouchIDs = new Dictionary<int, int>(sprs.Length);
        else claimedTouchIDs.Clear();
        // Walking from the end, the first sprite holding a finger id keeps it and any lower-index
        // sprite with the same id is released. The dictionary is reused between calls and only its
        // keys matter.
        for (j = maxIndex; j >= 0; j--)
        {
            if (sprs[j].clicked)
            {
                if (claimedTouchIDs.ContainsKey(sprs[j].touchID))
                {
                    Debug.Log("gotcha!!!");
                    sprs[j].clicked = false;
                    sprs[j].touchID = -1;
                }
                else
                    claimedTouchIDs.Add(sprs[j].touchID, 0);
            }
        }
        return r;
    }
	
	static float oldMouseX;
	static float oldMouseY;
	/// <summary>
	/// Keeps RollingSpeed engaged after its first touch on the sprite, even when the finger leaves
	/// it, until touch 0 lifts.
	/// </summary>
	static bool rotating;
	static Dictionary<int, int> claimedTouchIDs;
	#endregion

    /// <summary>
    /// Rotates S around its pixel position by the angle the touch sweeps: 90 degrees between the
    /// last and current vectors at deltaTime 0.02 gives 1.8, negated when their cross product's z
    /// is positive. SmoothDamp eases from the previous step using the caller's CurrentVelocity,
    /// which the caller keeps between frames. Returns the absolute eased step.
    /// </summary>
    public static float RollingSpeed(Sprite S, float dampen, float maxSpeed, ref float CurrentVelocity)
    {
        Vector3 u = Vector3.zero;
        Vector3 v = Vector3.zero;
        Vector2 p = S.GetPixelPosition();

        for (int i = 0; i < GetTouchNum(); i++)
        {
            touchPos = GetPosition(i);
            if (S.IsInside(touchPos) || rotating)
            {
                rotating = true;
                if (GetTouchDown(0)) lastTouchPos = touchPos;
                // A zero lastTouchPos means no reference point yet, so the raw step keeps the
                // previous newValue.
                if (lastTouchPos != Vector2.zero)
                {
                    newValue = Vector2.Angle(lastTouchPos - p, touchPos - p) * Time.deltaTime;
                    u.x = (lastTouchPos - p).x; u.y = (lastTouchPos - p).y;
                    v.x = (touchPos - p).x; v.y = (touchPos - p).y;
                    if (Vector3.Cross(u, v).z > 0)
                    {
                        Debug.Log("Inverto");
                        newValue *= -1;
                    }
                }

                newValue = Mathf.SmoothDamp(oldValue, newValue, ref CurrentVelocity, dampen, maxSpeed, Time.deltaTime);
                S.SetRoll(S.Roll + newValue);
                oldValue = newValue;
                Debug.Log("CurrentVelocity: " + CurrentVelocity + " RollSpeed: " + newValue + " Roll: " + S.Roll);
            }
        }

        // Lifting touch 0 ends the rotation and clears the reference; otherwise the current touch
        // becomes the reference for the next frame.
        if (GetTouchUp(0))
        {
            rotating = false;
            touchPos = lastTouchPos = Vector2.zero;
        }
        else lastTouchPos = touchPos;
        return Mathf.Abs(newValue);
    }

    static Vector2 v2;
    static Vector2 lastTouchPos;
    static Vector2 touchPos;
    /// <summary>
    /// Loop counter shared by the looping methods; a method called inside one of those loops must
    /// not loop on it too.
    /// </summary>
    static int i;
    static float oldValue;
    static float newValue;
}
