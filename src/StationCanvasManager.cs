/*
 * Drives a station's panel. activateIt fills the panel from activeStation. Button listeners
 * registered in Start call that station to add locomotives, add wagons, level up or remove it,
 * then re-sync the view through updateTrainChanges. Adding a locomotive takes two steps: a lane's
 * add button stores laneSelection and swaps in the locomotive choices, and the chosen type button
 * reads that lane back. activeStation must be set before activateIt or any click. activated,
 * hardActive and lastStation together let a repeated activateIt skip the refresh, and deactivate
 * clears them.
 */
using UnityEngine;
using UnityEngine.UI;

public class StationCanvasManager : MonoBehaviour
{
    public Station activeStation;
    public Button recycle;
    public Button recycleConfirm;
    public Button recycleBack;

    public GameObject recycleBus;

    public Image background;
    public Text nameText;
    public Text totalPassangers;

    public Button[] addVehicleButton;
    public GameObject buttonsParents;
    public GameObject mainButtonsParents;
    public GameObject[] lanes;
    public GameObject[] vagonsButtons;

    public GameObject addTraintext;

    public Button addVehicleA;
    public Button addVehicleB;
    public Button addVehicleC;
    public Button addVehicleS;
    public Button addVehicleCancel;

    public Button addVagoonPeople_1;
    public Button addVagoonResources_1;
    public Button addVagoonPeople_2;
    public Button addVagoonResources_2;
    public Button addVagoonPeople_3;
    public Button addVagoonResources_3;
    public Button addVagoonPeople_4;
    public Button addVagoonResources_4;

    public GameObject[] displayTrains;
    public Button[] displayTrains_Loco;
    public Image[] displayTrains_VagonA;
    public Image[] displayTrains_VagonB;
    public Text[] displayText_VagonA;
    public Text[] displayText_VagonB;


    public Image[] supportedColors;
    public Text[] supportedColorsCount;
    public Image singlePixel;

    public Text priceToLevelUp1;
    public Text priceToLevelUp2;
    public Text SpecialLocomotiveCount;

    /// <summary>
    /// When this and activated are both true, activateIt does nothing for the same station;
    /// deactivate resets it to false.
    /// </summary>
    public bool hardActive = false;

    public bool activated = false;
    public Button close;
    public Button upgrade;

    public bool visible = false;

    /// <summary>
    /// Lane picked by the last clicked add-vehicle button, 0 to 3; the A, B, C and S buttons add
    /// their locomotive to this lane.
    /// </summary>
    private int laneSelection;

    /// <summary>
    /// Upgrade clicks are ignored until Time.realtimeSinceStartup passes this value.
    /// </summary>
    public float hardTime;

    /// <summary>
    /// Station shown by the last full activateIt, compared with activeStation to decide whether a
    /// refresh is needed.
    /// </summary>
    public Station lastStation;

