using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Drives the airship dock panel for the dockyard in airPort. Start wires every button once, and
/// activateIt refreshes the panel for the current dock. Update keeps the three runway images
/// coloured by occupancy, and the city picker pages through AirshipDockyard.allPorts to set or
/// change a plane's destination.
/// </summary>
public class airdocksCanvas : MonoBehaviour
{
    /// <summary>
    /// Together with activated and lastAirport, lets activateIt skip a full refresh when the same
    /// dock is opened again while already shown; deactivate clears it.
    /// </summary>
    public bool hardActive = false;
    public bool activated = false;
    public Button close;
    public bool visible = false;
    /// <summary>
    /// Maps each city selection button index to the dockyard it currently shows; updateCitiesData
    /// fills it and the selection buttons read it.
    /// </summary>
    public AirshipDockyard[] citiesDisplayed;
    public AirshipDockyard airPort;
    public Image background, singlePixel;
    public Text nameText;
    public Button[] addPlane, addPlaneSec, ChangeDestination;
    public Text[] destinationText;
    public Button[] actualPlanes, actualPlanesSecondary;
    public GameObject[] lanes, addPlanes, addPlanesSecondary, existingPlaneParent;
    public Button backToOverview;
    public GameObject selectMachines, overview;
    public Button addPlaneA;
    /// <summary>
    /// Vessel slot the panel is working on: 0 to 4 are primary slots and 5 to 9 their secondary
    /// partners, so primary slot 2 pairs with index 7.
    /// </summary>
    private int position;
    /// <summary>
    /// Last runway state drawn for each of the three runways, true meaning occupied, so Update
    /// writes a colour only when the state flips.
    /// </summary>
    private bool[] acitvated = new bool[] { false, false, false };
    public Color DefaultColor;
    public GameObject showCitiesCanvas;
    public Button closeCitiesSelection;
    public Button[] selectCityButtons;
    public Text[] selectCitiesNames;
    /// <summary>
    /// Index into AirshipDockyard.allPorts where the current page of the city picker starts; it
    /// moves in steps of selectCityButtons.Length.
    /// </summary>
    private int startSelectionIndex;
    public Text noMoreCities;
    public Button showNextCities, showPreviousCities;
    public Image runway1, runway2, runway3;
    public GameObject planeDetails;
    public airship selectedPlane;
    public Button scrapPlane;
    public Image planePreview;
    public Button backToStation;
    int selctedIndexOfPlane;
    public Button recycle;
    public GameObject recycleBus;
    public Button recycleConfirm, recycleBack;
    public AirshipDockyard lastAirport;
    public float hardTime;

