/*
 * Tracks a factory's level from 0 to 3, along with the production rate and next-level XP threshold
 * for that level, both looked up in GameManager tables. levelUp advances one level, reveals that
 * level's building and raises it from below ground over time. loadAtLevel jumps straight to a
 * saved level with every building up to it already in place. Mouse handlers show the city
 * warehouse panel while the factory is hovered and pin the panel on click.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Factory : MonoBehaviour
{
    public float CurrentProduction ;
    public int XP;
    public int lvl;
    public float nextLvlUpXP;
    public GameObject[] buildings;
    public CityScript city;

    void Start() {
        CurrentProduction = GameManager.FacProduction[0];
    }

    /// <summary>
    /// Stops at level 3, so buildings, FacProduction and Fac1LvlUP all need index 3. lvl is
    /// incremented first, so going from 1 to 2 reads both tables at 2 and shows buildings[2].
    /// </summary>
    public void levelUp() {
        if (lvl == 3)
        {
            return;
        }
        lvl++;
        CurrentProduction = GameManager.FacProduction[lvl];
        nextLvlUpXP = GameManager.instance.Fac1LvlUP[lvl];
        buildings[lvl].SetActive(true);
        BuildIt();
    }

    public void BuildIt() {
        StartCoroutine(build(lvl));
    }

    /// <summary>
    /// Moves the building up 0.05 units per second, frame by frame, until its local height reaches
    /// 0, then sets its world height to exactly 0 to remove any overshoot.
    /// </summary>
    IEnumerator build(int i) {
        while (buildings[i].transform.localPosition.y < 0)
        {
            buildings[i].transform.position+=new Vector3(0,Time.deltaTime*0.05f,0);
            yield return null;
        }
        buildings[i].transform.position = new Vector3(buildings[i].transform.position.x, 0, buildings[i].transform.position.z);
    }

    /// <summary>
    /// Each case places buildings 0 through lvlIn at height 0 and activates 1 through lvlIn; no
    /// rise animation plays.
    /// </summary>
    public void loadAtLevel(int lvlIn) {
        lvl = lvlIn;
        switch (lvl) {
            case 0:
                buildings[0].transform.position = new Vector3(buildings[0].transform.position.x, 0, buildings[0].transform.position.z);
                break;
            case 1:
                buildings[0].transform.position = new Vector3(buildings[0].transform.position.x, 0, buildings[0].transform.position.z);
                buildings[1].transform.position = new Vector3(buildings[1].transform.position.x, 0, buildings[1].transform.position.z);
                buildings[1].SetActive(true);
                break;
            case 2:
                buildings[0].transform.position = new Vector3(buildings[0].transform.position.x, 0, buildings[0].transform.position.z);
                buildings[1].transform.position = new Vector3(buildings[1].transform.position.x, 0, buildings[1].transform.position.z);
                buildings[1].SetActive(true);
                buildings[2].transform.position = new Vector3(buildings[2].transform.position.x, 0, buildings[2].transform.position.z);
                buildings[2].SetActive(true);
                break;
            case 3:
                buildings[0].transform.position = new Vector3(buildings[0].transform.position.x, 0, buildings[0].transform.position.z);
                buildings[1].transform.position = new Vector3(buildings[1].transform.position.x, 0, buildings[1].transform.position.z);
                buildings[1].SetActive(true);
                buildings[2].transform.position = new Vector3(buildings[2].transform.position.x, 0, buildings[2].transform.position.z);
                buildings[2].SetActive(true);
                buildings[3].transform.position = new Vector3(buildings[3].transform.position.x, 0, buildings[3].transform.position.z);
                buildings[3].SetActive(true);
                break;
        }
        CurrentProduction = GameManager.FacProduction[lvl];
        nextLvlUpXP = GameManager.instance.Fac1LvlUP[lvl];
    }

    private void OnMouseEnter() {
        GUI_Tycoon.instance.warehouseCanvas.factory = true;
        GUI_Tycoon.instance.activateWarehouseCanvas(city.cityWareHouse);
        GUI_Tycoon.instance.warehouseCanvas.activeTransform = transform;
    }

    private void OnMouseExit() {
        // A panel pinned by a click stays open after the pointer leaves.
        if(!GUI_Tycoon.instance.warehouseCanvas.hardActive) {
            GUI_Tycoon.instance.warehouseCanvas.deactivate();
        }
        GUI_Tycoon.instance.tooltipGO.SetActive(false);
        GUI_Tycoon.instance.warehouseCanvas.factory = false;
    }

    private void OnMouseOver() {
        // Clicking while the panel is shown pins it through hardActive.
        if(Input.GetMouseButtonDown(0) && GUI_Tycoon.instance.warehouseCanvas.activated) {
            GUI_Tycoon.instance.warehouseCanvas.hardActive = true;
        }
    }
}
