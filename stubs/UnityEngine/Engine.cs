// Stand-in for the Unity engine (UnityEngine): the host API, scenes, the player loop and Instantiate
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

#pragma warning disable SYSLIB0050
namespace UnityEngine
{
	public static class Engine
	{
		public static float FrameTime = 1f / 60f;
		public static bool QuitRequested;
		public static int FrameCount { get; private set; }
		// Input for the next frame, cleared after it.
		public static readonly List<Touch> Touches = new List<Touch>();
		public static readonly HashSet<KeyCode> KeysDown = new HashSet<KeyCode>();
		public static string ClickLabel;
		// The GUI.Button calls of the last frame: rect (top-left origin) and label.
		public static readonly List<KeyValuePair<Rect, string>> GuiButtons = new List<KeyValuePair<Rect, string>>();

		// Live scene objects in creation order: not prefabs, not destroyed.
		public static IEnumerable<GameObject> Objects => all.Where(go => !IsPrefab(go)).ToArray();

		public static void RegisterScene(string name, Action build) { scenes[name] = build; }

		// Destroys the current scene's objects and builds that one now. Nothing gets Awake while build runs;
		// then the new objects that are active get Awake (object order, then component order), then OnEnable.
		public static void LoadScene(string name)
		{
			if (!scenes.TryGetValue(name, out Action build)) throw new ArgumentException("Scene '" + name + "' is not registered");
			foreach (GameObject go in all.ToArray())
				if (!go.destroyed && !IsPrefab(go) && go.transform._parent is null) Destroy(go);
			Physics.Reset();
			int first = all.Count;
			hold++;
			try { build(); }
			finally { hold--; }
			Wake(all.Skip(first).Where(go => !IsPrefab(go)).ToList());
		}

		// The object and its subtree are kept out of the loop, as an asset; Instantiate gives live clones.
		public static void MarkPrefab(GameObject go) { go.prefab = true; }

		// One frame: Start, triggers, Update, coroutines, LateUpdate, cameras by depth
		// (OnPreRender, OnPostRender), OnGUI; then a scene that Application.LoadLevel asked for.
		public static void Frame()
		{
			Time.frameCount = ++FrameCount;
			Time.deltaTime = FrameTime;
			Time.time += FrameTime;
			Time.realtimeSinceStartup += FrameTime;
			try
			{
				for (bool again = true; again;)
				{
					again = false;
					foreach (MonoBehaviour mb in behaviours.ToArray())
						if (!mb.started && Running(mb)) { mb.started = again = true; Send(mb, "Start", null); }
				}
				Physics.Step();
				Each("Update");
				RunCoroutines();
				Each("LateUpdate");
				var cameras = Objects.Where(go => go._active).Select(go => go.camera).Where(c => c != null && c._enabled);
				foreach (Camera cam in cameras.OrderBy(c => c.depth).ToList())
				{
					SendTo(cam.attached, "OnPreRender", null, true);
					SendTo(cam.attached, "OnPostRender", null, true);
				}
				GUI.BeginFrame();
				Each("OnGUI");
			}
			finally
			{
				Touches.Clear();
				KeysDown.Clear();
				ClickLabel = null;
			}
			if (pendingScene != null)
			{
				string s = pendingScene;
				pendingScene = null;
				LoadScene(s);
			}
		}

		static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
		internal static string pendingScene;
		static readonly List<GameObject> all = new List<GameObject>();
		static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		// Above zero while a scene is built or a clone made: no Awake then.
		static int hold;

		internal static void Register(GameObject go) { all.Add(go); }

		static bool IsPrefab(GameObject go)
		{
			for (Transform t = go.transform; !(t is null); t = t._parent) if (t.attached.prefab) return true;
			return false;
		}
		static bool Live(GameObject go) => hold == 0 && !go.destroyed && !IsPrefab(go);
		static bool Running(MonoBehaviour mb) => mb._enabled && mb.awoken && mb.attached._active && !mb.destroyed && Live(mb.attached);
		static void Each(string message)
		{
			foreach (MonoBehaviour mb in behaviours.ToArray())
				if (mb.started && Running(mb)) Send(mb, message, null);
		}

		static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

		// A message is found by name on the class or its bases, whatever its access.
		static MethodInfo FindMethod(Type type, string name)
		{
			if (methods.TryGetValue((type, name), out MethodInfo m)) return m;
			for (Type t = type; t != typeof(MonoBehaviour) && m == null; t = t.BaseType)
				m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.FirstOrDefault(mi => mi.Name == name && mi.GetParameters().Length <= 1 && !mi.IsGenericMethodDefinition);
			return methods[(type, name)] = m;
		}

		static void Send(MonoBehaviour mb, string name, object arg)
		{
			MethodInfo m = FindMethod(mb.GetType(), name);
			if (m == null) return;
			try
			{
				m.Invoke(mb, m.GetParameters().Length == 1 ? new[] { arg } : null);
			}
			catch (TargetInvocationException e) { Report(e.InnerException ?? e); }
		}