    void Start()
    {
        // Each of the four lane add buttons hides the main buttons, shows the locomotive choices
        // and records its lane; the four listeners differ only in the lane number.
        addVehicleButton[0].onClick.AddListener(() =>
        {
            mainButtonsParents.SetActive(false);
            buttonsParents.SetActive(true);
            laneSelection = 0;
            addTraintext.SetActive(true);
            nameText.gameObject.SetActive(false);
            GUI_Tycoon.instance.tooltipGO.SetActive(false);
        });

        addVehicleButton[1].onClick.AddListener(() =>
        {
            mainButtonsParents.SetActive(false);
            buttonsParents.SetActive(true);
            laneSelection = 1;
            addTraintext.SetActive(true);
            nameText.gameObject.SetActive(false);
            GUI_Tycoon.instance.tooltipGO.SetActive(false);
        });


        // Removes the station first, then restores the main view so the panel opens in its default
        // state next time, and closes it.
        recycleConfirm.onClick.AddListener(() =>
        {
            activeStation.RemoveStation();
            recycleBus.SetActive(false);
            mainButtonsParents.SetActive(true);
            GUI_Tycoon.instance.tooltipGO.SetActive(false);
            nameText.gameObject.SetActive(true);
            deactivate();
        });

        upgrade.onClick.AddListener(() =>
        {
            // Both checks must pass before levelUp is tried, so at level 3 a click does nothing.
            if(hardTime < Time.realtimeSinceStartup && activeStation.level < 3)
                if (activeStation.levelUp())
                {
                    // Reads activeStation.lanes after levelUp, so any lane now counted also gets
                    // its train display.
                    updateTrainChanges();
                    priceToLevelUp1.gameObject.SetActive(false);
                    priceToLevelUp2.gameObject.SetActive(true);
                    // Shows lanes below the station's lane count and hides the rest. For each
                    // shown lane it offers the add-vehicle button when the lane has no train, or
                    // the wagon buttons when it does; the arrays need four entries.
                    for (int i = 0; i < 4; i++)
                    {
                        if (i < activeStation.lanes)
                        {
                            lanes[i].SetActive(true);
                            if (activeStation.getTrainAtLane(i) == null)
                            {
                                vagonsButtons[i].SetActive(false);
                                addVehicleButton[i].gameObject.SetActive(true);
                            }
                            else
                            {
                                addVehicleButton[i].gameObject.SetActive(false);
                                vagonsButtons[i].SetActive(true);
                            }
                        }
                        else
                        {
                            lanes[i].SetActive(false);
                        }
                    }
                    if (activeStation.level == 3)
                    {
                        upgrade.gameObject.SetActive(false);
                    }
                }
        });

        addVehicleButton[2].onClick.AddListener(() =>
        {
            mainButtonsParents.SetActive(false);
            buttonsParents.SetActive(true);
            laneSelection = 2;
            addTraintext.SetActive(true);
            nameText.gameObject.SetActive(false);
            GUI_Tycoon.instance.tooltipGO.SetActive(false);
        });

        // Opens the removal confirmation and clears GUI_Tycoon.openedCitySelection; recycleBack
        // closes it again without removing anything.
        recycle.onClick.AddListener(() =>
        {
            recycleBus.SetActive(true);
            mainButtonsParents.SetActive(false);
            GUI_Tycoon.instance.tooltipGO.SetActive(false);
            GUI_Tycoon.openedCitySelection = false;
            nameText.gameObject.SetActive(false);
        });

        recycleBack.onClick.AddListener(() =>
        {
            recycleBus.SetActive(false);
            mainButtonsParents.SetActive(true);
            GUI_Tycoon.instance.tooltipGO.SetActive(false);
            nameText.gameObject.SetActive(true);
        });

        addVehicleButton[3].onClick.AddListener(() =>
        {
            mainButtonsParents.SetActive(false);
            buttonsParents.SetActive(true);
            laneSelection = 3;
            addTraintext.SetActive(true);
            nameText.gameObject.SetActive(false);
            GUI_Tycoon.instance.tooltipGO.SetActive(false);
        });

        addVehicleCancel.onClick.AddListener(() =>
        {
            returnBack();
            GUI_Tycoon.instance.tooltipGO.SetActive(false);
        });

        addVehicleA.onClick.AddListener(() =>
        {
            // A, B and C pass prefab indices 1, 2 and 3 and check locoCost 0, 1 and 2. If money is
            // short or the lane has no room, nothing happens and the choice view stays open.
            if (GameManager.money >= GameManager.instance.locoCost[0] && activeStation.hasFreeSpaceForVehicle(laneSelection))
            {
                activeStation.addVehicle(1, laneSelection);
                returnBack();
                updateTrainChanges();
                GUI_Tycoon.instance.tooltipGO.SetActive(false);
            }
        });

        addVehicleB.onClick.AddListener(() =>
        {
            if (GameManager.money >= GameManager.instance.locoCost[1] && activeStation.hasFreeSpaceForVehicle(laneSelection))
            {
                activeStation.addVehicle(2, laneSelection);
                returnBack();
                updateTrainChanges();
                GUI_Tycoon.instance.tooltipGO.SetActive(false);
            }
        });

        addVehicleC.onClick.AddListener(() =>
        {
            if (GameManager.money >= GameManager.instance.locoCost[2] && activeStation.hasFreeSpaceForVehicle(laneSelection))
            {
                activeStation.addVehicle(3, laneSelection);
                returnBack();
                updateTrainChanges();
                GUI_Tycoon.instance.tooltipGO.SetActive(false);
            }
        });

        for (int i = 0; i < displayTrains_Loco.Length; i++)
        {
            // Copies the loop index so each listener keeps its own lane. A C# for loop shares one
            // variable across iterations, so every lambda would otherwise see the final value.
            int tmp = i;
            displayTrains_Loco[tmp].onClick.AddListener(() =>
            {
                // Closes this panel before opening the train panel for that lane's train, and sets
                // the train panel's hardActive flag.
                deactivate();
                GUI_Tycoon.instance.lastCenter = GUI_Tycoon.defaultPos;
                GUI_Tycoon.instance.activateTrainCanvas(activeStation.getTrainAtLane(tmp));
                GUI_Tycoon.instance.trainCanvas.hardActive = true;
            });
        }

        addVehicleS.onClick.AddListener(() =>
        {
            // Prefab index 4 checks locoCost 3 and also needs SuperMachinesLeft above zero. The
            // count label is rewritten after adding.
            if (GameManager.money >= GameManager.instance.locoCost[3] && GameManager.instance.SuperMachinesLeft > 0 && activeStation.hasFreeSpaceForVehicle(laneSelection))
            {
                activeStation.addVehicle(4, laneSelection);
                returnBack();
                updateTrainChanges();
                SpecialLocomotiveCount.text = GameManager.instance.SuperMachinesLeft + "x";
                GUI_Tycoon.instance.tooltipGO.SetActive(false);
            }
        });

        // Wagon buttons come in pairs for lanes 0 to 3: People passes false and Resources passes
        // true. The view is then re-synced, which hides a lane's wagon buttons once its train is
        // full.
        addVagoonPeople_1.onClick.AddListener(() =>
        {
            activeStation.addVagoon(0, false);
            updateTrainChanges();
        });
        addVagoonResources_1.onClick.AddListener(() =>
        {
            activeStation.addVagoon(0, true);
            updateTrainChanges();
        });
        addVagoonPeople_2.onClick.AddListener(() =>
        {
            activeStation.addVagoon(1, false);
            updateTrainChanges();
        });
        addVagoonResources_2.onClick.AddListener(() =>
        {
            activeStation.addVagoon(1, true);
            updateTrainChanges();
        });
        addVagoonPeople_3.onClick.AddListener(() =>
        {
            activeStation.addVagoon(2, false);
            updateTrainChanges();
        });
        addVagoonResources_3.onClick.AddListener(() =>
        {
            activeStation.addVagoon(2, true);
            updateTrainChanges();
        });
        addVagoonPeople_4.onClick.AddListener(() =>
        {
            activeStation.addVagoon(3, false);
            updateTrainChanges();
        });
        addVagoonResources_4.onClick.AddListener(() =>
        {
            activeStation.addVagoon(3, true);
            updateTrainChanges();
        });
        close.onClick.AddListener(() =>
        {
            deactivate();
        });
    }

