using UnityEngine;

/// <summary>
/// Marks this object's position as a mountain on the minimap once, then removes only this
/// component.
/// </summary>
public class paintMountain : MonoBehaviour {

	// Use this for initialization
	void Start () {
		GameManager.instance.minimap.paintMountain ( transform.position);
		Destroy (this);
	}
}
