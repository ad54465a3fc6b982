/*
 * Whenever the preview moves or rotates, checks whether a station can be placed here and shows the
 * result through the gray and red objects and the inherited available flag. A valid spot needs a
 * revealed city with no airport (or no airship depot when airships is set) inside a distance band.
 * It also needs both ends and every extra test point to pass customMap.verifyWater, and no Trees,
 * Mountain or TownHall collider near either end.
 */
using UnityEngine;

public class PlaneStation : previewManager {
	public float range = 0.85f;
	public GameObject gray;
	public GameObject red;
	Vector3 position;
	bool locAvailable;
	/// <summary>
	/// Static, so it is shared by all instances; it holds the first qualifying city and keeps its
	/// old value when none qualifies.
	/// </summary>
	public static CityScript lastCity;
	public Transform end1;
	public Transform end2;
	Vector3 lastRotation;
	/// <summary>
	/// Makes the next check apply the indicator even when locAvailable is unchanged.
	/// </summary>
	bool notInit = true;
	public bool airships;
	public Transform[] otherTests;

	private void OnEnable () {
		available = false;
		notInit = true;
	}

	bool otherTest () {
		for (int i = 0; i < otherTests.Length; i++) {
			if (!GameManager.instance.customMap.verifyWater(otherTests[i].position)) {
				return true;
			}
		}
		return false;
	}

	void Update () {
		// All checks are skipped until position or rotation differs from the values cached at the
		// last check.
		if (transform.position != position || transform.eulerAngles != lastRotation) {
			position = transform.position;
			lastRotation = transform.eulerAngles;
			bool cityNear = false;
			for (int i = 0; i < GameManager.instance.cities.Count; i++) {
				if (GameManager.instance.cities[i].revealed) {
					if (airships ? (GameManager.instance.cities[i].airshipDepot == null) : (GameManager.instance.cities[i].airport == null)) {
						float distance = Vector3.Distance(transform.position, GameManager.instance.cities[i].gameObject.transform.position);
						// The lower bound is excluded: with stationDistances[2] = 1 and [4] = 3, a
						// distance of 3 qualifies but exactly 1 does not.
						if (distance <= GameManager.instance.stationDistances[4] && distance > GameManager.instance.stationDistances[2]) {
							cityNear = true;
							lastCity = GameManager.instance.cities[i];
							break;
						}
					}
				}
			}
			bool locBlock = false;
			if (GameManager.instance.customMap != null) {
				if (!GameManager.instance.customMap.verifyWater(end1.position) || !GameManager.instance.customMap.verifyWater(end2.position) || otherTest()) {
					locBlock = true;
				}
			}
			Collider[] cols;
			if (!locBlock) {
				// Mask 1 limits the sphere test to layer 0.
				cols = Physics.OverlapSphere(end1.transform.position, range, 1);
				for (int i = 0; i < cols.Length; i++) {
					if (cols[i].CompareTag("Trees")) {
						locBlock = true;
						break;
					} else if (cols[i].CompareTag("Mountain")) {
						locBlock = true;
						break;
					} else if (cols[i].CompareTag("TownHall")) {
						locBlock = true;
						break;
					}
				}
			}

			if (!locBlock) {
				cols = Physics.OverlapSphere(end2.transform.position, range, 1);
				for (int i = 0; i < cols.Length; i++) {
					if (cols[i].CompareTag("Trees")) {
						locBlock = true;
						break;
					} else if (cols[i].CompareTag("Mountain")) {
						locBlock = true;
						break;
					} else if (cols[i].CompareTag("TownHall")) {
						locBlock = true;
						break;
					}
				}
			}

			// The objects are only switched on a change of state or on the first check.
			if (locAvailable || notInit) {
				if (!cityNear || locBlock) {
					notInit = false;
					locAvailable = false;
					available = false;
					gray.SetActive(false);
					red.SetActive(true);
					return;
				}
			}

			if (!locAvailable || notInit) {
				if (cityNear && !locBlock) {
					notInit = false;
					locAvailable = true;
					available = true;
					gray.SetActive(true);
					red.SetActive(false);
				}
			}
		}
	}
}
