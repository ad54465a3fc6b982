/*
 * Drives an airport panel: Start wires the buttons once, and the handlers then read and change the
 * AirPort held in airPort and its plane slots, with primary slot i and the lane's secondary slot
 * i+5. The shared field position carries the slot picked by an add or destination button into the
 * later plane-type or city choice, so one of those buttons must be pressed first. activateIt must
 * run after airPort is set to rebuild the view. updatePlanes redraws the slots, updateCitiesData
 * fills the paged city list, and Update recolours the runway images when lane occupancy changes.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class AirFieldCanvas : MonoBehaviour
{
    /// <summary>
    /// Cleared by deactivate. Plane upgrades are refused while it is false, and together with
    /// activated it lets activateIt skip a rebuild.
    /// </summary>
    public bool hardActive;
    public bool activated;
    public Button close;

    /// <summary>
    /// Last colour state drawn for each runway image, so Update recolours only on a change. It has
    /// two entries, so airPort.linesOccupied must not be longer.
    /// </summary>
    bool[] acitvated = new bool[2];
    public bool visible;
    /// <summary>
    /// Maps each city button index to the airport it currently shows. updateCitiesData fills it and
    /// the city button handlers read it.
    /// </summary>
    public AirPort[] citiesDisplayed;
    public AirPort airPort;

    public Image background;
    public Image singlePixel;

    public Text nameText;

    public Button[] addPlane, addPlaneSec, ChangeDestination;

    public Text[] destinationText;

    public Button[] actualPlanes, actualPlanesSecondary;
    public GameObject[] lanes, addPlanes, addPlanesSecondary, existingPlaneParent;
    public Button backToOverview;
    public GameObject selectMachines, overview;
    public Button addPlaneA, addPlaneB;
    public Button upgrade;

    /// <summary>
    /// Plane slot the open add or destination dialog works on: 0 to 4 for primary planes, and 5 or
    /// more for the secondary plane of lane position-5.
    /// </summary>
    int position;
    public Color DefaultColor;


    public GameObject showCitiesCanvas;

    public Button closeCitiesSelection;
    public Button[] selectCityButtons;
    public Text[] selectCitiesNames;
    /// <summary>
    /// Offset into AirPort.allPorts where the city page starts. It moves in steps of the button
    /// count and is reset to 0 by activateIt.
    /// </summary>
    int startSelectionIndex;
    public Text noMoreCities;
    public Button showNextCities, showPreviousCities;

    public Image runway1, runway2;
    public GameObject planeDetails;
    public AirPlane selectedPlane;

    public Button upgradePlane;
    public Button scrapPlane;
    public Image planePreview;
    public Sprite advancedPlaneSprite;
    public Button backToStation;
    int selctedIndexOfPlane;
    public Button recycle;
    public GameObject recycleBus;
    public Button recycleConfirm, recycleBack;


    /// <summary>
    /// Airport shown by the previous activateIt call, so reopening the same one can skip the
    /// rebuild.
    /// </summary>
    public AirPort lastAirport;

    /// <summary>
    /// The upgrade button only acts once the real time since startup has passed this value.
    /// </summary>
    public float hardTime;
    // Use this for initialization
    void Start()
    {
        // Sized to the button count, so each city button index ij has a slot here.
        citiesDisplayed = new AirPort[selectCityButtons.Length];

        close.onClick.AddListener(delegate { deactivate(); });

        recycle.onClick.AddListener(delegate
        {
            recycleBus.SetActive(true);
            overview.SetActive(false);
            showCitiesCanvas.SetActive(false);
            GUI_Tycoon.instance.tooltipGO.SetActive(false);
        });

        recycleBack.onClick.AddListener(delegate
        {
            recycleBus.SetActive(false);
            overview.SetActive(true);
        });

        recycleConfirm.onClick.AddListener(delegate
        {
            airPort.RemoveStation();
            deactivate();
        });



 
    

        // Adds a plane with second argument 0 at the chosen slot. If the slot is secondary and the
        // lane's primary plane already has a flight schedule, the new plane copies that target and
        // is started at once, so both planes of a lane share the route.
        addPlaneA.onClick.AddListener(delegate {

            if (airPort.addPlane(position, 0)) // succsessful
            {
                showOverview();
                updatePlanes();
                if (position >= 5 && airPort.planes[position - 5].hasFlightShedule == true)
                {
                    airPort.planes[position].targetAirport = airPort.planes[position - 5].targetAirport;
                    airPort.planes[position].hasFlightShedule = true;
                    airPort.planes[position].TakeOffFirst();
                    airPort.planes[position].prepareToFlight(true);


                }
            }

        });

        for (int i = 0; i < 5; i++)
        {
            // Copied per iteration because the delegates capture the variable. The shared loop
            // variable would read 5 by the time any button is clicked, and slot 5 would be
            // addressed.
            int index = i;

            actualPlanes[i].onClick.AddListener(delegate{
                overview.SetActive(false);
                selctedIndexOfPlane = index;
                selectedPlane = airPort.planes[index];
                planePreview.sprite = actualPlanes[index].image.sprite;
                upgradePlane.gameObject.SetActive(!selectedPlane.advancedPlane);
                planeDetails.SetActive(true); });
  
            // Secondary buttons address the slot five above the lane index, e.g. lane 2 opens slot
            // 7.
            actualPlanesSecondary[i].onClick.AddListener(delegate {
                    overview.SetActive(false);
                    selectedPlane = airPort.planes[index+5];
                    selctedIndexOfPlane = index + 5;

                planePreview.sprite = actualPlanesSecondary[index].image.sprite;
                upgradePlane.gameObject.SetActive(!selectedPlane.advancedPlane);
                planeDetails.SetActive(true); });
        }


        scrapPlane.onClick.AddListener(delegate {
            selectedPlane.scrap();
            planeDetails.SetActive(false);
            updatePlanes();
            overview.SetActive(true);
        });

        upgradePlane.onClick.AddListener(delegate {
            // Needs hardActive and money strictly above the price, so an equal balance is refused.
            // The payment is taken and logged before the plane is upgraded.
            if (hardActive && GameManager.money > GameManager.instance.priceOfUpgradeToAeroplaneAdvanced)
            {
                GUI_Tycoon.instance.pay(GameManager.instance.priceOfUpgradeToAeroplaneAdvanced);
                DataStorage.instance.addPayment(DataStorage.kindOfPayment.purchase, GameManager.instance.priceOfUpgradeToAeroplaneAdvanced, DataStorage.kindOfSource.other,0);
                selectedPlane.upgrade();
                planePreview.sprite = advancedPlaneSprite;
                upgradePlane.gameObject.SetActive(false);
                updatePlanes();
            }
        });

        backToStation.onClick.AddListener(delegate {
            planeDetails.SetActive(false);
            overview.SetActive(true);
            GUI_Tycoon.instance.tooltipGO.SetActive(false);
        });

        // Same as addPlaneA with second argument 1, and it also hides the tooltip.
        addPlaneB.onClick.AddListener(delegate
        {
            if (airPort.addPlane(position, 1))
            {
                showOverview();
                updatePlanes();

                if (position >= 5 && airPort.planes[position - 5].hasFlightShedule == true)
                {
                    airPort.planes[position].targetAirport = airPort.planes[position - 5].targetAirport;
                    airPort.planes[position].hasFlightShedule = true;
                    airPort.planes[position].TakeOffFirst();
                    airPort.planes[position].prepareToFlight(true);


                }

                GUI_Tycoon.instance.tooltipGO.SetActive(false);
            }
        });

        backToOverview.onClick.AddListener(delegate { showOverview(); GUI_Tycoon.instance.tooltipGO.SetActive(false); });

        for (int i = 0; i < addPlane.Length; i++)
        {
            int pos = i;
            addPlane[i].onClick.AddListener(delegate
            {
                position = pos;
                showSelection();
                GUI_Tycoon.instance.tooltipGO.SetActive(false);
            });
        }

        for (int i = 0; i < addPlaneSec.Length; i++)
        {
            int pos = i;
            addPlaneSec[i].onClick.AddListener(delegate
            {
                position = pos + 5;
                showSelection();
                GUI_Tycoon.instance.tooltipGO.SetActive(false);
            });

        }


        // Destination buttons only set primary slots. The secondary plane of the lane is updated
        // through linkedPlane when a city is picked.
        for (int i = 0; i < ChangeDestination.Length; i++)
        {
            int index = i;
            ChangeDestination[i].onClick.AddListener(delegate
            {
                showCitiesCanvas.SetActive(true);
                position = index;
                updateCitiesData();
               
                 GUI_Tycoon.openedCitySelection = true;
            });
        }

        showNextCities.onClick.AddListener(delegate {
            // Pages move by the button count. Previous is shown only when the start is not 0, so
            // the start stays at 0 or above.
            startSelectionIndex += selectCityButtons.Length;
            updateCitiesData();
        });

        showPreviousCities.onClick.AddListener(delegate {
            startSelectionIndex -= selectCityButtons.Length;
            updateCitiesData();
        });



        closeCitiesSelection.onClick.AddListener(delegate {
            showCitiesCanvas.SetActive(false);
            GUI_Tycoon.instance.tooltipGO.SetActive(false);
            GUI_Tycoon.openedCitySelection = false;
        });

        upgrade.onClick.AddListener(delegate {
            // Ignored until hardTime has passed. After a successful Upgrade, level 3 hides the
            // button and any other level shows the second runway.
            if (hardTime < Time.realtimeSinceStartup)
            {
                if (airPort.Upgrade())
                {
                    if (airPort.level == 3)
                    {
                        upgrade.gameObject.SetActive(false);
                    }
                    else
                    {
                        runway2.gameObject.SetActive(true);


                    }
                    updatePlanes();
                }
            }
        });

        for (int i = 0; i < selectCityButtons.Length; i++)
        {
            int ij = i;
            selectCityButtons[i].onClick.AddListener(delegate {

                // Sets the city for the primary plane at position. A plane with no target gets it
                // at once and is listed on both cities. A plane that already has a target keeps
                // it, and the pick is stored in newTarget instead.
                AirPort newTarget = citiesDisplayed[ij];
                AirPlane target = airPort.planes[position];
                if (target.targetAirport == null) // no target 
                {
                    target.targetAirport = newTarget;
                    airPort.city.planesOverThisCity.Add(target);
                    newTarget.city.planesOverThisCity.Add(target);
                    newTarget.city.addIntermediateCity(airPort.city.typeOfCity);
                    airPort.city.addIntermediateCity(newTarget.city.typeOfCity);
                }
                else
                {
                    // updateCitiesData hides the pending newTarget, or the target when none is
                    // pending. So as listed, this match is reached only while a different
                    // newTarget is pending, and it cancels that pending change.
                    if (newTarget == target.targetAirport) // target is the same so remove it
                    {
                        target.newTarget.city.planesOverThisCity.Remove(target);
                        target.newTarget.city.recalculateIntermediateCities();
                        target.newTarget = null;
                    }
                    else // add new target
                    {
                        // Takes the plane off the remote city it is listed on now, the pending
                        // newTarget if any and otherwise the current target, so it is not left
                        // listed on the old city.
                        if (target.newTarget)
                        {
                            target.newTarget.city.planesOverThisCity.Remove(target);
                            target.newTarget.city.recalculateIntermediateCities();
                        }
                        else
                        {
                            target.targetAirport.city.planesOverThisCity.Remove(target);
                            target.targetAirport.city.recalculateIntermediateCities();
                        }

                        target.newTarget = newTarget;
                    }

                    // Lists the plane on the chosen city. On a cancel this puts it back on the
                    // original target's city.
                    newTarget.city.planesOverThisCity.Add(target);
                    newTarget.city.addIntermediateCity(airPort.city.typeOfCity);
                    newTarget.city.recalculateIntermediateCities();
                }

                updateDestination();
                GameManager.instance.checkAirLink();
                // The secondary plane of the same lane mirrors the chosen airport: as its target
                // when it has none, and as its newTarget otherwise.
                int linkedPlane = position + 5;

                if (airPort.planes[linkedPlane] != null)
                {
                    if (airPort.planes[linkedPlane].targetAirport == null)
                        airPort.planes[linkedPlane].targetAirport = citiesDisplayed[ij];
                    else
                        airPort.planes[linkedPlane].newTarget = citiesDisplayed[ij];
                }

             
                // At level 3 only lane 1 is checked. At other levels releasePlane is called for
                // each free lane below level, e.g. lanes 0 and 1 at level 2.
                if (airPort.waitingList.Count > 0) // it is needed to release planes waiting, because we changed the target
                {



                    if (airPort.level == 3)
                    {
                        if (airPort.linesOccupied[1] == null)
                        {
                           
                            airPort.releasePlane(1);
                        }

                    }
                    else
                    {
                        for (int i2 = 0; i2 < airPort.level; i2++)
                        {
                            if (airPort.linesOccupied[i2] == null)
                            {
                                airPort.releasePlane(i2);
                            }


                        }


                    }


                }


                showCitiesCanvas.SetActive(false);
                GUI_Tycoon.openedCitySelection = false;

            });
        }

    }

    // Update is called once per frame
    void Update()
    {
        // Lane 0 maps to runway1 and any other lane to runway2. A colour is set only when
        // occupancy differs from acitvated, so runways are not recoloured every frame.
        for (int i = 0; i < airPort.linesOccupied.Length; i++)
        {
            if (airPort.linesOccupied[i] == null)
            {
                if (acitvated[i] == true)
                {
                    acitvated[i] = false;
                    if (i == 0)
                        runway1.color = GUI_Tycoon.instance.emptyPositionColor;
                    else
                        runway2.color = GUI_Tycoon.instance.emptyPositionColor;
                }
            }
            else if (acitvated[i] == false)
            {
                acitvated[i] = true;
                if (i == 0)
                    runway1.color = GUI_Tycoon.instance.fullPositionColor;
                else
                    runway2.color = GUI_Tycoon.instance.fullPositionColor;
            }

        }
    }

    void showOverview()
    {
        selectMachines.SetActive(false);
        overview.SetActive(true);
    }
    void showSelection()
    {
        selectMachines.SetActive(true);
        overview.SetActive(false);
    }

    public void activateIt()
    {
        // Returns early only when the panel is already active and hardActive for the same airport.
        // Otherwise the whole view is rebuilt, the subpanels are closed and the city page is
        // reset.
        if (activated && hardActive && airPort == lastAirport)
            return;// there is nothing to change

        lastAirport = airPort;
        nameText.text = airPort.city.name + " Airport";
        showOverview();
        showCitiesCanvas.SetActive(false);
        GUI_Tycoon.openedCitySelection = false;
        recycleBus.SetActive(false);
        activated = true;

        // Level 1 has one runway, so the second is hidden and drawn empty. Higher levels show
        // both, and the upgrade button stays only below level 3.
        if (airPort.level == 1)
        {

            runway2.gameObject.SetActive(false);
            upgrade.gameObject.SetActive(true);

            runway1.color = airPort.linesOccupied[0] == null ? GUI_Tycoon.instance.emptyPositionColor : GUI_Tycoon.instance.fullPositionColor;
            runway2.color = GUI_Tycoon.instance.emptyPositionColor;
        }
        else
        {
            runway2.gameObject.SetActive(true);
            upgrade.gameObject.SetActive(airPort.level != 3);

            runway1.color = airPort.linesOccupied[0] == null ? GUI_Tycoon.instance.emptyPositionColor : GUI_Tycoon.instance.fullPositionColor;
            runway2.color = airPort.linesOccupied[1] == null ? GUI_Tycoon.instance.emptyPositionColor : GUI_Tycoon.instance.fullPositionColor;
        

        }
        updatePlanes();

        planeDetails.SetActive(false);
        startSelectionIndex = 0;
    }

    /// <summary>
    /// Redraws the label and colour of the slot at position, preferring a pending newTarget over
    /// targetAirport. targetAirport must already be set, as it is after a city pick.
    /// </summary>
    void updateDestination()
    {
        if (airPort.planes[position].newTarget == null)
        {
            destinationText[position].text = airPort.planes[position].targetAirport.city.name;
            ChangeDestination[position].image.color = GameManager.instance.ColorsOfCities[(int)airPort.planes[position].targetAirport.city.typeOfCity];
            // The material is swapped only when terrainColorisator.useGreenTerrain is 2 or more.
            // Below that the button keeps whatever material it had.
            if (terrainColorisator.useGreenTerrain >= 2)
                ChangeDestination[position].image.material = GUI_Tycoon.instance.backgroundBlindPass[(int)airPort.planes[position].targetAirport.city.typeOfCity];
        }
        else
        {
            destinationText[position].text = airPort.planes[position].newTarget.city.name;
            ChangeDestination[position].image.color = GameManager.instance.ColorsOfCities[(int)airPort.planes[position].newTarget.city.typeOfCity];
            if (terrainColorisator.useGreenTerrain >= 2)
                ChangeDestination[position].image.material = GUI_Tycoon.instance.backgroundBlindPass[(int)airPort.planes[position].newTarget.city.typeOfCity];
        }
        
    }

    void updatePlanes()
    {
        // Walks each lane i and draws primary slot i, then secondary slot i+5.
        for (int i = 0; i < lanes.Length; i++)
        {

            if (airPort.planes[i] == null)
            {
                addPlanes[i].SetActive(true);
                existingPlaneParent[i].SetActive(false);
            }
            else
            {
                actualPlanes[i].image.sprite = airPort.planes[i].icon;
                addPlanes[i].SetActive(false);
                existingPlaneParent[i].SetActive(true);

                // A plane with no target shows the prompt in DefaultColor, and its material is
                // left unchanged.
                if (airPort.planes[i].targetAirport == null)
                {
                    destinationText[i].text = "Select Destination";
                    ChangeDestination[i].image.color = DefaultColor;
                }
                else
                {
                    if (airPort.planes[i].newTarget == null)
                    {
                        destinationText[i].text = airPort.planes[i].targetAirport.city.name;
                        ChangeDestination[i].image.color = GameManager.instance.ColorsOfCities[(int)airPort.planes[i].targetAirport.city.typeOfCity];
                        if (terrainColorisator.useGreenTerrain >= 2)
                            ChangeDestination[i].image.material = GUI_Tycoon.instance.backgroundBlindPass[(int)airPort.planes[i].targetAirport.city.typeOfCity];
                    }
                    else
                    {
                        destinationText[i].text = airPort.planes[i].newTarget.city.name;
                        ChangeDestination[i].image.color = GameManager.instance.ColorsOfCities[(int)airPort.planes[i].newTarget.city.typeOfCity];
                        if (terrainColorisator.useGreenTerrain >= 2)
                            ChangeDestination[i].image.material = GUI_Tycoon.instance.backgroundBlindPass[(int)airPort.planes[i].newTarget.city.typeOfCity];
                    }

                }




            }
            // SECONDARY ######

            if (airPort.level == 1)
            {
                addPlanesSecondary[i].SetActive(false);
                actualPlanesSecondary[i].gameObject.SetActive(false);

            }
            else
            {
                // A secondary add button appears only when the lane's primary slot holds a plane,
                // so this panel never offers a lane's second plane before its first.
                if (airPort.planes[i + 5] == null)
                {
                    if (airPort.planes[i]) // need plane there be 2 planes
                        addPlanesSecondary[i].SetActive(true);
                    else
                        addPlanesSecondary[i].SetActive(false);

                    actualPlanesSecondary[i].gameObject.SetActive(false);

                }
                else
                {
                    actualPlanesSecondary[i].gameObject.SetActive(true);
                    actualPlanesSecondary[i].image.sprite = airPort.planes[i + 5].icon;
                    addPlanesSecondary[i].SetActive(false);
                }


            }


        }

    }

    public void updateCitiesData()
    {

        int index = 0;

        // The city already chosen is left out, together with this airport. That is the pending
        // newTarget, or else the current target. If the plane has no target this is null and
        // excludes nothing.
        AirPort forbiddenAirport = (airPort.planes[position].newTarget) ? airPort.planes[position].newTarget : airPort.planes[position].targetAirport;
   
        // Fills the buttons in order from the page start and stops once all are used. For example,
        // with 4 buttons and start 4, ports from index 4 onward are scanned and the excluded ones
        // are skipped.
        for (int i = startSelectionIndex; i < AirPort.allPorts.Count; i++)
        {

            if (AirPort.allPorts[i] != airPort && AirPort.allPorts[i] != forbiddenAirport)
            {

                CityScript newC = AirPort.allPorts[i].city;

                selectCityButtons[index].image.color = GameManager.instance.ColorsOfCities[(int)newC.typeOfCity];

                if(terrainColorisator.useGreenTerrain >= 2)
                    selectCityButtons[index].image.material = GUI_Tycoon.instance.backgroundBlindPass[(int)newC.typeOfCity];


                selectCityButtons[index].gameObject.SetActive(true);
                selectCitiesNames[index].text = newC.name;
                citiesDisplayed[index] = AirPort.allPorts[i];

                index++;
                if (index == selectCityButtons.Length)
                    break;
           
            }

        }

        // The empty message shows only when this page has no city at all.
        noMoreCities.gameObject.SetActive(index == 0);

        for (int i = index; i < selectCityButtons.Length; i++)
        {
            selectCityButtons[i].gameObject.SetActive(false);

        }


        // Count of ports from the page start, less this airport and the excluded one where each
        // lies at or after the start. For example, with 12 ports, start 0 and a target set, ali is
        // 12-0-1-1 = 10, so Next shows if there are fewer than 10 buttons.
        int ali = AirPort.allPorts.Count - startSelectionIndex;
        if (AirPort.allPorts.IndexOf(airPort) >= startSelectionIndex)
            ali--;
        // IndexOf returns -1 for a null forbiddenAirport, so nothing is subtracted when the plane
        // has no target.
        if (AirPort.allPorts.IndexOf(forbiddenAirport) >= startSelectionIndex)
            ali--;


        showPreviousCities.gameObject.SetActive(startSelectionIndex != 0);
        // For example, with 12 ports, 4 buttons, start 8, this airport at index 2 and the excluded
        // one at 9, ali is 12-8-1 = 3. That is not above 4, so Next is hidden.
        showNextCities.gameObject.SetActive(ali > selectCityButtons.Length);
    }

    /// <summary>
    /// Hides the panel and clears activated, visible and hardActive, so the next activateIt call
    /// always rebuilds fully.
    /// </summary>
    public void deactivate()
    {
        GUI_Tycoon.instance.tooltipGO.SetActive(false);
        activated = false;
        visible = false;
        gameObject.SetActive(false);
        hardActive = false;

        GUI_Tycoon.openedCitySelection = false;


    }

}
