/*
 * Shows its renderer only while the saved LOD is at least Lod, or only below that level when
 * reverse is set; the check runs every frame.
 */
using UnityEngine;

public class RenderLOD : MonoBehaviour
{
	public GFX_LOD Lod;
	public bool reverse;
	
	private Renderer _renderer;
	
	private void Awake()
	{
		_renderer = renderer;
	}
	
	private void Update()
	{
		_renderer.enabled = (int)Game.Stats.Lod>=(int)Lod;
		if(reverse) _renderer.enabled = !_renderer.enabled;
	}
}
