using System;
using System.Linq;
using Steamworks;
using UnityEngine;
using Xunit;

// Airfields, airship dockyards, planes and airships: build, buy, destination, fly, pay, upgrade, scrap, demolish, save and load.
public class AirTests : HostRun
{
    // A new game with the popups off, so that no announcement pauses the flights; the player has saved up for airfields.
    GameManager Play(GameManager.Difficulty difficulty = GameManager.Difficulty.easy)
    {
        Start();
        while (GameManager.difficulty != difficulty) Run("click:Menu.Difficulty");
        Run("click:Menu.NewGame", "click:Menu.play", "frames:2", "click:GUI_Tycoon.newCityClose", "toggle:GUI_Tycoon.donotShowPopups=true");
        GameManager.money = 100000;
        return GameManager.instance;
    }

    // The player moves the camera over the site and clicks there, where the pointer meets the ground.
    void ClickOn(Vector3 site)
    {
        MyMovementTycoon.builderInstance.transform.position = site + new Vector3(0f, 10f, -10f);
        Run("mouse:960,540", "frames:1", "mouse:960,540,0", "frames:2");
    }

    // Airfields ten steps east of the town, dockyards ten steps west: past its level-2 reach, within the airfield's 14.
    void Build(string button, CityScript town)
    {
        Run("click:GUI_Tycoon.planes", "click:GUI_Tycoon." + button);
        ClickOn(town.transform.position + new Vector3(button == "airfields" ? 10 : -10, 0, 0));
    }

    (AirPort, AirPort) Airfields(GameManager gm)
    {
        Build("airfields", gm.basicTownHall);
        Build("airfields", gm.citiesRevealed[1]);
        return (gm.basicTownHall.airport, gm.citiesRevealed[1].airport);
    }

    (AirshipDockyard, AirshipDockyard) Dockyards(GameManager gm)
    {
        Build("airships", gm.basicTownHall);
        Build("airships", gm.citiesRevealed[1]);
        return (gm.basicTownHall.airshipDepot, gm.citiesRevealed[1].airshipDepot);
    }

    // From the first airfield's panel: a plane in that lane, sent to the other airfield.
    AirPlane BuyPlane(AirPort home, int lane = 0)
    {
        Run("point:GameManager.airport[0],0", "frames:1", "click:AirFieldCanvas.addPlane[" + lane + "]", "click:AirFieldCanvas.addPlaneA",
            "click:AirFieldCanvas.ChangeDestination[" + lane + "]", "click:AirFieldCanvas.selectCityButtons[0]", "point:");
        return home.planes[lane];
    }

    // From the first dockyard's panel: an airship in that lane, sent to the other dockyard.
    void BuyAirship(int lane = 0)
    {
        Run("point:GameManager.airshipDocksPrefab[0],0", "frames:1", "click:airdocksCanvas.addPlane[" + lane + "]", "click:airdocksCanvas.addPlaneA",
            "click:airdocksCanvas.ChangeDestination[" + lane + "]", "click:airdocksCanvas.selectCityButtons[0]", "point:");
    }

    // On its way home, a vehicle is sent from its panel to a third town, which gets its own airfield or dockyard first.
    CityScript SendToAThirdTown(GameManager gm, string build, string vehicle, string panel)
    {
        gm.revealCity();
        Run("frames:2");
        Build(build, gm.citiesRevealed[2]);
        Run("point:GameManager." + vehicle + "[0],0", "frames:1", "click:" + panel + ".targetCity", "click:" + panel + ".selectCityButtons[0]", "point:");
        return gm.citiesRevealed[2];
    }

    // Frames until the condition holds, at most the given game seconds, looked at every step frames.
    void Until(Func<bool> done, int seconds, int step = 30)
    {
        for (int i = 0; i < seconds * 60 / step && !done(); i++) Run("frames:" + step);
        Assert.True(done());
    }

