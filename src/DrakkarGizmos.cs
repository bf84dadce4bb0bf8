/*
 * Declares a static capsule helper taking two points, radius, color.
 */
using UnityEngine;

public class DrakkarGizmos {
	
	 public static void DrawCapsule( Vector3 point1 , Vector3 point2, float radius, Color col) {
	}	
	
}
