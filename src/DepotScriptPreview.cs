/*
 * Each time the preview moves, decides whether it marks a valid spot: it shows the gray model when
 * valid and the red one when not, and sets the inherited available flag to match. A spot is valid
 * only when a revealed city without a truck depot is within its level's station distance and the
 * spot passes the terrain checks.
 */
using UnityEngine;

public class DepotScriptPreview : previewManager {

    public GameObject gray;

    public GameObject red;

    Vector3 position;

    bool locAvailable = false;

    public Transform end1;

    bool notInit = true;

    /// <summary>
    /// Resets the state so the next evaluation applies the visuals whatever the last result was.
    /// </summary>
    private void OnEnable() {
        available = false;
        notInit = true;
    }

    private void Update() {
        if(transform.position != position) {
            position = transform.position;
            bool citiesClose = false;
            // Valid if any revealed city without a truckDepot lies within the stationDistances
            // entry for that city's level.
            for(int i = 0; i < GameManager.instance.cities.Count; i++) {
                if(GameManager.instance.cities[i].revealed && Vector3.Distance(transform.position, GameManager.instance.cities[i].gameObject.transform.position) <= GameManager.instance.stationDistances[GameManager.instance.cities[i].level] && GameManager.instance.cities[i].truckDepot == null) {
                    citiesClose = true;
                    break;
                }
            }

            bool invalidLocation = false;
            if(GameManager.instance.customMap != null && !GameManager.instance.customMap.verifyWater(transform.position)) {
                invalidLocation = true;
            } else {
                // Checks a radius of 0.55 around end1 on layer mask 1, which is Unity's Default
                // layer only; a tree, mountain or town hall there blocks placement.
                Collider[] hitColliders = Physics.OverlapSphere(end1.transform.position, 0.55f, 1);
                for(int i = 0; i < hitColliders.Length; i++) {
                    if(hitColliders[i].CompareTag("Trees")) {
                        invalidLocation = true;
                        break;
                    }
                    if(hitColliders[i].CompareTag("Mountain")) {
                        invalidLocation = true;
                        break;
                    }
                    if(hitColliders[i].CompareTag("TownHall")) {
                        invalidLocation = true;
                        break;
                    }
                }
            }

            // These two branches run only when the result flips or right after enabling, so the
            // models are not toggled on every move.
            if((locAvailable || notInit) && (!citiesClose || invalidLocation)) {
                notInit = false;

                locAvailable = false;
                available = false;
                gray.SetActive(false);
                red.SetActive(true);
            }
            if((!locAvailable || notInit) && citiesClose && !invalidLocation) {
                notInit = false;

                locAvailable = true;
                available = true;
                gray.SetActive(true);
                red.SetActive(false);
            }
        }
    }
}
