/*
 * Drives a Unity panel for one bus (activeBus): its icon, home station, target city, pending new
 * target and passengers, plus buttons to upgrade, recycle or choose a destination. Start wires
 * every button listener once. activateIt draws the panel for the current bus and records what it
 * drew in cache fields. checkUpdate compares those caches with the bus and redraws only the parts
 * that changed, and deactivate hides the panel. City choice pages through the home station's
 * connectedCities, using startSelectionIndex and citiesDisplayed, and applies the choice to the
 * bus at slot indexInStation % 5 and to any buses at +5 and +10.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class BusCanvas : MonoBehaviour
{
    public BusScript activeBus;
    public Image displayBus;
    public Image background;
    /// <summary>
    /// Read with activated and lastBus by activateIt's early return. deactivate sets it false, and
    /// this class never sets it true.
    /// </summary>
    public bool hardActive = false;
    /// <summary>
    /// Set true once activateIt has drawn the panel and false by deactivate.
    /// </summary>
    public bool activated = false;
    public Button close;
    public bool visible = false;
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
    /// <summary>
    /// Maps each button slot to the city it currently shows. Start sizes it to
    /// selectCityButtons.Length, updateCitiesData fills it, and the button listeners read it.
    /// </summary>
    public CityScript[] citiesDisplayed;
    /// <summary>
    /// Number of selectable cities to skip before the current page. Next and previous move it by
    /// one page (selectCityButtons.Length), and activateIt resets it to 0.
    /// </summary>
    int startSelectionIndex = 0;
    public Text noMoreCities;

    public Image[] passangers;
    public Text[] passangerTexts;

    public Sprite redLight;
    public Sprite greenLight;

    public GameObject mainButtons;
    public GameObject upgradeButtons;
    public Button upgrade;
    public Button back2;
    public Button upgrade1;
    public Button upgrade2;
    public GameObject price1;
    public GameObject price2;

    public Button recycle;
    public GameObject recycleBus;
    public Button recycleConfirm;
    public Button recycleBack;

    /// <summary>
    /// Target and new target last drawn; checkUpdate compares them with the bus so it redraws only
    /// on change.
    /// </summary>
    CityScript targetCityCache;
    CityScript newTargetCache;

    public Image newTargetButton;
    public Text newTargetText;

    /// <summary>
    /// Bus drawn by the last activateIt, compared there to decide whether a redraw can be skipped.
    /// </summary>
    public BusScript lastBus;
    /// <summary>
    /// targetIsHome at the last draw; checkUpdate flips the direction arrow when it differs.
    /// </summary>
    bool lastHomeTarget;

    void Start()
    {
        // Must be sized before updateCitiesData runs, because that method writes into it by button
        // slot.
        citiesDisplayed = new CityScript[selectCityButtons.Length];

        // Only opens the confirmation group; nothing is recycled until recycleConfirm is pressed.
        recycle.onClick.AddListener(() =>
        {
            recycleBus.SetActive(true);
            mainButtons.SetActive(false);
            selectCitiesBackground.SetActive(false);
            GUI_Tycoon.instance.tooltipGO.SetActive(false);
        });
        recycleBack.onClick.AddListener(() =>
        {
            recycleBus.SetActive(false);
            mainButtons.SetActive(true);
            GUI_Tycoon.instance.tooltipGO.SetActive(false);
        });
        recycleConfirm.onClick.AddListener(() =>
        {
            // After recycling, the panel closes through deactivate, which also clears the
            // selection flag.
            activeBus.recycleBus();
            deactivate();
        });

        // Level 1 shows both upgrade options with price1. Any other level hides upgrade1, leaving
        // upgrade2 with price2. The upgrade button is only visible below level 3, so the else
        // branch is reached at level 2.
        upgrade.onClick.AddListener(() =>
        {
            mainButtons.SetActive(false);
            upgradeButtons.SetActive(true);
            selectCitiesBackground.SetActive(false);
            if (activeBus.level == 1)
            {
                upgrade1.gameObject.SetActive(true);

                price1.SetActive(true);
                price2.SetActive(false);
            }
            else//level is 2
            {
                upgrade1.gameObject.SetActive(false);

                price1.SetActive(false);//doesnt matter!
                price2.SetActive(true);
            }
            GUI_Tycoon.instance.tooltipGO.SetActive(false);
        });
        upgrade1.onClick.AddListener(() =>
        {
            // With too little money nothing happens and the upgrade group stays open. Otherwise
            // the bus is upgraded to BusB, the cost is paid and logged, and the icon is read again
            // after the upgrade.
            if (GameManager.money >= GameManager.instance.upgradeBusB)
            {
                activeBus.upgrade(GameManager.instance.BusB);
                GUI_Tycoon.instance.pay(GameManager.instance.upgradeBusB);
                DataStorage.instance.addPayment(DataStorage.kindOfPayment.purchase, GameManager.instance.upgradeBusB, DataStorage.kindOfSource.other, 0);

                mainButtons.SetActive(true);
                upgradeButtons.SetActive(false);
                displayBus.sprite = activeBus.icon;
            }
        });
        upgrade2.onClick.AddListener(() =>
        {
            // upgrade2 always upgrades to BusC, but the price depends on the current level:
            // upgradeBusC from level 1 and upgradeBusC2 from level 2.
            if (activeBus.level == 1)
            {
                if (GameManager.money >= GameManager.instance.upgradeBusC)
                {
                    activeBus.upgrade(GameManager.instance.BusC);
                    GUI_Tycoon.instance.pay(GameManager.instance.upgradeBusC);
                    DataStorage.instance.addPayment(DataStorage.kindOfPayment.purchase, GameManager.instance.upgradeBusC, DataStorage.kindOfSource.other, 0);

                    mainButtons.SetActive(true);
                    upgradeButtons.SetActive(false);
                    displayBus.sprite = activeBus.icon;
                }
            }
            else
            {
                if (GameManager.money >= GameManager.instance.upgradeBusC2)
                {
                    activeBus.upgrade(GameManager.instance.BusC);
                    GUI_Tycoon.instance.pay(GameManager.instance.upgradeBusC2);
                    DataStorage.instance.addPayment(DataStorage.kindOfPayment.purchase, GameManager.instance.upgradeBusC2, DataStorage.kindOfSource.other, 0);

                    mainButtons.SetActive(true);
                    upgradeButtons.SetActive(false);
                    displayBus.sprite = activeBus.icon;
                }
            }
        });
        back2.onClick.AddListener(() =>
        {
            mainButtons.SetActive(true);
            upgradeButtons.SetActive(false);
        });

        #region generalButtons
        close.onClick.AddListener(() =>
        {
            deactivate();
        });
        showNextCities.onClick.AddListener(() =>
        {
            // Advances one page. The next and previous buttons are only shown by updateCitiesData
            // when that page exists.
            startSelectionIndex += selectCityButtons.Length;
            updateCitiesData();
        });
        showPreviousCities.onClick.AddListener(() =>
        {
            startSelectionIndex -= selectCityButtons.Length;
            updateCitiesData();
        });
        targetCity.onClick.AddListener(() =>
        {
            selectCitiesBackground.SetActive(true);
            
            // The home station recomputes connectedCities before the list is built, so the list
            // reflects the current connections.
            activeBus.homeStation.findConnectedCities();
            
            updateCitiesData();

            // Flag cleared again by closeSelection, deactivate and activateIt.
            GUI_Tycoon.openedCitySelection = true;
        });
        closeSelection.onClick.AddListener(() =>
        {
            selectCitiesBackground.SetActive(false);
            GUI_Tycoon.instance.tooltipGO.SetActive(false);

            GUI_Tycoon.openedCitySelection = false;
        });
        #endregion
        for(int i = 0;i < selectCityButtons.Length;i++)
        {
            // Copy of i so each listener reads its own slot; capturing i directly would give every
            // listener the loop's final value.
            int index = i;
            selectCityButtons[i].onClick.AddListener(()=> {
                CityScript target = citiesDisplayed[index];
                // With no target, the city becomes the target right away.
                if(activeBus.targetCity == null)//there is no target
                {
                    // Buses at busnum, busnum+5 and busnum+10 in the home station share one route.
                    // For example, indexInStation 7 gives busnum 2, so buses 2, 7 and 12 get the
                    // target. Only bus busnum is registered on the city and linked as an
                    // intermediate city in both directions.
                    int busnum = activeBus.indexInStation % 5;
                    BusScript foundbus = activeBus.homeStation.buses[busnum];
                    target.busesOverThisCity.Add(foundbus.homeStation.buses[busnum]);
                    target.addIntermediateCity(foundbus.homeStation.city.typeOfCity);
                    foundbus.homeStation.city.addIntermediateCity(target.typeOfCity);

                    foundbus.targetCity = target;
                    foundbus.prepareToRide();

                    #region otherBuses
                    int newbusnum = busnum + 5;
                    // Unity object truthiness skips null or destroyed entries. The third bus is
                    // checked only when the second exists.
                    if (activeBus.homeStation.buses[newbusnum])
                    {
                        foundbus = activeBus.homeStation.buses[newbusnum];
                        foundbus.targetCity = target;
                        foundbus.prepareToRide();

                        newbusnum = newbusnum + 5;
                        if (activeBus.homeStation.buses[newbusnum])
                        {
                            foundbus = activeBus.homeStation.buses[newbusnum];
                            foundbus.targetCity = target;
                            foundbus.prepareToRide();
                        }
                    }
                    #endregion
                }
                else//there is a target
                {
                    // With a target already set, the choice becomes newTarget instead of replacing
                    // targetCity.
                    int busnum = activeBus.indexInStation % 5;
                    BusScript foundbus = activeBus.homeStation.buses[busnum];
                    // Choosing the current target cancels the pending switch. For activeBus the
                    // current target is only listed while a switch is pending, because
                    // updateCitiesData hides newTarget if set, else targetCity.
                    if(target == foundbus.targetCity)
                    {
                        //revert to target
                        foundbus.newTarget.busesOverThisCity.Remove(foundbus);
                        foundbus.newTarget.recalculateIntermediateCities();
                        foundbus.newTarget = null;
                    }
                    else 
                    {
                        // The bus is unregistered from the city it was last registered on: the
                        // pending new target if there is one, otherwise the original target.
                        if (foundbus.newTarget)//a switch has been requested
                        {
                            //remove old newTarget
                            foundbus.newTarget.busesOverThisCity.Remove(foundbus);
                            foundbus.newTarget.recalculateIntermediateCities();
                        }
                        else//base switch
                        {
                            foundbus.targetCity.busesOverThisCity.Remove(foundbus);
                            foundbus.targetCity.recalculateIntermediateCities();
                        }
                        foundbus.newTarget = target;
                    }
                    
                    // Registers the first bus on the chosen city; in the revert case this re-adds
                    // it to its original target, which an earlier base switch removed it from.
                    target.busesOverThisCity.Add(foundbus);
                    target.addIntermediateCity(foundbus.homeStation.city.typeOfCity);
                    target.recalculateIntermediateCities();

                    #region otherBuses
                    // The other buses only receive newTarget. If that equals their own current
                    // target it is cleared, so they finish their current trip instead of
                    // switching.
                    int newbusnum = busnum + 5;
                    if (activeBus.homeStation.buses[newbusnum])
                    {
                        foundbus = activeBus.homeStation.buses[newbusnum];
                        foundbus.newTarget = target;

                        if (foundbus.newTarget == foundbus.targetCity)//it would revert to a target -> it will just not swtich but wait until the current city is reached
                        {
                            foundbus.newTarget = null;
                        }

                        newbusnum = newbusnum + 5;
                        if (activeBus.homeStation.buses[newbusnum])
                        {
                            foundbus = activeBus.homeStation.buses[newbusnum];
                            foundbus.newTarget = target;

                            if (foundbus.newTarget == foundbus.targetCity)
                            {
                                foundbus.newTarget = null;
                            }
                        }
                    }
                    #endregion
                }
                // Redraws the list so the chosen city drops out and the previously excluded one
                // reappears.
                updateCitiesData();
            });
        }
    }

    /// <summary>
    /// Fills the city buttons for the page starting at startSelectionIndex and toggles paging and
    /// the empty message.
    /// </summary>
    public void updateCitiesData()
    {
        // Selectable cities from this page onward. For example, 12 connected cities, a target set
        // and startSelectionIndex 5 give 12 - 5 - 1 = 6; with 5 buttons, next is shown because 6 >
        // 5.
        int count = activeBus.homeStation.connectedCities.Count - startSelectionIndex;

        if(activeBus.targetCity != null)
        {
            count--;//minus one because we are under the assumption that the target city is in connected cities
        }

        int selectionIndex = 0;

        // The excluded city is the pending new target if set, otherwise the target; with neither
        // set, no city is excluded.
        CityScript noCity = activeBus.newTarget ? activeBus.newTarget : activeBus.targetCity;

        // The loop fills buttons in order, skipping the excluded city and the cities of the pages
        // before, so each page starts where the last one ended.
        int skipped = 0;
        for(int i = 0;i < activeBus.homeStation.connectedCities.Count;i++)
        {
            CityScript target = activeBus.homeStation.connectedCities[i];
            
            if(noCity != target)
            {
                if (skipped < startSelectionIndex)
                {
                    skipped++;
                    continue;
                }
                // Buttons are coloured by city type. When terrainColorisator.useGreenTerrain is 2
                // or more, they also get that type's material from backgroundBlindPass.
                selectCityButtons[selectionIndex].image.color = GameManager.instance.ColorsOfCities[(int)target.typeOfCity];
                selectCityButtons[selectionIndex].gameObject.SetActive(true);
                selectCitiesNames[selectionIndex].text = target.name;
                citiesDisplayed[selectionIndex] = target;
                if (terrainColorisator.useGreenTerrain >= 2)
                {
                    selectCityButtons[selectionIndex].image.material = GUI_Tycoon.instance.backgroundBlindPass[(int)target.typeOfCity];
                }

                selectionIndex++;

                if(selectionIndex == selectCityButtons.Length)
                {
                    break;//stop when startSelectionIndex reached and filled up list
                }
            }
        }

        // Shown when the page has no city at all.
        noMoreCities.gameObject.SetActive(selectionIndex == 0);//display if nothing is available

        // Unused slots are hidden; their citiesDisplayed entries keep old cities but cannot be
        // clicked.
        for(int i = selectionIndex;i<selectCityButtons.Length;i++)
        {
            selectCityButtons[i].gameObject.SetActive(false);
        }

        // Previous is available on every page but the first.
        showPreviousCities.gameObject.SetActive(startSelectionIndex != 0);
        showNextCities.gameObject.SetActive(count > selectCityButtons.Length);
    }

    /// <summary>
    /// Builds (colour, count, type index) entries for the passengers on board, sorts them by count
    /// and shows the largest in the icon slots.
    /// </summary>
    public void updatePassangerDetails()
    {
        List<GUI_Tycoon.passangerData> data = new List<GUI_Tycoon.passangerData>();
        if(activeBus.passangersOnBoard > 0)
        {
            //passangers are all for same city: color:target, value:amount and the index. Index should be tergetCity / homeStation whichever set
            if(activeBus.targetIsHome)
            {
                // Direct passengers form one entry for the bus's current destination: the home
                // city while heading home, otherwise the target city.
                data.Add(new GUI_Tycoon.passangerData(GameManager.instance.ColorsOfCities[(int)activeBus.homeStation.city.typeOfCity], activeBus.passangersOnBoard, (int)activeBus.homeStation.city.typeOfCity));
            }
            else
            {
                // Relies on targetCity being set whenever passengers are on board and the bus is
                // not heading home.
                data.Add(new GUI_Tycoon.passangerData(GameManager.instance.ColorsOfCities[(int)activeBus.targetCity.typeOfCity], activeBus.passangersOnBoard, (int)activeBus.targetCity.typeOfCity));
            }
        }
        if(activeBus.hasIndirectPassangers)//use flags so there 0 does not need to be checked
        {
            //passangers are for multiple cities: color: solid set values, value, and the index is just i
            for(int i = 0;i < 7;i++)//always length of 7 -> create 7 ui displayers but only display the filled up ones
            {
                // Slots with zero passengers are skipped, so only city types actually carried get
                // entries.
                if(activeBus.passangersSorted[i] != 0)
                {
                    data.Add(new GUI_Tycoon.passangerData(GameManager.instance.ColorsOfCities[i], activeBus.passangersSorted[i], i));
                }
            }
        }

        //sort by value
        if(data.Count > 1)
        {
            // Bubble sort, largest count first, repeated until a pass makes no swap; equal counts
            // keep their order. For example, 3, 8, 5 becomes 8, 3, 5, then 8, 5, 3, and the second
            // pass makes no swap.
            bool swapped = true;

            while(swapped)
            {
                swapped = false;
                for (int i = 0; i < data.Count - 1; i++)
                {
                    if (data[i].value < data[i + 1].value)
                    {
                        GUI_Tycoon.passangerData swapper = data[i];
                        data[i] = data[i + 1];
                        data[i + 1] = swapper;
                        swapped = true;
                    }
                }
            }
        }

        // The list can hold up to eight entries (one direct, seven indirect). After sorting, only
        // the six largest are displayed.
        for (int i = 0; i < 6; i++)//limit to 6 since 7 is the worst case
        {
            if (i < data.Count)
            {
                passangers[i].gameObject.SetActive(true);
                passangers[i].color = data[i].color;
                if (terrainColorisator.useGreenTerrain >= 2)
                {
                    // The sprite is picked by the entry's type index, the same index used for its
                    // colour.
                    passangers[i].sprite = GUI_Tycoon.instance.colorBlindPass[data[i].index];
                }

                passangerTexts[i].text = data[i].value.ToString();
            }
            else
            {
                passangers[i].gameObject.SetActive(false);
            }
        }
    }
    
    /// <summary>
    /// Clearing activated and hardActive makes the next activateIt redraw fully. It also clears the
    /// selection flag and calls MyMovementTycoon.builderInstance.unsetFollow.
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
    /// Returns early only when the panel is active, hardActive is set and the bus is the same one.
    /// Otherwise it redraws everything, fills the caches used by checkUpdate and resets paging.
    /// </summary>
    public void activateIt()
    {
        if(activated && hardActive && lastBus == activeBus)
        {
            //no changes at all required!
            return;
        }
        //display bus
        displayBus.sprite = activeBus.icon;

        //disable select cities bacground
        selectCitiesBackground.SetActive(false);

        //update passanger details
        updatePassangerDetails();

        activated = true;
        recycleBus.SetActive(false);
        mainButtons.SetActive(true);
        upgradeButtons.SetActive(false);

        // Hidden from level 3 up, which leaves the upgrade listener handling levels 1 and 2 only.
        upgrade.gameObject.SetActive(activeBus.level < 3);

        lastBus = activeBus;

        homeStation.image.color = GameManager.instance.ColorsOfCities[(int)activeBus.homeStation.city.typeOfCity];
        homeStationText.text = activeBus.homeStation.city.name;

        if (terrainColorisator.useGreenTerrain >= 2)
        {
            homeStation.image.material = GUI_Tycoon.instance.backgroundBlindPass[(int)activeBus.homeStation.city.typeOfCity];
        }

        if (activeBus.targetCity == null)
        {
            direction.gameObject.SetActive(false);

            targetCity.image.color = Color.white;
            targetCityText.text = "Add destination";
            // Cache values record what was drawn, so checkUpdate redraws only when the bus
            // changes.
            lastHomeTarget = activeBus.targetIsHome;
            targetCityCache = null;

            if (terrainColorisator.useGreenTerrain >= 2)
            {
                targetCity.image.material = GUI_Tycoon.instance.backgroundBlindPass[0];//   white
            }
        }
        else
        {
            direction.gameObject.SetActive(true);
            if (activeBus.targetIsHome)
            {
                // Positive x scale points the arrow one way while heading home; -0.3 mirrors it
                // while heading to the target.
                direction.localScale = new Vector3(0.3f, 0.3f, 0.3f);
            }
            else
            {
                direction.localScale = new Vector3(-0.3f, 0.3f, 0.3f);
            }

            targetCity.image.color = GameManager.instance.ColorsOfCities[(int)activeBus.targetCity.typeOfCity];
            targetCityText.text = activeBus.targetCity.name;

            lastHomeTarget = activeBus.targetIsHome;
            targetCityCache = activeBus.targetCity;
            if (terrainColorisator.useGreenTerrain >= 2)
            {
                targetCity.image.material = GUI_Tycoon.instance.backgroundBlindPass[(int)activeBus.targetCity.typeOfCity];
            }
        }

        //new Target here
        if(activeBus.newTarget == null)
        {
            newTargetButton.gameObject.SetActive(false);
            newTargetCache = null;
        }
        else
        {
            newTargetCache = activeBus.newTarget;
            newTargetButton.gameObject.SetActive(true);
            newTargetButton.color = GameManager.instance.ColorsOfCities[(int)activeBus.newTarget.typeOfCity];
            newTargetText.text = activeBus.newTarget.name;

            if (terrainColorisator.useGreenTerrain >= 2)
            {
                newTargetButton.material = GUI_Tycoon.instance.backgroundBlindPass[(int)activeBus.newTarget.typeOfCity];
            }
        }

        // Each activation starts the city list on its first page.
        startSelectionIndex = 0;
        GUI_Tycoon.openedCitySelection = false;
    }

    /// <summary>
    /// Redraws only what differs from the caches. The arrow's orientation is reset only when
    /// targetIsHome changes, and the target branch just toggles its visibility. Icon and passengers
    /// are not refreshed here.
    /// </summary>
    public void checkUpdate()
    {
        if(activeBus.targetIsHome != lastHomeTarget)
        {
            lastHomeTarget = activeBus.targetIsHome;
            if (activeBus.targetIsHome)
            {
                direction.localScale = new Vector3(0.3f, 0.3f, 0.3f);
            }
            else
            {
                direction.localScale = new Vector3(-0.3f, 0.3f, 0.3f);
            }
        }
        // A cleared target hides the arrow and shows the placeholder text, matching activateIt.
        if(targetCityCache != activeBus.targetCity)
        {
            targetCityCache = activeBus.targetCity;
            if (activeBus.targetCity == null)
            {
                direction.gameObject.SetActive(false);

                targetCity.image.color = Color.white;
                targetCityText.text = "Add destination";

                if (terrainColorisator.useGreenTerrain >= 2)
                {
                    targetCity.image.material = GUI_Tycoon.instance.backgroundBlindPass[0];//   white
                }
            }
            else
            {
                direction.gameObject.SetActive(true);

                targetCity.image.color = GameManager.instance.ColorsOfCities[(int)activeBus.targetCity.typeOfCity];
                targetCityText.text = activeBus.targetCity.name;

                if (terrainColorisator.useGreenTerrain >= 2)
                {
                    targetCity.image.material = GUI_Tycoon.instance.backgroundBlindPass[(int)activeBus.targetCity.typeOfCity];
                }
            }
        }

        //new Target here
        if (newTargetCache != activeBus.newTarget)
        {
            if (activeBus.newTarget == null)
            {
                newTargetButton.gameObject.SetActive(false);
                newTargetCache = null;
            }
            else
            {
                newTargetCache = activeBus.newTarget;
                newTargetButton.gameObject.SetActive(true);
                newTargetButton.color = GameManager.instance.ColorsOfCities[(int)activeBus.newTarget.typeOfCity];

                if (terrainColorisator.useGreenTerrain >= 2)
                {
                    newTargetButton.material = GUI_Tycoon.instance.backgroundBlindPass[(int)activeBus.newTarget.typeOfCity];
                }

                newTargetText.text = activeBus.newTarget.name;
            }
        }
    }
}
