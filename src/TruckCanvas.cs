/*
 * Drives the info panel for one truck: its home and target depots, cargo, upgrades, recycling and
 * a paged list for choosing a destination. Start wires every button once. activateIt fills the
 * panel from activeTruck and stores what it drew in the cache fields. checkUpdate then compares
 * those caches with the truck and redraws only the parts that changed. updateCitiesData fills one
 * page of destination buttons from the home station's connected cities, starting at
 * startSelectionIndex. The static GUI_Tycoon.openedCitySelection flag is raised while the
 * destination list is open and cleared whenever this panel closes it.
 */
using UnityEngine;
using UnityEngine.UI;

public class TruckCanvas : MonoBehaviour
{
    public TruckScript activeTruck;
    public Image displayBus;
    public Image background;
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

    /// <summary>
    /// selectCityButtons, selectCitiesNames and citiesDisplayed are parallel arrays: slot i of each
    /// belongs to the same on-screen button.
    /// </summary>
    public Button[] selectCityButtons;
    public Text[] selectCitiesNames;
    public GameObject selectCitiesBackground;
    public Button closeSelection ;
    public Button showNextCities;
    public Button showPreviousCities;
    public CityScript[] citiesDisplayed;
    /// <summary>
    /// Index into homeStation.connectedCities where the current page starts. It moves by one page
    /// of buttons and returns to 0 in activateIt.
    /// </summary>
    int startSelectionIndex = 0;
    public Text noMoreCities;

    public Image material;
    public Text materialTexts;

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
    /// Last drawn target, direction and pending target. checkUpdate redraws a part only when the
    /// truck's value differs from its cache.
    /// </summary>
    private TruckDepot targetCityCache;
    private bool lastHomeTarget;
    private TruckDepot newTargetCache;
    public Image newTargetButton;
    public Text newTargetText;

    /// <summary>
    /// activateIt skips the redraw when the panel is already activated and hardActive for this same
    /// truck.
    /// </summary>
    public TruckScript lastTruck;

