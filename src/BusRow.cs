/*
 * Fills one list row with the live status of a single vehicle, either a bus or a truck, including
 * its state, route times, load and from/to cities. Init must run once after car is assigned: it
 * wires the icon button, sorts car into the bus or truck field, sets the row icon and fills the
 * row with a first UpdateStat. UpdateStat reads the chosen vehicle each time it is called. It
 * keeps the last state, route time, passenger count and resource in fields, so some texts are
 * rewritten only when their value changes, while others are rebuilt on every call.
 */
using UnityEngine.UI;
using UnityEngine;
using UnityEngine.Events;

public class BusRow : MonoBehaviour
{
    /// <summary>
    /// Row status cache; it starts as unknown so the first UpdateStat always writes statusText,
    /// because any state it computes differs from unknown.
    /// </summary>
    enum state { running, stopped, inStation, parked, unknown }

    public Image icon, iconFrom, iconTo, resourceIcon;
    public Text textFrom, textTo, passengersCap, TimeOnTheRoute, lastTimeRoute, statusText;
    /// <summary>
    /// Last bus passenger count written to passengersCap; -1 makes the first bus update write the
    /// text, since a real count differs from it.
    /// </summary>
    private int lastPop = -1;
    state busState = state.unknown;
    /// <summary>
    /// Last truck resource whose sprite was loaded into resourceIcon; the truck branch only calls
    /// getProduction when the truck's resource differs from this value.
    /// </summary>
    GameManager.Resource resource = GameManager.Resource.passanger;
    [HideInInspector]
    public CarScript car;
    /// <summary>
    /// Init sets only one of bus and truck; UpdateStat takes the truck branch when truck is set and
    /// otherwise reads bus.
    /// </summary>
    BusScript bus;
    TruckScript truck;
    /// <summary>
    /// Last completed-route time shown; -99 makes the first update format the vehicle's value
    /// unless that value is also -99.
    /// </summary>
    float lastRouteTime = -99f;

    public Button iconBtn;

