/*
 * Keeps one row of a vehicle list current. UpdateStat reads the airship when one is assigned,
 * otherwise the plane, and writes status, passenger count, from and to cities, and two route
 * times. Init must run first: it sets the icon, wires the icon button to move the builder camera
 * next to the vehicle, and performs a first UpdateStat. Status, passenger count and last route
 * time are cached in planestate, lastPop and lastRouteTime so their text changes only when the
 * value changes, while the cities and the running time are rewritten on every call.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlaneRow : MonoBehaviour {
    public Image icon;
    public Image iconFrom;
    public Image iconTo;
    public Text textFrom;
    public Text textTo;
    public Text passengersCap;
    public Text TimeOnTheRoute;
    public Text lastTimeRoute;
    public Text statusText;
    public AirPlane plane;
    /// <summary>
    /// When this is set the row shows the airship and plane is ignored.
    /// </summary>
    public airship airship;
    public Button iconBtn;

    /// <summary>
    /// Last passenger count written; -1 differs from any count of zero or more, so the first update
    /// writes the text.
    /// </summary>
    int lastPop = -1;


    /// <summary>
    /// The airship and plane branches repeat the same logic, so a change to one usually needs the
    /// same change in the other.
    /// </summary>
    public void UpdateStat() {
        if (airship) {
            if (airship.enabled) {
                // A disabled vehicle is parked; an enabled one below height 2 is in station,
                // otherwise running when currentSpeed is above 0 and stopped when not. Text is set
                // only when the state changes.
                if (airship.transform.position.y < 2) {
                    if (planestate != state.inStation) {
                        planestate = state.inStation;
                        statusText.text = TextHolder.instance.inStation;
                    }
                } else {
                    if (airship.currentSpeed > 0) {
                        if (planestate != state.running) {
                            planestate = state.running;
                            statusText.text = TextHolder.instance.running;
                        }
                    } else {
                        if (planestate != state.stopped) {
                            planestate = state.stopped;
                            statusText.text = TextHolder.instance.stopped;
                        }
                    }
                }
            } else {
                if (planestate != state.parked) {
                    planestate = state.parked;
                    statusText.text = TextHolder.instance.parked;
                }
            }
            if (airship.passangersOnBoard != lastPop) {
                lastPop = airship.passangersOnBoard;
                // Airship capacity is shown as a fixed 128 rather than read from the airship.
                passengersCap.text = (airship.passangersOnBoard) + " / " + (128);
            }
            // With no target the row shows the home city, the no-destination text and a white To
            // icon; the To material is left as it was.
            if (airship.targetAirport == null) {
                textFrom.text = airship.homeAirport.city.name;
                iconFrom.color = GameManager.instance.ColorsOfCities[(int)airship.homeAirport.city.typeOfCity];
                textTo.text = TextHolder.instance.noDestination;
                iconTo.color = Color.white;
                if (terrainColorisator.useGreenTerrain >= 2) iconFrom.material = GUI_Tycoon.instance.backgroundBlindPass[(int)airship.homeAirport.city.typeOfCity];
            } else {
                // On the way home, From and To are swapped so From shows the target city and To
                // the home city.
                if (airship.targetIsHome) {
                    textFrom.text = airship.targetAirport.city.name;
                    iconFrom.color = GameManager.instance.ColorsOfCities[(int)airship.targetAirport.city.typeOfCity];
                    textTo.text = airship.homeAirport.city.name;
                    iconTo.color = GameManager.instance.ColorsOfCities[(int)airship.homeAirport.city.typeOfCity];
                    if (terrainColorisator.useGreenTerrain >= 2) {
                        iconTo.material = GUI_Tycoon.instance.backgroundBlindPass[(int)airship.homeAirport.city.typeOfCity];
                        iconFrom.material = GUI_Tycoon.instance.backgroundBlindPass[(int)airship.targetAirport.city.typeOfCity];
                    }
                } else {
                    textTo.text = airship.targetAirport.city.name;
                    iconTo.color = GameManager.instance.ColorsOfCities[(int)airship.targetAirport.city.typeOfCity];
                    textFrom.text = airship.homeAirport.city.name;
                    iconFrom.color = GameManager.instance.ColorsOfCities[(int)airship.homeAirport.city.typeOfCity];
                    if (terrainColorisator.useGreenTerrain >= 2) {
                        iconFrom.material = GUI_Tycoon.instance.backgroundBlindPass[(int)airship.homeAirport.city.typeOfCity];
                        iconTo.material = GUI_Tycoon.instance.backgroundBlindPass[(int)airship.targetAirport.city.typeOfCity];
                    }
                }
            }
            // Values of 0 or less show "-". Under a minute only whole seconds show, so 45.7 gives
            // "45"; 125.3 gives 2 minutes and 5 seconds, padded to "2:05".
            if (airship.lastRouteTime != lastRouteTime) {
                lastRouteTime = airship.lastRouteTime;
                if (lastRouteTime > 0) {
                    int minutes = Mathf.FloorToInt(lastRouteTime / 60);
                    if (minutes == 0) {
                        TimeOnTheRoute.text = Mathf.FloorToInt(lastRouteTime).ToString();
                    } else {
                        int secs = Mathf.FloorToInt(lastRouteTime - minutes * 60);
                        if (secs < 10) {
                            TimeOnTheRoute.text = minutes + ":0" + secs;
                        } else {
                            TimeOnTheRoute.text = minutes + ":" + secs;
                        }
                    }
                } else {
                    TimeOnTheRoute.text = "-";
                }
            }
            // Elapsed time is recomputed every call from Time.time minus the stamp, so it keeps
            // counting; Time.time 200 with a stamp of 130 gives 70 seconds, shown "1:10". A stamp
            // of 0 or less shows "-".
            if (airship.TimeOnTheRoute > 0f) {
                float time = Time.time - airship.TimeOnTheRoute;
                int minutes = Mathf.FloorToInt(time / 60);
                if (minutes == 0) {
                    lastTimeRoute.text = Mathf.FloorToInt(time).ToString();
                } else {
                    int secs = Mathf.FloorToInt(time - minutes * 60);
                    if (secs < 10) {
                        lastTimeRoute.text = minutes + ":0" + secs;
                    } else {
                        lastTimeRoute.text = minutes + ":" + secs;
                    }
                }
            } else {
                lastTimeRoute.text = "-";
            }
        } else {
            if (plane.passangersOnBoard != lastPop) {
                lastPop = plane.passangersOnBoard;
                // Unlike the airship branch, capacity comes from the plane's passangerCapacity.
                passengersCap.text = (plane.passangersOnBoard) + " / " + (plane.passangerCapacity);
            }
            if (plane.enabled) {
                if (plane.transform.position.y < 2) {
                    if (planestate != state.inStation) {
                        planestate = state.inStation;
                        statusText.text = TextHolder.instance.inStation;
                    }
                } else {
                    if (plane.currentSpeed > 0) {
                        if (planestate != state.running) {
                            planestate = state.running;
                            statusText.text = TextHolder.instance.running;
                        }
                    } else {
                        if (planestate != state.stopped) {
                            planestate = state.stopped;
                            statusText.text = TextHolder.instance.stopped;
                        }
                    }
                }
            } else {
                if (planestate != state.parked) {
                    planestate = state.parked;
                    statusText.text = TextHolder.instance.parked;
                }
            }
            if (plane.targetAirport == null) {
                textFrom.text = plane.homeAirport.city.name;
                iconFrom.color = GameManager.instance.ColorsOfCities[(int)plane.homeAirport.city.typeOfCity];
                textTo.text = TextHolder.instance.noDestination;
                iconTo.color = Color.white;
                if (terrainColorisator.useGreenTerrain >= 2) iconFrom.material = GUI_Tycoon.instance.backgroundBlindPass[(int)plane.homeAirport.city.typeOfCity];
            } else {
                if (plane.targetIsHome) {
                    textFrom.text = plane.targetAirport.city.name;
                    iconFrom.color = GameManager.instance.ColorsOfCities[(int)plane.targetAirport.city.typeOfCity];
                    textTo.text = plane.homeAirport.city.name;
                    iconTo.color = GameManager.instance.ColorsOfCities[(int)plane.homeAirport.city.typeOfCity];
                    if (terrainColorisator.useGreenTerrain >= 2) {
                        iconTo.material = GUI_Tycoon.instance.backgroundBlindPass[(int)plane.homeAirport.city.typeOfCity];
                        iconFrom.material = GUI_Tycoon.instance.backgroundBlindPass[(int)plane.targetAirport.city.typeOfCity];
                    }
                } else {
                    textTo.text = plane.targetAirport.city.name;
                    iconTo.color = GameManager.instance.ColorsOfCities[(int)plane.targetAirport.city.typeOfCity];
                    textFrom.text = plane.homeAirport.city.name;
                    iconFrom.color = GameManager.instance.ColorsOfCities[(int)plane.homeAirport.city.typeOfCity];
                    if (terrainColorisator.useGreenTerrain >= 2) {
                        iconFrom.material = GUI_Tycoon.instance.backgroundBlindPass[(int)plane.homeAirport.city.typeOfCity];
                        iconTo.material = GUI_Tycoon.instance.backgroundBlindPass[(int)plane.targetAirport.city.typeOfCity];
                    }
                }
            }
            // Same formatting as the airship branch: 59.9 shows "59", 600 shows "10:00".
            if (plane.lastRouteTime != lastRouteTime) {
                lastRouteTime = plane.lastRouteTime;
                if (lastRouteTime > 0f) {
                    int minutes = Mathf.FloorToInt(lastRouteTime / 60);
                    if (minutes == 0) {
                        TimeOnTheRoute.text = Mathf.FloorToInt(lastRouteTime).ToString();
                    } else {
                        int secs = Mathf.FloorToInt(lastRouteTime - minutes * 60);
                        if (secs < 10) {
                            TimeOnTheRoute.text = minutes + ":0" + secs;
                        } else {
                            TimeOnTheRoute.text = minutes + ":" + secs;
                        }
                    }
                } else {
                    TimeOnTheRoute.text = "-";
                }
            }
            if (plane.TimeOnTheRoute > 0f) {
                float time = Time.time - plane.TimeOnTheRoute;
                int minutes = Mathf.FloorToInt(time / 60);
                if (minutes == 0) {
                    lastTimeRoute.text = Mathf.FloorToInt(time).ToString();
                } else {
                    int secs = Mathf.FloorToInt(time - minutes * 60);
                    if (secs < 10) {
                        lastTimeRoute.text = minutes + ":0" + secs;
                    } else {
                        lastTimeRoute.text = minutes + ":" + secs;
                    }
                }
            } else {
                lastTimeRoute.text = "-";
            }
        }
    }
    /// <summary>
    /// unknown is only the starting value, so the first update always writes a status.
    /// </summary>
    enum state { running, stopped, inStation, parked, unknown }
    state planestate = state.unknown;

    /// <summary>
    /// Starts at -99 so the first UpdateStat formats the route time.
    /// </summary>
    float lastRouteTime = -99f;

    /// <summary>
    /// Call once after plane or airship is assigned; each call adds another click listener.
    /// </summary>
    public void Init() {
        if (airship) {
            icon.sprite = GameManager.instance.airshipIconFotCharts;
            iconBtn.onClick.AddListener(() => {
                // The position is read at click time: the builder camera moves 2 units along x and
                // 1.25 up from the vehicle, turns to face it, and the data display is hidden.
                MyMovementTycoon.builderInstance.transform.position = airship.transform.position + new Vector3(2, 1.25f, 0);
                MyMovementTycoon.builderInstance.transform.LookAt(airship.transform);
                dataDisplay.instance.gameObject.SetActive(false);
            });
        } else {

            icon.sprite = plane.icon;

            iconBtn.onClick.AddListener(() => {
                MyMovementTycoon.builderInstance.transform.position = plane.transform.position + new Vector3(2, 1.25f, 0);
                MyMovementTycoon.builderInstance.transform.LookAt(plane.transform);
                dataDisplay.instance.gameObject.SetActive(false);
            });
        }

        // Fills the row at once instead of waiting for the first outside UpdateStat call.
        UpdateStat();
    }
}
