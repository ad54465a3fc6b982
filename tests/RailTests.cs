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
    StationScript PlaceStation(Vector3 at) => PlaceStation(at, yaw);

    StationScript PlaceStation(Vector3 at, float angle)
    {
        Run("click:GUI_Tycoon.rails", "click:GUI_Tycoon.railStation");
        var station = Object.Instantiate(gm.selectedPrefab, at, Quaternion.Euler(0, angle, 0)).GetComponent<StationScript>();
        Run("frames:2");
        return station;
    }

    // A straight piece placed as the builder places the selected rail, linked to the pieces its rays would meet.
    railScript_Tycoon PlaceRail(Vector3 at, float angle, railScript_Tycoon first, railScript_Tycoon second)
    {
        // The builder's rotation picks the piece; it is the player's setting and goes back as it was.
        (int rotation, bool diagonal) was = (GameManager.rotation, GameManager.diagonal);
        GameManager.rotation = (int)(angle / 45);
        gm.selectRail();
        (GameManager.rotation, GameManager.diagonal) = was;
        var rail = Object.Instantiate(gm.selectedPrefab, at, Quaternion.Euler(0, angle, 0)).GetComponent<railScript_Tycoon>();
        rail.FirstEnd = first;
        rail.SecondEnd = second;
        return rail;
    }

    void Network()
    {
        Play();
        Line();
    }

    // Station A by the home town, station B by the other town, a straight line of rails between them.
    void Line()
    {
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
        Open(stationA);
        Run("click:StationCanvasManager.addVehicleButton[0]", "click:StationCanvasManager.addVehicleA", "click:StationCanvasManager.addVagoonPeople_1");
        return stationA.pendingTrains[0];
    }

    // From the station panel to the train's panel; the route gets the other town and the train starts.
    void RouteAndStart()
    {
        Open(stationA);
        Run("click:StationCanvasManager.displayTrains_Loco[0]", "click:TrainCanvas.citiesColors[1]", "click:TrainCanvas.selectCityButtons[0]", "click:TrainCanvas.startTrain");
    }

    [Fact]
    public void StationsAndRailsArePlacedFromTheirPrefabsPaidAndJoinBothTownsInOneNetwork()
    {
        Play();
        int before = GameManager.money;
        Line();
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
    public void ADiagonalLinkedBetweenTwoStraightsAtRightAnglesBecomesAQuarterCurve()
    {
        Play();
        // North from (0,0,-1) to (0,0,0), a diagonal to (1,0,1), east from there to (2,0,1).
        railScript_Tycoon north = PlaceRail(Vector3.zero, 0, null, null), east = PlaceRail(new Vector3(2, 0, 1), 90, null, null);
        Run("frames:1");
        railScript_Tycoon diagonal = PlaceRail(new Vector3(1, 0, 1), 45, east, north);
        Assert.Equal("GameManager.SingleRailDiagonal(Clone)", diagonal.name);
        Assert.Equal(gm.priceOfDiagonalRail, gm.currentPrice);
        north.FirstEnd = diagonal;
        east.SecondEnd = diagonal;
        Run("frames:1");
        Assert.Equal((railScript_Tycoon.animationType.Curve, railScript_Tycoon.diagonalType.Curve), (diagonal.type, diagonal.usedType));
        Assert.Equal(1, diagonal.rotation);
        Assert.True(Vector3.Distance(Vector3.zero, diagonal.otherSide.position) < 1e-4f);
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
    public void WithNoMountainHitATunnelRemovesItselfUnpaidABridgeIsPaidAndCarriesATrainAndATunnelledRailRefundsHalfItsTunnel()
    {
        Network();
        int before = GameManager.money;
        // A tunnel measures itself between the mountain's sides; here its ray meets none and it goes, unpaid.
        Run("click:GUI_Tycoon.railTunnel");
        var tunnel = Object.Instantiate(gm.selectedPrefab, new Vector3(40, 0, 40), Quaternion.identity).GetComponent<TunnelScript>();
        Run("frames:1");
        Assert.False(tunnel);
        Assert.Equal(before, GameManager.money);

        // A bridge placed in the line in place of a piece: its pylons find no rail under them, and it stays, for its flat price and
        // the builder's 25 for the rail it carries on a child. That rail linked into the line as the load links it, a train crosses it.
        Vector3 gap = line[10].transform.position;
        line[10].RemoveRail();
        Run("frames:1", "click:GUI_Tycoon.BridgeTrain", "click:GUI_Tycoon.BridgeTrainSteel");
        before = GameManager.money;
        var bridge = Object.Instantiate(gm.selectedPrefab, gap, Quaternion.Euler(0, yaw, 0)).GetComponent<BridgeScript>();
        railScript_Tycoon carried = bridge.GetComponentInChildren<railScript_Tycoon>();
        (carried.SecondEnd, carried.FirstEnd, line[9].FirstEnd, line[11].SecondEnd) = (line[9], line[11], carried, carried);
        Run("frames:1");
        Assert.True(bridge);
        Assert.Equal(before - 25 - 25, GameManager.money);
        TrainScript train = BuyTrain();
        RouteAndStart();
        Until(() => train.passangersUnsorted == 0);
        Assert.Same(stationB.rail, train.onThisRail);

        // A rail that a four-cell tunnel stretched, as the tunnel sets it, refunds 1 and half the tunnel's 4 x 50.
        railScript_Tycoon piece = line[3];
        piece.tunnel = new GameObject("tunnel");
        piece.tunnelMultiplier = 1f / 4;
        before = GameManager.money;
        piece.RemoveRail();
        Run("frames:1");
        Assert.Equal(before + 1 + 4 * gm.priceOfRailTunnel / 2, GameManager.money);
        Assert.False(piece.tunnel);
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
        Assert.Equal((2, 12, GameManager.Resource.passanger), (train.vagons.Count, train.passangersCapacity, train.vagons[1].type));
        Assert.Contains("StationCanvasManager.nameText: Train station " + home.name, Run("dump"));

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

        // Once the train has left for the other town, it goes and refunds half of what it cost.
        RouteAndStart();
        Until(() => stationA.pendingTrains[0] == null);
        before = GameManager.money;
        int refund = stationA.returnMoney;
        Assert.Equal(gm.priceOfBasicTrainStation / 2 + gm.priceOfUpgradedTrainStation / 2, refund);
        Open(stationA);
        Run("click:StationCanvasManager.recycle", "click:StationCanvasManager.recycleConfirm", "frames:1");
        Assert.False(stationA);
        Assert.Equal(before + refund, GameManager.money);
        Assert.DoesNotContain(stationA, home.allTrainStations);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void TheSpecialLocomotiveNeedsOneLeftToBuyAndScrappingItGivesItBack()
    {
        Play();
        stationA = PlaceStation(across);
        GUI_Tycoon.instance.earnMoney(gm.locoCost[3]);
        Open(stationA);
        Run("click:StationCanvasManager.addVehicleButton[0]", "click:StationCanvasManager.addVehicleS");
        Assert.Null(stationA.pendingTrains[0]);

        // A town's third level leaves one to the player (GameTests); bought, it costs its price and is used up.
        gm.SuperMachinesLeft = 1;
        int before = GameManager.money;
        Run("click:StationCanvasManager.addVehicleS");
        TrainScript train = stationA.pendingTrains[0];
        Assert.Equal(("GameManager.LocoD(Clone)", 4), (train.name, train.level));
        Assert.Equal((before - gm.locoCost[3], 0), (GameManager.money, gm.SuperMachinesLeft));
        Assert.Contains("StationCanvasManager.SpecialLocomotiveCount: 0x", Run("dump"));

        // Scrapped, it refunds its price and is left to the player again.
        Run("click:StationCanvasManager.displayTrains_Loco[0]", "click:TrainCanvas.recycle", "click:TrainCanvas.recycleConfirm", "frames:1");
        Assert.False(train);
        Assert.Equal((before, 1), (GameManager.money, gm.SuperMachinesLeft));
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void ATrainRoutedToTheOtherTownLoadsRunsTheLineUnloadsThereIsPaidTwoAPassengerAndRevealsACity()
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
        // In colour-blind mode its panel marks the passengers with their town's own icon.
        terrainColorisator.useGreenTerrain = 2;
        Open(stationA);
        Run("click:StationCanvasManager.displayTrains_Loco[0]");
        Assert.Contains(GUI_Tycoon.instance.colorBlindPass[(int)other.typeOfCity], ((TrainCanvas)Host.Script("TrainCanvas")).passangers.Select(p => p.sprite));

        // It runs the line piece by piece, by its own movement.
        Go(600);
        Assert.Contains(train.onThisRail, line);
        Assert.Equal(1, train.trainSpeed, 3);
        // The passengers it brings pass the next city's threshold.
        gm.transportedPassangers = gm.transportedPassangersToReveal[0];
        Until(() => train.passangersUnsorted == 0);
        Assert.Same(stationB.rail, train.onThisRail);
        Assert.Equal(0, train.trainSpeed);
        Assert.Same(train, stationB.pendingTrains[train.stationRailNumber]);
        DataStorage.timedIntPassengers fare = DataStorage.instance.moneyFares.Last();
        Assert.Equal((2 * aboard, DataStorage.kindOfSource.train, aboard), (fare.value, fare.source, fare.passengers));
        Assert.Equal((3, 0), (gm.numberOfrevealedCities, gm.transportedPassangers));
        Assert.Contains(gm.lastRevealedCity, gm.citiesRevealed);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void OnTheTrainPanelARoutesCitiesMoveAndGoAndTheRouteCanCircle()
    {
        Network();
        TrainScript train = BuyTrain();
        Open(stationA);
        Run("click:StationCanvasManager.displayTrains_Loco[0]", "click:TrainCanvas.citiesColors[1]", "click:TrainCanvas.selectCityButtons[0]");
        List<CityScript> route = train.runThisRoute.citiesOnRoute;
        Assert.Equal(new[] { home, other }, route);
        Assert.Contains(train, other.trainsOverThisCity);

        // The second city, shown, moves before the first.
        Assert.Contains("TrainCanvas.cityNameImageText: " + other.name, Run("click:TrainCanvas.citiesColors[1]", "dump"));
        Run("click:TrainCanvas.moveCityBack");
        Assert.Equal(new[] { other, home }, route);

        // The route runs in a circle, and back.
        Run("click:TrainCanvas.circle");
        Assert.True(train.circle);
        Run("click:TrainCanvas.circle");
        Assert.False(train.circle);

        // The home town, now second, leaves the route.
        Run("click:TrainCanvas.citiesColors[1]", "click:TrainCanvas.removeCity");
        Assert.Equal(new[] { other }, route);
        Assert.DoesNotContain(train, home.trainsOverThisCity);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void TheTrainPanelStopsUpgradesCopiesTheRouteToAnotherTrainAndScrapsTheTrain()
    {
        Network();
        TrainScript train = BuyTrain();
        RouteAndStart();
        Go(300);
        // Pressed while it runs, it stops at the next station and stays there.
        Open(train);
        Run("click:TrainCanvas.startTrain");
        Assert.True(train.stopInNextStation);
        Until(() => !train.running);
        Go(600);
        Assert.Same(stationB.rail, train.onThisRail);
        Assert.Equal(0, train.trainSpeed);

        // Upgraded to kind B: a new locomotive takes its place, its route, wagons and lane.
        GUI_Tycoon.instance.earnMoney(2000);
        int before = GameManager.money;
        Open(train);
        Run("click:TrainCanvas.upgrade", "click:TrainCanvas.upgrade1", "frames:1");
        TrainScript upgraded = GUI_Tycoon.instance.trainCanvas.activeTrain;
        Assert.False(train);
        Assert.Equal(("GameManager.LocoB(Clone)", 2), (upgraded.name, upgraded.level));
        Assert.Equal(before - gm.locoCostBUpgrade, GameManager.money);
        Assert.Equal(new[] { home, other }, upgraded.runThisRoute.citiesOnRoute);
        Assert.Equal(2, upgraded.vagons.Count);
        Assert.Same(upgraded, stationB.pendingTrains[upgraded.stationRailNumber]);

        // Its route, copied, is pasted onto a second train bought at the home station.
        Open(upgraded);
        Run("click:TrainCanvas.copyTrack");
        Open(stationA);
        Run("click:StationCanvasManager.addVehicleButton[1]",
            "click:StationCanvasManager.addVehicleA", "click:StationCanvasManager.displayTrains_Loco[1]", "click:TrainCanvas.pasteTrack");
        TrainScript second = stationA.pendingTrains[1];
        Assert.Same(second, GUI_Tycoon.instance.trainCanvas.activeTrain);
        Assert.Equal(new[] { home, other }, second.runThisRoute.citiesOnRoute);

        // Scrapped, the upgraded train refunds its kind's price and leaves its lane free.
        before = GameManager.money;
        List<VagoonScript> wagons = upgraded.vagons.ToList();
        Open(upgraded);
        Run("click:TrainCanvas.recycle", "click:TrainCanvas.recycleConfirm", "frames:1");
        Assert.Equal(before + gm.locoCost[1], GameManager.money);
        Assert.False(upgraded);
        Assert.All(wagons, w => Assert.False(w));
        Assert.True(stationB.hasFreeSpaceForVehicle(upgraded.stationRailNumber));

        // The second train, given a passenger wagon and upgraded to kind C, gets the large wagon, coupled behind its new tender.
        GUI_Tycoon.instance.earnMoney(5000);
        Open(stationA);
        Run("click:StationCanvasManager.addVagoonPeople_2");
        Open(second);
        Run("click:TrainCanvas.upgrade", "click:TrainCanvas.upgrade2", "frames:1");
        TrainScript big = GUI_Tycoon.instance.trainCanvas.activeTrain;
        Assert.Equal(3, big.level);
        Assert.Same(big.vagons[0], big.vagons[1].vagoonInFront);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void ATJunctionGetsItsSwitchAndSignalsAWayBlockedAtItsDetectorSendsTheTrainTheOtherWayAndTheForkIsSavedAndLoaded()
    {
        Network();
        // A branch leaves the last piece before station B sideways, where B's platform meets it, to a station C of the
        // same town. The branch's ray would find that piece's end taken: the piece becomes a junction with the branch as
        // its switch's way, as SaveGame's load sets it, and the piece's own code builds the switch and splits the graph.
        railScript_Tycoon piece = line.Last();
        float side = (yaw + 90) % 360;
        Vector3 at = piece.transform.position;
        StationScript stationC = PlaceStation(at - Quaternion.Euler(0, side, 0) * Vector3.forward, side);
        railScript_Tycoon branch = PlaceRail(at, side, piece, stationC.rail);
        stationC.rail.FirstEnd = branch;
        piece.isJunction = true;
        piece.junction = piece.gameObject.AddComponent<RailJunction>();
        piece.junction.thisRail = piece;
        piece.junction.FE_vyhybka1 = branch;
        piece.junction.createSwitches(piece.isDiagonal);
        piece.updateJunction(branch, piece.SecondEnd, piece.FirstEnd, true);
        Run("frames:1");

        RailJunction fork = piece.junction;
        Assert.Same(other, stationC.city);
        Assert.Equal("GameManager.junctionSwitchesCasual(Clone)", fork.attachedSwitch.name);
        Assert.Contains(fork.attachedSwitch, railSwitch.allSwitches);
        Assert.Same(fork, Assert.Single(stationA.rail.junction.connections).connectedJunction);
        Assert.Equal(new[] { stationA.rail.junction, stationB.rail.junction, stationC.rail.junction }.OrderBy(j => j.GetHashCode()),
            fork.connections.Select(c => c.connectedJunction).OrderBy(j => j.GetHashCode()));

        // From the fork to the other town: the nearer of its two stations, then, with that way blocked, the other one. The
        // player blocks it in switch mode: a click on its way detector makes its signal a chain signal, a second blocks it.
        var stream = new List<RailJunction.pathSegment>();
        RailJunction.pathSegment first = RailStar.FindNextJunction(fork, other, other, 0, stream);
        Assert.Contains(first.wayToGo, new[] { piece.FirstEnd, branch });
        Run("click:GUI_Tycoon.rails", "click:GUI_Tycoon.switches");
        junctionWayDetector detector = junctionWayDetector.allActiveDetectors.Single(d => d.parent == fork.attachedSwitch && d.referenceRail == first.wayToGo);
        Click(detector);
        Click(detector);
        Run("click:GUI_Tycoon.switches");
        RailJunction.pathSegment second = RailStar.FindNextJunction(fork, other, other, 0, stream);
        Assert.Contains(second.wayToGo, new[] { piece.FirstEnd, branch });
        Assert.NotSame(first.wayToGo, second.wayToGo);

        // A train from A to the other town: while it heads for the fork, the fork's signal on A's way is red, the blocked way's
        // shows it locked, and the signals of A, B and the open way are green. It takes the open way.
        TrainScript train = BuyTrain();
        RouteAndStart();
        Go(300);
        Assert.Equal("green green red locked green", string.Join(" ", Signal(stationA.rail.junction, line[0]), Signal(stationB.rail.junction, piece),
            Signal(fork, piece.SecondEnd), Signal(fork, first.wayToGo), Signal(fork, second.wayToGo)));
        Until(() => train.passangersUnsorted == 0);
        Assert.Same(second.wayToGo == branch ? stationC.rail : stationB.rail, train.onThisRail);

        // Saved and loaded through the pause menu, the fork is a junction again, with its switch and its three ways.
        (string, string) saved = (fork.attachedSwitch.name, Ways(fork));
        Run("click:GUI_Tycoon.menuButton", "click:GUI_Tycoon.Save", "type:GUI_Tycoon.newSaveName=fork", "click:GUI_Tycoon.saveGameButton",
            "click:GUI_Tycoon.menuButton", "click:GUI_Tycoon.Load", "click:GUI_Tycoon.savePositions[0]", "click:GUI_Tycoon.LoadSelectedObject", "frames:2");
        fork = Object.FindObjectsOfType<RailJunction>().Single(j => j.transform.position == at && !j.isStation);
        Assert.Equal(saved, (fork.attachedSwitch?.name, Ways(fork)));
        Assert.Empty(Engine.Exceptions);
    }

    // The state of the signal that a junction shows on one of its ways.
    static SemaforController.semaforStatus Signal(RailJunction at, railScript_Tycoon way) =>
        at.attachedSwitch.GetComponentsInChildren<SemaforController>().Single(s => s.referenceRail == way).semaforState;

    // A junction's ways, open or blocked: the junction each leads to, the rail it leaves by, and its length.
    static string Ways(RailJunction junction) => string.Join(", ", junction.connections.Select(way => (way, "open")).Concat(junction.connectionsBlocked.Select(way => (way, "blocked")))
        .Select(w => $"{w.Item2} {w.way.connectedJunction?.transform.position} {w.way.wayToGo.transform.position} {w.way.length}").OrderBy(way => way));

    [Fact]
    public void TheStatisticsTrainsTabListsEachTrainWithItsStateWagonsAndLoad()
    {
        Network();
        TrainScript train = BuyTrain();
        RouteAndStart();
        Go(600);
        string shown = Run("click:TrainCanvas.close", "key:Tab", "frames:1", "click:dataDisplay.trainsBtn", "frames:1", "dump");
        RowTrain row = Assert.Single(dataDisplay.instance.trains);
        Assert.Same(train, row.train);
        Assert.Contains("RowTrain.statusText: " + TextHolder.instance.running, shown);
        Assert.Contains("RowTrain.routeTexts[0]: " + home.shortcut, shown);
        Assert.Contains("RowTrain.routeTexts[1]: " + other.shortcut, shown);
        Assert.Contains("RowTrain.iconVagont[0]: 1", shown);
        Assert.Contains("RowTrain.passengersCap: " + train.passangersUnsorted + " / 12", shown);

        // A train standing in a station reads so once the tab refreshes.
        Until(() => train.onThisRail == stationB.rail && train.trainSpeed == 0);
        Assert.Contains("RowTrain.statusText: " + TextHolder.instance.inStation, Run("frames:60", "dump"));
        Assert.Empty(Engine.Exceptions);
    }

    // Each rail with its neighbours, by position.
    static string[] Links() => Object.FindObjectsOfType<railScript_Tycoon>()
        .Select(r => $"{r.transform.position} {r.transform.eulerAngles.y} {r.stationRail} {r.FirstEnd?.transform.position} {r.SecondEnd?.transform.position}").OrderBy(l => l).ToArray();

    [Fact]
    public void SaveAndLoadBringBackTheRailsLinksStationsTrainAndRouteAndTheTrainGoesOn()
    {
        Network();
        TrainScript train = BuyTrain();
        RouteAndStart();
        Go(300);
        string[] links = Links();
        var stations = new[] { stationA, stationB }.Select(st => (st.transform.position, st.city.name, st.level, st.returnMoney)).ToArray();
        float length = stationA.rail.junction.connections[0].length;
        var aboard = (train.name, train.passangersUnsorted, string.Join(",", train.vagons.Select(v => v.type)));
        string[] route = train.runThisRoute.citiesOnRoute.Select(c => c.name).ToArray();
        Run("click:TrainCanvas.close", "click:GUI_Tycoon.menuButton", "click:GUI_Tycoon.Save", "type:GUI_Tycoon.newSaveName=rails", "click:GUI_Tycoon.saveGameButton",
            "click:GUI_Tycoon.menuButton", "click:GUI_Tycoon.Load", "click:GUI_Tycoon.savePositions[0]", "click:GUI_Tycoon.LoadSelectedObject", "frames:2");

        Assert.False(train);
        Assert.Equal(links, Links());
        StationScript[] loaded = Object.FindObjectsOfType<StationScript>().OrderBy(st => st.city != GameManager.instance.basicTownHall).ToArray();
        Assert.Equal(stations, loaded.Select(st => (st.transform.position, st.city.name, st.level, st.returnMoney)));
        RailJunction.pathSegment way = Assert.Single(loaded[0].rail.junction.connections);
        Assert.Same(loaded[1].rail.junction, way.connectedJunction);
        Assert.Equal(length, way.length);
        train = Assert.Single(Object.FindObjectsOfType<TrainScript>());
        Assert.Equal(aboard, (train.name, train.passangersUnsorted, string.Join(",", train.vagons.Select(v => v.type))));
        Assert.Equal(route, train.runThisRoute.citiesOnRoute.Select(c => c.name));
        Assert.True(train.running);

        // It goes on to the other town and unloads there.
        Until(() => train.passangersUnsorted == 0);
        Assert.Same(loaded[1].rail, train.onThisRail);
        Assert.Equal(2 * aboard.passangersUnsorted, DataStorage.instance.moneyFares.Last().value);
        Assert.Empty(Engine.Exceptions);
    }

    // Opens an object's panel as the player does: the open panels closed, the camera moved above the object as it
    // starts above the home town, the pointer put on it and clicked, which pins the panel.
    void Open(Component c)
    {
        Run("click:TrainCanvas.close", "click:StationCanvasManager.close", "point:");
        MyMovementTycoon.builderInstance.transform.position = c.transform.position + new Vector3(0f, 10f, -10f);
        Run("frames:1", "point:" + Name(c) + ",0");
    }

    // Clicks a part of a clone, which point: can't name (a switch's way detector): the pointer on it, button 0 held for a frame.
    void Click(Component c)
    {
        Engine.Point(c.gameObject);
        Input.mouseHeld[0] = Input.mouseDown[0] = true;
        Run("frames:1", "point:");
    }

    // Runs frames until the condition holds, for at most a minute of game time.
    void Until(System.Func<bool> done)
    {
        for (int i = 0; i < 360 && !done(); i++) Go(10);
        Assert.True(done(), "still waiting");
    }

    // Runs n frames; an announcement that pauses the game (a town's next level) is closed as the player closes it, and
    // a game that stands paused (as a loaded one starts) is played on.
    void Go(int n)
    {
        for (int i = 0; i < n; i += 10)
        {
            Run("frames:10");
            if (Time.timeScale == 0) Run("click:GUI_Tycoon.newCityClose");
            if (Time.timeScale == 0) Run("click:GUI_Tycoon.playButton");
        }
    }

    // The name that point: gives the i-th clone of a prefab.
    static string Name(Component c) => c.name.Replace("(Clone)", "") + "[" + Engine.SceneObjects().Where(g => g.name == c.name).ToList().IndexOf(c.gameObject) + "]";
}