    [Fact]
    public void TwoAirfieldsByTwoTownsAreBuiltThroughThePreviewAndPaid()
    {
        GameManager gm = Play();
        CityScript home = gm.basicTownHall;
        int capacity = home.passangerCapacityBonusFromStations;
        Build("airfields", home);
        Assert.Same(home, PlaneStation.lastCity);
        Assert.Equal(100000 - gm.priceOfBasicAirfield, GameManager.money);
        Assert.Equal(capacity + AirPort.perLevelPassangerCapacity, home.passangerCapacityBonusFromStations);
        Assert.Equal(new Vector3(10, 0, 0), home.airport.transform.position);

        CityScript other = gm.citiesRevealed[1];
        Build("airfields", other);
        Assert.Same(other, PlaneStation.lastCity);
        Assert.Equal(100000 - 2 * gm.priceOfBasicAirfield, GameManager.money);
        Assert.Equal(new[] { home.airport, other.airport }, AirPort.allPorts);
        Assert.Contains("GameManager.airport x2 (2 shown)", Run("dump"));
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void APlaneBoughtAtTheAirfieldFliesToTheOtherLandsPaysTheFareAndFliesBack()
    {
        GameManager gm = Play(GameManager.Difficulty.medium);
        SteamUserStats.GetAchievement("AIR_LINK_NORMAL", out bool linked);
        Assert.False(linked || gm.hasAirLink);
        (AirPort a, AirPort b) = Airfields(gm);
        int before = GameManager.money;
        AirPlane plane = BuyPlane(a);
        Assert.Equal("GameManager.plane1(Clone)", plane.name);
        Assert.Same(b, plane.targetAirport);
        // The price, and the first leg's run cost.
        Assert.Equal(before - gm.priceOfAeroplaneBasic - plane.flightCost, GameManager.money);
        Assert.Contains(b.city.typeOfCity, a.city.intermediaryCities);
        Assert.Contains(a.city.typeOfCity, b.city.intermediaryCities);
        Assert.Contains(plane, b.city.planesOverThisCity);
        SteamUserStats.GetAchievement("AIR_LINK_NORMAL", out linked);
        Assert.True(linked && gm.hasAirLink);

        Until(() => plane.targetIsHome, 120);
        DataStorage.timedIntPassengers fare = DataStorage.instance.moneyFares.Last();
        Assert.Equal(DataStorage.kindOfSource.plane, fare.source);
        Assert.True(fare.passengers > 0);
        Assert.Equal(Vector3.Distance(a.transform.position, b.transform.position) * AirPlane.priceMultiplier, plane.Distance, 4);
        Assert.Equal((int)(plane.Distance * fare.passengers), fare.value);
        // It stands on the other airfield's runway.
        Assert.True(Vector3.Distance(b.transform.position, plane.transform.position) < 2);

        // It turns on the runway and takes off for home.
        Until(() => plane.checkPointsPassed == 1, 60);
        Assert.Same(a, plane.port);
        Run("frames:600");
        Assert.True(Vector3.Distance(plane.transform.position, b.transform.position) > 2);

        // On its way home it is sent to a third town's airfield: back home, it flies out there.
        AirPort c = SendToAThirdTown(gm, "airfields", "plane1", "PlaneCanvas").airport;
        Assert.Same(c, plane.newTarget);
        Until(() => plane.targetAirport == c, 120);
        Assert.False(plane.targetIsHome);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void ThePlanePanelUpgradesAPlaneOnItsWayAndScrapsItForTheAdvancedRefund()
    {
        GameManager gm = Play();
        (AirPort a, AirPort b) = Airfields(gm);
        // The other airfield has its second runway, so that the two planes don't wait for each other there.
        Run("point:GameManager.airport[1],0", "frames:1", "click:AirFieldCanvas.upgrade", "point:", "click:AirFieldCanvas.close", "mouse:200,900");
        Assert.Equal(2, b.level);
        AirPlane first = BuyPlane(a), plane = BuyPlane(a, 1);
        // The player upgrades the second lane's plane on its way to the other airfield.
        Until(() => plane.checkPointsPassed == 2, 90);

        int before = GameManager.money;
        string shown = Run("point:GameManager.plane1[1],0", "frames:1", "dump");
        Assert.Contains("PlaneCanvas.homeStationText: " + a.city.name, shown);
        Assert.Contains("PlaneCanvas.targetCityText: " + b.city.name, shown);
        Run("click:PlaneCanvas.upgrade", "click:PlaneCanvas.upgrade1");
        AirPlane advanced = a.planes[1];
        Assert.Equal("GameManager.plane2(Clone)", advanced.name);
        Assert.True(advanced.advancedPlane);
        Assert.False(plane);
        Assert.Equal((b, true, false, 2), (advanced.targetAirport, advanced.hasFlightShedule, advanced.targetIsHome, advanced.checkPointsPassed));
        Assert.Equal(before - gm.priceOfUpgradeToAeroplaneAdvanced, GameManager.money);
        // It flies on and lands there.
        Until(() => advanced.targetIsHome, 120);
        Assert.True(Vector3.Distance(b.transform.position, advanced.transform.position) < 2);

        before = GameManager.money;
        Run("point:GameManager.plane2[0],0", "click:PlaneCanvas.recycle", "click:PlaneCanvas.recycleConfirm", "point:");
        Assert.Equal(before + gm.priceOfScrapPlaneB, GameManager.money);
        Assert.False(advanced);
        Assert.Equal(new[] { first, null }, a.planes.Take(2));
        Assert.Equal(new[] { first }, gm.allPlanes);
        Assert.DoesNotContain("GameManager.plane2", Run("dump").Split('\n').First(l => l.StartsWith("made:")));
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void TooLittleMoneyRefusesTheAirfieldThePlaneAndTheUpgrade()
    {
        GameManager gm = Play();
        (AirPort a, AirPort b) = Airfields(gm);

        // A plane that the money doesn't cover: the selection stays open and nothing is bought.
        GameManager.money = gm.priceOfAeroplaneBasic - 1;
        Run("point:GameManager.airport[0],0", "frames:1", "click:AirFieldCanvas.addPlane[1]", "click:AirFieldCanvas.addPlaneA");
        Assert.Null(a.planes[1]);
        Assert.Equal(gm.priceOfAeroplaneBasic - 1, GameManager.money);
        Assert.True(((AirFieldCanvas)Host.Script("AirFieldCanvas")).selectMachines.activeSelf);

        // An upgrade that the money doesn't cover: the plane stays as it is, and the panel on its upgrade buttons.
        // The plane and its lane's second stand parked, with no destination: the pointer on one opens its panel all the same.
        GameManager.money = 100000;
        Run("point:GameManager.airport[0],0", "frames:1", "click:AirFieldCanvas.addPlane[0]", "click:AirFieldCanvas.addPlaneA",
            "click:AirFieldCanvas.addPlaneSec[0]", "click:AirFieldCanvas.addPlaneA", "point:");
        AirPlane plane = a.planes[0];
        GameManager.money = gm.priceOfUpgradeToAeroplaneAdvanced - 1;
        Assert.Contains("PlaneCanvas.homeStationText: " + a.city.name, Run("point:GameManager.plane1[0],0", "frames:1", "dump"));
        Run("click:PlaneCanvas.upgrade", "click:PlaneCanvas.upgrade1");
        Assert.Same(plane, a.planes[0]);
        Assert.Equal(gm.priceOfUpgradeToAeroplaneAdvanced - 1, GameManager.money);
        Assert.True(((PlaneCanvas)Host.Script("PlaneCanvas")).upgradeButtons.activeSelf);
        // The second plane's own panel sends the lane: its first plane and it fly to the other airfield.
        Run("point:GameManager.plane1[1],0", "frames:1", "click:PlaneCanvas.targetCity", "click:PlaneCanvas.selectCityButtons[0]");
        Assert.Equal(new[] { b, b }, new[] { plane.targetAirport, a.planes[5].targetAirport });

        // An airfield that the money doesn't cover, where the other town's stood: the click places nothing.
        Run("point:");
        CityScript third = gm.citiesRevealed[1];
        third.airport.RemoveStation();
        Run("frames:1");
        GameManager.money = gm.priceOfBasicAirfield - 1;
        Build("airfields", third);
        Assert.Null(third.airport);
        Assert.Equal(gm.priceOfBasicAirfield - 1, GameManager.money);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void ASecondPlaneWaitsForTheRunwayUntilTheFirstHasTakenOff()
    {
        GameManager gm = Play();
        (AirPort a, AirPort b) = Airfields(gm);
        AirPlane first = BuyPlane(a), second = BuyPlane(a, 1);
        Assert.Same(b, second.targetAirport);
        // A level-1 airfield has one runway, and the first plane holds it.
        Assert.Same(first, a.linesOccupied[0]);
        Assert.Equal(new[] { second }, a.waitingList);
        Assert.False(second.enabled || second.hasFlightShedule);

        // Once the first has climbed out it logs off, and the runway goes to the waiting plane.
        Until(() => first.checkPointsPassed == 1, 60, 1);
        Assert.Same(second, a.linesOccupied[0]);
        Assert.Empty(a.waitingList);
        Assert.True(second.enabled && second.hasFlightShedule);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void AnAirshipSentToTheOtherDockyardLandsPaysDeliversAndIsScrappedForItsShare()
    {
        GameManager gm = Play();
        int before = GameManager.money;
        (AirshipDockyard a, AirshipDockyard b) = Dockyards(gm);
        Assert.NotNull(a);
        Assert.NotNull(b);
        Assert.Equal(before - 2 * gm.airshipDockCost, GameManager.money);
        Assert.Equal(new[] { a, b }, AirshipDockyard.allPorts);

        // The home town's factory has a load of its product waiting, and the town ten passengers for the other.
        CityScript home = a.city;
        home.resources = airship.goodsCapacity;
        home.passangersSorted[(int)b.city.typeOfCity] += 10;
        home.passangers += 10;
        before = GameManager.money;
        BuyAirship();
        airship ship = a.vessels[0];
        Assert.Equal("GameManager.airshipPrefab(Clone)", ship.name);
        Assert.Same(b, ship.targetAirport);
        Assert.Equal(before - gm.airshipCost - airship.flightCost, GameManager.money);
        Assert.Contains(b.city.typeOfCity, a.city.intermediaryCities);
        Assert.Equal((home.production, airship.goodsCapacity), (ship.resourcePrimary, ship.primaryResAmount));

        // In colour-blind mode its panel marks the passengers with their town's own icon and the load with its product's.
        terrainColorisator.useGreenTerrain = 2;
        Run("point:GameManager.airshipPrefab[0],0", "frames:1");
        var icons = ((airshipCanvas)Host.Script("airshipCanvas")).passangers.Select(p => p.sprite).ToList();
        Assert.Contains(GUI_Tycoon.instance.colorBlindPass[(int)b.city.typeOfCity], icons);
        Assert.Contains(GameManager.instance.getProduction(home.production), icons);
        Run("click:airshipCanvas.close", "point:");

        Until(() => ship.targetIsHome, 300, 1);
        DataStorage.timedIntPassengers fare = DataStorage.instance.moneyFares.Last();
        Assert.Equal(DataStorage.kindOfSource.plane, fare.source);
        Assert.Equal(Vector3.Distance(a.transform.position, b.transform.position) * airship.priceMultiplier, ship.Distance, 4);
        Assert.Equal((int)(ship.Distance * fare.passengers), fare.value);

        // The cargo goes to the other town's warehouse, if it has one by then (it grows as the game runs) and the
        // good isn't the town's own, which its warehouse is kept full of.
        int delivered = DataStorage.instance.resources.Last().value;
        Assert.Equal(b.city.cityWareHouse && b.city.production != home.production ? airship.goodsCapacity : 0, delivered);
        Assert.Equal(airship.goodsCapacity - delivered, ship.primaryResAmount);

        // On its way home it is sent to a third town's dockyard: back home, it flies out there.
        AirshipDockyard c = SendToAThirdTown(gm, "airships", "airshipPrefab", "airshipCanvas").airshipDepot;
        Assert.Same(c, ship.newTarget);
        Until(() => ship.targetAirport == c, 300, 1);
        Assert.False(ship.targetIsHome);

        before = GameManager.money;
        Run("point:GameManager.airshipPrefab[0],0", "frames:1", "click:airshipCanvas.recycle", "click:airshipCanvas.recycleConfirm", "point:");
        Assert.Equal(before + (int)(gm.airshipCost * 0.65f), GameManager.money);
        Assert.Null(a.vessels[0]);
        Assert.False(ship);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void AnUpgradedAirfieldIsDemolishedWithItsPlaneAndTheDockyardWithItsAirshipForTheirRefunds()
    {
        GameManager gm = Play();
        (AirPort a, AirPort b) = Airfields(gm);
        AirPlane plane = BuyPlane(a);
        // Its lane's second plane, onto the runway that the first has left, scrapped from its panel: the first keeps its slot.
        Until(() => plane.checkPointsPassed == 1, 60);
        Run("point:GameManager.airport[0],0", "frames:1", "click:AirFieldCanvas.addPlaneSec[0]", "click:AirFieldCanvas.addPlaneA", "point:",
            "point:GameManager.plane1[1],0", "frames:1", "click:PlaneCanvas.recycle", "click:PlaneCanvas.recycleConfirm", "point:");
        Assert.Same(plane, a.planes[0]);
        int before = GameManager.money, capacity = a.city.passangerCapacityBonusFromStations;
        Run("point:GameManager.airport[0],0", "frames:1", "click:AirFieldCanvas.upgrade", "point:");
        Assert.Equal(2, a.level);
        Assert.True(a.level2.activeSelf);
        Assert.Equal(before - gm.priceOfUpgradedAirfield, GameManager.money);
        Assert.Equal(capacity + AirPort.perLevelPassangerCapacity, a.city.passangerCapacityBonusFromStations);

        // The code doesn't refuse an airfield with planes: it scraps them, each for its refund.
        before = GameManager.money;
        capacity = a.city.passangerCapacityBonusFromStations;
        Run("point:GameManager.airport[0],0", "frames:1", "click:AirFieldCanvas.recycle", "click:AirFieldCanvas.recycleConfirm", "point:");
        Assert.Equal(before + (int)(gm.priceOfUpgradedAirfield * 0.75f) + gm.priceOfScrapPlaneA, GameManager.money);
        Assert.Null(a.city.airport);
        Assert.False(a);
        Assert.False(plane);
        Assert.Equal(capacity - 2 * AirPort.perLevelPassangerCapacity, gm.basicTownHall.passangerCapacityBonusFromStations);
        Assert.Equal(new[] { b }, AirPort.allPorts);

        (AirshipDockyard dock, _) = Dockyards(gm);
        BuyAirship();
        airship ship = dock.vessels[0];
        // A second airship, on the next free line, scrapped from its panel: the first keeps its slot.
        BuyAirship(1);
        Run("point:GameManager.airshipPrefab[1],0", "frames:1", "click:airshipCanvas.recycle", "click:airshipCanvas.recycleConfirm", "point:");
        Assert.Same(ship, dock.vessels[0]);
        before = GameManager.money;
        Run("point:GameManager.airshipDocksPrefab[0],0", "frames:1", "click:airdocksCanvas.recycle", "click:airdocksCanvas.recycleConfirm", "point:");
        Assert.Equal(before + (int)(gm.airshipDockCost * 0.6f) + (int)(gm.airshipCost * 0.65f), GameManager.money);
        Assert.Null(gm.basicTownHall.airshipDepot);
        Assert.False(ship);
        Assert.Single(AirshipDockyard.allPorts);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void TheStatisticsAirTabListsThePlanesAndAirships()
    {
        GameManager gm = Play();
        (AirPort a, AirPort b) = Airfields(gm);
        AirPlane plane = BuyPlane(a);
        (AirshipDockyard dock, _) = Dockyards(gm);
        BuyAirship();
        // The plane has climbed out on its way to the other airfield, and the airship has risen: both rows say running.
        Until(() => plane.checkPointsPassed == 2, 60);
        string shown = Run("key:Tab", "frames:1", "click:dataDisplay.airBtn", "dump");
        Assert.Contains("dataDisplay.planeRow x2 (2 shown)", shown);
        string[] rows = shown.Split('\n').Where(l => l.StartsWith("PlaneRow.")).ToArray();
        Assert.Equal(2, rows.Count(r => r == "PlaneRow.statusText: " + TextHolder.instance.running));
        Assert.Equal(2, rows.Count(r => r == "PlaneRow.textFrom: " + a.city.name));
        Assert.Equal(2, rows.Count(r => r == "PlaneRow.textTo: " + b.city.name));
        Assert.Contains("PlaneRow.passengersCap: " + a.planes[0].passangersOnBoard + " / 10", rows);
        Assert.Contains("PlaneRow.passengersCap: " + dock.vessels[0].passangersOnBoard + " / 128", rows);

        shown = Run("click:dataDisplay.chartsBtn", "dump");
        Assert.Contains("dataDisplay.AirplanesVehicles: 2", shown);
        Assert.Contains("dataDisplay.AirplanesCapacity: " + (10 + 128), shown);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void ASaveWithAirfieldsDockyardsPlanesAndAirshipsLoadsThemBackAndTheFlightsGoOn()
    {
        GameManager gm = Play();
        (AirPort a, AirPort b) = Airfields(gm);
        BuyPlane(a, 1);
        (AirshipDockyard d, AirshipDockyard e) = Dockyards(gm);
        BuyAirship();
        Run("frames:300");
        string[] towns = { a.city.name, b.city.name };
        int[] capacities = { a.city.passangerCapacityBonusFromStations, b.city.passangerCapacityBonusFromStations };
        Vector3[] sites = { a.transform.position, b.transform.position, d.transform.position, e.transform.position };
        Run("click:GUI_Tycoon.menuButton", "click:GUI_Tycoon.Save", "type:GUI_Tycoon.newSaveName=air", "click:GUI_Tycoon.saveGameButton",
            "click:GUI_Tycoon.Continue", "click:GUI_Tycoon.menuButton", "click:GUI_Tycoon.Load", "click:GUI_Tycoon.savePositions[0]",
            "click:GUI_Tycoon.LoadSelectedObject", "frames:1");
        gm = GameManager.instance;
        AirPort a2 = gm.citiesRevealed.First(c => c.name == towns[0]).airport, b2 = gm.citiesRevealed.First(c => c.name == towns[1]).airport;
        Assert.True(a2 && b2);
        // The towns keep their airfields' and dockyards' capacity.
        Assert.Equal(capacities, new[] { a2.city.passangerCapacityBonusFromStations, b2.city.passangerCapacityBonusFromStations });
        AirPlane plane = a2.planes[1];
        Assert.Same(b2, plane.targetAirport);
        AirshipDockyard d2 = a2.city.airshipDepot, e2 = b2.city.airshipDepot;
        Assert.True(d2 && e2);
        Assert.Equal(sites, new[] { a2, b2, (Component)d2, e2 }.Select(x => x.transform.position));
        // The destination lists hold only the loaded game's airfields and dockyards.
        Assert.Equal(new Component[] { a2, b2, d2, e2 }, AirPort.allPorts.Concat<Component>(AirshipDockyard.allPorts));
        airship ship = d2.vessels[0];
        Assert.Same(e2, ship.targetAirport);
        Assert.Equal((false, false), (plane.targetIsHome, ship.targetIsHome));
        // The loaded game starts paused: the player plays on, with the popups off again.
        Run("toggle:GUI_Tycoon.donotShowPopups=true", "click:GUI_Tycoon.playButton");
        Assert.Empty(DataStorage.instance.moneyFares);
        // Each lands at the other town and pays its fare (air fares are logged as the plane's).
        Until(() => plane.targetIsHome, 120);
        Until(() => ship.targetIsHome, 300);
        Assert.True(DataStorage.instance.moneyFares.Count(f => f.source == DataStorage.kindOfSource.plane) >= 2);
        // Scrapped from its panel, the loaded plane leaves its own slot.
        Run("point:GameManager.plane1[0],0", "frames:1", "click:PlaneCanvas.recycle", "click:PlaneCanvas.recycleConfirm", "point:");
        Assert.Null(a2.planes[1]);
        Assert.Empty(Engine.Exceptions);
    }
}