    void Start()
    {
        // Sized to the button count so each selection button has a slot for the city it shows.
        citiesDisplayed = new CityScript[selectCityButtons.Length];

        // Swaps the main buttons for the recycle confirmation and closes the destination list, so
        // the two never show together.
        recycle.onClick.AddListener(() =>
        {
            recycleBus.SetActive(true);
            mainButtons.SetActive(false);

            selectCitiesBackground.SetActive(false);
            GUI_Tycoon.instance.tooltipGO.SetActive(false);
            GUI_Tycoon.openedCitySelection = false;
        });

        recycleBack.onClick.AddListener(() =>
        {
            recycleBus.SetActive(false);
            mainButtons.SetActive(true);

            GUI_Tycoon.instance.tooltipGO.SetActive(false);
        });

        // Recycles activeTruck, then closes the panel through deactivate, which also clears the
        // selection flag.
        recycleConfirm.onClick.AddListener(() =>
        {
            activeTruck.recycleBus();
            deactivate();
        });

        // At level 1 both upgrades are offered with price1. At any other level upgrade1 is hidden,
        // and only upgrade2 with price2 remains.
        upgrade.onClick.AddListener(() =>
        {
            mainButtons.SetActive(false);
            upgradeButtons.SetActive(true);

            selectCitiesBackground.SetActive(false);
            GUI_Tycoon.openedCitySelection = false;
            GUI_Tycoon.instance.tooltipGO.SetActive(false);

            if(activeTruck.level == 1)
            {
                upgrade1.gameObject.SetActive(true);

                price1.SetActive(true);
                price2.SetActive(false);
            }
            else
            {
                upgrade1.gameObject.SetActive(false);

                price1.SetActive(false);
                price2.SetActive(true);
            }
        });

        upgrade1.onClick.AddListener(() =>
        {
            // With too little money nothing happens and the upgrade panel stays open. On success
            // the cost is both charged and recorded as a purchase, and the icon is refreshed for
            // the new model.
            if (GameManager.money >= GameManager.instance.upgradetruckB)
            {
                activeTruck.upgrade(GameManager.instance.truckB);
                GUI_Tycoon.instance.pay(GameManager.instance.upgradetruckB);
                DataStorage.instance.addPayment(DataStorage.kindOfPayment.purchase, GameManager.instance.upgradetruckB, DataStorage.kindOfSource.other);

                mainButtons.SetActive(true);
                upgradeButtons.SetActive(false);
                displayBus.sprite = activeTruck.icon;

                GUI_Tycoon.instance.tooltipGO.SetActive(false);
            }
        });

        // Both branches upgrade to truckC. The charge is upgradetruckC from level 1 and
        // upgradetruckC2 from any other level.
        upgrade2.onClick.AddListener(() =>
        {
            if (activeTruck.level == 1)
            {
                if (GameManager.money >= GameManager.instance.upgradetruckC)
                {
                    activeTruck.upgrade(GameManager.instance.truckC);
                    GUI_Tycoon.instance.pay(GameManager.instance.upgradetruckC);
                    DataStorage.instance.addPayment(DataStorage.kindOfPayment.purchase, GameManager.instance.upgradetruckC, DataStorage.kindOfSource.other);

                    mainButtons.SetActive(true);
                    upgradeButtons.SetActive(false);
                    displayBus.sprite = activeTruck.icon;

                    GUI_Tycoon.instance.tooltipGO.SetActive(false);
                }
            }
            else if (GameManager.money >= GameManager.instance.upgradetruckC2)
            {
                activeTruck.upgrade(GameManager.instance.truckC);
                GUI_Tycoon.instance.pay(GameManager.instance.upgradetruckC2);
                DataStorage.instance.addPayment(DataStorage.kindOfPayment.purchase, GameManager.instance.upgradetruckC2, DataStorage.kindOfSource.other);

                mainButtons.SetActive(true);
                upgradeButtons.SetActive(false);
                displayBus.sprite = activeTruck.icon;

                GUI_Tycoon.instance.tooltipGO.SetActive(false);
            }
        });

        back2.onClick.AddListener(() =>
        {
            mainButtons.SetActive(true);
            upgradeButtons.SetActive(false);
        });

        close.onClick.AddListener(() =>
        {
            deactivate();
        });

        // One page forward equals the button count. updateCitiesData shows these paging buttons
        // only when a page exists in that direction.
        showNextCities.onClick.AddListener(() =>
        {
            startSelectionIndex += selectCityButtons.Length;
            updateCitiesData();
        });
        showPreviousCities.onClick.AddListener(() =>
        {
            startSelectionIndex -= selectCityButtons.Length;
            updateCitiesData();
        });

        // Recomputes the home station's connected cities before drawing, so the page is built from
        // a freshly computed list.
        targetCity.onClick.AddListener(() =>
        {
            
            selectCitiesBackground.SetActive(true);
            activeTruck.homeStation.findConnectedCities();
            updateCitiesData();
            GUI_Tycoon.openedCitySelection = true;
            
        });

        closeSelection.onClick.AddListener(() =>
        {

            selectCitiesBackground.SetActive(false);
            GUI_Tycoon.instance.tooltipGO.SetActive(false);
            GUI_Tycoon.openedCitySelection = false;

        });

        for (int i = 0; i < selectCityButtons.Length; i++)
        {
            // Copies the loop variable so each listener keeps its own button index.
            int index = i;
            selectCityButtons[i].onClick.AddListener(() =>
            {
                var newTarget = citiesDisplayed[index].truckDepot;
                
                // A truck with no target gets the depot directly and is sent off with
                // prepareToRide.
                if (activeTruck.targetStation == null)
                {                             
                    // Trucks come in pairs in homeStation.trucks, at indexInStation modulo 5 and
                    // at that index plus 5. For example, indexInStation 7 gives slots 2 and 7. The
                    // second slot is used only when it holds a truck.
                    int indexHelper = activeTruck.indexInStation % 5;
                    var truck = activeTruck.homeStation.trucks[indexHelper];
                    truck.targetStation = newTarget;
                    truck.prepareToRide();

                    int specialIndex = indexHelper + 5;
                    if (activeTruck.homeStation.trucks[specialIndex])
                    {
                        truck = activeTruck.homeStation.trucks[specialIndex];
                        truck.targetStation = newTarget;
                        truck.prepareToRide();
                    }
                }
                else
                {
                    // A truck that already has a target gets the depot as newTarget instead, and
                    // picking its current target clears newTarget. Each truck of the pair is
                    // compared with its own target.
                    int indexHelper = activeTruck.indexInStation % 5;
                    var truck = activeTruck.homeStation.trucks[indexHelper];
                    if(newTarget == truck.targetStation)
                    {
                        truck.newTarget = null;
                    }
                    else
                    {
                        truck.newTarget = newTarget;
                    }

                    int specialIndex = indexHelper + 5;
                    if (activeTruck.homeStation.trucks[specialIndex])
                    {
                        truck = activeTruck.homeStation.trucks[specialIndex];
                        if (newTarget == truck.targetStation)
                        {
                            truck.newTarget = null;
                        }
                        else
                        {
                            truck.newTarget = newTarget;
                        }
                    }
                }
                // Redraws the list so the newly chosen depot drops out of it, then syncs the
                // target buttons.
                updateCitiesData();

                checkUpdate();

            });
        }
    }

