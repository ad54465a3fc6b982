/*
 * Drives the info panel for one selected airship, held in activePlane. Start wires the buttons
 * once. activateIt fills the panel and the caches targetCityCache, lastHomeTarget and
 * newTargetCache, and checkUpdate redraws only the parts whose cache no longer matches the ship.
 * Picking a dock from the paged list built by updateCitiesData sets or reroutes the ship and its
 * partner vessel, updates each city's airship list and intermediate cities, and may release
 * waiting ships from the home dock.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class airshipCanvas : MonoBehaviour
{
    public Image background;
    /// <summary>
    /// hardActive pins the panel so that leaving the dock does not hide it; activated marks the
    /// panel as showing. deactivate resets both.
    /// </summary>
    public bool hardActive;
    public bool activated;
    public Button close;
    public bool visible;
    public Image singlePixel;

    public Button targetCity;
    public Text targetCityText;
    public Button homeStation;
    public Text homeStationText;
    public Button startStop;
    public Transform direction;
    public Button[] selectCityButtons;
    public Text[] selectCitiesNames;
    public GameObject selectCitiesBackground;
    public Button closeSelection;

    public Button showNextCities;
    public Button showPreviousCities;
    public Text noMoreCities;

    /// <summary>
    /// Six icon and text slots filled by updatePassangerDetails, largest amount first.
    /// </summary>
    public Image[] passangers;
    public Text[] passangerTexts;

    public GameObject mainButtons;

    public Button recycle;
    public GameObject recycleBus;
    public Button recycleConfirm;
    public Button recycleBack;

    public Image newTargetButton;
    public Text newTargetText;

    /// <summary>
    /// Caches of the last drawn target, direction and pending target. checkUpdate compares them
    /// with the ship so it redraws only on change.
    /// </summary>
    private AirshipDockyard targetCityCache;
    private bool lastHomeTarget;

    private AirshipDockyard newTargetCache;

    /// <summary>
    /// Index into AirshipDockyard.allPorts where the current page of the destination list starts.
    /// Next and Previous move it by one full page, and activateIt resets it to 0.
    /// </summary>
    private int startSelectionIndex;

    public airship activePlane;
    /// <summary>
    /// The ship shown at the last activateIt call, used to skip a refresh when the same pinned ship
    /// is activated again.
    /// </summary>
    public airship lastPlane;

    /// <summary>
    /// The dock behind each destination button, filled by updateCitiesData and read by the button
    /// listeners.
    /// </summary>
    public AirshipDockyard[] citiesDisplayed;

    private void Start()
    {
        // Sized to match the buttons, so button i always maps to citiesDisplayed[i].
        citiesDisplayed = new AirshipDockyard[selectCityButtons.Length];

        // Recycle swaps the main buttons for the confirm box and closes the city list. Confirm
        // scraps activePlane and closes the panel, and Back restores the main buttons.
        recycle.onClick.AddListener(() => {
            recycleBus.SetActive(true);
            mainButtons.SetActive(false);
            selectCitiesBackground.SetActive(false);
            GUI_Tycoon.instance.tooltipGO.SetActive(false);
            GUI_Tycoon.openedCitySelection = false;
        });
        recycleBack.onClick.AddListener(() => {
            recycleBus.SetActive(false);
            mainButtons.SetActive(true);
            GUI_Tycoon.instance.tooltipGO.SetActive(false);
        });
        recycleConfirm.onClick.AddListener(() => {
            activePlane.scrap();
            deactivate();
        });
        close.onClick.AddListener(() => {
            deactivate();
        });
        // Paging moves by one full page of buttons. Previous is shown only when the start index is
        // not 0.
        showNextCities.onClick.AddListener(() => {
            startSelectionIndex += selectCityButtons.Length;
            updateCitiesData();
        });
        showPreviousCities.onClick.AddListener(() => {
            startSelectionIndex -= selectCityButtons.Length;
            updateCitiesData();
        });
        // Opening the destination list redraws it from the current page and sets
        // GUI_Tycoon.openedCitySelection; the close, recycle and deactivate paths clear it again.
        targetCity.onClick.AddListener(() => {
            selectCitiesBackground.SetActive(true);
            updateCitiesData();
            GUI_Tycoon.openedCitySelection = true;
        });
        closeSelection.onClick.AddListener(() => {
            selectCitiesBackground.SetActive(false);
            GUI_Tycoon.openedCitySelection = false;
        });

        for (int i = 0; i < selectCityButtons.Length; i++)
        {
            // A copy of i, so each listener keeps its own button index instead of the shared loop
            // variable.
            int index = i;
            selectCityButtons[i].onClick.AddListener(() => {
                AirshipDockyard selectedAirport = citiesDisplayed[index];
                // Slots 0 to 4 hold the primary ships and slot i + 5 holds the partner of slot i,
                // so a click on a partner acts on its primary. For example, index 7 acts on
                // vessels[2].
                airship lastPlaneHolder = activePlane.indexInAirport < 5 ? activePlane : activePlane.homeAirport.vessels[activePlane.indexInAirport - 5];
                // No destination yet: set it and register the ship with both its home and target
                // cities, each city adding the other's type as an intermediate city.
                if (lastPlaneHolder.targetAirport == null)
                {
                    lastPlaneHolder.targetAirport = selectedAirport;
                    lastPlaneHolder.homeAirport.city.airshipsOverThisCity.Add(lastPlaneHolder);
                    selectedAirport.city.airshipsOverThisCity.Add(lastPlaneHolder);

                    selectedAirport.city.addIntermediateCity(lastPlaneHolder.homeAirport.city.typeOfCity);
                    lastPlaneHolder.homeAirport.city.addIntermediateCity(selectedAirport.city.typeOfCity);
                }
                else if (selectedAirport != lastPlaneHolder.targetAirport)//otherwise we are removing a new target
                {
                    //we are updating targets
                    if (lastPlaneHolder.newTarget)//means we removing a target within a target
                    {
                        // Picking a different dock while a target exists makes it the newTarget.
                        // The ship first leaves the city of the pending newTarget if one is set,
                        // otherwise the current target's city, and that city recalculates.
                        lastPlaneHolder.newTarget.city.airshipsOverThisCity.Remove(lastPlaneHolder);
                        lastPlaneHolder.newTarget.city.recalculateIntermediateCities();
                    }
                    else//we are simply changing targets
                    {
                        lastPlaneHolder.targetAirport.city.airshipsOverThisCity.Remove(lastPlaneHolder);
                        lastPlaneHolder.targetAirport.city.recalculateIntermediateCities();
                    }


                    // The chosen dock's city takes the ship and the home city's type, then
                    // recalculates.
                    lastPlaneHolder.newTarget = selectedAirport;
                    selectedAirport.city.airshipsOverThisCity.Add(lastPlaneHolder);
                    selectedAirport.city.addIntermediateCity(lastPlaneHolder.homeAirport.city.typeOfCity);
                    selectedAirport.city.recalculateIntermediateCities();
                }
                else if (lastPlaneHolder.newTarget)
                {
                    // Picking the current target again cancels a pending newTarget and puts the
                    // ship back on the target city's list. Picking it with no newTarget pending
                    // changes nothing here.
                    lastPlaneHolder.newTarget.city.airshipsOverThisCity.Remove(lastPlaneHolder);
                    lastPlaneHolder.newTarget.city.recalculateIntermediateCities();
                    lastPlaneHolder.newTarget = null;
                    lastPlaneHolder.targetAirport.city.airshipsOverThisCity.Add(lastPlaneHolder);
                    lastPlaneHolder.targetAirport.city.addIntermediateCity(lastPlaneHolder.homeAirport.city.typeOfCity);
                }
                // Whatever was chosen, the home dock then tries releasePlane on each free line so
                // that queued ships can take their places.
                if(lastPlaneHolder.homeAirport.waitingList.Count > 0)
                {
                    for (int line = 0; line < 3; line++)
                    {
                        if (lastPlaneHolder.homeAirport.linesOccupied[line] == null)
                        {
                            lastPlaneHolder.homeAirport.releasePlane(line);
                        }
                    }
                }
                // A ship with no schedule yet takes off now.
                if (!lastPlaneHolder.hasFlightShedule)
                {
                    lastPlaneHolder.hasFlightShedule = true;
                    lastPlaneHolder.TakeOffFirst();
                    lastPlaneHolder.prepareToFlight();
                }
                updateCitiesData();

                // traceIndex is the partner slot of the primary ship, for example 2 gives 7. The
                // partner follows the same choice: it takes the dock as target if it had none,
                // clears newTarget when the dock equals its target, or else takes it as newTarget.
                // It rolls off after a delay if it has no schedule.
                int traceIndex = lastPlaneHolder.indexInAirport + 5;
                if (lastPlaneHolder.homeAirport.vessels[traceIndex] != null)
                {
                    if (lastPlaneHolder.homeAirport.vessels[traceIndex].targetAirport == null)
                    {
                        lastPlaneHolder.homeAirport.vessels[traceIndex].targetAirport = selectedAirport;
                    }
                    else
                    {
                        if(selectedAirport == lastPlaneHolder.homeAirport.vessels[traceIndex].targetAirport)
                        {
                            lastPlaneHolder.homeAirport.vessels[traceIndex].newTarget = null;
                        }
                        else
                        {
                            lastPlaneHolder.homeAirport.vessels[traceIndex].newTarget = selectedAirport;
                        }
                    }
                    if (!lastPlaneHolder.homeAirport.vessels[traceIndex].hasFlightShedule)
                    {
                        lastPlaneHolder.homeAirport.vessels[traceIndex].rollOffWithDelay();
                    }
                }
            });
        }
    }

    /// <summary>
    /// Fills up to selectCityButtons.Length buttons from allPorts, starting at startSelectionIndex
    /// and skipping the home dock and the destination. Unused buttons are hidden, and noMoreCities
    /// shows when the page is empty.
    /// </summary>
    public void updateCitiesData()
    {
        // still estimates how many ports remain from this page on, less one for the target when it
        // lies among them. The home port is not subtracted, so Next can show on a page that then
        // holds fewer buttons.
        int still = AirshipDockyard.allPorts.Count - startSelectionIndex;
        // A pending newTarget, when set, counts as the destination to leave out instead of
        // targetAirport.
        AirshipDockyard holderTarget = activePlane.newTarget ? activePlane.newTarget : activePlane.targetAirport;
        if (AirshipDockyard.allPorts.IndexOf(holderTarget) >= startSelectionIndex)
            still -= 1;

        int displayedAmount = 0;
        for (int i = startSelectionIndex; i < AirshipDockyard.allPorts.Count; i++)
        {
            if (AirshipDockyard.allPorts[i] == activePlane.homeAirport || AirshipDockyard.allPorts[i] == holderTarget)
                continue;

            CityScript city = AirshipDockyard.allPorts[i].city;

            // The button's color, and its material when useGreenTerrain is 2 or more, follow the
            // city's type through ColorsOfCities and backgroundBlindPass.
            selectCityButtons[displayedAmount].image.color = GameManager.instance.ColorsOfCities[(int)city.typeOfCity];
            selectCityButtons[displayedAmount].gameObject.SetActive(true);
            selectCitiesNames[displayedAmount].text = city.name;
            citiesDisplayed[displayedAmount] = AirshipDockyard.allPorts[i];
            if (terrainColorisator.useGreenTerrain >= 2)
            {
                selectCityButtons[displayedAmount].image.material = GUI_Tycoon.instance.backgroundBlindPass[(int)city.typeOfCity];
            }
            displayedAmount += 1;

            if (displayedAmount == selectCityButtons.Length)
                break;
        }

        noMoreCities.gameObject.SetActive(displayedAmount == 0);

        for (int i = displayedAmount; i < selectCityButtons.Length; i++)
        {
            selectCityButtons[i].gameObject.SetActive(false);
        }

        showPreviousCities.gameObject.SetActive(startSelectionIndex != 0);
        // Example: with 9 ports, 4 buttons, the page starting at 0 and the target at index 3,
        // still is 9 - 0 - 1 = 8, which is above 4, so Next shows.
        showNextCities.gameObject.SetActive(still > selectCityButtons.Length);
    }
    /// <summary>
    /// Collects cargo entries. Direct passengers go to the home city while targetIsHome and to the
    /// target city otherwise. Indirect passengers are added per city type 0 to 6 from
    /// passangersSorted, then primary and secondary resources when non-zero.
    /// </summary>
    public void updatePassangerDetails()
    {
        List<GUI_Tycoon.passangerData> holdThem = new List<GUI_Tycoon.passangerData>();
        if (activePlane.passangersOnBoard > 0)
        {
            if (activePlane.targetIsHome)
            {
                holdThem.Add(new GUI_Tycoon.passangerData(GameManager.instance.ColorsOfCities[(int)activePlane.homeAirport.city.typeOfCity], activePlane.passangersOnBoard, (int)activePlane.homeAirport.city.typeOfCity));
            }
            else if (activePlane.targetAirport)
            {
                holdThem.Add(new GUI_Tycoon.passangerData(GameManager.instance.ColorsOfCities[(int)activePlane.targetAirport.city.typeOfCity], activePlane.passangersOnBoard, (int)activePlane.targetAirport.city.typeOfCity));
            }
        }

        if (activePlane.hasIndirectPassangers)
        {
            for (int i = 0; i < 7; i++)
            {
                if (activePlane.passangersSorted[i] != 0)
                    holdThem.Add(new GUI_Tycoon.passangerData(GameManager.instance.ColorsOfCities[i], activePlane.passangersSorted[i], i));
            }
        }

        if (activePlane.primaryResAmount != 0)
        {
            holdThem.Add(new GUI_Tycoon.passangerData(activePlane.resourcePrimary, activePlane.primaryResAmount));
        }
        if (activePlane.secondaryResAmount != 0)
        {
            holdThem.Add(new GUI_Tycoon.passangerData(activePlane.resourceSecondary, activePlane.secondaryResAmount));
        }

        // Bubble sort by value, largest first, repeating passes until one makes no swap. For
        // values 5, 20, 8 the order becomes 20, 8, 5.
        if(holdThem.Count > 1)
        {
            bool couldBeSortBetter = true;
            while (couldBeSortBetter)
            {
                couldBeSortBetter = false;
                for (int i = 0; i < holdThem.Count - 1; i++)
                {
                    if (holdThem[i].value < holdThem[i+1].value)
                    {
                        GUI_Tycoon.passangerData holder = holdThem[i];
                        holdThem[i] = holdThem[i + 1];
                        holdThem[i + 1] = holder;
                        couldBeSortBetter = true;
                    }
                }
            }
        }

        // Only six slots exist, so after sorting any entries beyond the sixth, the smallest, are
        // not shown. Passenger entries use the colorBlindPass sprite for their city index when
        // useGreenTerrain is 2 or more; all others use the production icon of their resource.
        for (int i = 0; i < 6; i++)
        {

            if (i < holdThem.Count)
            {
                passangers[i].gameObject.SetActive(true);
                passangers[i].color = holdThem[i].color;
                if(terrainColorisator.useGreenTerrain >= 2 && holdThem[i].resources == GameManager.Resource.passanger)
                {
                    passangers[i].sprite = GUI_Tycoon.instance.colorBlindPass[holdThem[i].index];
                }
                else
                {
                    passangers[i].sprite = GameManager.instance.getProduction(holdThem[i].resources);
                }
                passangerTexts[i].text = holdThem[i].value.ToString();
            }
            else
            {
                passangers[i].gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Hides and unpins the panel, clears the city selection flag and tells the builder to stop
    /// following.
    /// </summary>
    public void deactivate()
    {
        GUI_Tycoon.instance.tooltipGO.SetActive(false);
        activated = false;
        gameObject.SetActive(false);
        hardActive = false;
        GUI_Tycoon.openedCitySelection = false;
        MyMovementTycoon.builderInstance.unsetFollow();
    }
    /// <summary>
    /// Skips the refresh when the panel is already showing, pinned and on the same ship, so a
    /// repeated call keeps the open page. Otherwise it rebuilds the whole panel from activePlane
    /// and resets the page to 0.
    /// </summary>
    public void activateIt()
    {
        if (activated && hardActive && lastPlane == activePlane)
            return;
        lastPlane = activePlane;
        selectCitiesBackground.SetActive(false);
        updatePassangerDetails();
        activated = true;

        mainButtons.SetActive(true);
        recycleBus.SetActive(false);

        homeStation.image.color = GameManager.instance.ColorsOfCities[(int)activePlane.homeAirport.city.typeOfCity];
        if (terrainColorisator.useGreenTerrain >= 2)
        {
            homeStation.image.material = GUI_Tycoon.instance.backgroundBlindPass[(int)activePlane.homeAirport.city.typeOfCity];
        }
        homeStationText.text = activePlane.homeAirport.city.name;
        // No destination: the arrow is hidden and a white button prompts for one. targetCityCache
        // is nulled so checkUpdate finds it matching.
        if (activePlane.targetAirport == null)
        {
            targetCityCache = null;
            direction.gameObject.SetActive(false);

            targetCity.image.color = Color.white;
            targetCityText.text = TextHolder.instance.selectDestination;
            if (terrainColorisator.useGreenTerrain >= 2)
            {
                targetCity.image.material = GUI_Tycoon.instance.backgroundBlindPass[0];
            }
        }
        else
        {
            direction.gameObject.SetActive(true);
            // The arrow's x scale is positive while the ship heads home and negative otherwise,
            // which mirrors it. checkUpdate applies the same rule.
            direction.localScale = activePlane.targetIsHome ? new Vector3(0.3f, 0.3f, 0.3f) : new Vector3(-0.3f, 0.3f, 0.3f);

            targetCity.image.color = GameManager.instance.ColorsOfCities[(int)activePlane.targetAirport.city.typeOfCity];
            targetCityText.text = activePlane.targetAirport.city.name;

            lastHomeTarget = activePlane.targetIsHome;
            targetCityCache = activePlane.targetAirport;
            if (terrainColorisator.useGreenTerrain >= 2)
            {
                targetCity.image.material = GUI_Tycoon.instance.backgroundBlindPass[(int)activePlane.targetAirport.city.typeOfCity];
            }
        }
        // The pending newTarget button shows only while newTarget is set.
        if (activePlane.newTarget == null)
        {
            newTargetButton.gameObject.SetActive(false);
            newTargetCache = null;
        }
        else
        {
            newTargetCache = activePlane.newTarget;

            newTargetButton.gameObject.SetActive(true);
            newTargetButton.color = GameManager.instance.ColorsOfCities[(int)activePlane.newTarget.city.typeOfCity];
            newTargetText.text = activePlane.newTarget.city.name;
            if (terrainColorisator.useGreenTerrain >= 2)
            {
                newTargetButton.material = GUI_Tycoon.instance.backgroundBlindPass[(int)activePlane.newTarget.city.typeOfCity];
            }
        }

        startSelectionIndex = 0;
        GUI_Tycoon.openedCitySelection = false;
    }

    /// <summary>
    /// Compares the ship with the caches that activateIt stored and redraws the direction arrow,
    /// the target button or the newTarget button only where a value differs.
    /// </summary>
    public void checkUpdate()
    {
        if(activePlane.targetIsHome != lastHomeTarget)
        {
            lastHomeTarget = activePlane.targetIsHome;
            direction.localScale = activePlane.targetIsHome ? new Vector3(0.3f, 0.3f, 0.3f) : new Vector3(-0.3f, 0.3f, 0.3f);
        }
        // When the destination changes, the button goes back to the prompt if the destination was
        // cleared, or shows the new city's color and name. The arrow is only shown or hidden here;
        // its direction comes from the check above.
        if(targetCityCache != activePlane.targetAirport)
        {
            targetCityCache = activePlane.targetAirport;
            if (activePlane.targetAirport == null)
            {
                direction.gameObject.SetActive(false);

                targetCity.image.color = Color.white;
                targetCityText.text = TextHolder.instance.selectDestination;
                if (terrainColorisator.useGreenTerrain >= 2)
                {
                    targetCity.image.material = GUI_Tycoon.instance.backgroundBlindPass[0];
                }
            }
            else
            {
                direction.gameObject.SetActive(true);

                targetCity.image.color = GameManager.instance.ColorsOfCities[(int)activePlane.targetAirport.city.typeOfCity];
                targetCityText.text = activePlane.targetAirport.city.name;
                if (terrainColorisator.useGreenTerrain >= 2)
                {
                    targetCity.image.material = GUI_Tycoon.instance.backgroundBlindPass[(int)activePlane.targetAirport.city.typeOfCity];
                }
            }
        }

        if (newTargetCache != activePlane.newTarget)
        {
            if (activePlane.newTarget == null)
            {
                //means we are removing new Target
                newTargetButton.gameObject.SetActive(false);
                newTargetCache = null;
            }
            else
            {
                //means we are adding new Target
                newTargetCache = activePlane.newTarget;

                newTargetButton.gameObject.SetActive(true);
                newTargetButton.color = GameManager.instance.ColorsOfCities[(int)activePlane.newTarget.city.typeOfCity];
                newTargetText.text = activePlane.newTarget.city.name;
                if (terrainColorisator.useGreenTerrain >= 2)
                {
                    newTargetButton.material = GUI_Tycoon.instance.backgroundBlindPass[(int)activePlane.newTarget.city.typeOfCity];
                }
            }
            
        }
    }
}