		internal static void SendTo(GameObject go, string name, object arg, bool enabledOnly = false)
		{
			foreach (Component c in go.components.ToArray())
				if (c is MonoBehaviour mb && mb.awoken && !mb.destroyed && go._active && (mb._enabled || !enabledOnly)) Send(mb, name, arg);
		}

		// What the scripts' messages and coroutines threw: written to standard error and skipped, as Unity does.
		static void Report(Exception e)
		{
			Console.Error.WriteLine(e);
		}

		static void Wake(List<GameObject> gos)
		{
			if (hold > 0) return;
			foreach (GameObject go in gos)
				foreach (Component c in go.components.ToArray())
					if (c is MonoBehaviour mb && !mb.awoken && !mb.destroyed && go._active && !go.destroyed) { mb.awoken = true; Send(mb, "Awake", null); }
			foreach (GameObject go in gos) Enable(go);
		}
		static void Enable(GameObject go)
		{
			foreach (Component c in go.components.ToArray())
				if (c is MonoBehaviour mb && mb.awoken && mb._enabled && !mb.onEnabled && !mb.destroyed && go._active && !go.destroyed)
				{
					mb.onEnabled = true;
					Send(mb, "OnEnable", null);
				}
		}
		static void Disable(MonoBehaviour mb)
		{
			if (!mb.onEnabled) return;
			mb.onEnabled = false;
			Send(mb, "OnDisable", null);
		}

		// Unity 3: only this object. Activation wakes it the first time; deactivation stops its coroutines.
		internal static void SetActive(GameObject go, bool value)
		{
			if (go._active == value) return;
			go._active = value;
			if (!Live(go)) return;
			if (value) Wake(new List<GameObject> { go });
			else
			{
				foreach (Component c in go.components.ToArray()) if (c is MonoBehaviour mb) Disable(mb);
				coroutines.RemoveAll(c => ReferenceEquals(c.owner.attached, go));
			}
		}

		internal static void SetEnabled(Behaviour b, bool value)
		{
			if (b._enabled == value) return;
			b._enabled = value;
			if (!(b is MonoBehaviour mb) || !mb.awoken || !mb.attached._active || !Live(mb.attached)) return;
			if (value) Enable(mb.attached);
			else Disable(mb);
		}

		// What RequireComponent asks for is added first. A second renderer, mesh filter, camera, light,
		// rigidbody, animation or particle system is not added to an object: the one there is returned.
		// Adding a particle system adds its renderer. A behaviour added outside a build to an active
		// object gets Awake and OnEnable at once.
		internal static Component AddComponent(GameObject go, Type type)
		{
			Type kind = typeof(Renderer).IsAssignableFrom(type) ? typeof(Renderer) : type;
			if ((kind == typeof(Renderer) || type == typeof(MeshFilter) || type == typeof(Camera) || type == typeof(Light) || type == typeof(Rigidbody)
				|| type == typeof(Animation) || type == typeof(ParticleSystem) || type == typeof(Transform)) && go.GetComponent(kind) is Component have)
				return have;
			foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
				if (rc.type != type && go.GetComponent(rc.type) == null) AddComponent(go, rc.type);
			Component c = RawAdd(go, type);
			if (c is ParticleSystem && go.renderer == null) RawAdd(go, typeof(ParticleSystemRenderer));
			if (c is MonoBehaviour && go._active && Live(go)) Wake(new List<GameObject> { go });
			return c;
		}
		static Component RawAdd(GameObject go, Type type)
		{
			Component c = (Component)Activator.CreateInstance(type, true);
			c.attached = go;
			go.components.Add(c);
			if (c is MonoBehaviour mb) behaviours.Add(mb);
			return c;
		}

		// At once: OnDisable and OnDestroy go to the behaviours, and the objects become null.
		internal static void Destroy(Object obj)
		{
			if (obj == null) return;
			if (obj is GameObject go)
			{
				go.transform._parent?.children.Remove(go.transform);
				go.transform._parent = null;
				DestroyTree(go);
			}
			else if (obj is Component c && !(c is Transform))
			{
				DestroyComponent(c);
				c.attached.components.Remove(c);
			}
			else if (!(obj is Transform)) obj.destroyed = true;
		}
		static void DestroyTree(GameObject go)
		{
			foreach (Transform t in go.transform.children.ToArray()) DestroyTree(t.gameObject);
			foreach (Component c in go.components.ToArray()) DestroyComponent(c);
			go.destroyed = true;
			all.Remove(go);
		}
		static void DestroyComponent(Component c)
		{
			if (c is MonoBehaviour mb)
			{
				Disable(mb);
				if (mb.awoken) Send(mb, "OnDestroy", null);
				behaviours.Remove(mb);
				coroutines.RemoveAll(k => k.owner == mb);
			}
			c.destroyed = true;
		}

