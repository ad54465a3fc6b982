/*
 * On Start, destroys objects tagged Trees or Mountain on the Default layer that lie along a
 * 12-unit ray toward -Z or within a radius of 1.
 */
using UnityEngine;

public class clearForrestScript : MonoBehaviour {

	const int defLayerMask = 1 << 0;
	void Start () {
		// RaycastAll, unlike Raycast, returns every hit along the ray, so all matching objects in
		// line are removed, not just the nearest.
		Ray ray = new Ray (transform.position + Vector3.up*0.1f, -Vector3.forward);
		RaycastHit[] hits = Physics.RaycastAll (ray, 12f, defLayerMask);
		for (int i = 0; i < hits.Length; i++) {
			if (hits [i].collider.CompareTag ("Trees") || hits [i].collider.CompareTag ("Mountain")) {
				Destroy (hits [i].collider.gameObject);
			}
		}
		Collider[] cols = Physics.OverlapSphere (transform.position, 1f, defLayerMask);
		for (int i = 0; i < cols.Length; i++) {
			if (cols [i].CompareTag ("Trees") || cols [i].CompareTag ("Mountain")) {
				Destroy (cols [i].gameObject);
			}
		}
	}

}
