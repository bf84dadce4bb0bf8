// Stand-in for the Unity engine (UnityEngine): renderers, materials, shaders, lights, particles, sound and animation
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Shader : Object
	{
		internal static readonly Dictionary<string, object> globals = new Dictionary<string, object>();
		public static int globalMaximumLOD = int.MaxValue;
		public static void SetGlobalMatrix(string name, Matrix4x4 m) { globals[name] = m; }
		public static void SetGlobalVector(string name, Vector4 v) { globals[name] = v; }
		public static void SetGlobalFloat(string name, float f) { globals[name] = f; }
		public static void SetGlobalColor(string name, Color c) { globals[name] = (Vector4)c; }
		public static Vector4 GetGlobalVector(string name) => globals.TryGetValue(name, out object o) && o is Vector4 v ? v : Vector4.zero;
		public static float GetGlobalFloat(string name) => globals.TryGetValue(name, out object o) && o is float f ? f : 0f;
		/// <summary>
		/// Does nothing here; Unity's fully loads all shaders.
		/// </summary>
		public static void WarmupAllShaders() { }
	}

	// Named properties; a colour is kept as a vector.
	public class Material : Object
	{
		[NonSerialized] readonly Dictionary<string, object> props = new Dictionary<string, object>();
		public Material() { name = "New Material"; }
		public Material(Material source)
		{
			name = source.name;
			foreach (var kv in source.props) props[kv.Key] = kv.Value;
		}
		public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
		public void SetColor(string n, Color c) { props[n] = (Vector4)c; }
		public Color GetColor(string n) => props.TryGetValue(n, out object o) && o is Vector4 v ? (Color)v : Color.white;
		public void SetVector(string n, Vector4 v) { props[n] = v; }
		public Vector4 GetVector(string n) => props.TryGetValue(n, out object o) && o is Vector4 v ? v : Vector4.zero;
	}

	public static class RenderSettings
	{
		public static Color ambientLight = new Color(0.2f, 0.2f, 0.2f, 1f);
	}

	public class Renderer : Component
	{
		public bool enabled = true;
		internal Material shared;
		// Local space; bounds gives it through the transform.
		internal Bounds localBounds;
		public Material sharedMaterial { get => shared; set => shared = value; }
		// World space: the box of the local bounds' corners through the transform; setting it keeps the local ones.
		public Bounds bounds
		{
			get
			{
				Transform t = transform;
				Vector3 c = localBounds.center, e = localBounds.extents;
				Bounds b = new Bounds(t.TransformPoint(c - e), Vector3.zero);
				for (int i = 1; i < 8; i++)
					b.Encapsulate(t.TransformPoint(c + Vector3.Scale(e, new Vector3((i & 1) * 2 - 1, (i & 2) - 1, (i & 4) / 2 - 1))));
				return b;
			}
			set
			{
				Vector3 s = transform.lossyScale, size = value.size;
				localBounds = new Bounds(transform.InverseTransformPoint(value.center),
					new Vector3(s.x != 0 ? size.x / Math.Abs(s.x) : 0, s.y != 0 ? size.y / Math.Abs(s.y) : 0, s.z != 0 ? size.z / Math.Abs(s.z) : 0));
			}
		}
	}

	public class MeshRenderer : Renderer { }
	public class ParticleSystemRenderer : Renderer { }
	/// <summary>
	/// Has no members here; Unity's holds the mesh to render.
	/// </summary>
	public class MeshFilter : Component { }

	public class Light : Behaviour
	{
		public Color color = Color.white;
		public float intensity = 1f;
	}

	// Adding one adds its renderer too.
	public class ParticleSystem : Component
	{
		public bool enableEmission = true;
		/// <summary>
		/// Does nothing here; Unity's removes all of the system's live particles.
		/// </summary>
		public void Clear() { }
	}

	/// <summary>
	/// Has no members here, so nothing is played; Unity's plays audio clips.
	/// </summary>
	public class AudioSource : Behaviour { }

	[Serializable]
	public class AnimationState
	{
		public string name;
		public float length, speed = 1f, time;
		public bool enabled;
		public float normalizedTime { get => length > 0 ? time / length : 0f; set => time = value * length; }
	}

	// Clips with a name and a length.
	public class Animation : Behaviour
	{
		internal List<AnimationState> states = new List<AnimationState>();
		public AnimationState this[string name] => states.Find(s => s.name == name);
		/// <summary>
		/// Takes a name and a length rather than Unity's AnimationClip; a name already present only
		/// gets the new length.
		/// </summary>
		public void AddClip(string name, float length)
		{
			AnimationState s = this[name];
			if (s == null) states.Add(s = new AnimationState { name = name });
			s.length = length;
		}
		public bool Play(string name)
		{
			AnimationState s = this[name];
			if (s == null) return false;
			foreach (AnimationState o in states) if (o != s) { o.enabled = false; o.time = 0; }
			s.enabled = true;
			return true;
		}
	}
}