    public void updateCitiesData()
    {
        // Cities left from this page on, minus one for the target, which is never listed, when it
        // lies at or after the page start. Example: 12 connected, start 6, with a target there gives 5.
        int realCount = activeTruck.homeStation.connectedCities.Count - startSelectionIndex;
        // Uses the pending target when one is set, otherwise the current one. That depot is left
        // out of the list.
        TruckDepot targetStation = activeTruck.newTarget ? activeTruck.newTarget : activeTruck.targetStation;
        // IndexOf gives -1 when the target is not in the list, so nothing is subtracted.
        if (activeTruck.homeStation.connectedCities.IndexOf(targetStation) >= startSelectionIndex)
        {
            realCount -= 1;
        }
        

        int helper = 0;


        // Fills buttons in list order from the page start, skips the target, and stops once every
        // button is used.
        for (int i = startSelectionIndex; i < activeTruck.homeStation.connectedCities.Count; i++)
        {
            var currentCity = activeTruck.homeStation.connectedCities[i];
            if (targetStation != currentCity)
            {
                selectCityButtons[helper].image.color = GameManager.instance.ColorsOfCities[(int)currentCity.city.typeOfCity];
                selectCityButtons[helper].gameObject.SetActive(true);
                selectCitiesNames[helper].text = currentCity.city.name;
                citiesDisplayed[helper] = currentCity.city;
                // When useGreenTerrain is 2 or more, the button also takes the backgroundBlindPass
                // material for the city's type.
                if (terrainColorisator.useGreenTerrain >= 2)
                {
                    selectCityButtons[helper].image.material = GUI_Tycoon.instance.backgroundBlindPass[(int)currentCity.city.typeOfCity];
                }
                helper++;


                if (helper == selectCityButtons.Length)
                {
                    break;
                }
            }
        }

        // The empty-page notice shows only when no button was filled.
        noMoreCities.gameObject.SetActive(helper == 0);

        for (int i = helper; i < selectCityButtons.Length; i++)
        {
            selectCityButtons[i].gameObject.SetActive(false);
        }

        showPreviousCities.gameObject.SetActive(startSelectionIndex != 0);
        // With 6 buttons, 12 connected cities, start 0 and the target at index 3, realCount is 11,
        // so next is shown. From start 6 the target lies before the page, realCount is 6 and next
        // is hidden.
        showNextCities.gameObject.SetActive(realCount > selectCityButtons.Length);

    }