    private void Start()
    {
        // One entry per selection button, since a page never shows more cities than there are
        // buttons.
        citiesDisplayed = new AirshipDockyard[selectCityButtons.Length];
        close.onClick.AddListener(() =>
        {
            deactivate();
        });
        recycle.onClick.AddListener(() =>
        {
            recycleBus.SetActive(true);
            overview.SetActive(false);
            showCitiesCanvas.SetActive(false);
            GUI_Tycoon.instance.tooltipGO.SetActive(false);
        });
        recycleBack.onClick.AddListener(() =>
        {
            recycleBus.SetActive(false);
            overview.SetActive(true);

        });
        recycleConfirm.onClick.AddListener(() =>
        {
            // The confirm button ends with deactivate so the panel does not stay open for the
            // removed station.
            airPort.RemoveStation();
            deactivate();
        });
        addPlaneA.onClick.AddListener(() =>//Add plane button call
        {

            // addPlane reports whether a plane could be placed in the slot chosen by the addPlane
            // or addPlaneSec buttons; on false the selection screen stays open.
            if (airPort.addPlane(position))
            {//walidate adding

                showOverview();
                updatePlanes();
                // A secondary slot follows its primary partner five indices lower. For position 7
                // that is slot 2, and the new plane copies its target and is started only if slot
                // 2 already flies on a schedule.
                if (position >= 5)                                                      //adding plane to secondary
                {
                    if (airPort.vessels[position - 5].hasFlightShedule)               //adding second plane with flight shedule
                    {
                        airPort.vessels[position].targetAirport = airPort.vessels[position - 5].targetAirport;
                        airPort.vessels[position].hasFlightShedule = true;            //set it to be on flight shedule
                        airPort.vessels[position].TakeOffFirst();
                        airPort.vessels[position].prepareToFlight();

                    }
                }
            }
        });
        for (int i = 0; i < 5; i++)
        {
            // Copies the loop counter so each lambda keeps its own slot; a for loop variable is
            // shared by all closures, so without the copy every button would read 5 instead of its
            // own index.
            int index = i;
            actualPlanes[index].onClick.AddListener(() =>
            {
                overview.SetActive(false);
                selctedIndexOfPlane = index;
                selectedPlane = airPort.vessels[index];
                planeDetails.SetActive(true);
            });
            // Secondary plane buttons open the same detail panel for the partner slot index + 5.
            actualPlanesSecondary[index].onClick.AddListener(() =>
            {
                overview.SetActive(false);
                selectedPlane = airPort.vessels[index + 5];
                selctedIndexOfPlane = index + 5;
                planeDetails.SetActive(true);
            });
        }
        scrapPlane.onClick.AddListener(() =>
        {
            // After scrapping, updatePlanes redraws the lanes so the freed slot shows its add
            // button again.
            selectedPlane.scrap();

            planeDetails.SetActive(false);
            updatePlanes();
            overview.SetActive(true);

        });
        backToStation.onClick.AddListener(() =>
        {
            planeDetails.SetActive(false);
            overview.SetActive(true);
            GUI_Tycoon.instance.tooltipGO.SetActive(false);
        });
        backToOverview.onClick.AddListener(() =>
        {
            showOverview();
            GUI_Tycoon.instance.tooltipGO.SetActive(false);
        });
        for (int i = 0; i < addPlane.Length; i++)
        {
            int b = i;
            addPlane[b].onClick.AddListener(() =>
            {
                position = b;
                showSelection();
                GUI_Tycoon.instance.tooltipGO.SetActive(false);

            });
        }
        for (int i = 0; i < addPlaneSec.Length; i++)
        {
            int b = i;
            addPlaneSec[b].onClick.AddListener(() =>
            {
                // Stores the secondary offset of 5 so addPlaneA writes into the partner slot.
                position = b + 5;
                showSelection();
                GUI_Tycoon.instance.tooltipGO.SetActive(false);

            });
        }
        for (int i = 0; i < ChangeDestination.Length; i++)
        {
            int b = i;
            // Destination buttons store the primary slot 0 to 4 in position; the city selection
            // later applies the choice to slot position + 5 as well.
            ChangeDestination[i].onClick.AddListener(() =>
            {
                showCitiesCanvas.SetActive(true);
                position = b;
                // startSelectionIndex is not reset here, so the page last viewed is kept until
                // activateIt sets it back to 0.
                updateCitiesData();
                GUI_Tycoon.openedCitySelection = true;
            });


        }
        showNextCities.onClick.AddListener(() =>
        {
            // Moves by one page of buttons; updateCitiesData only enables Next and Previous when
            // such a page exists.
            startSelectionIndex += selectCityButtons.Length;
            updateCitiesData();

        });
        showPreviousCities.onClick.AddListener(() =>
        {
            startSelectionIndex -= selectCityButtons.Length;
            updateCitiesData();

        });


        closeCitiesSelection.onClick.AddListener(() =>
        {
            showCitiesCanvas.SetActive(false);
            GUI_Tycoon.instance.tooltipGO.SetActive(false);
            GUI_Tycoon.openedCitySelection = false;
        });
        for (int i = 0; i < selectCityButtons.Length; i++)
        {
            int n = i;
            selectCityButtons[i].onClick.AddListener(() =>
            {
                // citiesDisplayed[n] was set by the last updateCitiesData call, so the button
                // resolves to the city printed on it.
                AirshipDockyard newTarget = citiesDisplayed[n];
                airship aplane = airPort.vessels[position];
                // A plane without any destination gets one at once and is registered over both
                // cities, with each city recording the other's type as an intermediate.
                if (aplane.targetAirport == null)
                {
                    aplane.targetAirport = newTarget;
                    airPort.city.airshipsOverThisCity.Add(aplane);
                    newTarget.city.airshipsOverThisCity.Add(aplane);
                    newTarget.city.addIntermediateCity(airPort.city.typeOfCity);//add intermediate
                    airPort.city.addIntermediateCity(newTarget.city.typeOfCity);//add intermediate
                }
                else
                {
                    // The picker hides the effective destination (newTarget when pending, else
                    // targetAirport), so targetAirport can only be picked while a different
                    // newTarget is pending; this cancels that pending change and keeps the current
                    // route.
                    if (newTarget == aplane.targetAirport)
                    {
                        aplane.newTarget.city.airshipsOverThisCity.Remove(aplane);
                        aplane.newTarget.city.recalculateIntermediateCities();
                        aplane.newTarget = null;
                    }
                    else
                    {
                        // Otherwise the plane is taken off whichever city it is currently headed
                        // for, the pending one if any, and the choice becomes newTarget rather
                        // than replacing targetAirport directly.
                        if (aplane.newTarget)
                        {
                            aplane.newTarget.city.airshipsOverThisCity.Remove(aplane);
                            aplane.newTarget.city.recalculateIntermediateCities();

                        }
                        else
                        {//newtarget is null
                            aplane.targetAirport.city.airshipsOverThisCity.Remove(aplane);
                            aplane.targetAirport.city.recalculateIntermediateCities();
                        }
                        aplane.newTarget = newTarget;
                    }
                    // In both branches the chosen city then records the plane as flying over it
                    // and recomputes its intermediate cities.
                    newTarget.city.airshipsOverThisCity.Add(aplane);
                    newTarget.city.addIntermediateCity(airPort.city.typeOfCity);//add intermediate
                    newTarget.city.recalculateIntermediateCities();


                }
                updateDestination();
                // The secondary partner follows the same destination, taking it as target if it
                // has none or as a pending newTarget otherwise.
                int index = position + 5;
                if (airPort.vessels[index] != null)
                {
                    if (airPort.vessels[index].targetAirport == null)
                    {
                        airPort.vessels[index].targetAirport = citiesDisplayed[n];

                    }
                    else
                    {
                        airPort.vessels[index].newTarget = citiesDisplayed[n];
                    }

                }

                // While planes are queued at this dock, each of the three runways that holds a
                // plane gets releasePlaneCall right after the change.
                if (airPort.waitingList.Count > 0)
                {//realize now    
                    for (int i = 0; i < 3; i++)
                    {
                        if (airPort.linesOccupied[i] != null)
                        {
                            airPort.releasePlaneCall(i);
                        }
                    }
                }
                showCitiesCanvas.SetActive(false);
                GUI_Tycoon.openedCitySelection = false;
            });
        }
    }

