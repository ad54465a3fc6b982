// The host's scene data: the plainest working values of the data arrays and lists that the code
// indexes, read from how the code uses them.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public static partial class Host
{
    static void Data(Component script)
    {
        switch (script)
        {
            case introCode intro:
                // The menu's music starts when the intro ends.
                intro.mainScreenAudio.enabled = false;
                break;
            case Menu menu:
                // Only the main menu shows at the start; the other panels open from it.
                foreach (GameObject panel in new[] { menu.Settings, menu.creditsParent, menu.htpParent, menu.newGameParent, menu.loadParent, menu.gameIsLoading })
                    panel.SetActive(false);
                // The "no saves" notice is its text.
                menu.NoSavesFound.transform.SetParent(menu.noSaves.transform, false);
                // The generated map and the one custom map (see CustomMap below).
                menu.mapSprites = Resize(menu.mapSprites, 2, "Menu.mapSprites");
                break;
            case LanguageChooser chooser:
                // A slot for each of the eleven languages the chooser can offer, which opens from its button.
                chooser.availableLanguages = Resize(chooser.availableLanguages, 11, "LanguageChooser.availableLanguages");
                chooser.availableLanguagesImg = Resize(chooser.availableLanguagesImg, 11, "LanguageChooser.availableLanguagesImg");
                chooser.availableLanguagesPrepared = new TextHolder.Language[11];
                chooser.preparedLanguages = Enum.GetValues<TextHolder.Language>();
                chooser.preparedLanguagesIcons = Resize(chooser.preparedLanguagesIcons, chooser.preparedLanguages.Length, "LanguageChooser.preparedLanguagesIcons");
                chooser.parent.SetActive(false);
                break;
            case GameManager gm:
                // SpawnCities draws a name for each of the 48 cities and never the last one.
                gm.names = Enumerable.Range(1, 49).Select(i => "City " + i).ToList();
                gm.shortcuts = Enumerable.Range(1, 49).Select(i => "C" + i).ToList();
                // One reveal threshold and one colour in the spawn order for each of the 49 cities, the home town with them;
                // the thresholds together pass the million passengers of the passenger achievement (getBreakPoint).
                gm.transportedPassangersToReveal = Enumerable.Range(1, 49).Select(i => 1000 * i).ToArray();
                gm.spawnOrder = Enumerable.Range(0, 49).Select(i => (GameManager.cityType)(i % 7)).ToArray();
                // A colour for each city type: green, yellow, purple, red, gray, brown, blue.
                gm.ColorsOfCities = new[] { new Color(0f, 0.6f, 0f), new Color(1f, 0.9f, 0f), new Color(0.5f, 0f, 0.5f), Color.red,
                    new Color(0.5f, 0.5f, 0.5f), new Color(0.55f, 0.3f, 0.1f), new Color(0f, 0.3f, 1f) };
                // A colour for each product on the minimap's city icons.
                gm.colorOfProducts = Enumerable.Repeat(Color.white, Enum.GetValues<GameManager.Resource>().Length).ToArray();
                // Each building prefab is of its list's type and knows its index there, by which a save names it.
                foreach (var (list, kind) in new[] { (gm.houses, BuildingScript.type.house), (gm.apartmens, BuildingScript.type.apartment),
                    (gm.scycrapers, BuildingScript.type.skyscraper), (gm.hirises, BuildingScript.type.hirise) })
                    for (int i = 0; i < list.Count; i++) { list[i].buildingType = kind; list[i].prefabIndex = i; }
                // The home town stands in the scene, in the middle of the map's 7x7 grid. It is revealed from the start and
                // is the first of the cities, whose index a save keeps: 49 with the 48 that SpawnCities adds, one seed each.
                // How far from a town's centre its stations may stand, by the town's level: a step past the town's reach at
                // that level (maxCityDistance1..3); an airfield stands past level 2's reach and within 14 (PlaneStation).
                gm.stationDistances = new[] { 0, gm.maxCityDistance1 + 1, gm.maxCityDistance2 + 1, gm.maxCityDistance3 + 1, 14 };
                // The build previews show only in build mode; the airship dockyard's preview looks for a site for airships.
                foreach (GameObject preview in new[] { gm.TrainStationPreview, gm.busStopPrev, gm.depotPreview, gm.airportPrev, gm.airshipDocksPreview,
                    gm.railTunelPreview, gm.roadTunelPreview, gm.railSteelPrev, gm.railStonePrev, gm.railRampPrev, gm.roadSteelPrev, gm.roadStonePrev,
                    gm.roadRampPrev, gm.SingleRailPrev, gm.SingleRailDiagonalPrev, gm.treesPreview, gm.roadPrev, gm.CrossPreview, gm.CrossPreviewGray })
                    preview.SetActive(false);
                gm.airshipDocksPreview.GetComponent<PlaneStation>().airships = true;
                if (Engine.ActiveScene == 1)
                {
                    gm.basicTownHall = Town("GameManager.basicTownHall", Vector3.zero);
                    gm.basicTownHall.revealed = true;
                    gm.cities.Add(gm.basicTownHall);
                }
                break;
            case CustomMap map:
                // One custom map, blank: its terrain picture and a holder of a few towns in a row. The first
                // is the home town, revealed from the start, as on the generated map.
                map.treeAndMountainMap = Resize(map.treeAndMountainMap, 1, "CustomMap.treeAndMountainMap");
                map.allCities = Resize(map.allCities, 1, "CustomMap.allCities");
                map.allCities[0].cities = Enumerable.Range(0, 7).Select(i => Town("cityHolder.cities[" + i + "]", new Vector3(30 * i, 0, 0))).ToArray();
                foreach (CityScript town in map.allCities[0].cities)
                {
                    town.transform.SetParent(map.allCities[0].transform, true);
                    town.gameObject.SetActive(town.revealed = town == map.allCities[0].cities[0]);
                }
                map.allCities[0].defaultCity = map.allCities[0].cities[0];
                map.allCities[0].gameObject.SetActive(false);
                map.custNames = new[] { true };
                map.customIgnoreMountains = new[] { false };
                map.customColors = new[] { false };
                break;
            case GUI_Tycoon gui:
                // The pause menu, its parts and the windows open only when asked.
                foreach (GameObject panel in new[] { gui.menuParents, gui.background, gui.menuConfirmButtons, gui.menuSaveButtons, gui.savePart, gui.autosaveWarning, gui.tooltipGO, gui.newCityAnnouncement.gameObject })
                    panel.SetActive(false);
                break;
            case CityScript city:
                // The town hall's height for each of the three city levels.
                city.townHallHeight = new float[3];
                // A city carries its icon on the minimap's middle layer.
                var icon = city.gameObject.AddComponent<MinimapIconHolder>();
                icon.city = city;
                icon.Layerpriority = MinimapIconHolder.priority.Medium;
                break;
            case WarningMaker warnings:
                // A slot for each kind of warning.
                warnings.remapedIndexes = new WarningMaker.warnings[Enum.GetValues<WarningMaker.warnings>().Length];
                break;
            case MyMovementTycoon mover:
                // The camera follows nothing until the player picks a vehicle to follow.
                mover.followThis = null;
                break;
            case minimapScript minimap:
                // A tree is a 2x2 block of forest green on the map.
                minimap.colorsOfTrees = Enumerable.Repeat(new Color(0.1f, 0.4f, 0.1f), 4).ToArray();
                break;
            case BuildingScript building:
                // A building houses people: a city's population is the sum of its buildings'.
                building.population = 10;
                break;
            case BusStation busStop:
                // The bus stop's prefab holds the road piece it stands on (a child, tied to it) and names itself as the station
                // whose connected cities its panel lists (BusStationPreview.updateCitiesData); a lane for each of its three levels.
                busStop.road = StationRoad(busStop.transform, "BusStation.road");
                busStop.road.station = busStop;
                busStop.referenceBusStation = busStop;
                busStop.linesOccupied = new BusScript[3];
                break;
            case TruckDepot depot:
                // The depot's prefab holds the road piece it stands on, a child tied to it.
                depot.road = StationRoad(depot.transform, "TruckDepot.road");
                depot.road.depot = depot;
                break;
            case BusScript bus:
                // A bus starts at its prefab's level: BusA 1, BusB 2, BusC 3 (recycleBus refunds by it).
                bus.level = bus.name.EndsWith("BusC") ? 3 : bus.name.EndsWith("BusB") ? 2 : 1;
                // Its passengers counted by the seven city types they travel to (the load reads all seven: SaveGame.BusesData.Load).
                bus.passangersSorted = new int[Enum.GetValues<GameManager.cityType>().Length];
                break;
            case TruckScript truck:
                // A truck starts at its prefab's level: truckA 1, truckB 2, truckC 3 (loads and refunds by it).
                truck.level = truck.name.EndsWith("truckC") ? 3 : truck.name.EndsWith("truckB") ? 2 : 1;
                break;
            case BusStationPreview busPanel:
                // Five columns of bus slots in each of three rows (slot i, i + 5, i + 10), a lane marker for each of three lanes.
                Keep(busPanel, 5, "addBus", "addBusSec", "addBusThird", "currentBus", "currentBusSec", "currentBusThird", "ChangeDestination", "destinationText");
                Keep(busPanel, 3, "blockedPositions");
                busPanel.activatedLanes = new bool[3];
                // Each column's destination label and button stand on a holder that shows only while the column has a bus.
                Holders(busPanel.transform, "BusStationPreview.destination", busPanel.destinationText, busPanel.ChangeDestination);
                // A town's name is its button's label.
                for (int i = 0; i < busPanel.selectCityButtons.Length; i++) busPanel.selectCitiesNames[i].transform.SetParent(busPanel.selectCityButtons[i].transform, false);
                break;
            case TruckDepotCanvas depotPanel:
                // Five columns of truck slots in each of two rows (slot i and i + 5).
                Keep(depotPanel, 5, "addBus", "addBusSec", "currentBus", "currentBusSec", "ChangeDestination", "destinationText");
                Holders(depotPanel.transform, "TruckDepotCanvas.destination", depotPanel.destinationText, depotPanel.ChangeDestination);
                // A town's name is its button's label.
                for (int i = 0; i < depotPanel.selectCityButtons.Length; i++) depotPanel.selectCitiesNames[i].transform.SetParent(depotPanel.selectCityButtons[i].transform, false);
                break;
            case CurveData curve:
                // A curve's samples (samplesCount + 1 entries, getPointInterpolated reads up to samplesCount): their shape isn't in
                // the code, so the plainest: every sample at the curve's start, heading 0.
                curve.interpolatedX = new float[curve.samplesCount + 1];
                curve.interpolatedZ = new float[curve.samplesCount + 1];
                curve.interpolatedRotation = new float[curve.samplesCount + 1];
                break;
            case railScript_Tycoon rail:
                // A rail leads through a tunnel only once the tunnel sets it (TunnelScript).
                rail.tunnel = null;
                // A piece spans one cell back from its origin, as the builder's one-cell push for rotations 4..7 shows
                // (MyMovementTycoon); a diagonal piece spans the cell's diagonal. Its length is that span (getDistance).
                rail.isDiagonal = rail.name.EndsWith("Diagonal");
                rail.length = rail.isDiagonal ? Mathf.Sqrt(2f) : 1f;
                rail.otherSide.localPosition = new Vector3(0f, 0f, -rail.length);
                break;
            case RoadScript road:
                // A road piece spans one cell back from its origin, as a rail does: its other end is there (the town's
                // pieces turned by 180 move onto it, CityScript.buildRoad; hasFreeSpace looks half a cell back).
                road.OtherPoint.localPosition = new Vector3(0f, 0f, -1f);
                break;
            case BridgeScript bridge:
                // A bridge holds the rail or road it carries on a child (BridgeScript's loads and RoadScript.instantiateRoad fetch it
                // with GetComponentInChildren), where its load puts it back: half a cell ahead of the bridge's origin, a ramp's a
                // cell, a road's half a cell aside too. A rail is of its bridge's kind: a train runs it in the air or up the ramp, and
                // the save names it so (usedType). A road knows its bridge and saves as its steel or stone piece (bodyResult 100, 101;
                // a ramp's picks its own, updateBody).
                bool ramp = bridge.name.EndsWith("RampPrefab"), steel = bridge.name.Contains("Steel"), carriesRail = bridge.name.Contains(".rail");
                GameObject held = Engine.NewPlaceholder(carriesRail ? "BridgeScript.rail" : "BridgeScript.road", false);
                held.transform.SetParent(bridge.transform, false);
                if (carriesRail)
                {
                    held.transform.localPosition = new Vector3(0f, 0f, ramp ? 1f : 0.5f);
                    var carried = held.AddComponent<railScript_Tycoon>();
                    carried.type = ramp ? railScript_Tycoon.animationType.ramp : steel ? railScript_Tycoon.animationType.bridgeSteel : railScript_Tycoon.animationType.bridgeStone;
                    carried.usedType = ramp ? railScript_Tycoon.diagonalType.ramp : steel ? railScript_Tycoon.diagonalType.SteelBridge : railScript_Tycoon.diagonalType.stoneBridge;
                }
                else
                {
                    held.transform.localPosition = new Vector3(0.5f, 0f, ramp ? 1.5f : 1f);
                    var road = held.AddComponent<RoadScript>();
                    road.attachedBridge = bridge;
                    road.bodyResult = ramp ? 0 : steel ? 100 : 101;
                }
                break;
            case TrainCanvas trainPanel:
                // A route holds up to nine cities, a slot and a pointer each ("0-8", updateTrackChanges).
                trainPanel.citiesColors = Resize(trainPanel.citiesColors, 9, "TrainCanvas.citiesColors");
                trainPanel.citiesColorsText = Resize(trainPanel.citiesColorsText, 9, "TrainCanvas.citiesColorsText");
                trainPanel.pointersToCity = Resize(trainPanel.pointersToCity, 9, "TrainCanvas.pointersToCity");
                break;
            case VagoonScript wagon when wagon.name.StartsWith("GameManager.Vagoon"):
                // A passenger wagon carries passengers (loadTrain, the save counts them so); a goods wagon starts empty.
                wagon.type = wagon.name.Contains("People") ? GameManager.Resource.passanger : GameManager.Resource.empty;
                break;
            case RailJunction junction:
                // A junction's switch is the one createSwitches makes for it (a station's is the station's own).
                junction.attachedSwitch = null;
                break;
            case railSwitch sw:
                // A switch's signals and way detectors are its own parts, and know it (SemaforController.hardLock,
                // junctionWayDetector.evaluateChange); a blank switch that a part's own fill nests holds none.
                // A signal is a block signal until it is told to chain (setChain: the saved chain flags, the player's detector click).
                foreach (SemaforController signal in new[] { sw.semaforA1, sw.semaforA2, sw.semaforA3, sw.semaforB1, sw.semaforB2, sw.semaforB3, sw.semaforA_Single, sw.semaforB_Single })
                    if (signal) { signal.rSwitch = sw; signal.chainSignal.SetActive(false); }
                foreach (junctionWayDetector detector in new[] { sw.detectorA1, sw.detectorA2, sw.detectorA3, sw.detectorB1, sw.detectorB2, sw.detectorB3, sw.detectorA_Single, sw.detectorB_Single })
                    if (detector) detector.parent = sw;
                if (!sw.detectorA1) break;
                // The A side's detectors are on the junction rail's FirstEnd side, whose clicks go to changeFirstPart.
                sw.detectorA1.firstEnd = sw.detectorA2.firstEnd = sw.detectorA3.firstEnd = sw.detectorA_Single.firstEnd = true;
                // A detector's anchor (referencePoint) is where its way's rail has an end (activateFirstPart, activateSemaforFirstPart:
                // either end, the first match wins): A3 at the junction rail's origin, B3 at its otherSide, one cell back (a diagonal
                // the cell's diagonal, a station's platform three). A branch meets the junction at those points too, so the branch
                // anchors A1/A2 and B1/B2 stand at the far end of a straight branch at right angles (the straight switch's T), left and right.
                float back = sw.name == "StationScript.localSwitch" ? 3f : sw.name.EndsWith("Casual") ? 1f : Mathf.Sqrt(2f);
                sw.detectorA1.referencePoint.localPosition = new Vector3(-1f, 0f, 0f);
                sw.detectorA2.referencePoint.localPosition = new Vector3(1f, 0f, 0f);
                sw.detectorB1.referencePoint.localPosition = new Vector3(-1f, 0f, -back);
                sw.detectorB2.referencePoint.localPosition = new Vector3(1f, 0f, -back);
                sw.detectorB3.referencePoint.localPosition = new Vector3(0f, 0f, -back);
                break;
            case junctionWayDetector detector:
                // A detector holds the detectors merged into it only once the switch mode merges them (activateAllSwitches).
                foreach (junctionWayDetector blank in detector.mergedDetectors) if (blank) UnityEngine.Object.DestroyImmediate(blank.gameObject);
                detector.mergedDetectors.Clear();
                break;
            case StationScript station:
                // The station holds its platform rail, three cells long as the minimap paints it, which is a junction
                // of its own network, its stop, and whose switch is the station's (StationScript.Start, createSemafors).
                var platform = Engine.NewPlaceholder("StationScript.rail", false).AddComponent<railScript_Tycoon>();
                platform.transform.SetParent(station.transform, false);
                platform.length = 3f;
                platform.otherSide.localPosition = new Vector3(0f, 0f, -3f);
                platform.stationRail = true;
                platform.type = railScript_Tycoon.animationType.station;
                platform.usedType = railScript_Tycoon.diagonalType.station;
                platform.StopStation = station;
                platform.isJunction = true;
                platform.junction = platform.gameObject.AddComponent<RailJunction>();
                platform.junction.isStation = true;
                platform.junction.thisRail = platform;
                platform.junction.linkedJunction = platform.junction;
                platform.junction.networkList.Add(platform.junction);
                platform.junction.ConnectedStations.Add(station);
                platform.junction.attachedSwitch = station.localSwitch;
                station.localSwitch.junction = platform.junction;
                station.rail = platform;
                // Half the basic station's price (150), which a placed station sets anew (Start) and a loaded one keeps,
                // adding the upgrades' halves to it (SetLevelFromLoad).
                station.returnMoney = 75;
                break;
            case TrainScript train:
                // A locomotive's prefab holds its tender, its first wagon; the player adds the others.
                foreach (VagoonScript extra in train.vagons.Skip(1)) UnityEngine.Object.DestroyImmediate(extra.gameObject);
                train.vagons.RemoveRange(1, train.vagons.Count - 1);
                // The tender is the locomotive's coal wagon, drawn at the coal wagon's spacing (timeDilatationOfCoalVagon).
                train.vagons[0].locomotive = train;
                train.vagons[0].type = GameManager.Resource.coal;
                train.vagons[0].timeBehindLocomotive = TrainScript.timeDilatationOfCoalVagon;
                // The locomotive moves and is destroyed as a whole (recycleTrain, upgrade): its own object.
                train.parent = train.transform;
                // Kinds A, B, C and S are levels 1 to 4 (instantiateTrainFromLoad; scrap refunds index locoCost by it);
                // the code gives no wagon count: one more wagon a level, two for A.
                train.level = "ABCD".IndexOf(train.name[train.name.Length - 1]) + 1;
                train.vagoonCapacity = train.level + 1;
                // The code gives no braking distance: at the script's 0.35 a train at full speed still runs 3.6 cells
                // after the brake (breaksOnStation), past the end of a 3-cell platform; the plainest rate that stops it
                // there sheds its whole speed each second.
                train.BreakMultiply = 1f;
                break;
            case AirPort port:
                // An airfield has two runways, the plane on each (getLandingPermission; runway1 and runway2 of its panel).
                port.linesOccupied = new AirPlane[2];
                // A layout of its points along x (at one spot, a plane circles the approach point for ever): runway 0 from
                // landingPoints[0] to [1], the 2.8 of a take-off or landing roll (AirPlane.TraceADistance), runway B beside it,
                // on the ground; each end's approach point (_N) and farther nav point (NavBalls) out along the runway's line, at
                // a flying height of 4: a plane climbs to them after take-off and descends from the approach point to the runway
                // (AirPlane.fly), and counts as flying above height 2 (PlaneRow); parking beside it.
                for (int end = 0; end < 2; end++)
                {
                    float side = end == 0 ? -1f : 1f;
                    port.landingPoints[end].localPosition = new Vector3(1.4f * side, 0f, 0f);
                    port.landingPointsB[end].localPosition = new Vector3(1.4f * side, 0f, 1f);
                    port.landingPoints_N[end].localPosition = new Vector3(8f * side, 4f, 0f);
                    port.landingPointsB_N[end].localPosition = new Vector3(8f * side, 4f, 1f);
                    port.NavBalls[end].localPosition = new Vector3(30f * side, 4f, 0f);
                }
                // A plane starts its take-off roll at runway end 0 with its nose (its -x) along the runway.
                port.landingPoints[0].localEulerAngles = port.landingPointsB[0].localEulerAngles = new Vector3(0f, 180f, 0f);
                for (int i = 0; i < port.waitingPositions.Length; i++) port.waitingPositions[i].localPosition = new Vector3(i - 1f, 0f, -1.5f);
                break;
            case AirPlane plane:
                // Whether each of the plane's two models shows (VisibilityScript.order 0 and 1): nothing is seen here.
                plane.visible = new bool[2];
                // The second plane prefab is the advanced one: an upgrade makes it, and its scrap refund is the advanced price.
                plane.advancedPlane = plane.name == "GameManager.plane2";
                break;
            case AirshipDockyard dock:
                // A spawn point and a nav point for each of the three parking lines, on the dockyard.
                dock.spawnPoints = Enumerable.Range(0, 3).Select(i => (Transform)Blank(typeof(Transform), "AirshipDockyard.spawnPoints[" + i + "]", "spawnPoints")).ToArray();
                dock.navPoints = Enumerable.Range(0, 3).Select(i => (Transform)Blank(typeof(Transform), "AirshipDockyard.navPoints[" + i + "]", "navPoints")).ToArray();
                break;
            case AirFieldCanvas _:
            case airdocksCanvas _:
                // Five lanes of a primary and a secondary vehicle: slot i+5 is the partner of slot i among an airfield's or a dockyard's ten.
                Keep(script, 5, "lanes", "addPlanes", "addPlanesSecondary", "existingPlaneParent", "addPlane", "addPlaneSec", "ChangeDestination",
                    "destinationText", "actualPlanes", "actualPlanesSecondary");
                break;
            case TesterScript quarter:
                // A quarter has four building lots.
                Array.Resize(ref quarter.PosCol, 4);
                // The lots and the skyscraper spot stand on the quarter, as the prefab's children.
                foreach (Collider lot in quarter.PosCol.Append(quarter.Skycraper)) lot.transform.SetParent(quarter.transform, false);
                break;
        }
    }

    static CityScript Town(string name, Vector3 position)
    {
        CityScript town = Engine.NewPlaceholder(name, false).AddComponent<CityScript>();
        town.transform.position = position;
        return town;
    }

    // A station's own road piece: a child of the station, holding its RoadScript.
    static RoadScript StationRoad(Transform station, string name)
    {
        GameObject road = Engine.NewPlaceholder(name, false);
        road.transform.SetParent(station, false);
        return road.AddComponent<RoadScript>();
    }

    // The first placeholders of each of these filled arrays of the script, the rest taken away.
    static void Keep(Component script, int length, params string[] arrays)
    {
        foreach (string name in arrays)
        {
            System.Reflection.FieldInfo field = script.GetType().GetField(name);
            var array = (Array)field.GetValue(script);
            foreach (UnityEngine.Object extra in array.Cast<UnityEngine.Object>().Skip(length))
                UnityEngine.Object.DestroyImmediate(extra is Component c ? c.gameObject : extra);
            Array kept = Array.CreateInstance(array.GetType().GetElementType(), length);
            Array.Copy(array, kept, length);
            field.SetValue(script, kept);
        }
    }

    // Puts each column's label and button on a holder of their own, a child of the panel.
    static void Holders(Transform panel, string name, Text[] labels, Button[] buttons)
    {
        for (int i = 0; i < labels.Length; i++)
        {
            GameObject holder = Engine.NewPlaceholder(name + "[" + i + "]", false);
            holder.transform.SetParent(panel, false);
            labels[i].transform.SetParent(holder.transform, false);
            buttons[i].transform.SetParent(holder.transform, false);
        }
    }

    static T[] Resize<T>(T[] array, int length, string name) where T : UnityEngine.Object =>
        Enumerable.Range(0, length).Select(i => i < array.Length ? array[i] : (T)Blank(typeof(T), name + "[" + i + "]", name)).ToArray();
}
