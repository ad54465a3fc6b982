/*
 * Writes whether this renderer is seen by any camera into the plane's visible slot at order, and
 * asks the plane to recheck once it becomes visible.
 */
using UnityEngine;

public class VisibilityScript : MonoBehaviour {
	public AirPlane plane;
	public int order;
	
	void OnBecameInvisible() {
		plane.visible[order] = false;
	}
	
	void OnBecameVisible() {
		plane.visible[order] = true;
		plane.checkVisibility();
	}
}
