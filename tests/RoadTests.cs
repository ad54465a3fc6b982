using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// Roads, bus stations, truck depots, buses, trucks and trees: build, buy, target, run, deliver, pay, upgrade, scrap,
// demolish, save and load. Physics contacts don't exist here: where roads meet, their neighbour fields are set as
// SaveGame's load sets them; everything else runs through the game's own code.
public class RoadTests : HostRun
{
    GameManager gm => GameManager.instance;

    // From the menu into a new game; the player closes the factory announcement and turns off the popups that pause the
    // game (a town's next level), and gets the second town that the game reveals at the start.
    CityScript Play()
    {
        Start("click:Menu.NewGame", "click:Menu.play", "frames:2", "click:GUI_Tycoon.newCityClose", "toggle:GUI_Tycoon.donotShowPopups=true");
        return gm.citiesRevealed[1];
    }

    // Places the selected station prefab by a town, as a click in build mode does (MyMovementTycoon: Instantiate the
    // selected prefab where the preview stands), then lets its Start and waitToRemoveHouses run.
    T Place<T>(string menu, CityScript town, Vector3 offset) where T : Component
    {
        Run("click:GUI_Tycoon.roads", "click:GUI_Tycoon." + menu);
        T placed = Object.Instantiate(gm.selectedPrefab, town.transform.position + offset, Quaternion.identity).GetComponent<T>();
        Run("frames:2", "click:GUI_Tycoon.roadBack");
        return placed;
    }

    // A straight road on the grid from one road to another, one piece a cell, laid by the load's RoadScript.instantiateRoad;
    // each piece's end B meets the next one's end A, as the load links them (roadB3 / roadA3).
    List<RoadScript> Link(RoadScript from, RoadScript to)
    {
        var pieces = new List<RoadScript> { from };
        Vector3 at = new Vector3(Mathf.Round(from.transform.position.x), 0, Mathf.Round(from.transform.position.z)), end = to.transform.position;
        while (Vector3.Distance(at, end) > 1.5f)
        {
            at += Mathf.Abs(end.x - at.x) >= 1 ? new Vector3(System.Math.Sign(end.x - at.x), 0, 0) : new Vector3(0, 0, System.Math.Sign(end.z - at.z));
            pieces.Add(RoadScript.instantiateRoad(new Vector3(Mathf.Round(at.x), 0, Mathf.Round(at.z)), Vector3.zero, 0));
        }
        pieces.Add(to);
        for (int i = 0; i + 1 < pieces.Count; i++)
        {
            pieces[i].roadB3 = pieces[i + 1];
            pieces[i + 1].roadA3 = pieces[i];
        }
        Run("frames:1");
        return pieces;
    }

    [Fact]
    public void ABusBoughtAtTheStationDrivesTheFoundRoadToTheOtherTownAndItsFareIsPaid()
    {
        CityScript other = Play();
        CityScript home = gm.basicTownHall;
        BusStation homeStop = Place<BusStation>("placeBusStop", home, new Vector3(3, 0, 0));
        BusStation otherStop = Place<BusStation>("placeBusStop", other, new Vector3(2, 0, 0));
        List<RoadScript> road = Link(homeStop.road, otherStop.road);

        // The station's panel: a bus in the first slot, then its destination among the towns that roads reach.
        int before = GameManager.money;
        Run("point:GameManager.busStop,0", "click:BusStationPreview.addBus[0]", "click:BusStationPreview.BusA");
        BusScript bus = homeStop.buses[0];
        Assert.Equal(before - gm.busACost, GameManager.money);
        Assert.Equal(1, bus.level);
        Run("click:BusStationPreview.ChangeDestination[0]");
        Assert.Equal(new[] { other }, homeStop.connectedCities);
        Assert.Contains("BusStationPreview.selectCitiesNames[0]: " + other.name, Run("dump"));
        // Ten people wait in the home town for the other town's kind of town.
        home.passangers = home.passangersSorted[(int)other.typeOfCity] = 10;
        Run("click:BusStationPreview.selectCityButtons[0]");
        Assert.Same(other, bus.targetCity);
        Assert.Same(otherStop, bus.targetStation);
        Assert.Same(road[1], bus.NextRoad);
        int carried = bus.passangersOnBoard;
        Assert.Equal(bus.passangerCapacity, carried);

        // It drives the found road piece by piece, parks at the other town's station and unloads: 2 a passenger.
        var visited = new List<RoadScript> { bus.onThisRoad };
        before = GameManager.money;
        int fares = DataStorage.instance.moneyFares.Count, rewards = DataStorage.instance.moneyRewards.Count;
        while (!(bus.parkInStation && bus.onThisRoad == otherStop.road && bus.passangersOnBoard == 0) && visited.Count <= road.Count)
        {
            Run("frames:10");
            if (visited.Last() != bus.onThisRoad) visited.Add(bus.onThisRoad);
        }
        Assert.Equal(road, visited);
        DataStorage.timedIntPassengers fare = DataStorage.instance.moneyFares.Last();
        Assert.Equal((fares + 1, carried * 2, carried), (DataStorage.instance.moneyFares.Count, fare.value, fare.passengers));
        // Running costs 0.05 a road piece, paid a whole 1 at a time; the other town's rewards for growing meanwhile come on top.
        int rewarded = DataStorage.instance.moneyRewards.Skip(rewards).Sum(r => r.value);
        Assert.Equal(before + carried * 2 - (int)(road.Count * bus.moveCost) + rewarded, GameManager.money);
        Assert.Empty(Engine.Exceptions);
    }

