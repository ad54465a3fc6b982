/*
 * Runs the depot panel: buying trucks into slots, choosing each primary's destination from a paged
 * list of connected depots, and removing the depot. Start wires every button once. The shared
 * position field records which slot the current buy or destination flow works on, so the selection
 * buttons always act on the slot chosen last. updateLevel redraws the slot grid and destination
 * rows from activeDepot.trucks. updateCitiesData fills the city buttons and stores the shown
 * cities in citiesDisplayed, so a click maps back to a depot. activateIt resets the panel for a
 * depot unless it is already pinned open on that same depot.
 */
using UnityEngine;
using UnityEngine.UI;

public class TruckDepotCanvas : MonoBehaviour {

    public TruckDepot activeDepot;
    public Image background;
    /// <summary>
    /// Set when the panel is pinned by a click; it stops mouse exit from closing the panel.
    /// </summary>
    public bool hardActive;
    /// <summary>
    /// True between activateIt and deactivate; a click pins the panel only while this is set.
    /// </summary>
    public bool activated;
    public Button close;
    public bool visible;
    public Image singlePixel;
    public Image blockedPosition;

    public Button[] addBus;
    public Button[] addBusSec;
    public Button[] currentBus;
    public Button[] currentBusSec;
    public Text nameText;
    public Button[] ChangeDestination;
    public Text[] destinationText;

    public GameObject selectMachine;
    public GameObject defaultScreen;

    public Button BusA;
    public Button BusB;
    public Button BusC;
    public Button Back;
    public Sprite BusASprite;
    public Sprite BusBSprite;
    public Sprite BusCSprite;

    /// <summary>
    /// City shown on each selection button, at the same index; the button's click handler reads it.
    /// </summary>
    public CityScript[] citiesDisplayed;
    public GameObject showCitiesCanvas;
    public Button closeCitiesSelection;
    public Color DefaultColor;
    /// <summary>
    /// Position in activeDepot.connectedCities where the current page starts; it moves by one page
    /// of buttons.
    /// </summary>
    int startSelectionIndex = 0;
    public Text noMoreCities;
    public Button showNextCities;
    public Button showPreviousCities;
    /// <summary>
    /// Slot the current buy or destination flow targets: 0–4 for primaries, 5–9 for secondaries.
    /// </summary>
    int position;
    public Button[] selectCityButtons;
    public Text[] selectCitiesNames;

    public Button recycle;
    public GameObject recycleBus;
    public Button recycleConfirm;
    public Button recycleBack;

    /// <summary>
    /// Depot the panel was last opened for; activateIt compares it to tell a reopen from a switch
    /// to another depot.
    /// </summary>
    public TruckDepot lastDepot;

