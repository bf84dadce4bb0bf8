// Replacement for the studio's framework (Drakkar): pools of prefab clones, spawned by name.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Drakkar
{
	public class D_MainSpawner : MonoBehaviour
	{
		[Serializable]
		public class Pool
		{
			public string name;
			public GameObject prefab;
			/// <summary>The most clones the pool holds.</summary>
			public int size;
			/// <summary>Seconds after a spawn when the clone is deactivated; 0 = never.</summary>
			public float lifetime;

			[NonSerialized] internal List<GameObject> clones = new List<GameObject>();
			[NonSerialized] internal Dictionary<GameObject, float> left = new Dictionary<GameObject, float>();
		}

		public static D_MainSpawner instance;

		public List<Pool> Pools = new List<Pool>();

		/// <summary>The transform of the clone spawned last.</summary>
		[NonSerialized] public Transform tr;

		readonly Dictionary<string, Pool> byName = new Dictionary<string, Pool>();

		void Awake()
		{
			instance = this;
			byName.Clear();
			foreach (Pool p in Pools)
				if (p != null && p.name != null)
					byName[p.name] = p;
		}

		/// <summary>
		/// Takes a free clone of that pool (made as needed up to its size), puts it at at's position and rotation
		/// with no parent and activates it. Null for an unknown name or a pool with no free clone.
		/// </summary>
		public static GameObject spawn(string name, Transform at = null)
		{
			if (!instance || name == null)
				return null;
			Pool p;
			if (!instance.byName.TryGetValue(name, out p))
				return null;
			p.clones.RemoveAll(c => !c);
			GameObject go = p.clones.Find(c => !c.active);
			if (!go)
			{
				if (p.clones.Count >= p.size || !p.prefab)
					return null;
				go = (GameObject)Instantiate(p.prefab);
				p.clones.Add(go);
			}
			Transform t = go.transform;
			t.parent = null;
			if (at)
			{
				t.position = at.position;
				t.rotation = at.rotation;
			}
			go.SetActiveRecursively(true);
			if (p.lifetime > 0f)
				p.left[go] = p.lifetime;
			instance.tr = t;
			return go;
		}

		/// <summary>Deactivates every clone of every pool.</summary>
		public static void reset()
		{
			if (!instance)
				return;
			foreach (Pool p in instance.Pools)
			{
				foreach (GameObject go in p.clones)
					if (go)
						go.SetActiveRecursively(false);
				p.left.Clear();
			}
		}

		void Update()
		{
			float dt = Time.deltaTime;
			foreach (Pool p in Pools)
			{
				if (p.left.Count == 0)
					continue;
				foreach (GameObject go in new List<GameObject>(p.left.Keys))
				{
					float l = p.left[go] - dt;
					if (!go || !go.active)
						p.left.Remove(go);
					else if (l <= 0f)
					{
						p.left.Remove(go);
						go.SetActiveRecursively(false);
					}
					else
						p.left[go] = l;
				}
			}
		}
	}
}