    /// <summary>
    /// Undoes the locomotive-choice view set up by the lane add buttons; called after a successful
    /// add and by cancel.
    /// </summary>
    private void returnBack()
    {
        mainButtonsParents.SetActive(true);
        buttonsParents.SetActive(false);
        addTraintext.SetActive(false);
        nameText.gameObject.SetActive(true);
    }

    /// <summary>
    /// Refreshes every lane below activeStation.lanes from the train on it. Lanes at or above that
    /// count are left alone; activateIt and the upgrade handler hide those separately.
    /// </summary>
    public void updateTrainChanges()
    {
        for (int i = 0; i < activeStation.lanes; i++)
        {
            TrainScript t = activeStation.getTrainAtLane(i);
            if (t == null)
            {
                vagonsButtons[i].SetActive(false);
                addVehicleButton[i].gameObject.SetActive(true);
                displayTrains[i].SetActive(false);
            }
            else
            {
                addVehicleButton[i].gameObject.SetActive(false);
                // The train counts as full at vagoonCapacity + 1 entries, and the first entry is
                // skipped in the tallies below. For example, capacity 3 with 4 entries hides the
                // wagon buttons.
                if (t.vagons.Count == t.vagoonCapacity + 1)
                {
                    vagonsButtons[i].SetActive(false);
                    GUI_Tycoon.instance.tooltipGO.SetActive(false);
                }
                else
                {
                    vagonsButtons[i].SetActive(true);
                }
                displayTrains[i].SetActive(true);
                displayTrains_Loco[i].image.sprite = t.lokoSprite;

                if (t.vagons.Count > 1)
                {
                    int resourcesCount = 0;
                    int peopleCount = 0;
                    for (int j = 1; j < t.vagons.Count; j++)
                    {
                        if (t.vagons[j].type == GameManager.Resource.passanger)
                        {
                            peopleCount++;
                        }
                        else
                        {
                            resourcesCount++;
                        }
                    }

                    // Slot A gets the larger group, and people win ties. For example, 2 passenger
                    // and 3 other wagons put 3 with the resources sprite in A and 2 with the human
                    // sprite in B. Any non-passenger type counts as resources.
                    if (peopleCount > 0 && resourcesCount > 0)
                    {
                        if (peopleCount >= resourcesCount)
                        {
                            displayText_VagonA[i].text = peopleCount.ToString();
                            displayText_VagonB[i].text = resourcesCount.ToString();
                            displayTrains_VagonA[i].sprite = GUI_Tycoon.instance.humanVagon;
                            displayTrains_VagonB[i].sprite = GUI_Tycoon.instance.resourcesVagon;
                        }
                        else
                        {
                            displayText_VagonB[i].text = peopleCount.ToString();
                            displayText_VagonA[i].text = resourcesCount.ToString();
                            displayTrains_VagonB[i].sprite = GUI_Tycoon.instance.humanVagon;
                            displayTrains_VagonA[i].sprite = GUI_Tycoon.instance.resourcesVagon;
                        }

                        displayTrains_VagonA[i].gameObject.SetActive(true);
                        displayTrains_VagonB[i].gameObject.SetActive(true);
                    }
                    else if (peopleCount > 0)
                    {
                        displayText_VagonA[i].text = peopleCount.ToString();
                        displayTrains_VagonA[i].sprite = GUI_Tycoon.instance.humanVagon;
                        displayTrains_VagonA[i].gameObject.SetActive(true);
                        displayTrains_VagonB[i].gameObject.SetActive(false);
                    }
                    else
                    {
                        displayText_VagonA[i].text = resourcesCount.ToString();
                        displayTrains_VagonA[i].sprite = GUI_Tycoon.instance.resourcesVagon;
                        displayTrains_VagonA[i].gameObject.SetActive(true);
                        displayTrains_VagonB[i].gameObject.SetActive(false);
                    }
                }
                else
                {
                    // Only the first entry exists, so no wagon badges are shown.
                    displayTrains_VagonA[i].gameObject.SetActive(false);
                    displayTrains_VagonB[i].gameObject.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// activeStation must be a TrainStation, or the cast throws. Tallies the junction's connected
    /// cities into seven bins by typeOfCity, then packs the non-empty bins into consecutive slots.
    /// For example, two cities of type 1 and one of type 4 fill slot 0 with colour 1 and "2", fill
    /// slot 1 with colour 4 and "1", and hide slots 2 to 6.
    /// </summary>
    public void updateColors()
    {
        TrainStation ts = (TrainStation)activeStation;
        int[] cityTypes = new int[7];
        for (int i = 0; i < ts.rail.junction.linkedJunction.ConnectedCities.Count; i++)
        {
            cityTypes[(int)ts.rail.junction.linkedJunction.ConnectedCities[i].typeOfCity]++;
        }
        int workingSatation = 0;
        for (int i = 0; i < 7; i++)
        {
            if (cityTypes[i] > 0)
            {
                supportedColors[workingSatation].color = GameManager.instance.ColorsOfCities[i];
                supportedColorsCount[workingSatation].text = cityTypes[i].ToString();
                // The per-type material from backgroundBlindPass is applied only when
                // useGreenTerrain is 2 or more.
                if (terrainColorisator.useGreenTerrain >= 2)
                {
                    supportedColors[workingSatation].material = GUI_Tycoon.instance.backgroundBlindPass[i];
                }
                workingSatation++;
            }
        }

        // Hides the slots left over after packing; supportedColors needs at least seven entries.
        for (int i = 0; i < 7; i++)
        {
            supportedColors[i].gameObject.SetActive(i < workingSatation);
        }
    }

    /// <summary>
    /// Call after setting activeStation. Returns early only when the panel is activated, hardActive
    /// and showing the same station. Otherwise it rebuilds the trains, city colours, special
    /// locomotive count, title, upgrade state and lane visibility.
    /// </summary>
    public void activateIt()
    {
        if (activated && hardActive && lastStation == activeStation)
        {
            return;
        }
        lastStation = activeStation;
        updateTrainChanges();
        updateColors();
        SpecialLocomotiveCount.text = GameManager.instance.SuperMachinesLeft + "x";
        nameText.text = TextHolder.instance.trainStation + " " + activeStation.city.name;
        activated = true;

        addTraintext.SetActive(false);
        nameText.gameObject.SetActive(true);
        upgrade.gameObject.SetActive(activeStation.level != 3);
        // At level 3 neither price label changes; only the upgrade button is hidden.
        if (activeStation.level == 1)
        {
            priceToLevelUp1.gameObject.SetActive(true);
            priceToLevelUp2.gameObject.SetActive(false);
        }
        else if (activeStation.level == 2)
        {
            priceToLevelUp1.gameObject.SetActive(false);
            priceToLevelUp2.gameObject.SetActive(true);
        }
        for (int i = 0; i < 4; i++)
        {
            if (i < activeStation.lanes)
            {
                lanes[i].SetActive(true);
            }
            else
            {
                lanes[i].SetActive(false);
            }
        }
    }

    /// <summary>
    /// Clearing activated and hardActive makes the next activateIt do a full refresh, even for the
    /// same station.
    /// </summary>
    public void deactivate()
    {
        GUI_Tycoon.instance.tooltipGO.SetActive(false);
        activated = false;
        gameObject.SetActive(false);
        hardActive = false;
    }
}
