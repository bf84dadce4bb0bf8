/*
 * Marks this position in the editor with a wire sphere of radius 0.2.
 */
using UnityEngine;

public class SpawnGizmo : MonoBehaviour
{
	private void OnDrawGizmos()
	{
		Gizmos.DrawWireSphere(transform.position,0.2f);
	}
}
