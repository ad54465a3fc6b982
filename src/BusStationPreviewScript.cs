/*
 * Checks a bus-station placement preview each time it moves and shows the gray marker for a valid
 * spot or the red one otherwise, setting the inherited available flag to match.
 */
using UnityEngine;

public class BusStationPreviewScript : previewManager {

	public GameObject gray, red;
	/// <summary>
	/// Last checked position, so checks run only after a move.
	/// </summary>
	Vector3 position;
	bool locAvailable;
	public Transform end1;
	/// <summary>
	/// Forces the first check after enabling to set the markers whatever the previous state.
	/// </summary>
	bool notInit = true;

	void OnEnable(){
		available = false;
		notInit = true;
	}

	void Update(){
		if (transform.position != position) {
			position = transform.position;
			bool satisfyRestrictions_1 = false;
			bool satisfyRestrictions_2 = false;

			for(int i = 0; i < GameManager.instance.cities.Count; i++){
				// Valid only within the stationDistances entry for the level of the first revealed
				// city in range, and no nearer than 1.4 to any of that city's stations.
				if(GameManager.instance.cities[i].revealed && Vector3.Distance(transform.position, GameManager.instance.cities[i].gameObject.transform.position) <= GameManager.instance.stationDistances[(int)GameManager.instance.cities [i].level]){
					satisfyRestrictions_1 = true;
					CityScript tmpCT = GameManager.instance.cities [i];
					for(int j = 0; j < tmpCT.allStations.Count; j++){
						if(Vector3.Distance(transform.position, tmpCT.allStations[j].transform.position) <= 1.4f){
							satisfyRestrictions_1 = false;
							break;
						}
					}

					break;
				}
			}
			// Blocked where the custom map's verifyWater returns false; otherwise a 0.55 sphere at
			// end1 on the Default layer (mask 1) blocks on Trees, Mountain or TownHall.
			if (GameManager.instance.customMap != null && !GameManager.instance.customMap.verifyWater(transform.position)) {
				satisfyRestrictions_2 = true;
			}else{
				Collider[] colls = Physics.OverlapSphere(end1.transform.position, 0.55f, 1);
				for (int i =0; i < colls.Length; i++) {
					if(colls[i].CompareTag("Trees")){
						satisfyRestrictions_2 = true;
						break;
					}else if(colls[i].CompareTag("Mountain")){
						satisfyRestrictions_2 = true;
						break;
					}else if(colls[i].CompareTag("TownHall")){
						satisfyRestrictions_2 = true;
						break;
					}
				}
			}
			// Markers change only on a transition between valid and invalid, or on the first
			// check.
			if (locAvailable || notInit) {
				if (!satisfyRestrictions_1 || satisfyRestrictions_2) {
					notInit = false;
					locAvailable = false;
					available = false;
					gray.SetActive (false);
					red.SetActive (true);
					return;
				}
			}
			if (!locAvailable || notInit) {
				if (satisfyRestrictions_1 && !satisfyRestrictions_2) {
					notInit = false;
					locAvailable = true;
					available = true;
					gray.SetActive (true);
					red.SetActive (false);
					return;
				}
			}	
		}
	}
}