    /// <summary>
    /// Both branches run the same steps: status, last route time, current elapsed time, load and
    /// cities. The truck branch checks the status first, and the bus branch checks the load first.
    /// </summary>
    public void UpdateStat()
    {
        if (truck)
        {
            if (truck.enabled)
            {
                // A truck with no road, or on a road flagged depot, counts as in station;
                // otherwise its speed decides between running and stopped.
                if (truck.onThisRoad == null || truck.onThisRoad.depot)
                {
                    // Text is assigned only on a state change, so repeated calls in the same state
                    // leave statusText untouched.
                    if (busState != state.inStation)
                    {
                        busState = state.inStation;
                        statusText.text = TextHolder.instance.inStation;
                    }
                }
                else if (truck.speed > 0)
                {
                    if (busState != state.running)
                    {
                        busState = state.running;
                        statusText.text = TextHolder.instance.running;
                    }
                }
                else
                {
                    if (busState != state.stopped)
                    {
                        busState = state.stopped;
                        statusText.text = TextHolder.instance.stopped;
                    }
                }
            }
            else
            {
                // A disabled truck component is shown as parked, whatever its road or speed.
                if (busState != state.parked)
                {
                    busState = state.parked;
                    statusText.text = TextHolder.instance.parked;
                }

            }

            #region LastTimeRoute
            // The last route time goes into the TimeOnTheRoute text, and is reformatted only when
            // the truck's value changes.
            if (truck.lastRouteTime != lastRouteTime)
            {
                lastRouteTime = truck.lastRouteTime;
                if (lastRouteTime > 0)
                {
                    // Under a minute it shows whole seconds, e.g. 42.9 gives "42". Otherwise it
                    // shows m:ss, e.g. 125.7 gives minutes 2 and seconds floor(5.7)=5, so "2:05".
                    // Zero or negative gives "-".
                    int timeMinutes = Mathf.FloorToInt(lastRouteTime / 60);
                    if (timeMinutes == 0)
                    {
                        TimeOnTheRoute.text = Mathf.FloorToInt(lastRouteTime).ToString();
                    }
                    else
                    {
                        int timeSeconds = Mathf.FloorToInt(lastRouteTime - timeMinutes * 60);
                        if (timeSeconds < 10)
                        {
                            TimeOnTheRoute.text = timeMinutes + ":0" + timeSeconds;
                        }
                        else
                        {
                            TimeOnTheRoute.text = timeMinutes + ":" + timeSeconds;
                        }
                    }
                }
                else
                {
                    TimeOnTheRoute.text = "-";
                }
            }
            #endregion

            #region TimeRoute
            // The truck's TimeOnTheRoute is used as a start time: the elapsed time is Time.time
            // minus it, so it is recomputed on every call. E.g. a start at 100 and now 230 gives
            // 130, shown as "2:10" in the lastTimeRoute text.
            if (truck.TimeOnTheRoute > 0)
            {
                float timeRoute = Time.time - truck.TimeOnTheRoute;

                int timeMinutesRoute = Mathf.FloorToInt(timeRoute / 60);
                if (timeMinutesRoute == 0)
                {
                    lastTimeRoute.text = Mathf.FloorToInt(timeRoute).ToString();
                }
                else
                {
                    int timeSeconds = Mathf.FloorToInt(timeRoute - timeMinutesRoute * 60);
                    if (timeSeconds < 10)
                    {
                        lastTimeRoute.text = timeMinutesRoute + ":0" + timeSeconds;
                    }
                    else
                    {
                        lastTimeRoute.text = timeMinutesRoute + ":" + timeSeconds;
                    }
                }
            }
            else
            {
                lastTimeRoute.text = "-";
            }
            #endregion

            // The icon is refreshed only when the truck's resource changes; the load text each
            // update.
            if (truck.resource != resource)
            {
                resource = truck.resource;
                resourceIcon.sprite = GameManager.instance.getProduction(resource);
            }
            // The load text is rebuilt on every call as loadedCapacity / level, e.g. "3 / 5".
            passengersCap.text = truck.loadedCapacity + " / " + truck.level;

            // With no target station the row shows the home city as origin, the noDestination text
            // as destination, and a white destination icon.
            if (truck.targetStation == null)
            {
                textFrom.text = truck.homeStation.city.name;
                iconFrom.color = GameManager.instance.ColorsOfCities[(int)truck.homeStation.city.typeOfCity];
                // Only when useGreenTerrain is 2 or more are per-city-type materials taken from
                // backgroundBlindPass, indexed by typeOfCity; the empty destination uses index 0.
                if (terrainColorisator.useGreenTerrain >= 2)
                {
                    iconFrom.material = GUI_Tycoon.instance.backgroundBlindPass[(int)truck.homeStation.city.typeOfCity];
                    iconTo.material = GUI_Tycoon.instance.backgroundBlindPass[0];
                }
                textTo.text = TextHolder.instance.noDestination;
                iconTo.color = Color.white;
            }
            else
            {
                // When the truck is heading home, the ends are swapped so the target city is shown
                // as origin and the home city as destination.
                if (truck.targetIsHome)
                {
                    textFrom.text = truck.targetStation.city.name;
                    iconFrom.color = GameManager.instance.ColorsOfCities[(int)truck.targetStation.city.typeOfCity];
                    if (terrainColorisator.useGreenTerrain >= 2)
                    {
                        iconFrom.material = GUI_Tycoon.instance.backgroundBlindPass[(int)truck.targetStation.city.typeOfCity];
                        iconTo.material = GUI_Tycoon.instance.backgroundBlindPass[(int)truck.homeStation.city.typeOfCity];
                    }
                    textTo.text = truck.homeStation.city.name;
                    iconTo.color = GameManager.instance.ColorsOfCities[(int)truck.homeStation.city.typeOfCity];
                }
                else
                {
                    textTo.text = truck.targetStation.city.name;
                    iconTo.color = GameManager.instance.ColorsOfCities[(int)truck.targetStation.city.typeOfCity];
                    textFrom.text = truck.homeStation.city.name;
                    iconFrom.color = GameManager.instance.ColorsOfCities[(int)truck.homeStation.city.typeOfCity];
                    if (terrainColorisator.useGreenTerrain >= 2)
                    {
                        iconFrom.material = GUI_Tycoon.instance.backgroundBlindPass[(int)truck.homeStation.city.typeOfCity];
                        iconTo.material = GUI_Tycoon.instance.backgroundBlindPass[(int)truck.targetStation.city.typeOfCity];
                    }
                }
            }
        }
        else
        {
            // The bus passenger text is rewritten only when the onboard count changes.
            if (bus.passangersOnBoard != lastPop)
            {
                lastPop = bus.passangersOnBoard;
                passengersCap.text = bus.passangersOnBoard + " / " + bus.passangerCapacity;
            }

            #region LastTimeRoute
            // Same formatting as the truck branch: the last route time goes into TimeOnTheRoute,
            // the running elapsed time into lastTimeRoute.
            if (bus.lastRouteTime != lastRouteTime)
            {
                lastRouteTime = bus.lastRouteTime;
                if (lastRouteTime > 0)
                {
                    int timeMinutes = Mathf.FloorToInt(lastRouteTime / 60);
                    if (timeMinutes == 0)
                    {
                        TimeOnTheRoute.text = Mathf.FloorToInt(lastRouteTime).ToString();
                    }
                    else
                    {
                        int timeSeconds = Mathf.FloorToInt(lastRouteTime - timeMinutes * 60);
                        if (timeSeconds < 10)
                        {
                            TimeOnTheRoute.text = timeMinutes + ":0" + timeSeconds;
                        }
                        else
                        {
                            TimeOnTheRoute.text = timeMinutes + ":" + timeSeconds;
                        }
                    }
                }
                else
                {
                    TimeOnTheRoute.text = "-";
                }
            }
            #endregion

            #region TimeRoute
            // Same as the truck branch: elapsed time is Time.time minus the bus's TimeOnTheRoute,
            // and a value of 0 or below shows "-".
            if (bus.TimeOnTheRoute > 0)
            {
                float timeRoute = Time.time - bus.TimeOnTheRoute;

                int timeMinutesRoute = Mathf.FloorToInt(timeRoute / 60);
                if (timeMinutesRoute == 0)
                {
                    lastTimeRoute.text = Mathf.FloorToInt(timeRoute).ToString();
                }
                else
                {
                    int timeSeconds = Mathf.FloorToInt(timeRoute - timeMinutesRoute * 60);
                    if (timeSeconds < 10)
                    {
                        lastTimeRoute.text = timeMinutesRoute + ":0" + timeSeconds;
                    }
                    else
                    {
                        lastTimeRoute.text = timeMinutesRoute + ":" + timeSeconds;
                    }
                }
            }
            else
            {
                lastTimeRoute.text = "-";
            }
            #endregion

            if (bus.enabled)
            {
                // Buses check the road's station flag where trucks check depot; a null road also
                // counts as in station.
                if (bus.onThisRoad == null || bus.onThisRoad.station)
                {
                    if (busState != state.inStation)
                    {
                        busState = state.inStation;
                        statusText.text = TextHolder.instance.inStation;
                    }
                }
                else if (bus.speed > 0)
                {
                    if (busState != state.running)
                    {
                        busState = state.running;
                        statusText.text = TextHolder.instance.running;
                    }
                }
                else
                {
                    if (busState != state.stopped)
                    {
                        busState = state.stopped;
                        statusText.text = TextHolder.instance.stopped;
                    }
                }
            }
            else
            {
                // A disabled bus component is shown as parked.
                if (busState != state.parked)
                {
                    busState = state.parked;
                    statusText.text = TextHolder.instance.parked;
                }
            }

            // Buses are routed by targetCity, not targetStation; null means no destination is
            // shown.
            if (bus.targetCity == null)
            {
                textFrom.text = bus.homeStation.city.name;
                iconFrom.color = GameManager.instance.ColorsOfCities[(int)bus.homeStation.city.typeOfCity];
                textTo.text = TextHolder.instance.noDestination;
                if (terrainColorisator.useGreenTerrain >= 2)
                {
                    iconFrom.material = GUI_Tycoon.instance.backgroundBlindPass[(int)bus.homeStation.city.typeOfCity];
                    iconTo.material = GUI_Tycoon.instance.backgroundBlindPass[0];
                }
                iconTo.color = Color.white;
            }
            else
            {
                // Heading home, the target city is shown as origin and the home city as
                // destination, as for trucks.
                if (bus.targetIsHome)
                {
                    textFrom.text = bus.targetCity.name;
                    iconFrom.color = GameManager.instance.ColorsOfCities[(int)bus.targetCity.typeOfCity];
                    textTo.text = bus.homeStation.city.name;
                    iconTo.color = GameManager.instance.ColorsOfCities[(int)bus.homeStation.city.typeOfCity];
                    // Names and colors come from bus.targetCity, but these material lines read
                    // bus.targetStation.city. With the option on, targetStation has to be set
                    // whenever targetCity is.
                    if (terrainColorisator.useGreenTerrain >= 2)
                    {
                        iconTo.material = GUI_Tycoon.instance.backgroundBlindPass[(int)bus.homeStation.city.typeOfCity];
                        iconFrom.material = GUI_Tycoon.instance.backgroundBlindPass[(int)bus.targetStation.city.typeOfCity];
                    }
                }
                else
                {
                    textTo.text = bus.targetCity.name;
                    iconTo.color = GameManager.instance.ColorsOfCities[(int)bus.targetCity.typeOfCity];
                    textFrom.text = bus.homeStation.city.name;
                    iconFrom.color = GameManager.instance.ColorsOfCities[(int)bus.homeStation.city.typeOfCity];
                    if (terrainColorisator.useGreenTerrain >= 2)
                    {
                        iconFrom.material = GUI_Tycoon.instance.backgroundBlindPass[(int)bus.homeStation.city.typeOfCity];
                        iconTo.material = GUI_Tycoon.instance.backgroundBlindPass[(int)bus.targetStation.city.typeOfCity];
                    }
                }
            }
        }
    }

    public void Init()
    {
        // On click, the builder object is placed 1 unit along x and 1.25 up from the vehicle,
        // turned to face it, and the data display is hidden; car is read when the click happens,
        // not when the listener is added.
        iconBtn.onClick.AddListener(
            delegate
            {
                MyMovementTycoon.builderInstance.transform.position = car.transform.position + new Vector3(1f, 1.25f, 0f);
                MyMovementTycoon.builderInstance.transform.LookAt(car.transform);
                dataDisplay.instance.gameObject.SetActive(false);
            }
            );

        // The type comparison is exact: anything whose runtime type is not exactly BusScript goes
        // to the TruckScript cast, which throws if car is neither.
        if (car.GetType() == typeof(BusScript))
            bus = (BusScript)car;
        else
            truck = (TruckScript)car;

        // The row icon comes from whichever field was just set.
        if (truck)
            icon.sprite = truck.icon;
        else
            icon.sprite = bus.icon;

        // Fills every text once at once, so the row is complete before any later update.
        UpdateStat();
    }
}
