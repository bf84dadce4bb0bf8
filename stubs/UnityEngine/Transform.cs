// Stand-in for the Unity engine (UnityEngine): Transform and its hierarchy
using System.Collections.Generic;

namespace UnityEngine
{
	// World values are the local ones composed up the parent chain.
	public class Transform : Component
	{
		internal Vector3 lp;
		internal Quaternion lr = Quaternion.identity;
		internal Vector3 ls = Vector3.one;
		[System.NonSerialized] internal Transform _parent;
		[System.NonSerialized] internal readonly List<Transform> children = new List<Transform>();

		public Vector3 localPosition { get => lp; set => lp = value; }
		public Quaternion localRotation { get => lr; set => lr = value; }
		public Vector3 localScale { get => ls; set => ls = value; }
		public Vector3 position
		{
			get => _parent is null ? lp : _parent.TransformPoint(lp);
			set => lp = _parent is null ? value : _parent.InverseTransformPoint(value);
		}
		public Quaternion rotation
		{
			get => _parent is null ? lr : _parent.rotation * lr;
			set => lr = _parent is null ? value : Quaternion.Inverse(_parent.rotation) * value;
		}
		/// <summary>
		/// Multiplies scales along the chain component by component, ignoring rotation between
		/// them; Unity derives lossyScale from the world matrix, so the two can differ under
		/// rotated parents with non-uniform scale.
		/// </summary>
		public Vector3 lossyScale => _parent is null ? ls : Vector3.Scale(_parent.lossyScale, ls);

		public Vector3 TransformPoint(Vector3 p)
		{
			Vector3 w = lp + lr * Vector3.Scale(ls, p);
			return _parent is null ? w : _parent.TransformPoint(w);
		}
		public Vector3 InverseTransformPoint(Vector3 p)
		{
			Vector3 q = Quaternion.Inverse(lr) * ((_parent is null ? p : _parent.InverseTransformPoint(p)) - lp);
			return Div(q, ls);
		}
		public Vector3 TransformDirection(Vector3 d) => rotation * d;
		static Vector3 Div(Vector3 a, Vector3 s) => new Vector3(s.x != 0 ? a.x / s.x : 0, s.y != 0 ? a.y / s.y : 0, s.z != 0 ? a.z / s.z : 0);

		// The world position, rotation and scale are kept when the parent changes.
		public Transform parent
		{
			get => _parent;
			set
			{
				if (ReferenceEquals(value, _parent)) return;
				for (Transform t = value; !(t is null); t = t._parent) if (ReferenceEquals(t, this)) return;
				Vector3 wp = position, ws = lossyScale;
				Quaternion wr = rotation;
				_parent?.children.Remove(this);
				_parent = value;
				value?.children.Add(this);
				position = wp;
				rotation = wr;
				ls = value is null ? ws : Div(ws, value.lossyScale);
			}
		}

		// A path of child names separated by '/'.
		public Transform Find(string path)
		{
			Transform t = this;
			foreach (string part in path.Split('/'))
				if (part.Length > 0 && (t = t.children.Find(c => c.gameObject.name == part)) is null) return null;
			return t;
		}

		public void Translate(Vector3 translation, Space relativeTo = Space.Self)
		{
			position += relativeTo == Space.World ? translation : TransformDirection(translation);
		}
		public void Rotate(Vector3 eulerAngles, Space relativeTo = Space.Self)
		{
			Quaternion q = Quaternion.Euler(eulerAngles);
			if (relativeTo == Space.Self) lr = lr * q;
			else rotation = q * rotation;
		}
		public void Rotate(float x, float y, float z, Space relativeTo = Space.Self) { Rotate(new Vector3(x, y, z), relativeTo); }
	}
}
