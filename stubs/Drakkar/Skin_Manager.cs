// Replacement for the studio's framework (Drakkar): material skins swapped on a renderer.
using UnityEngine;

namespace Drakkar
{
	public class Skin_Manager : MonoBehaviour
	{
		public Material[] Skins = new Material[0];

		Renderer rend;
		Material original;
		bool captured;

		void Awake()
		{
			Capture();
		}

		void Capture()
		{
			if (captured)
				return;
			captured = true;
			rend = GetComponent<Renderer>();
			if (rend)
				original = rend.sharedMaterial;
		}

		/// <summary>Puts skin i on the renderer.</summary>
		public void SetSkin(int i)
		{
			Capture();
			if (rend && Skins != null && i >= 0 && i < Skins.Length)
				rend.sharedMaterial = Skins[i];
		}

		/// <summary>Puts back the material the renderer had at Awake.</summary>
		public void Reset()
		{
			Capture();
			if (rend)
				rend.sharedMaterial = original;
		}
	}
}
