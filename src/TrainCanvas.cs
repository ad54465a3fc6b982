/*
 * Runs the UI panel for one selected train. It shows the locomotive and wagon counts, the route as
 * a row of coloured city slots, the cargo breakdown, and a traffic-light start button. Start
 * registers the button handlers once. Those handlers change activeTrain's route lists, wagons,
 * level and flags, then call the update methods to redraw. activateIt does a full refresh whenever
 * a train is shown. lastShownID, the route slot whose details are open, is shared by the display,
 * move and remove methods. A copied route stays in private clipboard fields so it can be pasted
 * onto another train.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TrainCanvas : MonoBehaviour {

    // PROPERTIES PER TRAIN
    public TrainScript activeTrain;
    public Button addVagoonPeople;
    public Button addVagoonResources;
    public Image displayTrains_Loco;
    public Image displayTrains_VagonA;
    public Button displayTrains_VagonA_Btn;
    public Image displayTrains_VagonB;
    public Button displayTrains_VagonB_Btn;
    public Text displayText_VagonA;
    public Text displayText_VagonB;
    public GameObject vagonsButtons;
    public Button startTrain;
    public Image background;
    /// <summary>
    /// activateIt skips its refresh only when both flags are true and lastTrain is still the active
    /// train. activateIt sets activated but not hardActive, and deactivate clears both so the next
    /// activation always redraws.
    /// </summary>
    public bool hardActive, activated;
    public Button close;

    public bool visible;
    public Image singlePixel;
    /// <summary>
    /// One button per route slot. The slot whose index equals the route's city count is the "+"
    /// slot, which opens city selection instead of city details.
    /// </summary>
    public Button[] citiesColors; // 0-8
    public Text[] citiesColorsText; // 0-8

    // CITY DETAILS
    public GameObject cityDetailsParent;
    public Image cityNameImage;
    public Text cityNameImageText;
    public Button moveCityBack, moveCityForward, removeCity;

    public Button circle;
    /// <summary>
    /// Indexed by lastShownID. At most one pointer is visible, marking the slot whose details are
    /// open.
    /// </summary>
    public Image[] pointersToCity; // 0-8
    public Sprite cycleSprite, noncycleSprite;

    // WARNINGS
    public GameObject warning, warning2;

    // START TRAIN 
    public Sprite redLight, greenLight, yellowLight, greenLightWarning;
    /// <summary>
    /// The train last refreshed by activateIt. It is compared with activeTrain to skip a redundant
    /// refresh.
    /// </summary>
    public TrainScript lastTrain;
    private enum trainState { green, yellow, red }
    /// <summary>
    /// Written only by getTrainState and read by updateStartTrainIcon, so the icon reflects the
    /// state at the last getTrainState call.
    /// </summary>
    private trainState actualState;
    #region TRAIN STATE
    /// <summary>
    /// Maps actualState to the start-button sprite without recomputing it. In the green state, a
    /// pending or confirmed protocol override shows the warning variant instead of plain green.
    /// </summary>
    private void updateStartTrainIcon()
    {
        switch (actualState)
        {
            case trainState.green:
                if (activeTrain.protocolOverrided || activeTrain.OverrideProtocolConfirmed)
                {
                    startTrain.image.sprite = greenLightWarning;
                }
                else
                {
                    startTrain.image.sprite = greenLight;
                }
                break;
            case trainState.yellow:
                startTrain.image.sprite = yellowLight;
                break;
            case trainState.red:
                startTrain.image.sprite = redLight;
                break;
            default: break;
        }
    }
    /// <summary>
    /// getTrainState must run first, because updateStartTrainIcon only reads the state it leaves
    /// behind.
    /// </summary>
    public void verifyTrainData()
    {
        getTrainState();
        updateStartTrainIcon();
    }
    /// <summary>
    /// Red when the train is neither running nor waiting to start, or when it is set to stop at the
    /// next station. Yellow only when it is running at speed exactly 0, has a dirRail that is a
    /// junction or has a train in front, and neither override flag is set. Example: running, speed
    /// 0, dirRail.isJunction true, both override flags false gives yellow; with
    /// OverrideProtocolConfirmed true it gives green, which the icon shows with the warning sprite.
    /// </summary>
    private void getTrainState()
    {
        if ((activeTrain.running || activeTrain.waitForStart) && !activeTrain.stopInNextStation)
        {
            if (activeTrain.running && activeTrain.trainSpeed == 0 && activeTrain.dirRail)
            {
                if (activeTrain.dirRail.isJunction || activeTrain.trainInfront != null)
                {
                    if (!activeTrain.protocolOverrided && !activeTrain.OverrideProtocolConfirmed)
                    {
                        actualState = trainState.yellow;
                    }
                    else
                    {
                        actualState = trainState.green;
                    }
                }
                else
                {
                    actualState = trainState.green;
                }
            }
            else
            {
                actualState = trainState.green;
            }
        }
        else
        {
            actualState = trainState.red;
        }
    }
    #endregion TRAIN STATE

    // COPY & PASTE
    public Button copyTrack, pasteTrack;

    // SELECT NEW CITY
    public Button[] selectCityButtons; // 0-8
    public Text[] selectCitiesNames;
    public GameObject selectCitiesBackground;
    public Button closeSelection, showNextCities, showPreviousCities;
    /// <summary>
    /// Maps each selection button index to the city it currently shows. updateCitiesData fills it,
    /// and Start sizes it to match selectCityButtons.
    /// </summary>
    public CityScript[] citiesDisplayed;
    /// <summary>
    /// Offset into the linked junction's ConnectedCities where the current selection page starts.
    /// Paging moves it by one page of buttons, and the "+" slot resets it to 0.
    /// </summary>
    int startSelectionIndex = 0;
    public Text noMoreCities;

    // FREE STATION
    public Image[] passangers; // 0-6
    public Text[] passangerTexts; // 0-6
    public Text totalPassangers;

    /// <summary>
    /// -1 means no route slot's details are open. Otherwise it is an index into the active train's
    /// citiesOnRoute.
    /// </summary>
    private int lastShownID = -1;

    #region START

    private void Start()
    {
        // Must be allocated before any selection button can be clicked, because the handlers index
        // it with the button's own index.
        citiesDisplayed = new CityScript[selectCityButtons.Length];

        // Needs at least two cities on the route, otherwise only warning2 is shown. A stopped
        // train that is not waiting toggles the override if running: it clears both flags when
        // already overridden, otherwise it requests an override. If not running, the train is
        // started. A moving or waiting train cycles its flags: it first clears stopInNextStation,
        // otherwise clears waitForStart, otherwise sets stopInNextStation.
        startTrain.onClick.AddListener(new UnityEngine.Events.UnityAction(() => {

            if (activeTrain.runThisRoute.citiesOnRoute.Count >= 2)
            {
                if (activeTrain.trainSpeed == 0 && !activeTrain.waitForStart)
                {
                    if (activeTrain.running)
                    {
                        if (activeTrain.protocolOverrided)
                        {
                            activeTrain.protocolOverrided = false;
                            activeTrain.OverrideProtocolConfirmed = false;
                        }
                        else
                        {
                            activeTrain.overrideProtocol();
                        }
                    }
                    else
                    {
                        activeTrain.StartTrain();
                        updateStartTrainIcon();
                    }
                }
                else
                {
                    if (activeTrain.stopInNextStation)
                    {
                        activeTrain.stopInNextStation = false;
                        updateStartTrainIcon();
                    }
                    else if( activeTrain.waitForStart)
                    {
                        activeTrain.waitForStart = false;
                        updateStartTrainIcon();
                    }
                    else
                    {
                        activeTrain.stopInNextStation = true;
                        updateStartTrainIcon();
                    }
                }
            }
            else
            {
                warning2.SetActive(true);
            }
        }));
        // Copies the route entries into this panel's own lists, so later edits to the source
        // train's lists leave the clipboard unchanged. The CityScript objects themselves are
        // shared. Paste is enabled at once; activateIt re-evaluates it with getPasteCondition for
        // the next train shown.
        copyTrack.onClick.AddListener(new UnityEngine.Events.UnityAction(()=> {
            citiesOnRoute.Clear();
            colorsOnRoute.Clear();
            citiesOnRoute.AddRange(activeTrain.runThisRoute.citiesOnRoute);
            colorsOnRoute.AddRange(activeTrain.runThisRoute.colorsOnRoute);
            circular = activeTrain.circle;
            pasteTrack.interactable = true;
        }));
        // Replaces the active train's route with the clipboard, then re-derives routeIndex. If the
        // train stands at its target station, the index points just past that city. Otherwise it
        // points at the target station's city, or at CityCurrent when there is no target. If no
        // city matches, routeIndex keeps its old value. Example: the pasted route is [A,B,C] and
        // the train stands at its target station in B, so routeIndex becomes 2 and C is next.
        pasteTrack.onClick.AddListener(new UnityEngine.Events.UnityAction(() => {

            // TRAINS OVER CITY
            activeTrain.runThisRoute.citiesOnRoute.Clear();
            activeTrain.runThisRoute.colorsOnRoute.Clear();
            // COPY OVER DATA
            activeTrain.runThisRoute.citiesOnRoute.AddRange(citiesOnRoute);
            activeTrain.runThisRoute.colorsOnRoute.AddRange(colorsOnRoute);
            activeTrain.circle = circular;
            circle.image.sprite = activeTrain.circle ? cycleSprite : noncycleSprite;
            // SET INDEX
            if (activeTrain.onThisRail.stationRail && activeTrain.onThisRail.StopStation == activeTrain.targetStation)
            {
                for (int i = 0; i < activeTrain.runThisRoute.citiesOnRoute.Count; i++)
                {
                    if (activeTrain.runThisRoute.citiesOnRoute[i] == activeTrain.onThisRail.StopStation.city)
                    {
                        activeTrain.routeIndex = i + 1;
                        break;
                    }
                }
            }
            else if (activeTrain.targetStation)
            {

                for (int i = 0; i < activeTrain.runThisRoute.citiesOnRoute.Count; i++)
                {
                    if (activeTrain.runThisRoute.citiesOnRoute[i] == activeTrain.targetStation.city)
                    {
                        activeTrain.routeIndex = i;
                        break;
                    }
                }
            }
            else
            {
                for (int i = 0; i < activeTrain.runThisRoute.citiesOnRoute.Count; i++)
                {
                    if (activeTrain.runThisRoute.citiesOnRoute[i] == activeTrain.CityCurrent)
                    {
                        activeTrain.routeIndex = i;
                        break;
                    }
                }
            }
            // UPDATE DISPLAY
            lastShownID = activeTrain.routeIndex;
            updateTrackChanges();
        }));
        // Swaps the main buttons for the recycle confirmation group and closes any open city
        // selection.
        recycle.onClick.AddListener(new UnityEngine.Events.UnityAction(()=> {
            recycleTrain.SetActive(true);
            mainButtons.SetActive(false);
            selectCitiesBackground.SetActive(false);
            GUI_Tycoon.instance.tooltipGO.SetActive(false);
            GUI_Tycoon.openedCitySelection = false;
        }));
        recycleBack.onClick.AddListener(new UnityEngine.Events.UnityAction(() => {
            recycleTrain.SetActive(false);
            mainButtons.SetActive(true);
            GUI_Tycoon.instance.tooltipGO.SetActive(false);
        }));
        recycleConfirm.onClick.AddListener(new UnityEngine.Events.UnityAction(() => {
            activeTrain.recycleTrain();
            // The train is recycled before the panel hides, so deactivate runs with the same
            // activeTrain reference.
            deactivate();
        }));
        // Upgrade train
        upgrade.onClick.AddListener(new UnityEngine.Events.UnityAction(()=> {
            mainButtons.SetActive(false);
            upgradeButtons.SetActive(true);
            selectCitiesBackground.SetActive(false);
            if(activeTrain.level == 1)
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
            GUI_Tycoon.instance.tooltipGO.SetActive(false);
            GUI_Tycoon.openedCitySelection = false;
        }));
        // Does nothing when money is short, and the upgrade group stays open. On success the order
        // is: upgrade the locomotive, pay, log the payment, return to the main buttons, then
        // redraw the train.
        upgrade1.onClick.AddListener(new UnityEngine.Events.UnityAction(()=> {
            if(GameManager.money >= GameManager.instance.locoCostBUpgrade)
            {
                activeTrain.upgrade(GameManager.instance.LocoB);
                GUI_Tycoon.instance.pay(GameManager.instance.locoCostBUpgrade);
                DataStorage.instance.addPayment(DataStorage.kindOfPayment.purchase, GameManager.instance.locoCostBUpgrade, DataStorage.kindOfSource.other);
                mainButtons.SetActive(true);
                upgradeButtons.SetActive(false);
                updateTrainChanges();
                GUI_Tycoon.instance.tooltipGO.SetActive(false);
            }
        }));
        // Both branches upgrade to LocoC, but the price depends on the current level. Level 1 pays
        // locoCostCUpgrade, and any other level pays locoCostC2Upgrade. When money is short
        // nothing changes.
        upgrade2.onClick.AddListener(new UnityEngine.Events.UnityAction(() => {
            if(activeTrain.level == 1)
            {
                if (GameManager.money >= GameManager.instance.locoCostCUpgrade)
                {
                    activeTrain.upgrade(GameManager.instance.LocoC);
                    GUI_Tycoon.instance.pay(GameManager.instance.locoCostCUpgrade);
                    DataStorage.instance.addPayment(DataStorage.kindOfPayment.purchase, GameManager.instance.locoCostCUpgrade, DataStorage.kindOfSource.other);
                    mainButtons.SetActive(true);
                    upgradeButtons.SetActive(false);
                    updateTrainChanges();
                    GUI_Tycoon.instance.tooltipGO.SetActive(false);
                }
            }
            else
            {
                if (GameManager.money >= GameManager.instance.locoCostC2Upgrade)
                {
                    activeTrain.upgrade(GameManager.instance.LocoC);
                    GUI_Tycoon.instance.pay(GameManager.instance.locoCostC2Upgrade);
                    DataStorage.instance.addPayment(DataStorage.kindOfPayment.purchase, GameManager.instance.locoCostC2Upgrade, DataStorage.kindOfSource.other);
                    mainButtons.SetActive(true);
                    upgradeButtons.SetActive(false);
                    updateTrainChanges();
                    GUI_Tycoon.instance.tooltipGO.SetActive(false);
                }
            }
        }));
        back2.onClick.AddListener(new UnityEngine.Events.UnityAction(()=> {
            mainButtons.SetActive(true);
            upgradeButtons.SetActive(false);
            GUI_Tycoon.instance.tooltipGO.SetActive(false);
        }));
        // false adds a passenger wagon and true adds a resource wagon. updateTrainChanges hides
        // the add buttons once the train is full, and the tooltip is then hidden because the
        // hovered button is gone.
        addVagoonPeople.onClick.AddListener(new UnityEngine.Events.UnityAction(() => {
            if (activeTrain.canAddVagoon())
            {
                activeTrain.AddVagoon(false);
                updateTrainChanges();
                if (!addVagoonPeople.isActiveAndEnabled)
                {
                    GUI_Tycoon.instance.tooltipGO.SetActive(false);
                }
            }
        }));
        addVagoonResources.onClick.AddListener(new UnityEngine.Events.UnityAction(() => {
            if (activeTrain.canAddVagoon())
            {
                activeTrain.AddVagoon(true);
                updateTrainChanges();
                if (!addVagoonPeople.isActiveAndEnabled)
                {
                    GUI_Tycoon.instance.tooltipGO.SetActive(false);
                }
            }
        }));
        // activeTrain can be null here, so the panel closes itself instead of toggling.
        circle.onClick.AddListener(new UnityEngine.Events.UnityAction(() => {
            if (activeTrain == null)
            {
                deactivate();
                return;
            }
            activeTrain.setCircle();
            circle.image.sprite = activeTrain.circle ? cycleSprite : noncycleSprite;
        }));
        close.onClick.AddListener(new UnityEngine.Events.UnityAction(() => {
            deactivate();
        }));

        // ADDING CITIES TO THE ROUTE
        showNextCities.onClick.AddListener(new UnityEngine.Events.UnityAction(() => {
            // Steps a full page forward. updateCitiesData hides this button when no further page
            // is expected.
            startSelectionIndex += selectCityButtons.Length;
            updateCitiesData();
        }));
        showPreviousCities.onClick.AddListener(new UnityEngine.Events.UnityAction(() => {
            startSelectionIndex -= selectCityButtons.Length;
            updateCitiesData();
        }));

        // ADDING OR REMOVING VAGOONS
        displayTrains_VagonA_Btn.onClick.AddListener(new UnityEngine.Events.UnityAction(() => {
            if (activeTrain == null)
            {
                deactivate();
                return;
            }
            removeVagoon(false);
        }));
        displayTrains_VagonB_Btn.onClick.AddListener(new UnityEngine.Events.UnityAction(() => {
            if (activeTrain == null)
            {
                deactivate();
                return;
            }
            removeVagoon(true);
        }));
        closeSelection.onClick.AddListener(new UnityEngine.Events.UnityAction(() => {
            selectCitiesBackground.SetActive(false);
            GUI_Tycoon.instance.tooltipGO.SetActive(false);
            GUI_Tycoon.openedCitySelection = false;
        }));

        for (int i = 0; i < citiesColors.Length; i++)
        {
            // The for-loop variable is shared by all iterations in a C# closure, so each listener
            // needs its own copy of the slot index.
            int index = i;
            citiesColors[i].onClick.AddListener(new UnityEngine.Events.UnityAction(() => {
                // The slot equal to the route count is the "+" slot. It opens selection from the
                // first page. Any other slot opens or toggles that city's details.
                if (activeTrain.runThisRoute.citiesOnRoute.Count == index)
                {
                    startSelectionIndex = 0;
                    // Adding new city to train route
                    addCityToRoute();
                }
                else
                {
                    displayCityOnRoute(index);
                }
            }));
        }
        for (int i = 0; i < selectCityButtons.Length; i++)
        {
            int index = i;
            // Links the chosen city into the route. Each existing route city receives the new
            // city's type as an intermediate, and the new city receives every colour already on
            // the route. Its own type joins colorsOnRoute only if absent. Example: route [A red, B
            // blue], then pick C red. A and B each get red, C gets red and blue, and colorsOnRoute
            // stays [red, blue].
            selectCityButtons[i].onClick.AddListener(new UnityEngine.Events.UnityAction(() => {
                
                for (int j = 0; j < activeTrain.runThisRoute.citiesOnRoute.Count; j++)
                {
                    activeTrain.runThisRoute.citiesOnRoute[j].addIntermediateCity(citiesDisplayed[index].typeOfCity);
                }
                
                activeTrain.runThisRoute.citiesOnRoute.Add(citiesDisplayed[index]);
                citiesDisplayed[index].trainsOverThisCity.Add(activeTrain);
                for (int j = 0; j < activeTrain.runThisRoute.colorsOnRoute.Count; j++)
                {
                    citiesDisplayed[index].addIntermediateCity(activeTrain.runThisRoute.colorsOnRoute[j]);
                }
                if (!activeTrain.runThisRoute.colorsOnRoute.Contains(citiesDisplayed[index].typeOfCity))
                {
                    activeTrain.runThisRoute.colorsOnRoute.Add(citiesDisplayed[index].typeOfCity);
                }
                // Update details
                updateTrackChanges();
                // Redraws the selection so the city just added drops out of the list, because it
                // is now on the route.
                updateCitiesData();
            }));
        }

        moveCityBack.onClick.AddListener(new UnityEngine.Events.UnityAction(() => {
            moveCityOnPreviousPosition();
            // Route slots shift on move or remove, so the target icon is repositioned
            // unconditionally. Its cached station alone would not notice the change.
            updateTargetStationDataUncon();
        }));
        moveCityForward.onClick.AddListener(new UnityEngine.Events.UnityAction(() => {
            moveCityOnNextPosition();
            updateTargetStationDataUncon();
        }));
        removeCity.onClick.AddListener(new UnityEngine.Events.UnityAction(() => {
            removeCityfromTrack();
            updateTargetStationDataUncon();
        }));
    }
   

    #endregion START

    #region CITY ENCHANCEMANTS
    /// <summary>
    /// Swaps the open city with the one before it. This needs lastShownID of at least 1, which
    /// holds because displayCityOnRoute hides moveCityBack at slot 0. It reads targetStation.city,
    /// so a target must be set. The argument lastShownID - 1 differs from lastShownID, so the
    /// detail view follows the moved city. Example: open slot 3, swap 3 and 2, and the details now
    /// show slot 2.
    /// </summary>
    private void moveCityOnPreviousPosition()
    {
        CityScript c = activeTrain.runThisRoute.citiesOnRoute[lastShownID];
        activeTrain.runThisRoute.citiesOnRoute[lastShownID] = activeTrain.runThisRoute.citiesOnRoute[lastShownID - 1];
        activeTrain.runThisRoute.citiesOnRoute[lastShownID - 1] = c;
        if (activeTrain.targetStation.city == activeTrain.runThisRoute.citiesOnRoute[lastShownID] || activeTrain.targetStation.city == activeTrain.runThisRoute.citiesOnRoute[lastShownID-1])
        {
            activeTrain.findNewWayOut();
        }
        updateCitiesData();
        displayCityOnRoute(lastShownID - 1);
        updateTrackChanges();
    }
    /// <summary>
    /// Mirror of moveCityOnPreviousPosition. It needs lastShownID below the last index, which holds
    /// because moveCityForward is hidden on the last slot.
    /// </summary>
    private void moveCityOnNextPosition()
    {
        CityScript c = activeTrain.runThisRoute.citiesOnRoute[lastShownID];
        activeTrain.runThisRoute.citiesOnRoute[lastShownID] = activeTrain.runThisRoute.citiesOnRoute[lastShownID + 1];
        activeTrain.runThisRoute.citiesOnRoute[lastShownID + 1] = c;
        if (activeTrain.targetStation.city == activeTrain.runThisRoute.citiesOnRoute[lastShownID] || activeTrain.targetStation.city == activeTrain.runThisRoute.citiesOnRoute[lastShownID+1])
        {
            activeTrain.findNewWayOut();
        }
        updateCitiesData();
        displayCityOnRoute(lastShownID + 1);
        updateTrackChanges();
    }
    /// <summary>
    /// Removes the open city. Slot 0 can't be removed because removeCity is hidden there. The
    /// city's colour leaves colorsOnRoute only when no remaining city shares its type.
    /// </summary>
    private void removeCityfromTrack()
    {
        CityScript c = activeTrain.runThisRoute.citiesOnRoute[lastShownID];
        c.trainsOverThisCity.Remove(activeTrain);
        activeTrain.runThisRoute.citiesOnRoute.RemoveAt(lastShownID);
        bool found = false;
        for (int j = 0; j < activeTrain.runThisRoute.citiesOnRoute.Count; j++)
        {
            if(activeTrain.runThisRoute.citiesOnRoute[j].typeOfCity == c.typeOfCity)
            {
                found = true;
                break;
            }
        }
        if (!found)
        {
            activeTrain.runThisRoute.colorsOnRoute.Remove(c.typeOfCity);
        }
        // Keeps routeIndex on the same city. Example: route [A,B,C,D] with routeIndex 3 (D);
        // removing slot 1 gives [A,C,D] and routeIndex 2, still D. If routeIndex equals the
        // removed slot it is unchanged and now names the city that moved into that slot.
        if(activeTrain.routeIndex>lastShownID)
        {
            activeTrain.routeIndex -= 1;
        }
        updateCitiesData();
        // Passing the same index as lastShownID takes the toggle-off branch, which closes the
        // details, hides the pointer and resets lastShownID to -1.
        displayCityOnRoute(lastShownID);
        updateTrackChanges();
        for (int j = 0; j < activeTrain.runThisRoute.citiesOnRoute.Count; j++)
        {
            activeTrain.runThisRoute.citiesOnRoute[j].recalculateIntermediateCities();
        }
        // The removed city is recalculated as well, because this route no longer passes through
        // it.
        c.recalculateIntermediateCities();
        activeTrain.findNewWayOut();
        copyTrack.interactable = activeTrain.runThisRoute.citiesOnRoute.Count > 1;
    }
    #endregion CITY ENHANCEMANTS
    #region VAGONS
    /// <summary>
    /// Picks the wagon type from capacities using integer division. Example: level 1,
    /// passangersCapacity 30, ResourcesCapacity 2: 30 / 12 = 2 and 2 &lt;= 2, so the A button
    /// removes a passenger wagon and B a resource wagon.
    /// </summary>
    private void removeVagoon(bool secondary)
    {
        // PASANGERS ARE ALWAYS IN PRIORITY 1 (RESOURCES - 2)
        bool remove_passanger = activeTrain.level <= 2 ? activeTrain.ResourcesCapacity <= activeTrain.passangersCapacity / 12 : activeTrain.ResourcesCapacity <= activeTrain.passangersCapacity / 20;
        if (secondary)
        {
            remove_passanger = !remove_passanger;
        }
        bool desync = false;
        // Walks from the last wagon down to index 1. Index 0 is never touched, since it is the
        // locomotive that updateTrainChanges also skips. Only the rearmost wagon of the chosen
        // type is removed. If no wagon of that type exists, the panel is simply redrawn.
        for (int i = activeTrain.vagons.Count - 1; i > 0; i--)
        {
            if (remove_passanger && activeTrain.vagons[i].type == GameManager.Resource.passanger)
            {
                GameObject go = activeTrain.vagons[i].gameObject;
                activeTrain.vagons.RemoveAt(i);
                // Passengers above the reduced capacity go back to fromStation's city and are
                // taken off the transported-passengers total. Example: capacity 36 drops to 24
                // with 30 carried, so 6 are returned and 24 remain.
                activeTrain.passangersCapacity -= 12;
                
                // return passangers that no longer fit into the train
                if(activeTrain.passangersUnsorted > activeTrain.passangersCapacity)
                {
                    int disp = activeTrain.passangersUnsorted- activeTrain.passangersCapacity;
                    GameManager.instance.transportedPassangers -= disp;
                    
                    activeTrain.passangersSorted = activeTrain.fromStation.city.returnPassangers(activeTrain.passangersSorted, disp, activeTrain.passangersUnsorted);
                    activeTrain.passangersUnsorted = activeTrain.passangersCapacity;
                }
                
                //  need to update positions of other vagons - disattach them from train
                if (desync)
                {
                    for (int j = i; j < activeTrain.vagons.Count; j++)
                    {
                        activeTrain.moveVagon(j);
                    }
                    activeTrain.updateVagoons();
                }
                // The wagon is taken out of the list before its GameObject is destroyed, so the
                // loops above never see it.
                Destroy(go);
                break;
            }
            else if(!remove_passanger && activeTrain.vagons[i].type != GameManager.Resource.passanger)
            {
                GameObject go = activeTrain.vagons[i].gameObject;
                activeTrain.vagons.RemoveAt(i);
                activeTrain.ResourcesCapacity -= 1;
                //  need to update positions of other vagons - disattach them from train
                if (desync)
                {
                    for (int j = i; j < activeTrain.vagons.Count; j++)
                    {
                        activeTrain.moveVagon(j);
                    }
                    activeTrain.updateVagoons();
                }
                Destroy(go);
                break;
            }
            else
            {
                desync = true;
            }
        }
        updateTrainChanges();
        updatePassangerDetails();
    }
    #endregion VAGONS
    #region ADD NEW CITY TO TRAIN ROUTE
    /// <summary>
    /// Closes the details view and opens selection at the current page. The "+" handler sets
    /// startSelectionIndex to 0 first.
    /// </summary>
    public void addCityToRoute()
    {
        cityDetailsParent.SetActive(false);
        copyTrack.gameObject.SetActive(true);
        pasteTrack.gameObject.SetActive(true);
        if (lastShownID != -1)
        {
            pointersToCity[lastShownID].gameObject.SetActive(false);
            lastShownID = -1;
        }
        selectCitiesBackground.SetActive(true);
        GUI_Tycoon.openedCitySelection = true;
        updateCitiesData();
        warning2.SetActive(false);
        copyTrack.interactable = activeTrain.runThisRoute.citiesOnRoute.Count > 1;
    }
    /// <summary>
    /// activeTrain can be null here, so the panel closes itself instead.
    /// </summary>
    public void updateCitiesData()
    {
        if (activeTrain == null)
        {
            deactivate();
            return;
        }
        int currentButtonIndex = 0;
        // Fills buttons in list order from startSelectionIndex, skipping cities already on the
        // route, and stops when every button is used. Hidden buttons keep their old
        // citiesDisplayed entries, which can't be clicked.
        for (int i = startSelectionIndex; i < activeTrain.referenceStation.rail.junction.linkedJunction.ConnectedCities.Count; i++)
        {
            CityScript c = activeTrain.referenceStation.rail.junction.linkedJunction.ConnectedCities[i];
            if (!activeTrain.runThisRoute.citiesOnRoute.Contains(c))
            {
                selectCityButtons[currentButtonIndex].image.color = GameManager.instance.ColorsOfCities[(int)c.typeOfCity];
                selectCityButtons[currentButtonIndex].gameObject.SetActive(true);
                selectCitiesNames[currentButtonIndex].text = c.name;
                citiesDisplayed[currentButtonIndex] = c;
                // At useGreenTerrain 2 or more, each button also gets the per-type material from
                // backgroundBlindPass. This repeats wherever city colours are drawn.
                if (terrainColorisator.useGreenTerrain >= 2)
                {
                    selectCityButtons[currentButtonIndex].image.material = GUI_Tycoon.instance.backgroundBlindPass[(int)c.typeOfCity];
                }
                currentButtonIndex++;
                if (currentButtonIndex == selectCityButtons.Length)
                {
                    break;
                }
            }
        }
       
        if(currentButtonIndex == 0)
        {
            noMoreCities.gameObject.SetActive(true);
        }
        else
        {
            noMoreCities.gameObject.SetActive(false);
        }

        // deactive others
        for (int i = currentButtonIndex; i < selectCityButtons.Length; i++)
        {
            selectCityButtons[i].gameObject.SetActive(false);
        }

        // Show navigation
        int remainingCities = activeTrain.referenceStation.rail.junction.linkedJunction.ConnectedCities.Count -
            startSelectionIndex - activeTrain.runThisRoute.citiesOnRoute.Count;
        showNextCities.gameObject.SetActive(remainingCities > selectCityButtons.Length);
        showPreviousCities.gameObject.SetActive(startSelectionIndex != 0);
    }
    #endregion ADD NEW CITY TO TRAIN ROUTE
    #region UPDATES
    public void updateWarning()
    {
        warning.SetActive(activeTrain.noWayWarning);
    }
    /// <summary>
    /// Clicking the open slot closes the details and brings back copy and paste. Clicking another
    /// slot closes selection, opens its details and moves the coloured pointer to it. Back and
    /// remove are hidden on slot 0 and forward on the last slot. Example: a 4-city route at index 3
    /// shows back and remove but hides forward.
    /// </summary>
    public void displayCityOnRoute(int index)
    {
        if (lastShownID == index)
        {
            pointersToCity[lastShownID].gameObject.SetActive(false);
            lastShownID = -1;
            cityDetailsParent.SetActive(false);
            copyTrack.gameObject.SetActive(true);
            pasteTrack.gameObject.SetActive(true);
            
        }
        else
        {
            selectCitiesBackground.SetActive(false);
            GUI_Tycoon.openedCitySelection = false;
            
            cityDetailsParent.SetActive(true);
            copyTrack.gameObject.SetActive(false);
            pasteTrack.gameObject.SetActive(false);
            if (lastShownID != -1)
            {
                pointersToCity[lastShownID].gameObject.SetActive(false);
            }
            lastShownID = index;
            cityNameImage.color = GameManager.instance.ColorsOfCities[(int)activeTrain.runThisRoute.citiesOnRoute[index].typeOfCity];
            cityNameImageText.text = activeTrain.runThisRoute.citiesOnRoute[index].name;
            pointersToCity[lastShownID].gameObject.SetActive(true);
            pointersToCity[lastShownID].color = cityNameImage.color;
            if (terrainColorisator.useGreenTerrain >= 2)
            {
                cityNameImage.material = GUI_Tycoon.instance.backgroundBlindPass[(int)activeTrain.runThisRoute.citiesOnRoute[index].typeOfCity];
            }
            if (lastShownID == 0)
            {
                moveCityBack.gameObject.SetActive(false);
                removeCity.gameObject.SetActive(false);
            }
            else
            {
                moveCityBack.gameObject.SetActive(true);
                removeCity.gameObject.SetActive(true);
            }
            if (lastShownID == activeTrain.runThisRoute.citiesOnRoute.Count - 1)
            {
                moveCityForward.gameObject.SetActive(false);
            }
            else
            {
                moveCityForward.gameObject.SetActive(true);
            }
        }
    }

    #region UPDATE ELEMENTS OF CANVAS
    /// <summary>
    /// True only when every copied city is connected to the relevant junction and at least one
    /// copied city is already on this train's route. The junction comes from the current rail when
    /// it is a junction, otherwise from fromStation's rail. An empty clipboard passes the first
    /// check but finds no overlap, so it returns false.
    /// </summary>
    private bool getPasteCondition()
    {
        // TRUE IF train station or junction is linked to copied data
        if (activeTrain.onThisRail.isJunction)
        {
            for (int i = 0; i < citiesOnRoute.Count; i++)
            {
                bool CopiedCity_LinkedJUnc = true;
                foreach (var item in activeTrain.onThisRail.junction.linkedJunction.ConnectedCities)
                {
                    if (citiesOnRoute[i] == item)
                    {
                        CopiedCity_LinkedJUnc = false;
                        break;
                    }
                }
                if (CopiedCity_LinkedJUnc)
                {
                    return false;
                }
            }
        }
        else
        {
            for (int i = 0; i < citiesOnRoute.Count; i++)
            {
                bool CopiedCity_LinkedJUnc = true;
                foreach (var item in activeTrain.fromStation.rail.junction.linkedJunction.ConnectedCities)
                {
                    if (citiesOnRoute[i] == item)
                    {
                        CopiedCity_LinkedJUnc = false;
                        break;
                    }
                }
                if (CopiedCity_LinkedJUnc)
                {
                    return false;
                }
            }
        }

        // TRUE IF copied data has same tracks as actual train
        for (int i = 0; i < citiesOnRoute.Count; i++)
        {
            for (int j = 0; j < activeTrain.runThisRoute.citiesOnRoute.Count; j++)
            {
                if (activeTrain.runThisRoute.citiesOnRoute[j] == citiesOnRoute[i])
                {
                    return true;
                }
            }
        }
        return false;
    }
    /// <summary>
    /// Full refresh for the train being shown. It resets the detail, selection, upgrade and recycle
    /// views, redraws the train, route and cargo, and recomputes the start icon.
    /// </summary>
    public void activateIt()
    {
        if(lastTrain == activeTrain && activated && hardActive)
        {
            return;
        }
        pasteTrack.interactable = getPasteCondition();
        copyTrack.interactable = activeTrain.runThisRoute.citiesOnRoute.Count > 1;
        lastTrain = activeTrain;
        cityDetailsParent.SetActive(false);
        copyTrack.gameObject.SetActive(true);
        pasteTrack.gameObject.SetActive(true);
        if (lastShownID != -1)
        {
            pointersToCity[lastShownID].gameObject.SetActive(false);
            lastShownID = -1;
        }
        selectCitiesBackground.SetActive(false);
        updateTrainChanges();
        updateTrackChanges();
        updatePassangerDetails();
        circle.image.sprite = activeTrain.circle ? cycleSprite : noncycleSprite;
        activated = true;
        updateWarning();
        warning2.SetActive(false);

        getTrainState();
        updateStartTrainIcon();

        mainButtons.SetActive(true);
        upgradeButtons.SetActive(false);
        upgrade.gameObject.SetActive(activeTrain.level < 3);
        recycleTrain.SetActive(false);

        // Clearing the cache lets the next updateTargetStationData reposition the icon even if the
        // target is unchanged.
        targetStationCache = null;
        targerStationIcon.gameObject.SetActive(activeTrain.targetStation != null);
        startSelectionIndex = 0;
        GUI_Tycoon.openedCitySelection = false;
    }
    public Transform targerStationIcon;
    TrainStation targetStationCache;
    /// <summary>
    /// Repositions only when the target station changed. The icon moves horizontally over the slot
    /// at routeIndex, so routeIndex must stay within citiesColors.
    /// </summary>
    public void updateTargetStationData()
    {
        if (targetStationCache != activeTrain.targetStation)
        {
            targerStationIcon.gameObject.SetActive(activeTrain.targetStation != null);
            targerStationIcon.position = new Vector3(citiesColors[activeTrain.routeIndex].transform.position.x, targerStationIcon.position.y, targerStationIcon.position.z);
            targetStationCache = activeTrain.targetStation;
        }
    }
    /// <summary>
    /// Unconditional version for route edits, where slots shift while the target stays the same.
    /// print writes the slot button to the Unity console on every call.
    /// </summary>
    public void updateTargetStationDataUncon()
    {
        targerStationIcon.gameObject.SetActive(activeTrain.targetStation != null);
        print(citiesColors[activeTrain.routeIndex]);
        targerStationIcon.position = new Vector3(citiesColors[activeTrain.routeIndex].transform.position.x, targerStationIcon.position.y, targerStationIcon.position.z);
        targetStationCache = activeTrain.targetStation;
    }
    /// <summary>
    /// Collects the non-zero passenger counts for 7 city types and resource counts for 5 types. It
    /// sorts them by count, descending, and shows at most 6. The swap happens only on a strictly
    /// smaller value, so ties keep their order, with passengers before resources. Example: red 5,
    /// blue 12, a resource with 3 displays as blue 12, red 5, then the resource.
    /// </summary>
    public void updatePassangerDetails()
    {
        List<GUI_Tycoon.passangerData> list = new List<GUI_Tycoon.passangerData>();
        // ADD PASSANGERS
        if (activeTrain.passangersUnsorted > 0)
        {
            for (int i = 0; i < 7; i++)
            {
                if (activeTrain.passangersSorted[i] != 0)
                {
                    list.Add(new GUI_Tycoon.passangerData(GameManager.instance.ColorsOfCities[i], activeTrain.passangersSorted[i], i));
                }
            }
        }

        // ADD RESOURCES
        if (activeTrain.materialsUnsorted > 0)
        {
            for (int i = 0; i < 5; i++)
            {
                if (activeTrain.materialsSorted[i] != 0)
                {
                    list.Add(new GUI_Tycoon.passangerData((GameManager.Resource)i, activeTrain.materialsSorted[i]));
                }
            }
        }

        // Sort data
        if (list.Count > 1)
        {
            bool hasChanged = true;
            while (hasChanged)
            {
                hasChanged = false;
                for (int i = 0; i < list.Count - 1; i++)
                {
                    if (list[i].value < list[i + 1].value)
                    {
                        GUI_Tycoon.passangerData temp = list[i];
                        list[i] = list[i + 1];
                        list[i + 1] = temp;
                        hasChanged = true;
                    }
                }
            }
        }
        

        // Write data to screen
        for (int i = 0; i < 6; i++)
        {
            if (i < list.Count)
            {
                passangers[i].gameObject.SetActive(true);
                passangers[i].color = list[i].color;
                // In colour-blind mode, passenger icons use a per-type sprite picked by the stored
                // type index. Resources always use their production sprite.
                if(terrainColorisator.useGreenTerrain >= 2 && list[i].resources == GameManager.Resource.passanger)
                {
                    passangers[i].sprite = GUI_Tycoon.instance.colorBlindPass[list[i].index];
                }
                else
                {
                    passangers[i].sprite = GameManager.instance.getProduction(list[i].resources);
                }
                passangerTexts[i].text = list[i].value.ToString();
            }
            else
            {
                passangers[i].gameObject.SetActive(false);
            }
        }
    }
    /// <summary>
    /// vagons includes the locomotive at index 0, so a full train has vagoonCapacity + 1 entries.
    /// At exactly that count the add buttons are hidden.
    /// </summary>
    public void updateTrainChanges()
    {
        if (activeTrain.vagons.Count == activeTrain.vagoonCapacity + 1)
        {
            vagonsButtons.SetActive(false);
        }
        else
        {
            vagonsButtons.SetActive(true);
        }
        displayTrains_Loco.sprite = activeTrain.lokoSprite;
        if (activeTrain.vagons.Count > 1)
        {
            int countResources = 0;
            int countPassangers = 0;
            for (int i = 1; i < activeTrain.vagons.Count; i++)
            {
                if (activeTrain.vagons[i].type == GameManager.Resource.passanger)
                {
                    countPassangers++;
                }
                else
                {
                    countResources++;
                }
            }

            // The more numerous wagon type goes to slot A, and passengers win ties. Example: 2
            // passenger and 3 resource wagons show 3 resources in A and 2 passengers in B.
            if (countPassangers > 0 && countResources > 0)
            {
                if (countPassangers >= countResources)
                {
                    displayText_VagonA.text = countPassangers.ToString();
                    displayText_VagonB.text = countResources.ToString();
                    displayTrains_VagonA.sprite = GUI_Tycoon.instance.humanVagon;
                    displayTrains_VagonB.sprite = GUI_Tycoon.instance.resourcesVagon;
                }
                else
                {
                    displayText_VagonB.text = countPassangers.ToString();
                    displayText_VagonA.text = countResources.ToString();
                    displayTrains_VagonB.sprite = GUI_Tycoon.instance.humanVagon;
                    displayTrains_VagonA.sprite = GUI_Tycoon.instance.resourcesVagon;
                }
                displayTrains_VagonA.gameObject.SetActive(true);
                displayTrains_VagonB.gameObject.SetActive(true);
            }
            else 
            {
                if (countPassangers > 0)
                {
                    displayText_VagonA.text = countPassangers.ToString();
                    displayTrains_VagonA.sprite = GUI_Tycoon.instance.humanVagon;
                    displayTrains_VagonA.gameObject.SetActive(true);
                    displayTrains_VagonB.gameObject.SetActive(false);
                }
                else
                {
                    displayText_VagonA.text = countResources.ToString();
                    displayTrains_VagonA.sprite = GUI_Tycoon.instance.resourcesVagon;
                    displayTrains_VagonA.gameObject.SetActive(true);
                    displayTrains_VagonB.gameObject.SetActive(false);
                }
            }
        }
        else
        {
            displayTrains_VagonA.gameObject.SetActive(false);
            displayTrains_VagonB.gameObject.SetActive(false);
        }
    }
    /// <summary>
    /// Slots below the route count show their city's colour and shortcut. The slot at the count
    /// becomes a white "+". The rest are hidden. Example: 3 cities fill slots 0 to 2, slot 3 is
    /// "+", and later slots are hidden.
    /// </summary>
    private void updateTrackChanges()
    {
        for (int i = 0; i < citiesColors.Length; i++)
        {
            if (i < activeTrain.runThisRoute.citiesOnRoute.Count)
            {
                citiesColors[i].gameObject.SetActive(true);
                citiesColors[i].gameObject.GetComponent<Button>().image.color = GameManager.instance.ColorsOfCities[(int)activeTrain.runThisRoute.citiesOnRoute[i].typeOfCity];
                citiesColorsText[i].text = activeTrain.runThisRoute.citiesOnRoute[i].shortcut;
                if (terrainColorisator.useGreenTerrain >= 2)
                {
                    citiesColors[i].gameObject.GetComponent<Button>().image.material = GUI_Tycoon.instance.backgroundBlindPass[(int)activeTrain.runThisRoute.citiesOnRoute[i].typeOfCity];
                }
            }
            else if (i == activeTrain.runThisRoute.citiesOnRoute.Count)
            {
                citiesColors[i].gameObject.SetActive(true);
                citiesColors[i].gameObject.GetComponent<Button>().image.color = Color.white;
                citiesColorsText[i].text = "+";
                if (terrainColorisator.useGreenTerrain >= 2)
                {
                    citiesColors[i].gameObject.GetComponent<Button>().image.material = GUI_Tycoon.instance.backgroundBlindPass[0];
                }
            }
            else
            {
                citiesColors[i].gameObject.SetActive(false);
            }
        }
        // At 9 cities every slot is a city and no "+" slot is left, so an open selection is
        // closed.
        if (activeTrain.runThisRoute.citiesOnRoute.Count == 9)
        {
            selectCitiesBackground.SetActive(false);
            GUI_Tycoon.instance.tooltipGO.SetActive(false);
            GUI_Tycoon.openedCitySelection = false;
        }
    }
    #endregion UPDATE ELEMENTS OF CANVAS
    /// <summary>
    /// Clearing activated and hardActive makes the next activateIt do a full refresh. It also
    /// resets the selection flag so nothing treats the city selection as still open.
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
    // New Track
    bool circular;
    List<CityScript> citiesOnRoute = new List<CityScript>();
    List<GameManager.cityType> colorsOnRoute = new List<GameManager.cityType>();
    #region NEW_CITY
    /// <summary>
    /// mainButtons, upgradeButtons and recycleTrain are swapped in and out so only one action group
    /// shows at a time.
    /// </summary>
    public GameObject mainButtons, upgradeButtons;
    public Button upgrade, back2;
    public Button upgrade1, upgrade2;
    public GameObject price1, price2;
    public Button recycle;
    public GameObject recycleTrain;
    public Button recycleConfirm, recycleBack;

    #endregion NEW_CITY
    #endregion UPDATES
}
