/*
 * Places a truck depot beside a revealed city, attaches it to the road piece it lands on, charges
 * for it and refunds half when it is removed. It holds ten truck slots: 0–4 are primaries and 5–9
 * are secondaries, each paired with the primary five below it. A newly placed depot runs its
 * checks in Start and finishes one frame later in waitToRemoveHouses, where it locks nearby house
 * zones and pays. Depots restored through instantiateStation set loaded and skip both steps. Only
 * one truck plays the exit animation at a time: truckInDepot gates it, later trucks wait in
 * waitingList, and unlogTruck releases them one at a time.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TruckDepot : MonoBehaviour
{
    public TruckScript[] trucks;
    public CityScript city;
    /// <summary>
    /// Trucks bought while another one is leaving, released in purchase order by unlogTruck; the 10
    /// is only the initial capacity.
    /// </summary>
    public Queue<TruckScript> waitingList = new Queue<TruckScript>(10);
    public Transform spawnPoint;
    /// <summary>
    /// Refund paid by RemoveStation: half the price charged, rounded down.
    /// </summary>
    public int returnMoney;

    /// <summary>
    /// Rebuilt by findConnectedCities; the canvas pages through it when choosing destinations.
    /// </summary>
    public List<TruckDepot> connectedCities = new List<TruckDepot>();

    public RoadScript road;
    public bool loaded;
    public Transform animStartA;
    /// <summary>
    /// True when the adopted road is not at referenceRoadPosition; recomputed whenever the road
    /// changes.
    /// </summary>
    public bool invertedRoad;
    public Transform referenceRoadPosition;
    public const float maxBusDistance = 120;
    private const int roadMask = 4096;

    /// <summary>
    /// House zones locked under the depot; each one is unlocked when the depot is removed.
    /// </summary>
    public List<TesterScript> lockedQuarters = new List<TesterScript>();
    /// <summary>
    /// Set while a truck plays its exit animation; while it is set, addTruck queues new trucks
    /// instead of starting them.
    /// </summary>
    public bool truckInDepot;

    void Start()
    {        
        // Restored depots already have their city, slots and refund, so placement checks and
        // payment are skipped.
        if (loaded) return;        

        if(GameManager.instance.customMap!=null)
        {
            if (!GameManager.instance.customMap.verifyWater(transform.position))
            {
                Destroy(gameObject);
                return;
            }
        }        

        trucks = new TruckScript[10];       

        // Takes the first revealed city in list order whose range for its level reaches the depot;
        // any later city in range is ignored.
        for (int i = 0; i < GameManager.instance.cities.Count; i++)
        {
            if (GameManager.instance.cities[i].revealed)
            {
                if (Vector3.Distance(transform.position, GameManager.instance.cities[i].transform.position) <= GameManager.instance.stationDistances[GameManager.instance.cities[i].level])
                {
                    city = GameManager.instance.cities[i];
                    break;
                }
            }
        }

        if (city == null)//no city found
        {
            Destroy(gameObject);
            MyMovementTycoon.builderInstance.deactivatePreview();
            return;
        }
                

        //find a road beneath the station and counter misalignment
        Collider[] roads = Physics.OverlapSphere(road.midPoint.position, 0.1f, roadMask);

        // Only a collider from another hierarchy counts, so the depot's own road piece is skipped.
        // On a match, the depot's road piece is destroyed at once and the existing road is adopted
        // in its place.
        for (int i = 0;i<roads.Length;i++)
        {
            if(roads[i].transform.root != transform.root)
            {
                DestroyImmediate(road.gameObject);
                road = roads[i].transform.root.gameObject.GetComponentInChildren<RoadScript>();
                // If the overlapping object has no RoadScript the depot cannot attach, so it is
                // removed immediately.
                if(road==null)
                {
                    DestroyImmediate(gameObject);
                    MyMovementTycoon.builderInstance.deactivatePreview();
                    return;
                }
                road.depot = this;
                chechkInvertion();
                break;
            }
        }

        StartCoroutine(waitToRemoveHouses());        
    }

    /// <summary>
    /// Lists the depots of other revealed cities that a truck path search can reach from this
    /// depot's road; a city with no depot, or with no path found, is left out.
    /// </summary>
    public void findConnectedCities()
    {
        connectedCities.Clear();
        for (int i = 0; i < GameManager.instance.numberOfrevealedCities; i++)
        {
            if (GameManager.instance.citiesRevealed[i] != city && GameManager.instance.citiesRevealed[i].truckDepot && RoadStarBrute.searchPathFirstTruck(road, GameManager.instance.citiesRevealed[i].truckDepot,false) != null)
            {
                connectedCities.Add(GameManager.instance.citiesRevealed[i].truckDepot);
            }
        }
    }

    /// <summary>
    /// Rebuilds a saved depot and links it to the revealed city at the given index. The refund
    /// comes from the base depot price, so 301 gives 150. A passed zone is re-locked through its
    /// save path.
    /// </summary>
    public static TruckDepot instantiateStation(Vector3 position, Vector3 rotation, int city, TesterScript tester)
    {
        GameObject station = Instantiate(GameManager.instance.depot, position, Quaternion.Euler(rotation));
        TruckDepot st = station.GetComponent<TruckDepot>();
        st.city = GameManager.instance.citiesRevealed[city];
        st.city.truckDepot = st;
        st.loaded = true;
        st.trucks = new TruckScript[10];
        st.returnMoney = Mathf.FloorToInt(GameManager.instance.priceOfTruckDepot * 0.5f);

        if (tester)
        {
            st.lockedQuarters.Clear();
            st.lockedQuarters.Add(tester);
            tester.lockZoneFromSave();
        }               

        return st;
    }

    /// <summary>
    /// Destroys the current road piece before adopting newRoad, so the old piece does not stay
    /// linked to this depot.
    /// </summary>
    public void replaceRoad(RoadScript newRoad)
    {
        DestroyImmediate(road.gameObject);

        road = newRoad;
        road.depot = this;

        chechkInvertion();
    }

    private void chechkInvertion()
    {
        // Unity's Vector3 inequality tolerates tiny float differences.
        invertedRoad = road.transform.position != referenceRoadPosition.position;
    }

    /// <summary>
    /// Releases at most one queued truck per call and sets it up for the same exit animation as
    /// addTruck. With an empty queue, the depot is marked free.
    /// </summary>
    public void unlogTruck()
    {
        if (waitingList.Count > 0)
        {
            TruckScript t = waitingList.Dequeue();
            t.gameObject.SetActive(true);

            t.animType = CarScript.wayType.Station_fromLeft;
            t.startPosition = animStartA.transform.position;
            t.setMultiplier();

            t.rotation = (int)transform.eulerAngles.y;
            if (t.rotation < 0) t.rotation += 360;

            t.calculateAnimation();

            // A secondary without its own target copies its primary's: slot 7 takes slot 2's
            // target.
            if (t.targetStation == null) if (t.indexInStation >= 5)
                    t.targetStation = trucks[t.indexInStation - 5].targetStation;

            t.prepareToRide();
        }
        else truckInDepot = false;
    }    

    private IEnumerator waitToRemoveHouses()//wait a frame before removing the houses to avoid problems with stations' creation
    {                
        yield return null;
        bool canDestroy = true;

        // The single overlap result is used twice: first for the town hall check, then for house
        // locking.
        Collider[] col = Physics.OverlapSphere(transform.position, 0.4f, 4609);

        for (int i = 0; i < col.Length; i++)
        {
            // Touching a town hall cancels the depot: it is destroyed, and no locking or payment
            // happens.
            if (col[i].CompareTag("TownHall"))
            {
                Destroy(gameObject);
                canDestroy = false;
                break;
            }
        }

        if (canDestroy)
        {
            for (int i = 0; i < col.Length; i++)
            {
                // col[i] is tested first so a collider that no longer exists is skipped.
                if (col[i] && col[i].gameObject.layer == 9)//houses lay
                {
                    TesterScript te = col[i].transform.parent.gameObject.GetComponent<TesterScript>();
                    te.lockZone(col[i].gameObject);
                    if (!lockedQuarters.Contains(te)) lockedQuarters.Add(te);
                }
            }

            city.truckDepot = this;

            // Reached only when placement succeeds. The refund becomes half of what was charged:
            // 250 gives 125, 251 also gives 125.
            GUI_Tycoon.instance.pay(GameManager.instance.currentPrice);
            returnMoney = Mathf.FloorToInt(GameManager.instance.currentPrice * 0.5f);
            DataStorage.instance.addPayment(DataStorage.kindOfPayment.purchase, GameManager.instance.currentPrice, DataStorage.kindOfSource.other, 0);
        }

        MyMovementTycoon.builderInstance.deactivatePreview();
    }

    /// <summary>
    /// Undoes placement: unlocks the zones, refunds returnMoney and records it as a negative
    /// purchase, then releases the road, recycles every truck and unlinks the city.
    /// </summary>
    public void RemoveStation()
    {
        for (int i = 0; i < lockedQuarters.Count; i++)        
            lockedQuarters[i].unlockZones();        

        GUI_Tycoon.instance.earnMoney(returnMoney);
        DataStorage.instance.addPayment(DataStorage.kindOfPayment.purchase, -returnMoney, DataStorage.kindOfSource.other, 0);

        road.depot = null;

        // A road that serves no other station goes with the depot. Otherwise, if the road sits
        // under the depot's hierarchy, it is detached so the Destroy below does not take it along.
        if (road.station == null) road.RemoveRoad();
        else
        {
            if (road.transform.root == transform)
                road.transform.parent = null; //protect it from deletion
        }

        for (int i = 0; i < trucks.Length; i++)
        {
            if (trucks[i] != null) trucks[i].recycleBus();
        }

        city.truckDepot = null;

        Destroy(gameObject);
    }

    private void OnMouseEnter()
    {
        GUI_Tycoon.instance.activateDepotCanvas(this);
    }

    private void OnMouseExit()
    {
        // A panel pinned by a click stays open after the pointer leaves.
        if (!GUI_Tycoon.instance.depotCanvas.hardActive) GUI_Tycoon.instance.depotCanvas.deactivate();
    }

    private void OnMouseOver()
    {
        // Clicking the depot while its panel is showing pins the panel open.
        if(Input.GetMouseButtonDown(0) && GUI_Tycoon.instance.depotCanvas.activated)
        {
            GUI_Tycoon.instance.depotCanvas.hardActive = true;
        }
    }

    /// <summary>
    /// Creates truck type 0, 1 or 2 at the spawn point in the given slot and returns true. If the
    /// depot is free, the truck starts its exit animation at once; otherwise it is hidden and
    /// queued for unlogTruck.
    /// </summary>
    public bool addTruck(int position, int busType)
    {   
        GameObject truck = null;

        switch (busType)
        {
            case 0: truck = Instantiate(GameManager.instance.truckA, spawnPoint.position, spawnPoint.rotation); break;
            case 1: truck = Instantiate(GameManager.instance.truckB, spawnPoint.position, spawnPoint.rotation); break;
            case 2: truck = Instantiate(GameManager.instance.truckC, spawnPoint.position, spawnPoint.rotation); break;
        }

        TruckScript t = truck.GetComponent<TruckScript>();
        trucks[position] = t;
        t.indexInStation = position;
        t.homeStation = this;

        if (!truckInDepot)
        {
            t.animType = CarScript.wayType.Station_fromLeft;            
            t.startPosition = animStartA.transform.position;
            t.setMultiplier();

            truckInDepot = true;
            t.rotation = (int)transform.eulerAngles.y;
            if (t.rotation < 0) t.rotation += 360;            

            t.calculateAnimation();

            // A secondary inherits its primary's target and rides immediately; a primary waits for
            // a destination chosen on the canvas.
            if (position >= 5)
            {                
                t.targetStation = trucks[position - 5].targetStation;                
                t.prepareToRide();
            }
        }
        else
        {
            waitingList.Enqueue(t);
            t.gameObject.SetActive(false);
        }
        return true;
    }
}
