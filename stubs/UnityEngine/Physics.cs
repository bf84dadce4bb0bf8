// Stand-in for the Unity engine (UnityEngine): cameras, sphere colliders, rigidbodies, sphere casts and triggers
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	// The matrices follow Unity's (OpenGL) convention, the camera looking down -z in camera space;
	// screen pixels have their origin at the bottom left of Screen.width x Screen.height.
	public class Camera : Behaviour
	{
		public float fieldOfView = 60f, nearClipPlane = 0.3f, farClipPlane = 1000f, depth, orthographicSize = 5f;
		public bool orthographic;
		public Rect rect = new Rect(0, 0, 1, 1);

		public float fov { get => fieldOfView; set => fieldOfView = value; }
		Rect PixelRect => new Rect(rect.x * Screen.width, rect.y * Screen.height, rect.width * Screen.width, rect.height * Screen.height);
		public float aspect { get { Rect p = PixelRect; return p.height > 0 ? p.width / p.height : 1f; } }
		public Matrix4x4 projectionMatrix
		{
			get
			{
				if (!orthographic) return Matrix4x4.Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane);
				float h = orthographicSize, w = h * aspect;
				return Matrix4x4.Ortho(-w, w, -h, h, nearClipPlane, farClipPlane);
			}
		}
		public Matrix4x4 worldToCameraMatrix
			=> Matrix4x4.Scale(new Vector3(1, 1, -1)) * Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse;

		// Half the view's width and height at one unit in front (perspective) or in all (orthographic).
		Vector2 Half()
		{
			float h = orthographic ? orthographicSize : (float)Math.Tan(fieldOfView * Mathf.Deg2Rad * 0.5f);
			return new Vector2(h * aspect, h);
		}
		public Vector3 WorldToScreenPoint(Vector3 p)
		{
			Vector3 l = Quaternion.Inverse(transform.rotation) * (p - transform.position);
			Vector2 h = Half();
			float z = orthographic ? 1f : (l.z != 0 ? l.z : 1e-6f);
			Rect r = PixelRect;
			return new Vector3(r.x + (l.x / (z * h.x) + 1f) * 0.5f * r.width, r.y + (l.y / (z * h.y) + 1f) * 0.5f * r.height, l.z);
		}
		// From the near plane through the pixel.
		public Ray ScreenPointToRay(Vector3 s)
		{
			Rect r = PixelRect;
			Vector2 h = Half();
			float nx = (s.x - r.x) / r.width * 2f - 1f, ny = (s.y - r.y) / r.height * 2f - 1f;
			Quaternion q = transform.rotation;
			if (orthographic)
				return new Ray(transform.position + q * new Vector3(nx * h.x, ny * h.y, nearClipPlane), q * Vector3.forward);
			Vector3 l = new Vector3(nx * h.x, ny * h.y, 1f) * nearClipPlane;
			return new Ray(transform.position + q * l, q * l);
		}

		// The enabled camera on the active object tagged MainCamera.
		public static Camera mainCamera
		{
			get
			{
				foreach (GameObject go in Engine.Objects)
					if (go._active && go.tag == "MainCamera" && go.GetComponent<Camera>() is Camera c && c._enabled) return c;
				return null;
			}
		}
	}

	public class Collider : Component
	{
		public bool enabled = true, isTrigger;
		internal bool Live => enabled && attached._active && !destroyed;
	}

	public class SphereCollider : Collider
	{
		public float radius = 0.5f;
		public Vector3 center;
		internal Vector3 WorldCenter => transform.TransformPoint(center);
		internal float WorldRadius { get { Vector3 s = transform.lossyScale; return radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z))); } }
	}

	// Nothing is simulated: one on either object lets the trigger messages through.
	public class Rigidbody : Component { }

	public static class Physics
	{
		static List<SphereCollider> Spheres(int layerMask)
		{
			var l = new List<SphereCollider>();
			foreach (GameObject go in Engine.Objects)
				if (go._active && (layerMask & (1 << go.layer)) != 0)
					foreach (Component c in go.components) if (c is SphereCollider s && s.Live) l.Add(s);
			return l;
		}

		// A sphere swept along the ray, nearest hit first; colliders it overlaps at the start are not hit, as in Unity.
		public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float distance, int layerMask)
		{
			hitInfo = new RaycastHit();
			Vector3 d = direction.normalized;
			bool any = false;
			foreach (SphereCollider s in Spheres(layerMask))
			{
				Vector3 c = s.WorldCenter, oc = origin - c;
				float R = s.WorldRadius + radius, cc = Vector3.Dot(oc, oc) - R * R, b = Vector3.Dot(oc, d), disc = b * b - cc;
				if (cc <= 0 || disc < 0) continue;
				float t = -b - (float)Math.Sqrt(disc);
				if (t < 0 || t > distance || (any && t >= hitInfo.distance)) continue;
				hitInfo = new RaycastHit { distance = t, collider = s };
				any = true;
			}
			return any;
		}
		public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float distance, int layerMask)
			=> SphereCast(ray.origin, radius, ray.direction, out hitInfo, distance, layerMask);

		static readonly HashSet<(int, int)> touching = new HashSet<(int, int)>();

		// OnTriggerEnter(other) to both objects when two spheres start to overlap, one of them on an object
		// with a Rigidbody and one of them a trigger (Unity sends no trigger message between two solid colliders).
		internal static void Step()
		{
			List<SphereCollider> live = Spheres(-1);
			var now = new HashSet<(int, int)>();
			var enter = new List<(SphereCollider, SphereCollider)>();
			for (int i = 0; i < live.Count; i++)
				for (int j = i + 1; j < live.Count; j++)
				{
					SphereCollider a = live[i], b = live[j];
					float r = a.WorldRadius + b.WorldRadius;
					if (ReferenceEquals(a.attached, b.attached) || !(a.isTrigger || b.isTrigger) || (a.rigidbody == null && b.rigidbody == null)
						|| (a.WorldCenter - b.WorldCenter).sqrMagnitude > r * r) continue;
					now.Add((a.id, b.id));
					if (!touching.Contains((a.id, b.id))) enter.Add((a, b));
				}
			touching.Clear();
			touching.UnionWith(now);
			foreach (var (a, b) in enter)
			{
				Engine.SendTo(a.attached, "OnTriggerEnter", b);
				Engine.SendTo(b.attached, "OnTriggerEnter", a);
			}
		}
		internal static void Reset() { touching.Clear(); }
	}
}