    // Two towns' bus stations joined by a road, and a bus bought at the home town's station and sent to the other town.
    (BusStation home, BusStation other, List<RoadScript> road, BusScript bus) BusLine()
    {
        CityScript other = Play();
        BusStation homeStop = Place<BusStation>("placeBusStop", gm.basicTownHall, new Vector3(3, 0, 0));
        BusStation otherStop = Place<BusStation>("placeBusStop", other, new Vector3(2, 0, 0));
        List<RoadScript> road = Link(homeStop.road, otherStop.road);
        Run("point:GameManager.busStop,0", "click:BusStationPreview.addBus[0]", "click:BusStationPreview.BusA",
            "click:BusStationPreview.ChangeDestination[0]", "click:BusStationPreview.selectCityButtons[0]", "click:BusStationPreview.close", "point:");
        return (homeStop, otherStop, road, homeStop.buses[0]);
    }

    [Fact]
    public void ABusUpgradedFromItsPanelKeepsItsRouteAndScrappedItRefundsHalfItsPriceAndIsGone()
    {
        var (home, other, road, bus) = BusLine();
        Run("frames:300");
        RoadScript on = bus.onThisRoad;
        int before = GameManager.money;
        // The pointer off the station's panel, then on the bus: its panel, the upgrade to the B bus.
        Run("mouse:100,100", "point:GameManager.BusA,0", "click:BusCanvas.upgrade", "click:BusCanvas.upgrade1");
        BusScript upgraded = home.buses[0];
        Assert.NotSame(bus, upgraded);
        Assert.False(bus);
        Assert.Equal((2, other.city, on, 0), (upgraded.level, upgraded.targetCity, upgraded.onThisRoad, upgraded.indexInStation));
        Assert.Equal(before - gm.upgradeBusB, GameManager.money);
        Assert.Same(upgraded, GUI_Tycoon.instance.busCanvas.activeBus);
        Assert.Contains(upgraded, other.city.busesOverThisCity);
        Assert.DoesNotContain(bus, other.city.busesOverThisCity);

        before = GameManager.money;
        Run("click:BusCanvas.recycle", "click:BusCanvas.recycleConfirm", "frames:1");
        Assert.Equal(before + gm.busBCost / 2, GameManager.money);
        Assert.False(upgraded);
        Assert.True(home.buses[0] == null);
        Assert.DoesNotContain(upgraded, gm.allBuses);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void ATownThatNoRoadReachesIsNotOfferedAsABusTarget()
    {
        CityScript other = Play();
        BusStation homeStop = Place<BusStation>("placeBusStop", gm.basicTownHall, new Vector3(3, 0, 0));
        Place<BusStation>("placeBusStop", other, new Vector3(2, 0, 0));
        Run("point:GameManager.busStop,0", "click:BusStationPreview.addBus[0]", "click:BusStationPreview.BusA", "click:BusStationPreview.ChangeDestination[0]");
        Assert.Empty(homeStop.connectedCities);
        BusStationPreview panel = GUI_Tycoon.instance.busStationCanvas;
        Assert.True(panel.noMoreCities.gameObject.activeSelf);
        Assert.DoesNotContain(panel.selectCityButtons, b => b.gameObject.activeSelf);
        Assert.Null(homeStop.buses[0].targetCity);
        Assert.Contains(homeStop.buses[0], homeStop.waitingList);
        Run("click:BusStationPreview.closeCitiesSelection");
        Assert.False(GUI_Tycoon.openedCitySelection);
    }

    [Fact]
    public void StationsAndRoadsPayTheirPricesUpgradesCostAndDemolishingRefundsWhatTheCodeSays()
    {
        CityScript other = Play();
        // A bus stop placed by a click in road build mode: 60.
        int before = GameManager.money;
        Run("click:GUI_Tycoon.roads", "click:GUI_Tycoon.placeBusStop", "mouse:960,600", "frames:1", "mouse:960,600,0", "frames:2");
        var stop = (BusStation)Object.FindObjectsOfType<BusStation>().Single(s => s.name.EndsWith("(Clone)"));
        Assert.Equal(before - gm.priceofBasicBusStop, GameManager.money);
        Assert.Same(gm.basicTownHall, stop.city);
        Assert.Contains(stop, gm.basicTownHall.allBusStations);

        // Its panel's upgrade: 300 to level 2.
        before = GameManager.money;
        Run("click:GUI_Tycoon.roadBack", "mouse:100,100", "point:GameManager.busStop,0", "frames:1", "click:BusStationPreview.upgrade");
        Assert.Equal((2, before - gm.priceofUpgradedBusStop), (stop.level, GameManager.money));

        // A truck depot by the other town: 250.
        before = GameManager.money;
        TruckDepot depot = Place<TruckDepot>("placeStorage", other, new Vector3(1.5f, 0, 1.5f));
        Assert.Equal(before - gm.priceOfTruckDepot, GameManager.money);
        Assert.Same(depot, other.truckDepot);

        // Demolishing from their panels gives back half of what was paid, the stop's road with it.
        before = GameManager.money;
        RoadScript stopRoad = stop.road;
        Run("click:BusStationPreview.recycle", "click:BusStationPreview.recycleConfirm", "point:", "frames:1");
        Assert.Equal(before + gm.priceofBasicBusStop / 2 + gm.priceofUpgradedBusStop / 2, GameManager.money);
        Assert.False(stop || stopRoad);
        Assert.DoesNotContain(stop, gm.basicTownHall.allBusStations);
        before = GameManager.money;
        Run("point:GameManager.depot,0", "click:TruckDepotCanvas.recycle", "click:TruckDepotCanvas.recycleConfirm", "point:", "frames:1");
        Assert.Equal(before + gm.priceOfTruckDepot / 2, GameManager.money);
        Assert.False(depot);
        Assert.True(other.truckDepot == null);

        // A bus stop placed where no town reaches is taken away, unpaid.
        before = GameManager.money;
        BusStation far = Place<BusStation>("placeBusStop", gm.basicTownHall, new Vector3(0, 0, gm.stationDistances[gm.basicTownHall.level] + 1));
        Assert.False(far);
        Assert.Equal(before, GameManager.money);

        // A plain road costs 1; removing it (what a click in remove mode calls on the road it hits) gives nothing back.
        Run("click:GUI_Tycoon.roads", "click:GUI_Tycoon.placeRoads", "mouse:960,700,0", "frames:1", "click:GUI_Tycoon.roadBack");
        RoadScript road = Object.FindObjectsOfType<RoadScript>().Single(r => !r.cityRoad);
        before = GameManager.money;
        road.RemoveRoad();
        Assert.Equal(before, GameManager.money);
        Assert.False(road);
        Assert.Empty(Engine.Exceptions);
    }

    static int Trees() => Engine.SceneObjects().Count(g => g.name.StartsWith("GameManager.Trees[") && g.activeInHierarchy);

    [Fact]
    public void PlantingAForestCosts100AndAddsItsTreesAndClearingCostsItsPriceAndTheTreesAreGone()
    {
        Play();
        // Planting mode: the preview stands on the cell under the pointer; where it finds only the ground, its Update
        // plants there (buildTreePreview), which is the call made here, as there are no colliders.
        Run("click:GUI_Tycoon.plantTrees", "mouse:960,700", "frames:1");
        Vector3 spot = gm.treesPreview.transform.position;
        Assert.Equal((0.5f, 0.5f), (spot.x - Mathf.Floor(spot.x), spot.z - Mathf.Floor(spot.z)));
        int before = GameManager.money, trees = Trees();
        Forrest.plantTree(spot);
        Run("frames:1");
        Forrest planted = Forrest.evaluated;
        Assert.Equal(before - gm.plantForestCost, GameManager.money);
        Assert.Equal(trees + 9, Trees());
        Assert.Contains(planted, gm.allSpawnedForrests);

        // Clearing (what a click in deforest mode calls on the forest it hits): 400, and its trees are gone.
        Run("click:GUI_Tycoon.plantTrees", "click:GUI_Tycoon.defforestRoad");
        before = GameManager.money;
        planted.Remove();
        Run("frames:1");
        Assert.Equal((before - gm.removeForestCost, trees), (GameManager.money, Trees()));
        Assert.False(planted);

        // A forest of the generated world is only hidden and kept, and planting on its spot brings it back for 100.
        Forrest wild = Object.FindObjectsOfType<Forrest>().First(f => f.gameObject.activeInHierarchy && !gm.allSpawnedForrests.Contains(f));
        wild.Remove();
        Assert.False(wild.gameObject.activeSelf);
        Assert.Contains(wild, gm.allRemovedForrests);
        before = GameManager.money;
        Forrest.plantTree(wild.transform.position);
        Assert.True(wild.gameObject.activeSelf);
        Assert.Equal(before - gm.plantForestCost, GameManager.money);

        // A planted forest comes back with its save, even where the money saved wouldn't pay for planting it.
        Forrest.plantTree(spot);
        GameManager.money = gm.plantForestCost;
        Run("click:GUI_Tycoon.menuButton", "click:GUI_Tycoon.Save", "type:GUI_Tycoon.newSaveName=trees", "click:GUI_Tycoon.saveGameButton",
            "click:GUI_Tycoon.menuButton", "click:GUI_Tycoon.Load", "click:GUI_Tycoon.savePositions[0]", "click:GUI_Tycoon.LoadSelectedObject", "frames:2");
        Assert.Contains(Object.FindObjectsOfType<Forrest>(), f => f.transform.position == spot);
        Assert.Empty(Engine.Exceptions);
    }

    // A warehouse's stock of one product.
    static ref int Stock(WareHouse w, GameManager.Resource product)
    {
        switch (product)
        {
            case GameManager.Resource.bricks: return ref w.bricks;
            case GameManager.Resource.wood: return ref w.wood;
            case GameManager.Resource.oil: return ref w.oil;
            case GameManager.Resource.containers: return ref w.boxes;
            default: return ref w.coal;
        }
    }

    [Fact]
    public void ATruckCarriesItsTownsProductToTheOtherTownsWarehouseWhoseConsumptionThenPays()
    {
        // A world where the second town makes another product than the home town (else its warehouse is full of it).
        CityScript home, other;
        do
        {
            other = Play();
            home = gm.basicTownHall;
        } while (other.production == home.production);
        // Deliveries raise the second town's rating: with its next building it grows to level 2, which brings its factory
        // and warehouse.
        other.addRating(CityScript.ratingToLevelUp2);
        for (int i = 0; i < 100 && other.level < 2; i++) Run("frames:30");
        Assert.Equal(2, other.level);
        WareHouse warehouse = other.cityWareHouse;
        int stock = Stock(warehouse, home.production);

        TruckDepot homeDepot = Place<TruckDepot>("placeStorage", home, new Vector3(2.5f, 0, 2.5f));
        TruckDepot otherDepot = Place<TruckDepot>("placeStorage", other, new Vector3(2.5f, 0, 2.5f));
        List<RoadScript> road = Link(homeDepot.road, otherDepot.road);
        int before = GameManager.money;
        Run("mouse:100,100", "point:GameManager.depot,0", "click:TruckDepotCanvas.addBus[0]", "click:TruckDepotCanvas.BusA",
            "click:TruckDepotCanvas.ChangeDestination[0]");
        TruckScript truck = homeDepot.trucks[0];
        Assert.Equal((before - gm.truckACost, 1), (GameManager.money, truck.level));
        Assert.Equal(new[] { otherDepot }, homeDepot.connectedCities);
        Run("click:TruckDepotCanvas.selectCityButtons[0]", "click:TruckDepotCanvas.close", "point:");
        Assert.Same(otherDepot, truck.targetStation);

        // It waits for a whole unit of the town's product, loads it and drives the road to the other town's depot.
        var visited = new List<RoadScript> { truck.onThisRoad };
        for (int i = 0; i < 3000 && Stock(warehouse, home.production) == stock; i++)
        {
            Run("frames:10");
            if (visited.Last() != truck.onThisRoad) visited.Add(truck.onThisRoad);
        }
        Assert.Equal(road, visited);
        Assert.Equal(stock + 1, Stock(warehouse, home.production));
        Assert.Equal(GameManager.Resource.empty, truck.resource);

        // The warehouse's consumption takes one of it and pays.
        before = GameManager.money;
        warehouse.consume();
        Assert.Equal(stock, Stock(warehouse, home.production));
        Assert.True(GameManager.money > before);

        // A level-2 truck whose two units the warehouse has room for one of keeps the other, and its row in the cars tab
        // shows the one it still carries.
        Run("point:GameManager.depot,0", "click:TruckDepotCanvas.addBus[1]", "click:TruckDepotCanvas.BusB", "click:TruckDepotCanvas.ChangeDestination[1]",
            "click:TruckDepotCanvas.selectCityButtons[0]", "click:TruckDepotCanvas.close", "point:");
        TruckScript big = homeDepot.trucks[1];
        home.resources = 2;
        Stock(warehouse, home.production) = WareHouse.resourceLimit - 1;
        Run("key:Tab", "frames:1", "click:dataDisplay.busesBtn");
        for (int i = 0; i < 3000 && Stock(warehouse, home.production) < WareHouse.resourceLimit; i++) Run("frames:10");
        Run("frames:60");
        Assert.Equal((1, "1 / 2"), (big.loadedCapacity, dataDisplay.instance.buses.Single(r => r.car == big).passengersCap.text));
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void TheCarsTabListsBusesAndTrucksAndARowsButtonMovesTheCameraToItsVehicle()
    {
        var (home, other, road, bus) = BusLine();
        TruckDepot depot = Place<TruckDepot>("placeStorage", home.city, new Vector3(-2.5f, 0, 2.5f));
        Run("mouse:100,100", "point:GameManager.depot,0", "click:TruckDepotCanvas.addBus[0]", "click:TruckDepotCanvas.BusA",
            "click:TruckDepotCanvas.close", "point:", "frames:60");
        TruckScript truck = depot.trucks[0];

        string shown = Run("key:Tab", "frames:1", "click:dataDisplay.busesBtn", "dump");
        List<BusRow> rows = ((dataDisplay)Host.Script("dataDisplay")).buses;
        Assert.Equal(new CarScript[] { bus, truck }, rows.Select(r => r.car));
        Assert.Contains("BusRow.textFrom: " + home.city.name, shown);
        Assert.Contains("BusRow.textTo: " + other.city.name, shown);
        Assert.Contains("BusRow.textTo: " + TextHolder.instance.noDestination, shown);
        Assert.Contains("BusRow.statusText: " + TextHolder.instance.inStation, shown);

        Run("click:dataDisplay.buses[1].iconBtn");
        Assert.Equal(truck.transform.position + new Vector3(1f, 1.25f, 0f), MyMovementTycoon.builderInstance.transform.position);
        Assert.False(dataDisplay.instance.gameObject.activeSelf);
        Assert.Empty(Engine.Exceptions);
    }

    // What a save should bring back, by positions and names (the objects themselves are new after a load): each road of
    // the network with its neighbours, each station with its town, level and refund, each depot, each vehicle with its home and target.
    static string[] World()
    {
        string at(Component c) => c ? c.transform.position.x + "," + c.transform.position.z : "-";
        // The roads of the player's network: those of a station or depot, or linked to another (a town lays single pieces as
        // it grows, and a save keeps them as plain roads).
        return Object.FindObjectsOfType<RoadScript>().Where(r => r.station || r.depot || r.roadA1 || r.roadA2 || r.roadA3 || r.roadB1 || r.roadB2 || r.roadB3)
                .Select(r => "road " + at(r) + " " + r.transform.eulerAngles.y + " station " + at(r.station) + " depot " + at(r.depot) + " links " +
                    string.Join(" ", new[] { r.roadA1, r.roadA2, r.roadA3, r.roadB1, r.roadB2, r.roadB3 }.Select(at)))
            .Concat(Object.FindObjectsOfType<BusStation>().Where(b => b.city)
                .Select(b => "bus stop " + at(b) + " " + b.city.name + " level " + b.level + " refund " + b.returnMoney + " road " + at(b.road)))
            .Concat(Object.FindObjectsOfType<TruckDepot>().Where(d => d.city).Select(d => "depot " + at(d) + " " + d.city.name + " road " + at(d.road)))
            .Concat(GameManager.instance.allBuses.Select(b => "bus level " + b.level + " slot " + b.indexInStation + " from " + at(b.homeStation) +
                " to " + b.targetCity?.name + " station " + at(b.targetStation)))
            .Concat(GameManager.instance.allTrucks.Select(t => "truck level " + t.level + " slot " + t.indexInStation + " from " + at(t.homeStation) +
                " to " + at(t.targetStation)))
            .OrderBy(line => line).ToArray();
    }

    [Fact]
    public void ASaveFromThePauseMenuBringsBackTheRoadsTheirLinksTheStationsAndTheVehiclesWithTheirTargets()
    {
        var (home, other, road, bus) = BusLine();
        Run("mouse:100,100", "point:GameManager.busStop,0", "frames:1", "click:BusStationPreview.upgrade", "click:BusStationPreview.close", "point:");
        TruckDepot homeDepot = Place<TruckDepot>("placeStorage", home.city, new Vector3(-2.5f, 0, 2.5f));
        TruckDepot otherDepot = Place<TruckDepot>("placeStorage", other.city, new Vector3(-2.5f, 0, 2.5f));
        Link(homeDepot.road, otherDepot.road);
        Run("point:GameManager.depot,0", "click:TruckDepotCanvas.addBus[0]", "click:TruckDepotCanvas.BusA", "click:TruckDepotCanvas.ChangeDestination[0]",
            "click:TruckDepotCanvas.selectCityButtons[0]", "click:TruckDepotCanvas.close", "point:", "frames:120");
        string[] world = World();
        Assert.Contains(world, line => line.StartsWith("truck level 1 slot 0 from " + homeDepot.transform.position.x));
        Assert.Contains(world, line => line.StartsWith("bus stop ") && line.Contains(" level 2 refund 180 "));

        Run("click:GUI_Tycoon.menuButton", "click:GUI_Tycoon.Save", "type:GUI_Tycoon.newSaveName=roads", "click:GUI_Tycoon.saveGameButton");
        Run("click:GUI_Tycoon.menuButton", "click:GUI_Tycoon.Load", "click:GUI_Tycoon.savePositions[0]", "click:GUI_Tycoon.LoadSelectedObject", "frames:3");
        Assert.False(bus);
        Assert.Equal(world, World());
        // Demolishing a loaded depot refunds half its price, as before the save (the other town's depot has no truck).
        int before = GameManager.money;
        Run("point:GameManager.depot[1],0", "click:TruckDepotCanvas.recycle", "click:TruckDepotCanvas.recycleConfirm", "point:", "frames:1");
        Assert.Equal(before + gm.priceOfTruckDepot / 2, GameManager.money);
        Assert.Empty(Engine.Exceptions);
    }
}
