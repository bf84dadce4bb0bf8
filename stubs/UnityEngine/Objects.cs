// Stand-in for the Unity engine (UnityEngine): Object, GameObject, Component, MonoBehaviour and coroutines
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Object
	{
		static int lastId;
		[NonSerialized] internal int id = ++lastId;
		[NonSerialized] internal bool destroyed;
		[NonSerialized] string _name = "";
		public virtual string name { get => _name; set => _name = value; }

		internal Object Copy()
		{
			Object o = (Object)MemberwiseClone();
			o.id = ++lastId;
			return o;
		}

		// A destroyed object equals null and is false, as in Unity.
		static bool Gone(Object o) => ReferenceEquals(o, null) || o.destroyed;
		public static bool operator ==(Object a, Object b) => Gone(a) || Gone(b) ? Gone(a) && Gone(b) : ReferenceEquals(a, b);
		public static bool operator !=(Object a, Object b) => !(a == b);
		public static implicit operator bool(Object o) => !Gone(o);
		public override bool Equals(object o) => o is Object u ? this == u : o == null && destroyed;
		public override int GetHashCode() => id;

		public static Object Instantiate(Object original) => Engine.Clone(original);
		public static void Destroy(Object obj) { Engine.Destroy(obj); }
	}

	public sealed class GameObject : Object
	{
		[NonSerialized] internal readonly List<Component> components = new List<Component>();
		[NonSerialized] internal bool _active = true, prefab;
		[NonSerialized] readonly Transform _transform;
		public int layer;
		/// <summary>
		/// Any string is accepted here; Unity rejects a tag that is not defined in the project's
		/// tag list.
		/// </summary>
		public string tag = "Untagged";

		public GameObject(string name)
		{
			this.name = name;
			_transform = new Transform { attached = this };
			components.Add(_transform);
			Engine.Register(this);
		}

		public Transform transform => _transform;
		// Unity 3: switches only this object.
		public bool active { get => _active; set => Engine.SetActive(this, value); }
		public void SetActiveRecursively(bool state)
		{
			active = state;
			foreach (Transform c in _transform.children.ToArray()) c.gameObject.SetActiveRecursively(state);
		}

		public T AddComponent<T>() where T : Component => (T)Engine.AddComponent(this, typeof(T));
		public Component GetComponent(Type type) => components.Find(c => type.IsInstanceOfType(c) && !c.destroyed);
		public T GetComponent<T>() where T : class => GetComponent(typeof(T)) as T;

		public Renderer renderer => GetComponent<Renderer>();
		public Camera camera => GetComponent<Camera>();
		public AudioSource audio => GetComponent<AudioSource>();
		public ParticleSystem particleSystem => GetComponent<ParticleSystem>();
		public Rigidbody rigidbody => GetComponent<Rigidbody>();
	}

	public class Component : Object
	{
		[NonSerialized] internal GameObject attached;
		public GameObject gameObject => attached;
		public Transform transform => attached?.transform;
		public override string name { get => attached != null ? attached.name : ""; set { if (attached != null) attached.name = value; } }

		public Renderer renderer => attached.renderer;
		public Camera camera => attached.camera;
		public AudioSource audio => attached.audio;
		public ParticleSystem particleSystem => attached.particleSystem;
		public Rigidbody rigidbody => attached.rigidbody;

		public T GetComponent<T>() where T : class => attached.GetComponent<T>();
	}

	public class Behaviour : Component
	{
		internal bool _enabled = true;
		public bool enabled { get => _enabled; set => Engine.SetEnabled(this, value); }
	}

	public class MonoBehaviour : Behaviour
	{
		[NonSerialized] internal bool awoken, started, onEnabled;

		public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);
		public void StopAllCoroutines() { Engine.StopCoroutines(this); }
	}

	public sealed class Coroutine
	{
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal int steppedFrame;
		internal bool done;
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
	public sealed class RequireComponent : Attribute
	{
		public readonly Type type;
		/// <summary>
		/// Takes one type only; Unity's attribute also has constructors taking two or three types.
		/// </summary>
		public RequireComponent(Type requiredComponent) { type = requiredComponent; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class AddComponentMenu : Attribute
	{
		/// <summary>
		/// The menu name is ignored here; in Unity it only places the script in the editor's Add
		/// Component menu.
		/// </summary>
		public AddComponentMenu(string menuName) { }
	}
}