    void Start () {
        citiesDisplayed = new CityScript[selectCityButtons.Length];

        close.onClick.AddListener(() =>
        {
            deactivate();
        });

        BusA.onClick.AddListener(() =>
        {
            // A purchase is charged only when money covers the cost and addTruck accepts the slot.
            // After that, the panel returns to the overview and redraws the slots.
            if (GameManager.money >= GameManager.instance.truckACost)
            {
                if (activeDepot.addTruck(position,0))
                {
                    GUI_Tycoon.instance.pay(GameManager.instance.truckACost);
                    DataStorage.instance.addPayment(DataStorage.kindOfPayment.purchase, GameManager.instance.truckACost, DataStorage.kindOfSource.other, 0);
                    showOverview();
                    updateLevel();
                }                
            }
        });

        BusB.onClick.AddListener(() =>
        {
            if (GameManager.money >= GameManager.instance.truckBCost)
            {
                if (activeDepot.addTruck(position, 1))
                {
                    GUI_Tycoon.instance.pay(GameManager.instance.truckBCost);
                    DataStorage.instance.addPayment(DataStorage.kindOfPayment.purchase, GameManager.instance.truckBCost, DataStorage.kindOfSource.other, 0);
                    showOverview();
                    updateLevel();
                }                
            }
        });

        recycle.onClick.AddListener(() =>
        {
            recycleBus.SetActive(true);
            defaultScreen.SetActive(false);

            showCitiesCanvas.SetActive(false);
            GUI_Tycoon.instance.tooltipGO.SetActive(false);
            GUI_Tycoon.openedCitySelection = false;
        });

        recycleBack.onClick.AddListener(() =>
        {
            recycleBus.SetActive(false);
            defaultScreen.SetActive(true);
            GUI_Tycoon.instance.tooltipGO.SetActive(false);
        });

        // Removes the depot, paying its refund, and closes the panel.
        recycleConfirm.onClick.AddListener(() =>
        {
            activeDepot.RemoveStation();
            deactivate();
        });

        BusC.onClick.AddListener(() =>
        {
            if (GameManager.money >= GameManager.instance.truckCCost)
            {
                if (activeDepot.addTruck(position, 2))
                {
                    showOverview();
                    GUI_Tycoon.instance.pay(GameManager.instance.truckCCost);
                    DataStorage.instance.addPayment(DataStorage.kindOfPayment.purchase, GameManager.instance.truckCCost, DataStorage.kindOfSource.other, 0);
                    updateLevel();
                }
            }
        });
        
        Back.onClick.AddListener(() =>
        {
            showOverview();
        });
        

        for (int i = 0; i < addBus.Length; i++)
        {
            // Copies the loop variable so each listener keeps its own slot; all closures would
            // otherwise share the single for-loop variable.
            int index = i;
            addBus[i].onClick.AddListener(() =>
            {
                position = index;
                showSelection();
                GUI_Tycoon.instance.tooltipGO.SetActive(false);
            });
        }

        for (int i = 0; i < addBusSec.Length; i++)
        {
            int index = i;
            addBusSec[i].onClick.AddListener(() =>
            {
                // Secondary button index addresses slot index + 5, the partner of primary index.
                position = index + 5;
                showSelection();
                GUI_Tycoon.instance.tooltipGO.SetActive(false);
            });
        }        

        for (int i = 0; i < ChangeDestination.Length; i++)
        {
            int index = i;
            ChangeDestination[i].onClick.AddListener(() =>
            {
                showCitiesCanvas.SetActive(true);
                position = index;
                // Connections are recomputed each time the selection opens, so the list reflects
                // the current roads and depots.
                activeDepot.findConnectedCities();
                updateCitiesData();
                GUI_Tycoon.openedCitySelection = true;
            });
        }

        showNextCities.onClick.AddListener(() =>
        {
            // Paging moves by one page of buttons; updateCitiesData hides Previous at 0 and hides
            // Next when nothing remains.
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
            int index = i;
            selectCityButtons[i].onClick.AddListener(() =>
            {                
                // The chosen city's depot becomes the destination.
                TruckDepot dest = citiesDisplayed[index].truckDepot;
                
                if (activeDepot.trucks[position].targetStation == null)//done only if not already in target
                {
                    // A first destination applies at once and starts the truck.
                    activeDepot.trucks[position].targetStation = dest;
                    activeDepot.trucks[position].prepareToRide();

                    //if master replace DEST for slave also if it is there
                    //slaves has same target if master is there
                    //done this way, we cant change the target of slave independently

                    int nextIndex = position + 5; 
                    if (activeDepot.trucks[nextIndex])
                    {
                        activeDepot.trucks[nextIndex].targetStation = dest;
                        activeDepot.trucks[nextIndex].prepareToRide();
                    }
                }                
                else
                {
                    // For a truck that already has a target, the change is only queued in
                    // newTarget. Choosing its current target again clears any pending change.
                    if (dest == activeDepot.trucks[position].targetStation)// reverse direction
                        activeDepot.trucks[position].newTarget = null;
                    else 
                        activeDepot.trucks[position].newTarget = dest;

                    // The secondary's pending target is set the same way, checked against its own
                    // current target.
                    int nextIndex = position + 5;
                    if (activeDepot.trucks[nextIndex])
                    {
                        if (dest == activeDepot.trucks[nextIndex].targetStation)
                            activeDepot.trucks[nextIndex].newTarget = null;
                        else
                            activeDepot.trucks[nextIndex].newTarget = dest;
                    }
                }

                // Redraws the list and the slot's row, then closes the selection and clears the
                // open flag.
                updateCitiesData();
                updateDestination();
                showCitiesCanvas.SetActive(false);
                GUI_Tycoon.openedCitySelection = false;
            });
        }

	}

    void showOverview()
    {
        selectMachine.SetActive(false);
        defaultScreen.SetActive(true);
    }

    void showSelection()
    {
        selectMachine.SetActive(true);
        defaultScreen.SetActive(false);
    }

    /// <summary>
    /// Shows the slot's pending newTarget if one is set, otherwise its current target, coloured by
    /// city type. The extra material is applied only when useGreenTerrain is 2 or more. The slot
    /// needs a targetStation whenever newTarget is null.
    /// </summary>
    void updateDestination()
    {
        if (activeDepot.trucks[position].newTarget == null)
        {
            destinationText[position].text = activeDepot.trucks[position].targetStation.city.name;
            ChangeDestination[position].image.color = GameManager.instance.ColorsOfCities[(int)(activeDepot.trucks[position].targetStation.city.typeOfCity)];
            if(terrainColorisator.useGreenTerrain>=2)
            ChangeDestination[position].image.material = GUI_Tycoon.instance.backgroundBlindPass[(int)(activeDepot.trucks[position].targetStation.city.typeOfCity)];
        }
        else
        {
            destinationText[position].text = activeDepot.trucks[position].newTarget.city.name;
            ChangeDestination[position].image.color = GameManager.instance.ColorsOfCities[(int)(activeDepot.trucks[position].newTarget.city.typeOfCity)];
            if (terrainColorisator.useGreenTerrain >= 2)
                ChangeDestination[position].image.material = GUI_Tycoon.instance.backgroundBlindPass[(int)(activeDepot.trucks[position].newTarget.city.typeOfCity)];
        }
    }

    /// <summary>
    /// Skips the reset when the panel is already pinned open on the same depot, so that view and
    /// its paging are kept. Otherwise it shows the overview, hides the city and recycle subpanels,
    /// redraws the slots and rewinds paging to 0.
    /// </summary>
    public void activateIt()
    {
        if (activated && hardActive && activeDepot==lastDepot)
                return;

        nameText.text = TextHolder.instance.loadingDocks + " " + activeDepot.city.name;

        showOverview();
        showCitiesCanvas.SetActive(false);
        recycleBus.SetActive(false);
        activated = true;
        updateLevel();

        lastDepot = activeDepot;

        startSelectionIndex = 0;

        GUI_Tycoon.openedCitySelection = false;
    }

    /// <summary>
    /// Closes the panel and clears both open flags, so the next mouse enter starts fresh.
    /// </summary>
    public void deactivate()
    {
        GUI_Tycoon.instance.tooltipGO.SetActive(false);
        activated = false;
        gameObject.SetActive(false);
        hardActive = false;

        GUI_Tycoon.openedCitySelection = false;
    }

    /// <summary>
    /// Redraws all slots. For primary i, an empty slot shows its buy button and a filled slot shows
    /// its truck icon. Secondary i + 5 can be bought only once primary i exists, which keeps every
    /// secondary paired with a primary. Reads trucks up to index addBus.Length + 4.
    /// </summary>
    void updateLevel()
    {
        for (int i = 0; i < addBus.Length; i++)
        {
            if (activeDepot.trucks[i] == null)
            {
                addBus[i].gameObject.SetActive(true);
                currentBus[i].gameObject.SetActive(false);
            }
            else
            {
                addBus[i].gameObject.SetActive(false);
                currentBus[i].gameObject.SetActive(true);
                currentBus[i].image.sprite = activeDepot.trucks[i].icon;                
            }

            if (activeDepot.trucks[i+5] == null)
            {
                if (activeDepot.trucks[i]) addBusSec[i].gameObject.SetActive(true);
                else addBusSec[i].gameObject.SetActive(false);

                currentBusSec[i].gameObject.SetActive(false);
            }
            else
            {
                addBusSec[i].gameObject.SetActive(false);
                currentBusSec[i].gameObject.SetActive(true);
                currentBusSec[i].image.sprite = activeDepot.trucks[i + 5].icon;                
            }
        }

        // Destination rows exist only for filled primary slots. With no target, a row shows the
        // select prompt with the default colour and material 0; otherwise a pending newTarget
        // takes precedence over targetStation.
        for (int i = 0; i < addBus.Length; i++)
        {
            if (activeDepot.trucks[i])
            {
                destinationText[i].transform.parent.gameObject.SetActive(true);
                if (activeDepot.trucks[i].targetStation == null)
                {
                    destinationText[i].text = TextHolder.instance.selectDestination;
                    ChangeDestination[i].image.color = DefaultColor;
                    if (terrainColorisator.useGreenTerrain >= 2)
                        ChangeDestination[i].image.material = GUI_Tycoon.instance.backgroundBlindPass[0];

                }
                else
                {
                    if(activeDepot.trucks[i].newTarget==null)
                    {
                        destinationText[i].text = activeDepot.trucks[i].targetStation.city.name;
                        ChangeDestination[i].image.color = GameManager.instance.ColorsOfCities[(int)(activeDepot.trucks[i].targetStation.city.typeOfCity)];
                        if (terrainColorisator.useGreenTerrain >= 2)
                            ChangeDestination[i].image.material = GUI_Tycoon.instance.backgroundBlindPass[(int)(activeDepot.trucks[i].targetStation.city.typeOfCity)];
                    }
                    else
                    {
                        destinationText[i].text = activeDepot.trucks[i].newTarget.city.name;
                        ChangeDestination[i].image.color = GameManager.instance.ColorsOfCities[(int)(activeDepot.trucks[i].newTarget.city.typeOfCity)];
                        if (terrainColorisator.useGreenTerrain >= 2)
                            ChangeDestination[i].image.material = GUI_Tycoon.instance.backgroundBlindPass[(int)(activeDepot.trucks[i].newTarget.city.typeOfCity)];
                    }
                }
            }
            else
            {
                destinationText[i].transform.parent.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Fills one page of selection buttons from connectedCities, starting at startSelectionIndex.
    /// The depot the slot already heads to, or is about to head to, is skipped, so it is never
    /// offered again.
    /// </summary>
    public void updateCitiesData()
    {
        int finishIndex = 0;
        // A pending change takes precedence over the current target, since that is where the truck
        // will go next.
        TruckDepot purposedDepot = activeDepot.trucks[position].newTarget != null ? activeDepot.trucks[position].newTarget : activeDepot.trucks[position].targetStation;

        for (int i = startSelectionIndex; i< activeDepot.connectedCities.Count;i++)
        {   
            CityScript currentCity = activeDepot.connectedCities[i].city;
            // A skipped entry uses no button, so a page can read one entry past its button count.
            if (activeDepot.connectedCities[i] == purposedDepot) continue;

            selectCityButtons[finishIndex].image.color = GameManager.instance.ColorsOfCities[(int)(currentCity.typeOfCity)];
            selectCityButtons[finishIndex].gameObject.SetActive(true);
            selectCitiesNames[finishIndex].text = currentCity.name;
            // Stored so the click handler for this button resolves to this city's depot.
            citiesDisplayed[finishIndex] = currentCity;
            if (terrainColorisator.useGreenTerrain >= 2)
                selectCityButtons[finishIndex].image.material = GUI_Tycoon.instance.backgroundBlindPass[(int)(currentCity.typeOfCity)];
            finishIndex++;
            // Stops once every button is used; with 5 buttons and one entry skipped, at most 6
            // entries are read.
            if (finishIndex == selectCityButtons.Length) break;
        }

        // The empty-page label shows only when no button was filled.
        noMoreCities.gameObject.SetActive(finishIndex == 0);

        for (int i = finishIndex; i < selectCityButtons.Length; i++)
        {
            // Leftover buttons from a fuller earlier page are hidden.
            selectCityButtons[i].gameObject.SetActive(false);
        }

        showPreviousCities.gameObject.SetActive(startSelectionIndex != 0);
        // One fewer city to page through when the destination lies at or after the page start, since
        // that one is skipped: 12 connected, start 0, a target set and 5 buttons leaves 11, so Next shows.
        int remainingCities = activeDepot.connectedCities.Count - startSelectionIndex;
        if (purposedDepot != null && activeDepot.connectedCities.IndexOf(purposedDepot) >= startSelectionIndex) remainingCities--;
        showNextCities.gameObject.SetActive((remainingCities > selectCityButtons.Length));
    }
}