		// Runs to its first yield at once, like Unity's; each yield waits a frame.
		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			if (routine == null) return null;
			if (!owner.attached._active)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
				return null;
			}
			var c = new Coroutine { owner = owner, routine = routine };
			Step(c);
			if (!c.done) coroutines.Add(c);
			return c;
		}
		internal static void StopCoroutines(MonoBehaviour owner)
		{
			foreach (Coroutine c in coroutines) if (c.owner == owner) c.done = true;
			coroutines.RemoveAll(c => c.owner == owner);
		}
		static void Step(Coroutine c)
		{
			c.steppedFrame = FrameCount;
			bool more;
			try { more = c.routine.MoveNext(); }
			catch (Exception e) { Report(e); c.done = true; return; }
			if (!more) c.done = true;
		}
		static void RunCoroutines()
		{
			foreach (Coroutine c in coroutines.ToArray())
				if (!c.done && c.steppedFrame != FrameCount && !c.owner.destroyed && c.owner.attached._active && Live(c.owner.attached))
					Step(c);
			coroutines.RemoveAll(c => c.done);
		}

		// Instantiate: the GameObject (of a component too) with its children and components; fields copied as
		// Unity copies them, with references to parts of the original's subtree pointed at the clone's.
		// The clone is a root at the original's world place, live even when the original
		// is a prefab, and wakes at once when active.
		internal static Object Clone(Object original)
		{
			if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject src = original as GameObject ?? (original as Component)?.gameObject;
			if (src == null)
			{
				Object o = original is Material m ? new Material(m) : original.Copy();
				o.name = original.name + "(Clone)";
				return o;
			}
			var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			var made = new List<GameObject>();
			hold++;
			try
			{
				GameObject root = CloneTree(src, null, map, made);
				foreach (var kv in map)
					if (kv.Key is Component from && !(from is Transform)) CopyFields(from, kv.Value, map, 0);
				root.name = src.name + "(Clone)";
				root.transform.lp = src.transform.position;
				root.transform.lr = src.transform.rotation;
			}
			finally { hold--; }
			Wake(made);
			return map[original];
		}
		static GameObject CloneTree(GameObject src, Transform parent, Dictionary<Object, Object> map, List<GameObject> made)
		{
			var go = new GameObject(src.name) { layer = src.layer, tag = src.tag, _active = src._active };
			made.Add(go);
			Transform t = go.transform, st = src.transform;
			map[src] = go;
			map[st] = t;
			t.lp = st.lp; t.lr = st.lr; t.ls = st.ls;
			if (parent != null) { t._parent = parent; parent.children.Add(t); }
			foreach (Component c in src.components)
				if (!(c is Transform) && !c.destroyed) map[c] = RawAdd(go, c.GetType());
			foreach (Transform ch in st.children) CloneTree(ch.gameObject, t, map, made);
			return go;
		}

		// Public and internal fields (all of the engine's own), not [NonSerialized], readonly or of a type Unity
		// does not serialize (dictionaries, delegates...): those keep the values the clone's constructor gave.
		static void CopyFields(object from, object to, Dictionary<Object, Object> map, int depth)
		{
			for (Type t = from.GetType(); t != typeof(Object) && t != typeof(object); t = t.BaseType)
			{
				bool engine = t.Namespace == "UnityEngine";
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (!f.IsNotSerialized && !f.IsInitOnly && (engine || f.IsPublic || f.IsAssembly || f.IsFamilyOrAssembly)
						&& CloneValue(f.GetValue(from), f.FieldType, map, depth, out object v))
						f.SetValue(to, v);
			}
		}
		static bool Serializable(Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
			if (t.IsArray) return t.GetArrayRank() == 1 && Serializable(t.GetElementType());
			if (t.IsGenericType) return t.GetGenericTypeDefinition() == typeof(List<>) && Serializable(t.GetGenericArguments()[0]);
			if (t.IsValueType) return true;
			return (t.Attributes & TypeAttributes.Serializable) != 0 && !t.IsAbstract && !typeof(Delegate).IsAssignableFrom(t)
				&& !(t.Namespace ?? "").StartsWith("System");
		}
		static bool CloneValue(object v, Type declared, Dictionary<Object, Object> map, int depth, out object result)
		{
			result = v;
			if (depth > 7 || !Serializable(declared)) return false;
			if (v == null || v is string || v.GetType().IsValueType) return true;
			if (v is Object o) { if (map.TryGetValue(o, out Object m)) result = m; return true; }
			if (v is Array a)
			{
				Type et = a.GetType().GetElementType();
				Array copy = Array.CreateInstance(et, a.Length);
				for (int i = 0; i < a.Length; i++) if (CloneValue(a.GetValue(i), et, map, depth + 1, out object e)) copy.SetValue(e, i);
				result = copy;
				return true;
			}
			Type t = v.GetType();
			if (v is IList list && t.IsGenericType)
			{
				Type et = t.GetGenericArguments()[0];
				IList copy = (IList)Activator.CreateInstance(t);
				foreach (object item in list) copy.Add(CloneValue(item, et, map, depth + 1, out object e) ? e : null);
				result = copy;
				return true;
			}
			if (!Serializable(t)) return false;
			object n = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null
				? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
			CopyFields(v, n, map, depth + 1);
			result = n;
			return true;
		}
	}
}
