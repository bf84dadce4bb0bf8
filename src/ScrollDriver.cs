/*
 * Stretches a scroll sprite to fill the gap between two trackers every frame, measured against the
 * gap captured at Awake.
 */
using UnityEngine;

using Drakkar;

public class ScrollDriver : MonoBehaviour
{
	public Transform ScrollTracker;
	public Transform TopTracker;
	public Transform BottomTracker;
	public string ScrollSprite;
	
	private Drakkar.Sprite scroll;
	private float maxSize;
	
	private void Awake()
	{
		scroll = GetComponent<DrakkarGUI>().GetSprite(ScrollSprite);
		maxSize = TopTracker.localPosition.y - BottomTracker.localPosition.y;
	}
	
	private void LateUpdate()
	{
		Vector3 pos = ScrollTracker.localPosition;
		pos.y = TopTracker.localPosition.y;
		ScrollTracker.localPosition = pos;
		
		float newDim = TopTracker.localPosition.y - BottomTracker.localPosition.y;
		
		// Example: a starting gap of 4 and a current gap of 2 give a height of 1 and a V scale of
		// 0.5.
		scroll.SetSize(scroll.SizeX,newDim*0.5f);
		scroll.SetUVScale(1f, newDim/maxSize);
	}
}
