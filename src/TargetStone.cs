using UnityEngine;
using Drakkar;

/// <summary>
/// Lights its SelectionMark while a piece of the same Type, not Fuzzy, sits within two units above
/// this spot.
/// </summary>
public class TargetStone : MonoBehaviour
{
	
	public Piece.Type Type;
	public bool IsStone=true;
	public GameObject SelectionMark;
	
	Transform _transform;
	
	
	//Controllo di collisione con le pedine
	//=================================
	RaycastHit hit;
	Piece piece;
	
	void Awake()
	{
		_transform= transform;
		_skin= GetComponent<Skin_Manager>();	
		ShadowManager.ShadowModeEvent += ShadowMode;
		ShadowManager.NormalModeEvent += NormalMode;
		// Starts with the mark hidden so no spot shows lit before its first check.
		Unsharpen();
		mainCam= Camera.mainCamera;
	}
	
	void OnDestroy()
	{
		ShadowManager.ShadowModeEvent -= ShadowMode;
		ShadowManager.NormalModeEvent -= NormalMode;
	}
	
	Vector3 rpos;
	Camera mainCam;
	void Update()
	{
		if(!Tree_SC.instance)
			return;
		
		if(!mainCam)
			return;
		
		if(!mainCam.enabled)
			return;

		// Only the camera's rotation is applied (the position goes in with w 0): with the tree at the
		// origin, z above -0.2 means the spot is on the camera's side of the trunk.
		rpos = mainCam.worldToCameraMatrix * _transform.position;
		
		if(IsStone && rpos.z > -0.2f)
		{
			//Disegno la linea del cast
			Debug.DrawLine(_transform.position, _transform.position + Vector3.up * 2);
			
			//Colpisce una pedina??
			if(Physics.SphereCast(this._transform.position, 0.2f, Vector3.up, out hit, 2, 1<<11))
			{				
				piece = hit.transform.GetComponent<Piece>();
				
				// Assumes every collider on layer 11 carries a Piece; one without it makes piece
				// null here.
				if(piece.type == Type && !piece.Fuzzy)
					Sharpen();
				else
					Unsharpen();
			}
			else
				Unsharpen();
		}
		
		
	}
	
	private void Sharpen()
	{
		SelectionMark.active=true;
	}
	
	private void Unsharpen()
	{
		SelectionMark.active=false;
	}
	
	
	Skin_Manager _skin;
	/// <summary>
	/// Skin 0 is the shadow look; does nothing when no Skin_Manager is attached.
	/// </summary>
	internal void ShadowMode()
	{
		if(_skin)
			_skin.SetSkin(0);
	}
	
	internal void NormalMode()
	{
		if(_skin)
			_skin.Reset();
	}
	

}
