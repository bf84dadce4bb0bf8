/*
 * Through ShadowManager's events, switches a particle system's shared material to ShadowMaterial
 * while the shadow camera renders and back afterwards. It stays subscribed for the object's whole
 * lifetime.
 */
using UnityEngine;

public class ShadowDebris : MonoBehaviour
{
	public Material NormalMaterial;
	public Material ShadowMaterial;
	
	private Renderer _rend;
	
	private void Awake()
	{
		_rend = particleSystem.renderer;
		
		ShadowManager.ShadowModeEvent += ShadowMode;
		ShadowManager.NormalModeEvent += NormalMode;
	}
	
	private void OnDestroy()
	{
		ShadowManager.ShadowModeEvent -= ShadowMode;
		ShadowManager.NormalModeEvent -= NormalMode;
	}
	
	internal void ShadowMode()
	{
		_rend.sharedMaterial = ShadowMaterial;
	}
	
	internal void NormalMode()
	{
		_rend.sharedMaterial = NormalMaterial;
	}
	
}
