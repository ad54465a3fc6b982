/*
 * Places and runs an airship dock tied to a city. A newly built dock checks its footing in Start.
 * A coroutine then waits one frame, probes two pivot points for blocking objects, locks tester
 * zones, clears roads, charges the build price and registers the dock in allPorts and on the city.
 * Docks rebuilt from a save come through instantiateStation instead and skip those checks. Bought
 * ships park on three lines or queue in waitingList, and releasePlane, logoutPlane and
 * getLandingPermission hand the lines between arriving, waiting and departing ships.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AirshipDockyard : MonoBehaviour
{
    /// <summary>
    /// Set by instantiateStation for docks rebuilt from a save. Start then returns at once, so the
    /// placement checks, the coroutine and its payment do not run again.
    /// </summary>
    public bool loaded = false;
    public CityScript city;
    /// <summary>
    /// Ten slots indexed by the position passed to addPlane. Each ship's indexInAirport repeats its
    /// slot, and airshipCanvas relies on this to pair slot i with slot i + 5.
    /// </summary>
    public airship[] vessels;
    /// <summary>
    /// Tester zones this dock has locked; RemoveStation unlocks each of them.
    /// </summary>
    public List<TesterScript> lockedQuarters = new List<TesterScript>();
    /// <summary>
    /// pivotTr and pivotTr2 are the two points checked for water on custom maps and probed with
    /// overlap spheres for blocking objects.
    /// </summary>
    public Transform pivotTr;
    public Transform pivotTr2;

    //   ****    SPAWNING POINTS DESTINATION    ****
    public List<airship> waitingList = new List<airship>(3); //max 3 aeronaves  ... 3x planes
    /// <summary>
    /// Line i holds the ship standing at spawnPoints[i], or null when the line is free; the index
    /// matches spawnPoints.
    /// </summary>
    public airship[] linesOccupied = new airship[3];
    public Transform[] spawnPoints = new Transform[3];
    public Transform[] navPoints = new Transform[3];

    void Start()
    {
        if (loaded)
            return;
        if(GameManager.instance.customMap != null)
        {
            // On a custom map both pivot points must be on water; otherwise the new dock removes
            // itself before any money is taken.
            if (!GameManager.instance.customMap.verifyWater(pivotTr.position) || !GameManager.instance.customMap.verifyWater(pivotTr2.position))
            {
                Destroy(gameObject);
                return;
            }
        }
        
        // The owning city is read from the static PlaneStation.lastCity, not passed in.
        city = PlaneStation.lastCity;

        // A dock within 2 units of any existing station of the city is rejected, and the build
        // preview is closed.
        for (int i = 0; i < city.allStations.Count; i++)
        {
            if (Vector3.Distance(transform.position, city.allStations[i].transform.position) <= 2f)
            {
                Destroy(gameObject);
                MyMovementTycoon.builderInstance.deactivatePreview();
                return; 
            }
        }
        vessels = new airship[10];
        // The remaining checks and the payment run one frame later in waitToRemoveHouses.
        StartCoroutine(waitToRemoveHouses());
    }

    /// <summary>
    /// Rebuilds a dock from saved data: city is an index into citiesRevealed and testers are the
    /// zones the dock held. It adds the same 2000 passenger bonus the coroutine adds and relocks
    /// the zones with lockZoneFromSave, without charging money.
    /// </summary>
    public static AirshipDockyard instantiateStation(  Vector3 position, Vector3 rotation, int city, List<TesterScript> testers)
    {
        GameObject _holder = Instantiate(GameManager.instance.airshipDocksPrefab, position, Quaternion.Euler(rotation));
        AirshipDockyard holderScript = _holder.GetComponent<AirshipDockyard>();
        holderScript.city = GameManager.instance.citiesRevealed[city];
        holderScript.city.airshipDepot = holderScript;
        holderScript.loaded = true;
        holderScript.vessels = new airship[10];
        holderScript.city.passangerCapacityBonusFromStations += 2000;
        holderScript.lockedQuarters = testers;

        for (int i = 0; i < testers.Count; i++)
        {
            testers[i].lockZoneFromSave();
        }

        return holderScript;
    }

    /// <summary>
    /// Buys one ship into vessels[position] when money covers airshipCost, charging and logging the
    /// payment and returning true. When funds fall short it returns false and changes nothing, for
    /// example with money 400 against a cost of 500.
    /// </summary>
    public bool addPlane(int position)
    {

        int cost = GameManager.instance.airshipCost;

        if (GameManager.money < cost)
        {
            return false;
        }
        bool hasPlaceInstantly = false;

        // One free line is enough to take the direct-parking path below.
        for (int i = 0; i < linesOccupied.Length; i++)
        {
            if(linesOccupied[i] == null)
            {
                hasPlaceInstantly = true;
            }
        }
        // All three lines are taken: the ship is created at spawnPoints[0] but disabled, with
        // rotors hidden and its GameObject switched off, and is only queued. releasePlane later
        // moves it to a freed line and enables it.
        if (!hasPlaceInstantly)
        {
            GameObject _holder = Instantiate(GameManager.instance.airshipPrefab, spawnPoints[0].position, spawnPoints[0].rotation);
            airship airshipScript = _holder.GetComponent<airship>();
            airshipScript.homeAirport = this;
            airshipScript.enabled = false;//activate it only on call
            vessels[position] = airshipScript;
            airshipScript.indexInAirport = position;
            for (int i = 0; i < airshipScript.speedRotor.Length; i++)
            {
                airshipScript.speedRotor[i].gameObject.SetActive(false);
            }
            waitingList.Add(airshipScript);

            GUI_Tycoon.instance.pay(cost);
            DataStorage.instance.addPayment(DataStorage.kindOfPayment.purchase, cost, DataStorage.kindOfSource.other);
            airshipScript.gameObject.SetActive(false);
            return true;
        }
        
        // The first free line wins: the ship spawns on that line's point, claims the line, records
        // parkLine and is also queued. Because it is active, releasePlane's search passes over it.
        for (int i = 0; i < linesOccupied.Length; i++)
        {
            if (linesOccupied[i] == null)
            {
                Transform spawnPoint = spawnPoints[i];
                GameObject _holder = Instantiate(GameManager.instance.airshipPrefab, spawnPoint.position, spawnPoint.rotation);
                airship airshipScript = _holder.GetComponent<airship>();
                airshipScript.homeAirport = this;
                vessels[position] = airshipScript;
                airshipScript.indexInAirport = position;
                linesOccupied[i] = airshipScript;
                waitingList.Add(airshipScript);

                airshipScript.parkLine = i;

                GUI_Tycoon.instance.pay(cost);
                DataStorage.instance.addPayment(DataStorage.kindOfPayment.purchase, cost, DataStorage.kindOfSource.other);
                return true;
            }
        }

        GameObject _holderEx = Instantiate(GameManager.instance.airshipPrefab, spawnPoints[waitingList.Count].position, spawnPoints[waitingList.Count].rotation);
        airship airshipScriptEx = _holderEx.GetComponent<airship>();
        airshipScriptEx.homeAirport = this;
        airshipScriptEx.enabled = false;//activate it only on call
        vessels[position] = airshipScriptEx;
        airshipScriptEx.indexInAirport = position;
        for (int i = 0; i < airshipScriptEx.speedRotor.Length; i++)
        {
            airshipScriptEx.speedRotor[i].gameObject.SetActive(false);
        }
        waitingList.Add(airshipScriptEx);

        GUI_Tycoon.instance.pay(cost);
        DataStorage.instance.addPayment(DataStorage.kindOfPayment.purchase, cost, DataStorage.kindOfSource.other);
        return true;
    }

    /// <summary>
    /// Every dock that passed placement; the destination picker in airshipCanvas pages through this
    /// list.
    /// </summary>
    public static List<AirshipDockyard> allPorts = new List<AirshipDockyard>();

    /// <summary>
    /// Hovering shows the dock panel. Moving away hides it unless a left click while it was showing
    /// has pinned it through hardActive.
    /// </summary>
    private void OnMouseEnter()
    {
        GUI_Tycoon.instance.activateAirdocksCanvas(this);
    }
    private void OnMouseExit()
    {
        if (!GUI_Tycoon.instance.airdockC.hardActive)
            GUI_Tycoon.instance.airdockC.deactivate();
        GUI_Tycoon.instance.tooltipGO.SetActive(false);
    }
    private void OnMouseOver()
    {
        if (Input.GetMouseButtonDown(0) && GUI_Tycoon.instance.airdockC.activated)
        {
            GUI_Tycoon.instance.airdockC.hardActive = true;
        }
    }
    /// <summary>
    /// Runs one frame after Start. It probes a sphere of radius 0.4 around each pivot with layer
    /// mask 4609, and any other collider tagged TownHall, Mountain or Trees destroys the dock. Only
    /// when both probes pass does it lock zones, remove roads, add the city bonus, register the
    /// dock and charge currentPrice. The preview is closed in either case.
    /// </summary>
    IEnumerator waitToRemoveHouses()
    {
        yield return null;//waits for a frame to update the tester industries

        bool canDestroy = true;

        Collider[] col = Physics.OverlapSphere(pivotTr.position, 0.4f, 4609);
        Collider[] col2 = null;

        for (int i = 0; i < col.Length; i++)
        {
            if(col[i])
            if (col[i].transform != transform)
            {
                if (col[i].CompareTag("TownHall") || col[i].CompareTag("Mountain") || col[i].CompareTag("Trees"))
                {
                    Destroy(gameObject);
                    canDestroy = false;
                    break;
                }
            }
        }
        
        if (canDestroy)
        {
            // The second pivot is probed only when the first passed, so col2 stays null on failure
            // and is read only inside the success branch.
            col2 = Physics.OverlapSphere(pivotTr2.position, 0.4f, 4609);
            for (int i = 0; i < col2.Length; i++)
            {
                if(col2[i])
                if (col2[i].transform != transform)
                {
                    if (col2[i].CompareTag("TownHall") || col2[i].CompareTag("Mountain") || col2[i].CompareTag("Trees"))
                    {
                        Destroy(gameObject);
                        canDestroy = false;
                        break;
                    }
                }
            }
        }
        

        if(canDestroy)
        {
            //THIS ONLY EXECUTES IF THE PLACE PASS THE TESTS
            for (int i = 0; i < col.Length; i++)
            {
                if(col[i].gameObject.layer == 9)//9 is the tracker layer
                {
                    // The tester sits on the parent of the hit collider. Each tester is recorded
                    // once, even when several of its zones are hit.
                    TesterScript scripTryo = (col[i].transform.parent).gameObject.GetComponent<TesterScript>();
                    scripTryo.lockZone(col[i].gameObject);
                    if (!lockedQuarters.Contains(scripTryo))
                    {
                        lockedQuarters.Add(scripTryo);
                    }
                }
                else if(col[i].gameObject.layer == 12)//12 is roads layer
                {
                    col[i].gameObject.GetComponent<RoadScript>().RemoveRoad();
                }
            }
            for (int i = 0; i < col2.Length; i++)
            {
                if (col2[i].gameObject.layer == 9)//9 is the tracker layer
                {
                    TesterScript scripTryo = (col2[i].transform.parent).gameObject.GetComponent<TesterScript>();
                    scripTryo.lockZone(col2[i].gameObject);
                    if (!lockedQuarters.Contains(scripTryo))
                    {
                        lockedQuarters.Add(scripTryo);
                    }
                }
                else if (col2[i].gameObject.layer == 12)//12 is roads layer
                {
                    col2[i].gameObject.GetComponent<RoadScript>().RemoveRoad();
                }
            }
            // Each dock adds 2000 to the city's station passenger bonus; updateLimits applies it,
            // and RemoveStation takes it back.
            city.passangerCapacityBonusFromStations += 2000;
            city.updateLimits();
            city.airshipDepot = this;

            allPorts.Add(this);
            
            GUI_Tycoon.instance.pay(GameManager.instance.currentPrice);
            DataStorage.instance.addPayment(DataStorage.kindOfPayment.purchase, GameManager.instance.currentPrice, DataStorage.kindOfSource.other);
        }
        MyMovementTycoon.builderInstance.deactivatePreview();
    }

    /// <summary>
    /// Called when a ship leaves its line. If releasePlane moved a waiting ship onto the line, it
    /// returns false and the line keeps that ship; the line is cleared only when nothing was
    /// placed. A ship found on no line changes nothing.
    /// </summary>
    public void logoutPlane(airship plane)
    {
        for (int i = 0; i < 3; i++)
        {
            if (linesOccupied[i] == plane)
            {
                if (releasePlane(i))
                {
                    linesOccupied[i] = null;
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Returns true when no ship was placed, because the queue is empty or every queued ship is
    /// already active. Otherwise it puts the first inactive queued ship on line atIndex, enables it
    /// at that spawn point and returns false. The ship departs at once only if it already has a
    /// targetAirport; without one it stays on the line and in waitingList.
    /// </summary>
    public bool releasePlane(int atIndex)
    {
        if (waitingList.Count == 0)
            return true;

        int validPlane = -1;

        for (int i = 0; i < waitingList.Count; i++)
        {
            if(waitingList[i] != null && !waitingList[i].isActiveAndEnabled)
            {
                validPlane = i;
                break;
            }
        }
        if (validPlane == -1)
            return true;

        airship ac = waitingList[validPlane];
        linesOccupied[atIndex] = ac;

        ac.gameObject.SetActive(true);
        ac.enabled = true;


        Transform spawnPoint = spawnPoints[atIndex];
        ac.transform.position = spawnPoint.position;
        ac.transform.rotation = spawnPoint.rotation;

        if(ac.targetAirport != null)
        {
            ac.callStart();
            waitingList.Remove(ac);
            ac.hasFlightShedule = true;
            ac.TakeOffFirst();
            ac.prepareToFlight();
        }
        return false;
    }

    /// <summary>
    /// Launches the ship parked on line atIndex if it has a destination, dropping it from
    /// waitingList. A ship without a targetAirport is left as it is.
    /// </summary>
    public void releasePlaneCall(int atIndex)
    {
        airship ac = linesOccupied[atIndex];

        if(ac.targetAirport != null)
        {
            ac.enabled = true;
            ac.callStart();
            waitingList.Remove(ac);
            ac.hasFlightShedule = true;
            ac.TakeOffFirst();
            ac.prepareToFlight();
        }
    }

    /// <summary>
    /// Claims the first free line for an arriving ship and returns its index, or -1 when all three
    /// lines are taken. The line stays claimed until logoutPlane clears it.
    /// </summary>
    public int getLandingPermission(airship plane)
    {
        for (int i = 0; i < 3; i++)
        {
            if (linesOccupied[i] == null)
            {
                linesOccupied[i] = plane;
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// Tears the dock down: unlocks its zones and refunds 60 percent of airshipDockCost, truncated
    /// to int (1000 gives 600), logged as a negative purchase. It then scraps every ship in
    /// vessels, withdraws the 2000 bonus, and unregisters from allPorts and the city before
    /// destroying itself.
    /// </summary>
    public void RemoveStation()
    {
        for (int i = 0; i < lockedQuarters.Count; i++)
        {
            lockedQuarters[i].unlockZones();
        }
        int plusMoney = (int)((float)GameManager.instance.airshipDockCost * 0.6f);
        GUI_Tycoon.instance.earnMoney(plusMoney);
        DataStorage.instance.addPayment(DataStorage.kindOfPayment.purchase, -plusMoney, DataStorage.kindOfSource.other);

        for (int i = 0; i < vessels.Length; i++)
        {
            if(vessels[i] != null)
                vessels[i].scrap();
        }
        city.passangerCapacityBonusFromStations -= 2000;
        city.updateLimits();
        allPorts.Remove(this);

        city.airshipDepot = null;

        Destroy(gameObject);
    }
}