    public void updatePassangerDetails()
    {
        // The cargo icon and count appear only when the truck carries something. A resource not
        // listed in the switch keeps the previous sprite.
        if (activeTruck.loadedCapacity > 0)
        {
            material.gameObject.SetActive(true);
            materialTexts.text = activeTruck.loadedCapacity.ToString();


            switch (activeTruck.resource)
            {
                case GameManager.Resource.bricks:
                    material.sprite = GameManager.instance.bricksIcon;
                    break;
                case GameManager.Resource.wood:
                    material.sprite = GameManager.instance.logsIcon;
                    break;
                case GameManager.Resource.oil:
                    material.sprite = GameManager.instance.oilIcon;
                    break;
                case GameManager.Resource.coal:
                    material.sprite = GameManager.instance.coalIcon;
                    break;
                case GameManager.Resource.containers:
                    material.sprite = GameManager.instance.containerIcon;
                    break;
            }
        }
        else
        {
            material.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Closes the panel, clears both active flags and the destination-list flag, and tells
    /// builderInstance to stop following.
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

    public void activateIt()
    {
        // Repeated calls for the same truck while the panel is active change nothing, so the
        // current page and any open sub-panel are kept.
        if (activated && hardActive && lastTruck == activeTruck)
        {
            return;
        }
        lastTruck = activeTruck;

        displayBus.sprite = activeTruck.icon;
        selectCitiesBackground.SetActive(false);

        updatePassangerDetails();

        activated = true;

        mainButtons.SetActive(true);
        upgradeButtons.SetActive(false);

        // The upgrade button shows only below level 3.
        upgrade.gameObject.SetActive(activeTruck.level < 3);

        recycleBus.SetActive(false);


        homeStation.image.color = GameManager.instance.ColorsOfCities[(int)activeTruck.homeStation.city.typeOfCity];

        if (terrainColorisator.useGreenTerrain >= 2)
        {
            homeStation.image.material = GUI_Tycoon.instance.backgroundBlindPass[(int)activeTruck.homeStation.city.typeOfCity];
        }

        homeStationText.text = activeTruck.homeStation.city.name;

        // Without a target the button invites choosing one and the direction arrow is hidden. The
        // caches are still set so checkUpdate does not redraw the same state.
        if (activeTruck.targetStation == null)
        {
            direction.gameObject.SetActive(false);

            targetCity.image.color = Color.white;
            targetCityText.text = "Add destination";
            lastHomeTarget = activeTruck.targetIsHome;
            targetCityCache = null;
            if (terrainColorisator.useGreenTerrain >= 2)
            {
                targetCity.image.material = GUI_Tycoon.instance.backgroundBlindPass[0];
            }
        }
        else
        {
            direction.gameObject.SetActive(true);

            // A negative x scale mirrors the arrow: it points one way when heading home and is
            // mirrored when heading to the target.
            direction.localScale = activeTruck.targetIsHome ? new Vector3(0.3f, 0.3f, 0.3f) : new Vector3(-0.3f, 0.3f, 0.3f);

            targetCity.image.color = GameManager.instance.ColorsOfCities[(int)activeTruck.targetStation.city.typeOfCity];
            targetCityText.text = activeTruck.targetStation.city.name;
            lastHomeTarget = activeTruck.targetIsHome;
            targetCityCache = activeTruck.targetStation;

            if (terrainColorisator.useGreenTerrain >= 2) {
                targetCity.image.material = GUI_Tycoon.instance.backgroundBlindPass[(int)activeTruck.targetStation.city.typeOfCity];
            }  
        }

        if (activeTruck.newTarget == null)
        {
            newTargetButton.gameObject.SetActive(false);

            newTargetCache = null;
        }
        else
        {
            newTargetCache = activeTruck.newTarget;

            newTargetButton.gameObject.SetActive(true);

            newTargetButton.color = GameManager.instance.ColorsOfCities[(int)activeTruck.newTarget.city.typeOfCity];
            newTargetText.text = activeTruck.newTarget.city.name;

            if (terrainColorisator.useGreenTerrain >= 2)
            {
                targetCity.image.material = GUI_Tycoon.instance.backgroundBlindPass[(int)activeTruck.newTarget.city.typeOfCity];
            }
        }

        // Each activation starts the destination list on its first page and marks it closed,
        // matching the hidden selection background above.
        startSelectionIndex = 0;
        GUI_Tycoon.openedCitySelection = false;

    }

    /// <summary>
    /// Compares each cached value with the truck and redraws only what differs, so repeated calls
    /// leave an unchanged panel untouched.
    /// </summary>
    public void checkUpdate()
    {
        if (lastHomeTarget != activeTruck.targetIsHome)
        {
            lastHomeTarget = activeTruck.targetIsHome;
            direction.localScale = activeTruck.targetIsHome ? new Vector3(0.3f, 0.3f, 0.3f) :new Vector3(-0.3f, 0.3f, 0.3f);
        }

        // A target cleared to null falls back to the white Add destination button with the arrow
        // hidden.
        if (targetCityCache != activeTruck.targetStation)
        {
            targetCityCache = activeTruck.targetStation;
            if (activeTruck.targetStation == null)
            {
                direction.gameObject.SetActive(false);

                targetCity.image.color = Color.white;
                targetCityText.text = "Add destination";

                if (terrainColorisator.useGreenTerrain >= 2)
                {
                    targetCity.image.material = GUI_Tycoon.instance.backgroundBlindPass[0];
                }
            }
            else
            {
                direction.gameObject.SetActive(true);
                targetCity.image.color = GameManager.instance.ColorsOfCities[(int)activeTruck.targetStation.city.typeOfCity];
                targetCityText.text = activeTruck.targetStation.city.name;

                if (terrainColorisator.useGreenTerrain >= 2)
                {
                    targetCity.image.material = GUI_Tycoon.instance.backgroundBlindPass[(int)activeTruck.targetStation.city.typeOfCity];
                }
            }
           
        }

        // Unlike the other caches, newTargetCache is set inside each branch, to null or to the new
        // pending target.
        if (newTargetCache != activeTruck.newTarget)
        {
            if (activeTruck.newTarget == null)
            {
                newTargetButton.gameObject.SetActive(false);

                newTargetCache = null;
            }
            else
            {
                newTargetCache = activeTruck.newTarget;

                newTargetButton.gameObject.SetActive(true);

                newTargetButton.color = GameManager.instance.ColorsOfCities[(int)activeTruck.newTarget.city.typeOfCity];
                newTargetText.text = activeTruck.newTarget.city.name;

                if (terrainColorisator.useGreenTerrain >= 2)
                {
                    targetCity.image.material = GUI_Tycoon.instance.backgroundBlindPass[(int)activeTruck.newTarget.city.typeOfCity];
                }
            }
        }
    }
}
