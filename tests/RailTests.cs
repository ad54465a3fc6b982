using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// Rails, train stations and trains. Rails and stations are the game's own prefab clones, placed as the builder places
// them; with no colliders here, the links that a new piece's rays would find are set as SaveGame's load sets them
// (FirstEnd/SecondEnd) before the piece's own Start runs, and its Start builds the junction graph from them.
public class RailTests : HostRun
{
    GameManager gm;
    CityScript home, other;
    StationScript stationA, stationB;
    readonly List<railScript_Tycoon> line = new List<railScript_Tycoon>();
    // The way from the home town to the other town: one of the four axes, and the line across it that both stations share.
    Vector3 along, across;
    float yaw;

    void Play()
    {
        Start("click:Menu.NewGame", "click:Menu.play", "frames:2", "click:GUI_Tycoon.newCityClose");
        gm = GameManager.instance;
        home = gm.basicTownHall;
        other = gm.citiesRevealed.First(c => c != home);
        Vector3 to = other.transform.position;
        along = Mathf.Abs(to.x) > Mathf.Abs(to.z) ? new Vector3(System.Math.Sign(to.x), 0, 0) : new Vector3(0, 0, System.Math.Sign(to.z));
        across = along.x != 0 ? Vector3.forward * Mathf.Round(to.z) : Vector3.right * Mathf.Round(to.x);
        yaw = along.x > 0 ? 90 : along.x < 0 ? 270 : along.z > 0 ? 0 : 180;
    }

    // A station placed in rail build mode, as the builder's click places the selected prefab.
    StationScript PlaceStation(Vector3 at)
    {
        Run("click:GUI_Tycoon.rails", "click:GUI_Tycoon.railStation");
        var station = Object.Instantiate(gm.selectedPrefab, at, Quaternion.Euler(0, yaw, 0)).GetComponent<StationScript>();
        Run("frames:2");
        return station;
    }

    // A straight piece placed as the builder places the selected rail, linked to the pieces its rays would meet.
    railScript_Tycoon PlaceRail(Vector3 at, float angle, railScript_Tycoon first, railScript_Tycoon second)
    {
        GameManager.rotation = (int)(angle / 45);
        gm.selectRail();
        var rail = Object.Instantiate(gm.selectedPrefab, at, Quaternion.Euler(0, angle, 0)).GetComponent<railScript_Tycoon>();
        rail.FirstEnd = first;
        rail.SecondEnd = second;
        return rail;
    }

    // Station A by the home town, station B by the other town, a straight line of rails between them.
    void Network()
    {
        Play();
        stationA = PlaceStation(across);
        int n = (int)Mathf.Round((other.transform.position.x * along.x + other.transform.position.z * along.z)) - 3;
        stationB = PlaceStation(across + along * (n + 3));
        railScript_Tycoon last = stationA.rail;
        for (int k = 1; k <= n; k++)
        {
            railScript_Tycoon rail = PlaceRail(across + along * k, yaw, null, last);
            last.FirstEnd = rail;
            line.Add(last = rail);
        }
        last.FirstEnd = stationB.rail;
        stationB.rail.SecondEnd = last;
        Run("frames:1");
    }

    // Opens station A's panel and buys a locomotive of kind A on lane 0 with one passenger wagon.
    TrainScript BuyTrain()
    {
        Run("point:" + Name(stationA) + ",0", "click:StationCanvasManager.addVehicleButton[0]", "click:StationCanvasManager.addVehicleA",
            "click:StationCanvasManager.addVagoonPeople_1", "point:");
        return stationA.pendingTrains[0];
    }

    // From the station panel to the train's panel; the route gets the other town and the train starts.
    void RouteAndStart()
    {
        Run("point:" + Name(stationA) + ",0", "click:StationCanvasManager.displayTrains_Loco[0]", "point:",
            "click:TrainCanvas.citiesColors[1]", "click:TrainCanvas.selectCityButtons[0]", "click:TrainCanvas.startTrain");
    }