    private void Update()
    {
        // Runs every frame but touches a runway image only when its occupancy differs from the
        // cached flag in acitvated.
        for (int i = 0; i < airPort.linesOccupied.Length; i++)
        {
            if (airPort.linesOccupied[i] == null)
            {
                if (acitvated[i])
                {
                    acitvated[i] = false;//change one time                       
                    switch (i)
                    {

                        case 0:
                            runway1.color = GUI_Tycoon.instance.emptyPositionColor;
                            break;
                        case 1:
                            runway2.color = GUI_Tycoon.instance.emptyPositionColor;
                            break;
                        case 2:
                            runway3.color = GUI_Tycoon.instance.emptyPositionColor;
                            break;
                    }
                }
            }
            else
            {
                if (!acitvated[i])
                {
                    acitvated[i] = true;//change one time
                    switch (i)
                    {
                        case 0:
                            runway1.color = GUI_Tycoon.instance.fullPositionColor;
                            break;
                        case 1:
                            runway2.color = GUI_Tycoon.instance.fullPositionColor;
                            break;
                        case 2:
                            runway3.color = GUI_Tycoon.instance.fullPositionColor;
                            break;
                    }
                }
            }
        }
    }
    /// <summary>
    /// showOverview and showSelection swap between the lane overview and the plane selection
    /// screen, so only one of them is visible.
    /// </summary>
    private void showOverview()
    {
        selectMachines.SetActive(false);
        overview.SetActive(true);


    }
    private void showSelection()
    {
        selectMachines.SetActive(true);
        overview.SetActive(false);
    }
    public void activateIt()
    {
        // Reopening the same dock while it is already active and hard active returns early,
        // keeping the current page and sub panels as they are.
        if ((activated && hardActive) && (lastAirport == airPort))
        {
            return;
        }
        lastAirport = airPort;
        nameText.text = airPort.city.name + " Airship yard";
        showOverview();
        showCitiesCanvas.SetActive(false);
        GUI_Tycoon.openedCitySelection = false;
        recycleBus.SetActive(false);
        activated = true;
        // Runway colours are set directly here from linesOccupied, since Update only reacts to
        // changes.
        runway1.color = (airPort.linesOccupied[0] == null) ? GUI_Tycoon.instance.emptyPositionColor : GUI_Tycoon.instance.fullPositionColor;
        runway2.color = (airPort.linesOccupied[1] == null) ? GUI_Tycoon.instance.emptyPositionColor : GUI_Tycoon.instance.fullPositionColor;
        runway3.color = (airPort.linesOccupied[2] == null) ? GUI_Tycoon.instance.emptyPositionColor : GUI_Tycoon.instance.fullPositionColor;
        updatePlanes();
        planeDetails.SetActive(false);


        // Each full activation starts the city picker on the first page.
        startSelectionIndex = 0;

    }
    /// <summary>
    /// Redraws only the current slot's destination button, preferring the pending newTarget over
    /// targetAirport; it expects that slot to have a targetAirport.
    /// </summary>
    private void updateDestination()
    {
        if (airPort.vessels[position].newTarget == null)
        {
            destinationText[position].text = airPort.vessels[position].targetAirport.city.name;
            ChangeDestination[position].image.color = GameManager.instance.ColorsOfCities[(int)airPort.vessels[position].targetAirport.city.typeOfCity];
            // When useGreenTerrain is 2 or more, the button also gets a material from
            // backgroundBlindPass, chosen by the same city type index as its colour.
            if (terrainColorisator.useGreenTerrain >= 2)
            {
                ChangeDestination[position].image.material = GUI_Tycoon.instance.backgroundBlindPass[(int)airPort.vessels[position].targetAirport.city.typeOfCity];
            }
        }
        else
        {
            destinationText[position].text = airPort.vessels[position].newTarget.city.name;
            ChangeDestination[position].image.color = GameManager.instance.ColorsOfCities[(int)airPort.vessels[position].newTarget.city.typeOfCity];
            if (terrainColorisator.useGreenTerrain >= 2)
            {
                ChangeDestination[position].image.material = GUI_Tycoon.instance.backgroundBlindPass[(int)airPort.vessels[position].newTarget.city.typeOfCity];
            }
        }
    }
    /// <summary>
    /// For each lane i, shows either the add button or the existing plane for primary slot i, then
    /// does the same for secondary slot i + 5.
    /// </summary>
    private void updatePlanes()
    {

        for (int i = 0; i < lanes.Length; i++)
        {
            if (airPort.vessels[i] == null)
            {
                addPlanes[i].SetActive(true);
                existingPlaneParent[i].SetActive(false);
            }
            else
            {
                addPlanes[i].SetActive(false);
                existingPlaneParent[i].SetActive(true);

                // A plane with no target shows the prompt text and DefaultColor, with material 0
                // when the alternate materials are in use.
                if (airPort.vessels[i].targetAirport == null)
                {//no destination

                    destinationText[i].text = "Select Destination";
                    ChangeDestination[i].image.color = DefaultColor;
                    if (terrainColorisator.useGreenTerrain >= 2)
                    {
                        ChangeDestination[i].image.material = GUI_Tycoon.instance.backgroundBlindPass[0];
                    }

                }
                else
                {//has destintation
                    if (airPort.vessels[i].newTarget == null)
                    {
                        destinationText[i].text = airPort.vessels[i].targetAirport.city.name;
                        ChangeDestination[i].image.color = GameManager.instance.ColorsOfCities[(int)airPort.vessels[i].targetAirport.city.typeOfCity];
                        if (terrainColorisator.useGreenTerrain >= 2)
                        {
                            ChangeDestination[i].image.material = GUI_Tycoon.instance.backgroundBlindPass[(int)airPort.vessels[i].targetAirport.city.typeOfCity];
                        }
                    }
                    else
                    {

                        destinationText[i].text = airPort.vessels[i].newTarget.city.name;
                        ChangeDestination[i].image.color = GameManager.instance.ColorsOfCities[(int)airPort.vessels[i].newTarget.city.typeOfCity];
                        if (terrainColorisator.useGreenTerrain >= 2)
                        {
                            ChangeDestination[i].image.material = GUI_Tycoon.instance.backgroundBlindPass[(int)airPort.vessels[i].newTarget.city.typeOfCity];
                        }
                    }
                }
            }


            //secondary canvases
            if (airPort.vessels[i + 5] == null)
            {//no plane
                // The secondary add button is offered only when the primary slot holds a plane, so
                // slot i + 5 cannot be filled before slot i.
                if (airPort.vessels[i])
                {
                    addPlanesSecondary[i].SetActive(true);
                }
                else
                {
                    addPlanesSecondary[i].SetActive(false);
                }
                actualPlanesSecondary[i].gameObject.SetActive(false);
            }
            else
            {//has plane
                actualPlanesSecondary[i].gameObject.SetActive(true);//had plane
                addPlanesSecondary[i].SetActive(false);
            }
        }
    }
    public void updateCitiesData()
    {
        int processedCities = 0;
        // The effective destination, pending newTarget first, is excluded from the list along with
        // this dock, so only cities to switch to are offered.
        AirshipDockyard targetAirPort = (airPort.vessels[position].newTarget) ? airPort.vessels[position].newTarget : airPort.vessels[position].targetAirport;

        // Walks allPorts from the page start until every button is filled or the ports run out.
        // With 6 buttons and start 6, ports 6 to 11 fill the page unless one is skipped, which
        // pulls in port 12.
        for (int i = startSelectionIndex; i < AirshipDockyard.allPorts.Count; i++)
        {
            if (AirshipDockyard.allPorts[i] != airPort && AirshipDockyard.allPorts[i] != targetAirPort)
            {

                CityScript city = AirshipDockyard.allPorts[i].city;
                selectCityButtons[processedCities].image.color = GameManager.instance.ColorsOfCities[(int)city.typeOfCity];
                selectCityButtons[processedCities].gameObject.SetActive(true);
                selectCitiesNames[processedCities].text = city.name;
                citiesDisplayed[processedCities] = AirshipDockyard.allPorts[i];
                if (terrainColorisator.useGreenTerrain >= 2)
                {
                    selectCityButtons[processedCities].image.material = GUI_Tycoon.instance.backgroundBlindPass[(int)city.typeOfCity];
                }
                processedCities++;
                //if all subbuttons used
                if (processedCities == (selectCityButtons.Length))
                {
                    break;
                }
            }
        }
        //no more cities
        noMoreCities.gameObject.SetActive(processedCities == 0);
        //deactivate not used ones
        for (int i = processedCities; i < selectCityButtons.Length; i++)
        {
            selectCityButtons[i].gameObject.SetActive(false);
        }
        // Ports after the page start, minus this dock and the target where each lies at or after
        // the start. Example: 10 ports, start 0, with target: 10-0-1-1 = 8, so with 6 buttons Next
        // shows.
        int citiesLeft = AirshipDockyard.allPorts.Count - startSelectionIndex;
        if (AirshipDockyard.allPorts.IndexOf(airPort) >= startSelectionIndex)
        {
            citiesLeft--;
        }
        // A null targetAirPort gives IndexOf -1, which is below any page start, so nothing is
        // subtracted.
        if (AirshipDockyard.allPorts.IndexOf(targetAirPort) >= startSelectionIndex)
        {
            citiesLeft--;
        }
        // Previous is hidden on the first page, which keeps startSelectionIndex from going below
        // zero.
        showPreviousCities.gameObject.SetActive(!(startSelectionIndex == 0));
        showNextCities.gameObject.SetActive(citiesLeft > selectCityButtons.Length);
    }
    /// <summary>
    /// Closing clears activated and hardActive, so the next activateIt always does a full refresh.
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
