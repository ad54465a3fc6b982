/*
 * Runs a statistics window with six tabs: money, cities, charts, trains, buses and air. Start
 * fills the localized labels once, and evaluateData refreshes only the tab picked by state. A
 * refresh happens on a tab click, in OnEnable, or in Update once the lastActiveTime deadline has
 * passed, and each of these pushes that deadline forward. The money and charts tabs read new
 * DataStorage snapshots and the GameManager vehicle and city lists. The list tabs keep one row
 * object per vehicle or city: they create rows for new entries, call UpdateStat on known ones and
 * destroy rows whose target is gone. Rows are stacked at multiples of mover's local position, and
 * updateScrollBar turns a scrollbar value into an offset of the row container.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class dataDisplay : MonoBehaviour
{
    //VARIABLES PENTRU TOP___________________________________________________________________
    public static dataDisplay instance;
    private enum currentState {money, cities, charts, trains, buses, air }
    /// <summary>
    /// Selects which tab evaluateData refreshes; until a tab button is clicked it holds the enum's
    /// default first member, money.
    /// </summary>
    private currentState state;
    //PREFAB ROWS
    public BusRow busPrefab;
    public cityRow cityPrefab;
    public PlaneRow planeRow;
    public RowTrain trainRow;
    //VARIABLES FROM TOOLTIP
    public Text toolTipsColor;
    public Image toolTipsImgColor;
    public GameObject tooltipGOColor;

    //VARIABLES FOR CITIES_________________________________________________________________
    public Text resourcesDelivered;
    public Text passengersDeliveredT;
    public Text passengersWaitingT;
    public Text avgOverCrowd;

    public Text GreenDestination;
    public Text YellowDestination;
    public Text BrownDestination;
    public Text BlueDestination;
    public Text PurpleDestination;
    public Text GrayDestination;
    public Text RedDestination;

    public Text Vehicles;
    public Text Capacity;
    public Text Costs;
    public Text Income;
    public Text Profit;
    public Text passengers;
    public Text Buses;
    public Text Trains;
    public Text Airplanes;
    public Text Total;

    //VARIABLES FOR EVERYTHING_________________________________________________________________
    public Text moneyT;
    public Text citiesT;
    public Text chartsT;
    public Text trainsT;
    public Text airT;
    public Text busT;

    public Text periodT;
    public Text currentT;
    public Text previousT;
    public Text prepreviousT;
    public Text growthT;
    public Text faresT;
    public Text rewardsT;
    public Text runcostsT;
    public Text purchasesT;
    public Text bilanceT;
    public Text feesT;

    public Text busTypeT;
    public Text busFromT;
    public Text busToT;
    public Text busLoadT;
    public Text busLastTimeT;
    public Text busOnTheWayT;
    public Text busStatusT;
    public Text planeTypeT;
    public Text planeFromT;
    public Text planeToT;
    public Text planeLoadT;
    public Text planeLastTimeT;
    public Text planeOnTheWayT;
    public Text planeStatusT;
    public Text trainTypeT;
    public Text trainCoachesT;
    public Text trainRouteT;
    public Text trainPassengersT;
    public Text trainResourcesT;
    public Text trainStatusT;

    public Text cityT;
    public Text overcrowdT;
    public Text allT;
    public Text resourcesT;
    public Text importedResourcesT;
    public Text containsStationsT;
    public Text mostColorT;

    public Scrollbar scrollbarBus;
    public Scrollbar scrollbarCities;
    public Scrollbar scrollbarTrains;
    public Scrollbar scrollbarPlanes;
    public RectTransform moverBuses;
    public RectTransform moverTrains;
    public RectTransform moverPlanes;
    public RectTransform moverCities;
    /// <summary>
    /// Number of rows that fit on one page before scrolling is needed; it is a float so that
    /// perPageObjects / count in updateScrollBar divides in floating point.
    /// </summary>
    public const float perPageObjects = 12f;
    /// <summary>
    /// Only this object's localPosition is read, as the offset between two rows: row n is placed at
    /// n * mover.localPosition, and scrolling moves a container by the negated offset.
    /// </summary>
    public RectTransform mover;

    /// <summary>
    /// Row objects in insertion order, whose list index matches their slot on screen; each row
    /// keeps a reference to its target (car, city, plane or airship, train) that evaluateData uses
    /// to match rows to live objects.
    /// </summary>
    public List<BusRow> buses;
    public List<cityRow> cities;
    public List<PlaneRow> planes;
    public List<RowTrain> trains;

    //VARIABLES FOR CHARTS_______________________________________________________________
    public Text resDelivered;
    public Text passengersDelivered;
    public Text passengersWaiting;
    public Text overcrowd;
    public Text brown;
    public Text green;
    public Text yellow;
    public Text blue;
    public Text red;
    public Text purple;
    public Text grey;
    /// <summary>
    /// Waiting passengers per colour summed over all revealed cities; it is cleared and rebuilt on
    /// each charts refresh, with index 0 green, 1 yellow, 2 purple, 3 red, 4 grey, 5 brown and 6
    /// blue.
    /// </summary>
    int[] allSortedPassengers = new int[7];
    public Text busesVehicles;
    public Text busesCapacity;
    public Text busesPassengers;
    public Text busesCost;
    public Text busesIncome;
    public Text busesProfit;
    public Text trainsVehicles;
    public Text trainsCapacity;
    public Text trainsPassengers;
    public Text trainsCost;
    public Text trainsIncome;
    public Text trainsProfit;
    public Text AirplanesVehicles;
    public Text AirplanesCapacity;
    public Text AirplanesPassengers;
    public Text AirplanesCost;
    public Text AirplanesIncome;
    public Text AirplanesProfit;
    public Text totalVehicles;
    public Text totalCapacity;
    public Text totalPassengers;
    public Text totalCost;
    public Text totalIncome;
    public Text totalProfit;

    //VARIABLES FOR MONEY_______________________________________________________________
    public Text feesCurrent;
    public Text feesPrev;
    public Text feesPrePrev;
    public Text feesPreGrowth;
    public Text rewardsCurrent;
    public Text rewardsPrev;
    public Text rewardsPrePrev;
    public Text rewardsPreGrowth;
    public Text runCurrent;
    public Text runPrev;
    public Text runPrePrev;
    public Text runPreGrowth;
    public Text purchasesCurrent;
    public Text purchasesPrev;
    public Text purchasesPrePrev;
    public Text purchasesPreGrowth;
    public Text faresCurrent;
    public Text faresPrev;
    public Text faresPrePrev;
    public Text faresPreGrowth;
    public Text bilanceCurrent;
    public Text bilancePrev;
    public Text bilancePrePrev;
    public Text bilancePreGrowth;

    /// <summary>
    /// Tab content roots; each tab button activates its own root and deactivates the other five, so
    /// after a click exactly one is shown.
    /// </summary>
    public GameObject moneyParent;
    public GameObject citiesParent;
    public GameObject chartsParent;
    public GameObject trainsParent;
    public GameObject busesParent;
    public GameObject airParent;
    public Button moneyBtn;
    public Button citiesBtn;
    public Button chartsBtn;
    public Button trainsBtn;
    public Button busesBtn;
    public Button airBtn;
    public Button Exit;

    /// <summary>
    /// Deadline in scaled game time (Time.time) after which Update triggers the next automatic
    /// refresh.
    /// </summary>
    float lastActiveTime = 0f;

    /// <summary>
    /// Maps a scrollbar value from 0 to 1 onto a position of moverPreview, the container holding
    /// count rows, and sizes the scrollbar handle to the share of rows visible on one page.
    /// </summary>
    public void updateScrollBar(float interpolation, Scrollbar scrollBar, int count, RectTransform moverPreview)
    {
        // When all rows fit on one page (12 or fewer), the handle fills the bar and the container
        // returns to its start, so an earlier scroll offset does not leave the shorter list
        // shifted.
        if (count <= perPageObjects)
        {
            scrollBar.size = 1;
            moverPreview.localPosition = Vector3.zero;
            return;
        }
        // The handle size is the visible fraction, floored at 0.05 so it stays grabbable: 24 rows
        // give 12/24 = 0.5, while 300 rows give 0.04, which is raised to 0.05.
        scrollBar.size = Mathf.Max(perPageObjects / count, 0.05f);

        if (scrollBar.size == 1)
        {
            moverPreview.localPosition = Vector3.zero;
            return;
        }
        // At value 1 the container moves back by (count - 12) row offsets so the last page is
        // visible; with 20 rows and a row offset of (0,-30,0) the end point is (0,240,0), and
        // value 0.5 gives (0,120,0), four rows scrolled.
        moverPreview.localPosition = Vector3.Lerp(Vector3.zero, -mover.localPosition * (count - perPageObjects), interpolation);
    }

    /// <summary>
    /// Fills every caption from TextHolder.instance, blanks the fee cells on easy difficulty and
    /// wires the scrollbars, the exit button and the six tab buttons; TextHolder.instance must
    /// exist by then.
    /// </summary>
    void Start()
    {
        instance = this;

        moneyT.text = TextHolder.instance.money;
        citiesT.text = TextHolder.instance.cities;
        chartsT.text = TextHolder.instance.transport;
        trainsT.text = TextHolder.instance.trains;
        airT.text = TextHolder.instance.air;
        busT.text = TextHolder.instance.cars;

        // Field captions get a colon appended after the localized word; the tab titles above do
        // not.
        periodT.text = TextHolder.instance.period + ":";
        currentT.text = TextHolder.instance.current + ":";
        previousT.text = TextHolder.instance.previous + ":";
        prepreviousT.text = TextHolder.instance.preprevious + ":";
        growthT.text = TextHolder.instance.growth + ":";
        faresT.text = TextHolder.instance.fares + ":";
        rewardsT.text = TextHolder.instance.rewards + ":";
        runcostsT.text = TextHolder.instance.runCosts + ":";
        purchasesT.text = TextHolder.instance.purchases + ":";
        bilanceT.text = TextHolder.instance.bilance + ":";
        feesT.text = TextHolder.instance.fees + ":";

        busTypeT.text = TextHolder.instance.busType + ":";
        busFromT.text = TextHolder.instance.fromT + ":";
        busToT.text = TextHolder.instance.toT + ":";
        busLoadT.text = TextHolder.instance.vehicleLoad + ":";
        busLastTimeT.text = TextHolder.instance.lastTime + ":";
        busOnTheWayT.text = TextHolder.instance.onTheWay + ":";
        busStatusT.text = TextHolder.instance.status + ":";

        planeTypeT.text = TextHolder.instance.planeType + ":";
        planeFromT.text = TextHolder.instance.fromT + ":";
        planeToT.text = TextHolder.instance.toT + ":";
        planeLoadT.text = TextHolder.instance.vehicleLoad + ":";
        planeLastTimeT.text = TextHolder.instance.lastTime + ":";
        planeOnTheWayT.text = TextHolder.instance.onTheWay + ":";
        planeStatusT.text = TextHolder.instance.status + ":";

        trainTypeT.text = TextHolder.instance.trainType + ":";
        trainCoachesT.text = TextHolder.instance.trainCoaches + ":";
        trainRouteT.text = TextHolder.instance.trainRoute + ":";
        trainPassengersT.text = TextHolder.instance.passengers + ":";
        trainResourcesT.text = TextHolder.instance.resources + ":";
        trainStatusT.text = TextHolder.instance.status + ":";

        cityT.text = TextHolder.instance.city + ":";
        overcrowdT.text = TextHolder.instance.overcrowd + ":";
        allT.text = TextHolder.instance.all + ":";
        resourcesT.text = TextHolder.instance.resources + ":";
        importedResourcesT.text = TextHolder.instance.importedResources + ":";
        containsStationsT.text = TextHolder.instance.containsStations + ":";
        mostColorT.text = TextHolder.instance.mostColor + ":";

        resourcesDelivered.text = TextHolder.instance.resourcesDelivered + ":";
        passengersDeliveredT.text = TextHolder.instance.passengersDeliveredT + ":";
        passengersWaitingT.text = TextHolder.instance.passengersWaitingT + ":";
        avgOverCrowd.text = TextHolder.instance.avgOvercrowd + ":";

        GreenDestination.text = TextHolder.instance.GreenDestination + ":";
        YellowDestination.text = TextHolder.instance.YellowDestination + ":";
        BrownDestination.text = TextHolder.instance.BrownDestination + ":";
        BlueDestination.text = TextHolder.instance.BlueDestination + ":";
        PurpleDestination.text = TextHolder.instance.PurpleDestination + ":";
        GrayDestination.text = TextHolder.instance.GrayDestination + ":";
        RedDestination.text = TextHolder.instance.RedDestination + ":";

        Vehicles.text = TextHolder.instance.Vehicles + ":";
        Capacity.text = TextHolder.instance.Capacity + ":";
        Costs.text = TextHolder.instance.Costs + ":";
        Income.text = TextHolder.instance.Income + ":";
        Profit.text = TextHolder.instance.Profit + ":";
        passengers.text = TextHolder.instance.passengers + ":";
        Buses.text = TextHolder.instance.Buses + ":";
        Trains.text = TextHolder.instance.Trains + ":";
        Airplanes.text = TextHolder.instance.Airplanes + ":";
        Total.text = TextHolder.instance.Total + ":";

        // On easy difficulty the fee cells show "-"; evaluateData skips writing them on that
        // difficulty, so the dashes set here stay in place.
        if (GameManager.difficulty == GameManager.Difficulty.easy)
        {
            feesCurrent.text = "-";
            feesPrev.text = "-";
            feesPrePrev.text = "-";
            feesPreGrowth.text = "-";
        }

        // Each listener reads its list's Count at the moment of the event, so the scroll range
        // follows rows added or removed since Start.
        scrollbarBus.onValueChanged.AddListener(delegate (float value)
        {
            updateScrollBar(value, scrollbarBus, buses.Count, moverBuses);
        });
        scrollbarCities.onValueChanged.AddListener(delegate (float value)
        {
            updateScrollBar(value, scrollbarCities, cities.Count, moverCities);
        });
        scrollbarTrains.onValueChanged.AddListener(delegate (float value)
        {
            updateScrollBar(value, scrollbarTrains, trains.Count, moverTrains);
        });
        scrollbarPlanes.onValueChanged.AddListener(delegate (float value)
        {
            updateScrollBar(value, scrollbarPlanes, planes.Count, moverPlanes);
        });

        // Closing only deactivates this object; OnDisable then hides the tooltip, and reopening
        // runs OnEnable, which refreshes the current tab.
        Exit.onClick.AddListener(delegate ()
        {
            gameObject.SetActive(false);
        });

        // Every tab handler follows the same order: switch the visible root, set state, push back
        // the automatic refresh deadline, hide the tooltip, then call evaluateData so the new tab
        // fills at once instead of waiting for the timer.
        moneyBtn.onClick.AddListener(
            delegate ()
            {
                moneyParent.SetActive(true);
                citiesParent.SetActive(false);
                chartsParent.SetActive(false);
                trainsParent.SetActive(false);
                busesParent.SetActive(false);
                airParent.SetActive(false);
                state = currentState.money;
                // The refresh interval is Time.timeScale scaled seconds but never less than 1: at
                // timeScale 4 it is 4 game seconds, about one real second, and at timeScale 0.5 it
                // is 1 game second, about two real seconds.
                lastActiveTime = Time.time + Mathf.Max(Time.timeScale, 1);
                if (tooltipGOColor)
                    tooltipGOColor.SetActive(false);
                evaluateData();
            });

        citiesBtn.onClick.AddListener(
            delegate ()
            {
                moneyParent.SetActive(false);
                citiesParent.SetActive(true);
                chartsParent.SetActive(false);
                trainsParent.SetActive(false);
                busesParent.SetActive(false);
                airParent.SetActive(false);
                state = currentState.cities;
                lastActiveTime = Time.time + Mathf.Max(Time.timeScale, 1);
                // Resetting the value to 0 fires onValueChanged when the value actually changes,
                // which moves the city container back to its first page.
                scrollbarCities.value = 0;
                if (tooltipGOColor)
                    tooltipGOColor.SetActive(false);
                evaluateData();
            });

        chartsBtn.onClick.AddListener(
            delegate ()
            {
                moneyParent.SetActive(false);
                citiesParent.SetActive(false);
                chartsParent.SetActive(true);
                trainsParent.SetActive(false);
                busesParent.SetActive(false);
                airParent.SetActive(false);
                state = currentState.charts;
                lastActiveTime = Time.time + Mathf.Max(Time.timeScale, 1);
                if (tooltipGOColor)
                    tooltipGOColor.SetActive(false);
                evaluateData();
            });

        trainsBtn.onClick.AddListener(
            delegate ()
            {
                moneyParent.SetActive(false);
                citiesParent.SetActive(false);
                chartsParent.SetActive(false);
                trainsParent.SetActive(true);
                busesParent.SetActive(false);
                airParent.SetActive(false);
                state = currentState.trains;
                lastActiveTime = Time.time + Mathf.Max(Time.timeScale, 1);
                scrollbarTrains.value = 0;
                if (tooltipGOColor)
                    tooltipGOColor.SetActive(false);
                evaluateData();
            });

        busesBtn.onClick.AddListener(
            delegate ()
            {
                moneyParent.SetActive(false);
                citiesParent.SetActive(false);
                chartsParent.SetActive(false);
                trainsParent.SetActive(false);
                busesParent.SetActive(true);
                airParent.SetActive(false);
                state = currentState.buses;
                lastActiveTime = Time.time + Mathf.Max(Time.timeScale, 1);
                scrollbarBus.value = 0;
                // The bus container is also reset directly, so it starts at the top even when the
                // scrollbar value was already 0 and no change event fires.
                moverBuses.localPosition = Vector3.zero;
                if (tooltipGOColor)
                    tooltipGOColor.SetActive(false);
                evaluateData();
            });
        airBtn.onClick.AddListener(
            delegate ()
            {
                moneyParent.SetActive(false);
                citiesParent.SetActive(false);
                chartsParent.SetActive(false);
                trainsParent.SetActive(false);
                busesParent.SetActive(false);
                airParent.SetActive(true);
                state = currentState.air;
                lastActiveTime = Time.time + Mathf.Max(Time.timeScale, 1);
                scrollbarPlanes.value = 0;
                if (tooltipGOColor)
                    tooltipGOColor.SetActive(false);
                evaluateData();
            });
    }
    /// <summary>
    /// Unity calls OnEnable before Start on the first activation, so the first refresh runs with
    /// state still at money; later activations refresh whichever tab was last chosen.
    /// </summary>
    void OnEnable()
    {
        lastActiveTime = Time.time + Mathf.Max(Time.timeScale, 1);
        evaluateData();
    }
    /// <summary>
    /// Polls the deadline every frame; while Time.timeScale is 0, Time.time does not advance, so no
    /// automatic refresh happens until time runs again.
    /// </summary>
    void Update()
    {
        if (lastActiveTime < Time.time)
        {
            lastActiveTime = Time.time + Mathf.Max(Time.timeScale, 1);
            evaluateData();
        }
    }

    /// <summary>
    /// Refreshes only the tab named by state; the list tabs also prune null entries from the
    /// GameManager vehicle lists while walking them.
    /// </summary>
    public void evaluateData()
    {
        switch (state)
        {
            case currentState.money:
                // A new snapshot is built on each refresh; its fields are read as current,
                // previous and the period before previous for each money category.
                DataStorage.outputData outputData = new DataStorage.outputData();
                // Fee cells are written only outside easy difficulty, which leaves the dashes set
                // in Start in place on easy.
                if (GameManager.difficulty != GameManager.Difficulty.easy)
                {
                    feesCurrent.text = outputData.feesCurrent + "";
                    feesPrev.text = outputData.feesprev + "";
                    feesPrePrev.text = outputData.feespreprev + "";
                    // Growth is integer percentage change against the previous period, truncated
                    // toward zero: 150 against 100 gives "50%", and a previous value of 0 shows
                    // "-" to avoid dividing by zero.
                    feesPreGrowth.text = outputData.feesprev != 0 ? (outputData.feesCurrent - outputData.feesprev) * 100 / outputData.feesprev + "%" : "-";
                }

                rewardsCurrent.text = outputData.rewardsCurrent + "";
                rewardsPrev.text = outputData.rewardsprev + "";
                rewardsPrePrev.text = outputData.rewardspreprev + "";
                rewardsPreGrowth.text = outputData.rewardsprev != 0 ? (outputData.rewardsCurrent - outputData.rewardsprev) * 100 / outputData.rewardsprev + "%" : "-";

                runCurrent.text = outputData.runsCurrent + "";
                runPrev.text = outputData.runsprev + "";
                runPrePrev.text = outputData.runspreprev + "";
                // With a negative previous value the sign flips: -150 against -100 gives (-50 *
                // 100) / -100 = "50%", a 50% larger amount.
                runPreGrowth.text = outputData.runsprev != 0 ? (outputData.runsCurrent - outputData.runsprev) * 100 / outputData.runsprev + "%" : "-";

                purchasesCurrent.text = outputData.purchasesCurrent + "";
                purchasesPrev.text = outputData.purchasesprev + "";
                purchasesPrePrev.text = outputData.purchasespreprev + "";
                purchasesPreGrowth.text = outputData.purchasesprev != 0 ? (outputData.purchasesCurrent - outputData.purchasesprev) * 100 / outputData.purchasesprev + "%" : "-";

                faresCurrent.text = outputData.faresCurrent + "";
                faresPrev.text = outputData.faresprev + "";
                faresPrePrev.text = outputData.farespreprev + "";
                faresPreGrowth.text = outputData.faresprev != 0 ? (outputData.faresCurrent - outputData.faresprev) * 100 / outputData.faresprev + "%" : "-";


                // The balance for a period is the plain sum of its five categories; fees are
                // included even on easy difficulty, where their cells show "-".
                int calc = outputData.feesCurrent + outputData.runsCurrent + outputData.rewardsCurrent + outputData.purchasesCurrent + outputData.faresCurrent;
                int gained = GameManager.money - calc;
                // The current total is kept because calc is reused for the previous period, and
                // the growth line below needs both.
                int current = calc;
                bilanceCurrent.text = calc + "";

                calc = outputData.feesprev + outputData.runsprev + outputData.rewardsprev + outputData.purchasesprev + outputData.faresprev;
                // Growth is computed before calc is overwritten with the period before previous,
                // comparing the current balance with the previous one in the same way as the
                // category rows.
                bilancePreGrowth.text = calc != 0 ? (current - calc) * 100 / calc + "%" : "-";
                bilancePrev.text = calc + "";

                // The period before previous gets only a total; no growth figure is shown for it.
                calc = outputData.feespreprev + outputData.runspreprev + outputData.rewardspreprev + outputData.purchasespreprev + outputData.farespreprev;
                bilancePrePrev.text = calc + "";

                break;
            case currentState.charts:
                // Builds the per-mode table (buses, trains, air, total) from live vehicle lists
                // for counts and capacity, and from a DataStorage chart snapshot for passengers,
                // costs, income and delivered resources.
                DataStorage.outputDataCharts outputDataChart = new DataStorage.outputDataCharts();
                int capacity = 0;
                int totalPassengersCapacity = 0;
                // Destroyed vehicles compare equal to null and are removed from the shared
                // GameManager list here; i is decremented so the entry that shifted into slot i is
                // checked before moving on.
                for (int i = 0; i < GameManager.instance.allBuses.Count; i++)
                {
                    if (GameManager.instance.allBuses[i] == null)
                    {
                        GameManager.instance.allBuses.RemoveAt(i);
                        i--;
                    }
                    else
                    {
                        capacity += GameManager.instance.allBuses[i].passangerCapacity;
                    }
                }
                busesVehicles.text = GameManager.instance.allBuses.Count + "";
                busesCapacity.text = capacity + "";
                busesPassengers.text = outputDataChart.passengersBus + "";
                busesCost.text = outputDataChart.runsBus + "";
                busesIncome.text = outputDataChart.incomeBus + "";
                // Profit is the sum of income and running cost figures, so a cost held as a
                // negative number reduces it; the same rule applies to trains, air and the totals.
                busesProfit.text = (outputDataChart.incomeBus + outputDataChart.runsBus) + "";

                totalPassengersCapacity = capacity;
                capacity = 0;

                for (int i = 0; i < GameManager.instance.allTrains.Count; i++)
                {
                    if (GameManager.instance.allTrains[i] == null)
                    {
                        GameManager.instance.allTrains.RemoveAt(i);
                        i--;
                    }
                    else
                    {
                        capacity += GameManager.instance.allTrains[i].passangersCapacity;
                    }
                }
                trainsVehicles.text = GameManager.instance.allTrains.Count + "";
                trainsCapacity.text = capacity + "";
                trainsPassengers.text = outputDataChart.passengersTrain + "";
                trainsCost.text = outputDataChart.runsTrain + "";
                trainsIncome.text = outputDataChart.incomeTrain + "";
                trainsProfit.text = (outputDataChart.incomeTrain + outputDataChart.runsTrain) + "";

                totalPassengersCapacity += capacity;
                capacity = 0;

                for (int i = 0; i < GameManager.instance.allPlanes.Count; i++)
                {
                    if (GameManager.instance.allPlanes[i] == null)
                    {
                        GameManager.instance.allPlanes.RemoveAt(i);
                        i--;
                    }
                    else
                    {
                        capacity += GameManager.instance.allPlanes[i].passangerCapacity;
                    }
                }
                // Each airship adds a fixed 128 seats, since only planes are read for a
                // per-vehicle capacity here.
                capacity += GameManager.instance.allAirships.Count * 128;

                totalPassengersCapacity += capacity;

                // The two counts are added before the empty string is appended, because +
                // evaluates left to right: 3 planes and 2 airships show "5", not "32".
                AirplanesVehicles.text = GameManager.instance.allPlanes.Count + GameManager.instance.allAirships.Count + "";
                AirplanesCapacity.text = capacity + "";
                AirplanesPassengers.text = outputDataChart.passengersPlane + "";
                AirplanesCost.text = outputDataChart.runsPlane + "";
                AirplanesIncome.text = outputDataChart.incomePlane + "";
                AirplanesProfit.text = (outputDataChart.incomePlane + outputDataChart.runsPlane) + "";


                // The totals reuse the lists that were just pruned, so they match the per-mode
                // rows above.
                totalVehicles.text = (GameManager.instance.allBuses.Count + GameManager.instance.allTrains.Count + GameManager.instance.allPlanes.Count + GameManager.instance.allAirships.Count) + "";
                totalCapacity.text = totalPassengersCapacity + "";
                totalPassengers.text = (outputDataChart.passengersPlane + outputDataChart.passengersBus + outputDataChart.passengersTrain) + "";
                totalCost.text = (outputDataChart.runsPlane + outputDataChart.runsBus + outputDataChart.runsTrain) + "";
                totalIncome.text = (outputDataChart.incomePlane + outputDataChart.incomeBus + outputDataChart.incomeTrain) + "";
                totalProfit.text = (outputDataChart.incomePlane + outputDataChart.incomeBus + outputDataChart.incomeTrain + outputDataChart.runsPlane + outputDataChart.runsBus + outputDataChart.runsTrain) + "";

                // The colour counts are cleared first because they are accumulated with += below.
                for (int i = 0; i < allSortedPassengers.Length; i++)
                {
                    allSortedPassengers[i] = 0;
                }
                float overCrowd = 0;

                for (int i = 0; i < GameManager.instance.citiesRevealed.Count; i++)
                {
                    // The 7 here must match both the length of allSortedPassengers and the size of
                    // each city's passangersSorted.
                    for (int j = 0; j < 7; j++)
                    {
                        allSortedPassengers[j] += GameManager.instance.citiesRevealed[i].passangersSorted[j];
                    }
                    // Each city adds its ratio of passangers to passangersapacity; the result is
                    // averaged over revealed cities below.
                    overCrowd += GameManager.instance.citiesRevealed[i].passangers / GameManager.instance.citiesRevealed[i].passangersapacity;
                }
                // Turns the summed ratios into a rounded average percentage: per-city ratios 0.5
                // and 1.0 sum to 1.5, and 1.5 * 100 / 2 = 75, shown as "75%".
                overCrowd = Mathf.Round(overCrowd * 100 / GameManager.instance.citiesRevealed.Count);

                // Colour labels read the array in its own index order (0 green, 1 yellow, 2
                // purple, 3 red, 4 grey, 5 brown, 6 blue), not in the order the labels are listed.
                brown.text = allSortedPassengers[5] + "";
                green.text = allSortedPassengers[0] + "";
                yellow.text = allSortedPassengers[1] + "";
                blue.text = allSortedPassengers[6] + "";
                red.text = allSortedPassengers[3] + "";
                purple.text = allSortedPassengers[2] + "";
                grey.text = allSortedPassengers[4] + "";
                passengersWaiting.text = (allSortedPassengers[0] + allSortedPassengers[1] + allSortedPassengers[2] + allSortedPassengers[3] + allSortedPassengers[4] + allSortedPassengers[5] + allSortedPassengers[6]) + "";
                // Delivered passengers mirror the total passengers cell filled above, so this line
                // must stay after that assignment.
                passengersDelivered.text = totalPassengers.text;
                resDelivered.text = outputDataChart.resources + "";
                overcrowd.text = overCrowd + "%";
                break;
            // Buses and trucks share the buses row list and prefab and are told apart only by the
            // object held in each row's car field; buses are processed first.
            case currentState.buses:
                for (int i = 0; i < GameManager.instance.allBuses.Count; i++)
                {
                    if (GameManager.instance.allBuses[i] == null)
                    {
                        GameManager.instance.allBuses.RemoveAt(i);
                        i--;
                    }
                    else
                    {
                        // Scans existing rows for one bound to this bus; the scan also removes
                        // rows whose car has been destroyed, and it stops at the first match, so
                        // rows after the match are not pruned on this pass.
                        bool isnew = true;
                        for (int j = 0; j < buses.Count; j++)
                        {
                            if (buses[j].car == null)
                            {
                                // A dead row's object is destroyed and every row below it moves up
                                // one offset to close the gap: with an offset of (0,-30,0), the
                                // row at (0,-90,0) moves to (0,-60,0).
                                Destroy(buses[j].gameObject);
                                buses.RemoveAt(j);
                                for (int u = j; u < buses.Count; u++)
                                {
                                    buses[u].transform.localPosition -= mover.localPosition;
                                }
                                j--;
                            }
                            else if (buses[j].car == GameManager.instance.allBuses[i])
                            {
                                isnew = false;
                                buses[j].UpdateStat();
                                break;
                            }
                        }
                        if (isnew)
                        {
                            GameObject go = Instantiate(busPrefab.gameObject, moverBuses);
                            // A new row goes into the next free slot: with 3 rows already present
                            // it is placed at 3 * mover.localPosition, and it is added to the list
                            // before Init runs.
                            go.transform.localPosition = buses.Count * mover.localPosition;
                            BusRow busObject = go.GetComponent<BusRow>();
                            busObject.car = GameManager.instance.allBuses[i];
                            buses.Add(busObject);
                            busObject.Init();
                        }
                    }
                }

                // Trucks are merged into the same list with the same matching and pruning, so
                // buses and trucks appear as rows of one scroll area.
                for (int i = 0; i < GameManager.instance.allTrucks.Count; i++)
                {
                    if (GameManager.instance.allTrucks[i] == null)
                    {
                        GameManager.instance.allTrucks.RemoveAt(i);
                        i--;
                    }
                    else
                    {
                        bool isnew = true;
                        for (int j = 0; j < buses.Count; j++)
                        {
                            if (buses[j].car == null)
                            {
                                Destroy(buses[j].gameObject);
                                buses.RemoveAt(j);
                                for (int u = j; u < buses.Count; u++)
                                {
                                    buses[u].transform.localPosition -= mover.localPosition;
                                }
                                j--;
                            }
                            else if (buses[j].car == GameManager.instance.allTrucks[i])
                            {
                                isnew = false;
                                buses[j].UpdateStat();
                                break;
                            }
                        }
                        if (isnew)
                        {
                            GameObject go = Instantiate(busPrefab.gameObject, moverBuses);
                            go.transform.localPosition = buses.Count * mover.localPosition;
                            BusRow busObject = go.GetComponent<BusRow>();
                            busObject.car = GameManager.instance.allTrucks[i];
                            buses.Add(busObject);
                            busObject.Init();
                        }
                    }
                }
                // The scroll range is recomputed with the current scrollbar value so that added or
                // removed rows change the handle size and offset without jumping back to the top.
                updateScrollBar(scrollbarBus.value, scrollbarBus, buses.Count, moverBuses);
                break;
            // City rows are matched to revealed cities by their city field; this branch removes
            // rows that compare equal to null, but does not shift the remaining rows up.
            case currentState.cities:
                for (int i = 0; i < GameManager.instance.citiesRevealed.Count; i++)
                {
                    bool isnew = true;
                    for (int j = 0; j < cities.Count; j++)
                    {
                        if (cities[j] == null)
                        {
                            Destroy(cities[j].gameObject);
                            cities.RemoveAt(j);
                            j--;
                        }
                        else
                        {
                            // A matching row is refreshed in place, and the scan stops, so each
                            // revealed city is tied to at most one row.
                            if (cities[j].city == GameManager.instance.citiesRevealed[i])
                            {
                                isnew = false;
                                cities[j].UpdateStat();
                                break;
                            }
                        }
                    }
                    if (isnew)
                    {
                        GameObject go = Instantiate(cityPrefab.gameObject, moverCities);
                        // New city rows use the same slot rule as the vehicle lists: slot index
                        // times the row offset.
                        go.transform.localPosition = cities.Count * mover.localPosition;
                        cityRow cityObject = go.GetComponent<cityRow>();
                        cityObject.city = GameManager.instance.citiesRevealed[i];
                        cities.Add(cityObject);
                        cityObject.Init();
                    }
                }
                updateScrollBar(scrollbarCities.value, scrollbarCities, cities.Count, moverCities);
                break;
            // Planes and airships share the planes row list; a row carries either a plane or an
            // airship, and the other field stays unset.
            case currentState.air:
                for (int i = 0; i < GameManager.instance.allPlanes.Count; i++)
                {
                    if (GameManager.instance.allPlanes[i] == null)
                    {
                        GameManager.instance.allPlanes.RemoveAt(i);
                        i--;
                    }
                    else
                    {
                        bool isnew = true;
                        for (int j = 0; j < planes.Count; j++)
                        {
                            // A row counts as dead only when both its plane and airship are null,
                            // since each row is bound to just one of the two.
                            if (planes[j].plane == null && planes[j].airship == null)
                            {
                                Destroy(planes[j].gameObject);
                                planes.RemoveAt(j);
                                for (int u = j; u < planes.Count; u++)
                                {
                                    planes[u].transform.localPosition -= mover.localPosition;
                                }
                                j--;
                            }
                            else if (planes[j].plane == GameManager.instance.allPlanes[i])
                            {
                                isnew = false;
                                planes[j].UpdateStat();
                                break;
                            }
                        }
                        if (isnew)
                        {
                            GameObject go = Instantiate(planeRow.gameObject, moverPlanes);
                            go.transform.localPosition = planes.Count * mover.localPosition;
                            PlaneRow planeObject = go.GetComponent<PlaneRow>();
                            planeObject.plane = GameManager.instance.allPlanes[i];
                            planes.Add(planeObject);
                            planeObject.Init();
                        }
                    }
                }

                // Airships are merged into the same list after planes, matched through the airship
                // field, with the same pruning and upward shifting of later rows.
                for (int i = 0; i < GameManager.instance.allAirships.Count; i++)
                {
                    if (GameManager.instance.allAirships[i] == null)
                    {
                        GameManager.instance.allAirships.RemoveAt(i);
                        i--;
                    }
                    else
                    {
                        bool isnew = true;
                        for (int j = 0; j < planes.Count; j++)
                        {
                            if (planes[j].airship == null && planes[j].plane == null)
                            {
                                Destroy(planes[j].gameObject);
                                planes.RemoveAt(j);
                                for (int u = j; u < planes.Count; u++)
                                {
                                    planes[u].transform.localPosition -= mover.localPosition;
                                }
                                j--;
                            }
                            else if (planes[j].airship == GameManager.instance.allAirships[i])
                            {
                                isnew = false;
                                planes[j].UpdateStat();
                                break;
                            }
                        }
                        if (isnew)
                        {
                            GameObject go = Instantiate(planeRow.gameObject, moverPlanes);
                            go.transform.localPosition = planes.Count * mover.localPosition;
                            PlaneRow planeObject = go.GetComponent<PlaneRow>();
                            planeObject.airship = GameManager.instance.allAirships[i];
                            planes.Add(planeObject);
                            planeObject.Init();
                        }
                    }
                }

                updateScrollBar(scrollbarPlanes.value, scrollbarPlanes, planes.Count, moverPlanes);
                break;
            // Trains follow the same pattern as buses: prune destroyed trains from GameManager,
            // match rows by their train field, refresh matches, shift rows up past dead ones and
            // append new rows at the end.
            case currentState.trains:
                for (int i = 0; i < GameManager.instance.allTrains.Count; i++)
                {
                    if (GameManager.instance.allTrains[i] == null)
                    {
                        GameManager.instance.allTrains.RemoveAt(i);
                        i--;
                    }
                    else
                    {
                        bool isnew = true;
                        for (int j = 0; j < trains.Count; j++)
                        {
                            if (trains[j].train == null)
                            {
                                Destroy(trains[j].gameObject);
                                trains.RemoveAt(j);
                                for (int u = j; u < trains.Count; u++)
                                {
                                    trains[u].transform.localPosition -= mover.localPosition;
                                }
                                j--;
                            }
                            else if (trains[j].train == GameManager.instance.allTrains[i])
                            {
                                isnew = false;
                                trains[j].UpdateStat();
                                break;
                            }
                        }
                        if (isnew)
                        {
                            GameObject go = Instantiate(trainRow.gameObject, moverTrains);
                            go.transform.localPosition = trains.Count * mover.localPosition;
                            RowTrain trainObject = go.GetComponent<RowTrain>();
                            trainObject.train = GameManager.instance.allTrains[i];
                            trains.Add(trainObject);
                            trainObject.Init();
                        }
                    }
                }
                updateScrollBar(scrollbarTrains.value, scrollbarTrains, trains.Count, moverTrains);
                break;
        }
    }

    /// <summary>
    /// Hides the colour tooltip whenever the window closes, so it does not stay on screen without
    /// its window.
    /// </summary>
    void OnDisable()
    {
        if (tooltipGOColor)
            tooltipGOColor.SetActive(false);
    }
}