    [Fact]
    public void StationsAndRailsArePlacedFromTheirPrefabsPaidAndJoinBothTownsInOneNetwork()
    {
        Play();
        int before = GameManager.money;
        Network();
        Assert.Equal(before - 2 * gm.priceOfBasicTrainStation - line.Count * gm.priceOfRail, GameManager.money);
        Assert.All(line, r => Assert.Equal("GameManager.SingleRail(Clone)", r.name));
        Assert.Same(home, stationA.city);
        Assert.Same(other, stationB.city);
        // The rails' own Start walked the line to both station junctions and joined them, at the line's length.
        RailJunction a = stationA.rail.junction, b = stationB.rail.junction;
        RailJunction.pathSegment way = Assert.Single(a.connections);
        Assert.Same(b, way.connectedJunction);
        Assert.Same(line[0], way.wayToGo);
        Assert.Equal(line.Count + 3, way.length);
        Assert.Same(a, Assert.Single(b.connections).connectedJunction);
        Assert.Same(a.linkedJunction, b.linkedJunction);
        Assert.Equal(new[] { home, other }, a.linkedJunction.ConnectedCities.OrderBy(c => c != home));
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void RemoveRailRefundsOneAndCutsTheLineBetweenTheStations()
    {
        Network();
        railScript_Tycoon piece = line[5];
        int before = GameManager.money;
        piece.RemoveRail();
        Run("frames:1");
        Assert.Equal(before + 1, GameManager.money);
        Assert.False(piece);
        Assert.Null(line[4].FirstEnd);
        Assert.Null(line[6].SecondEnd);
        Assert.Empty(stationA.rail.junction.connections);
        Assert.Empty(stationB.rail.junction.connections);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void TheStationPanelBuysALocomotiveAndWagonsUpgradesAndDemolishesOnlyAnEmptyStation()
    {
        Network();
        int before = GameManager.money;
        TrainScript train = BuyTrain();
        Assert.Equal("GameManager.LocoA(Clone)", train.name);
        Assert.Equal(before - gm.locoCost[0], GameManager.money);
        Assert.Equal((2, 12), (train.vagons.Count, train.passangersCapacity));
        Assert.Contains("StationCanvasManager.nameText: Train station " + home.name, Run("point:" + Name(stationA) + ",0", "dump"));

        // A level-2 station has a third lane, for the price of the upgrade.
        GUI_Tycoon.instance.earnMoney(1000);
        before = GameManager.money;
        Run("click:StationCanvasManager.upgrade");
        Assert.Equal((2, 3, 3), (stationA.level, stationA.lanes, stationA.pendingTrains.Length));
        Assert.Equal(before - gm.priceOfUpgradedTrainStation, GameManager.money);
        Assert.Same(train, stationA.pendingTrains[0]);

        // Demolishing is refused while the train stands in the station.
        before = GameManager.money;
        Run("click:StationCanvasManager.recycle", "click:StationCanvasManager.recycleConfirm", "frames:1");
        Assert.True(stationA);
        Assert.Equal(before, GameManager.money);

        // Emptied, it goes and refunds half of what it cost.
        stationA.unlogTrain(train);
        int refund = stationA.returnMoney;
        Assert.Equal(gm.priceOfBasicTrainStation / 2 + gm.priceOfUpgradedTrainStation / 2, refund);
        Run("point:", "point:" + Name(stationA) + ",0", "click:StationCanvasManager.recycle", "click:StationCanvasManager.recycleConfirm", "frames:1");
        Assert.False(stationA);
        Assert.Equal(before + refund, GameManager.money);
        Assert.DoesNotContain(stationA, home.allTrainStations);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void ATrainRoutedToTheOtherTownLoadsRunsTheLineUnloadsThereAndIsPaidTwoAPassenger()
    {
        Network();
        TrainScript train = BuyTrain();
        float waiting = home.passangers;
        RouteAndStart();
        Assert.Equal(new[] { home, other }, train.runThisRoute.citiesOnRoute);
        Assert.True(train.running);
        int aboard = train.passangersUnsorted;
        Assert.InRange(aboard, 1, 12);
        Assert.Same(stationB, train.targetStation);

        // It runs the line piece by piece, by its own movement.
        Go(600);
        Assert.Contains(train.onThisRail, line);
        Assert.Equal(1, train.trainSpeed, 3);
        while (train.passangersUnsorted > 0) Go(10);
        Assert.Same(stationB.rail, train.onThisRail);
        Assert.Equal(0, train.trainSpeed);
        Assert.Same(train, stationB.pendingTrains[train.stationRailNumber]);
        DataStorage.timedIntPassengers fare = DataStorage.instance.moneyFares.Last();
        Assert.Equal((2 * aboard, DataStorage.kindOfSource.train, aboard), (fare.value, fare.source, fare.passengers));
        Assert.Equal(aboard, gm.transportedPassangers);
        Assert.Empty(Engine.Exceptions);
    }

    // Runs n frames; an announcement that pauses the game (a town's next level) is closed as the player closes it.
    void Go(int n)
    {
        for (int i = 0; i < n; i += 10)
        {
            Run("frames:10");
            if (Time.timeScale == 0) Run("click:GUI_Tycoon.newCityClose");
        }
    }

    // The name that point: gives the i-th clone of a prefab.
    static string Name(Component c) => c.name.Replace("(Clone)", "") + "[" + Engine.SceneObjects().Where(g => g.name == c.name).ToList().IndexOf(c.gameObject) + "]";
}
