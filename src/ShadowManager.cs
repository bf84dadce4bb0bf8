/*
 * Drives a shadow camera and publishes its matrix to shaders. Its pre-render and post-render
 * events let subscribers switch to their shadow look only during that camera's render.
 */
using UnityEngine;

public class ShadowManager : MonoBehaviour 
{
	public static event System.Action ShadowModeEvent;
	public static event System.Action NormalModeEvent;
	
	private Camera cam;
	private Matrix4x4 PMat;
	
	private void Awake()
	{
		cam = camera;
		
		// Scales by 0.5 and offsets X and Y by 0.5, so clip-space -1..1 maps to 0..1; for example,
		// a clip X of -1 becomes 0. The matrix is built once, so later projection changes are not
		// picked up.
		PMat = Matrix4x4.TRS(new Vector3(0.5f,0.5f,0f),Quaternion.identity,Vector3.one*0.5f)*cam.projectionMatrix;
	}
	
	private void LateUpdate()
	{

		Shader.SetGlobalMatrix("_shadow",PMat*cam.worldToCameraMatrix);
		// The shadow camera renders only when the global shader LOD is exactly HIGH.
		cam.enabled= Shader.globalMaximumLOD == (int)GFX_LOD.HIGH;
	}
	
	private void OnPreRender()
	{
		if (ShadowModeEvent != null) ShadowModeEvent();
	}
	
	private void OnPostRender()
	{
		if (NormalModeEvent != null) NormalModeEvent();
	}
	
}
