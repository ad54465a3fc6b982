/*
 * Writes the whole game state to a binary file in the application's Saves folder and rebuilds the
 * game from that file. Saving fills three sections in a fixed order: general data and cities, then
 * structures (stations, roads, rails, junctions, tunnels), then vehicles. Structures and vehicles
 * refer to each other only by their position in static lists that the structure pass fills, so the
 * vehicle pass must run after it. Loading reads the file into the static instance, restores the
 * general section, and rebuilds structures in saved order so that every stored index still selects
 * the matching new object. Vehicle data must then load after structures, and queue data after
 * vehicles, because each step reads the lists the previous step built.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine.Assertions;

/// <summary>
/// Only the instance fields (the three sections and mapSettings) are written by the
/// BinaryFormatter; the static fields below are working state shared by the nested classes during
/// one save or load and never reach the file.
/// </summary>
[Serializable]
public class SaveGame
{
    /// <summary>
    /// Restored first, by LoadGame through its load method; the structural and vehicle sections
    /// depend on cities and globals it sets.
    /// </summary>
    public saveDataGeneral generalData;
    public saveDataStructures structuralData;
    public saveDataVehicles vehiclesData;
    /// <summary>
    /// Copied from CustomMap.index when the object is built and written back to CustomMap.index in
    /// LoadGame; getMapIndex returns whether it is above zero.
    /// </summary>
    public int mapSettings;
    /// <summary>
    /// Set by getMapIndex to the object read from disk and cleared by cleanData; while it is null,
    /// LoadGame only logs and starts a default game.
    /// </summary>
    public static SaveGame instance;
    /// <summary>
    /// On save, filled with each revealed city's train stations in city order; on load, filled with
    /// the new stations in the same order. Train data stores positions in this list, so index k
    /// means the same station on both sides.
    /// </summary>
    static List<StationScript> stations;
    /// <summary>
    /// Filled on load in the order of the saved rail arrays, so rails[i] is the rebuilt counterpart
    /// of basicRails[i] at save time; junction and train indices resolve against it.
    /// </summary>
    static List<railScript_Tycoon> rails;
    /// <summary>
    /// Bus stations in revealed-city order; roads store indices into it, and on load queue i is
    /// applied to busStations[i].
    /// </summary>
    static List<BusStation> busStations;
    /// <summary>
    /// One entry per revealed city that has an airport; airfield data, plane home and target
    /// indices, and the null placeholders of waiting lists all use this order.
    /// </summary>
    static List<AirPort> airports;
    /// <summary>
    /// Roads rebuilt on load, one per saved road and in saved order, so road indices from
    /// basicRoads at save time resolve here.
    /// </summary>
    static List<RoadScript> roads;
    /// <summary>
    /// Every rail found in the scene at save time; its order defines the rail indices written for
    /// rails, junctions and trains. Save clears it again after the file is written.
    /// </summary>
    static railScript_Tycoon[] basicRails;
    /// <summary>
    /// Every road found in the scene at save time; its order defines the road indices used by
    /// roads, tunnels, buses, trucks and NPC cars.
    /// </summary>
    static RoadScript[] basicRoads;
    /// <summary>
    /// Non-null buses of every bus station in the scene, gathered before anything else in the
    /// structural save; a bus's position here is its id in queues and in the saved bus array.
    /// </summary>
    static List<BusScript> allBusesS;
    /// <summary>
    /// Buses created on load, appended in saved order; loadVehiclesData maps saved queue numbers
    /// through it.
    /// </summary>
    static List<BusScript> allBusesOutput;
    /// <summary>
    /// Trucks created on load in saved order; loadVehiclesData maps depot queue numbers through it.
    /// </summary>
    static List<TruckScript> allTrucksOutput;
    /// <summary>
    /// Truck depots in revealed-city order; road, truck and queue data refer to depots by position
    /// in this list.
    /// </summary>
    static List<TruckDepot> depots;
    /// <summary>
    /// Non-null trucks of the saved depots in depot order; set before depot queues are encoded,
    /// since that encoding searches this array.
    /// </summary>
    static TruckScript[] allTrucksS;
    /// <summary>
    /// Airship docks in revealed-city order; airship home and target indices point into it.
    /// </summary>
    static List<AirshipDockyard> airdocks;
    /// <summary>
    /// Tunnels that had at least one road at save time, in scene order.
    /// </summary>
    static List<TunnelScript> tunnels;
    /// <summary>
    /// Every train in the scene, filled by removeCriticalPartsFromTrains before anything else is
    /// saved and read later by the vehicle save.
    /// </summary>
    static TrainScript[] allTrainsS;
    /// <summary>
    /// Set to true by getMapIndex and LoadGame; nothing in this class sets it back to false.
    /// </summary>
    public static bool loading;




    /// <summary>
    /// Captures the current map index and creates empty sections; the sections stay empty until
    /// their save methods run.
    /// </summary>
    public SaveGame()
    {
        mapSettings = CustomMap.index;
        generalData = new saveDataGeneral();
        structuralData = new saveDataStructures();
        vehiclesData = new saveDataVehicles();
    }

    /// <summary>
    /// Drops the load-side lists and the static instance so that a later load starts from null;
    /// basicRails, basicRoads, allBusesS, allTrucksS and allTrainsS are left as they are.
    /// </summary>
    public void cleanData() {
        stations = null;
        rails = null;
        instance = null;
        busStations = null;
        airports = null;
        roads = null;
        allBusesOutput = null;
        depots = null;
        allTrucksOutput = null;
        airdocks = null;
        tunnels = null;
    }

    /// <summary>
    /// Reads the named save into instance and returns whether it was written with a positive map
    /// setting, e.g. mapSettings 0 gives false and 3 gives true. A missing file skips the read; a
    /// read that throws is logged and shows the error panel. When instance is still null afterwards
    /// the method returns false without setting loading.
    /// </summary>
    public static bool getMapIndex(string name) {
        FileStream file;
        BinaryFormatter formatter = new BinaryFormatter();
        // The binder decides which types the stream may name; a type outside its list makes
        // Deserialize throw, which the catch below turns into the error panel.
        formatter.Binder = new SaveBinder();
        if (File.Exists(Application.dataPath + "/Saves/" + name + ".gd")) {
            file = File.Open(Application.dataPath + "/Saves/" + name + ".gd", FileMode.Open);
            try {
                instance = (SaveGame)formatter.Deserialize(file);
            }
            catch (Exception) {
                Debug.Log("EXception - save load failure");
                GUI_Tycoon.instance.errorLoad.SetActive(true);
            }
            // Closing after the try/catch means the stream is released whether the read succeeded
            // or failed.
            file.Close();
        }
        if (instance == null) {
            return false;
        }
        // Set before returning so the rest of the game can tell that a save is being applied.
        loading = true;
        // Reset to int.MinValue on every successful read.
        railScript_Tycoon.lastCreationSeed = int.MinValue;
        return instance.mapSettings > 0;
    }

    /// <summary>
    /// Applies only the general section of the save that getMapIndex read, after writing its map
    /// setting back to CustomMap.index. The name argument is used only in the error log for the
    /// case where no save was read.
    /// </summary>
    public static void LoadGame(string name) {
        if (instance != null) {
            loading = true;
            CustomMap.index = instance.mapSettings;
            instance.generalData.load();
        }
        else {
            Debug.LogError("B/Saves/" + name + ".gd");
            GameManager.instance.defaultStart();
        }
    }

    /// <summary>
    /// The call order is required: removeCriticalPartsFromTrains fills allTrainsS, the structural
    /// save fills the station, depot, road, rail, bus and truck caches, and the vehicle save reads
    /// all of them to turn object references into indices.
    /// </summary>
    public static void Save(string name) {
        if (!Directory.Exists(Application.dataPath + "/Saves")) {
            Directory.CreateDirectory(Application.dataPath + "/Saves");
        }
        removeCriticalPartsFromTrains();
        // The new object's constructor copies CustomMap.index into mapSettings.
        SaveGame saveGame = new SaveGame();
        saveGame.generalData.save();
        saveGame.structuralData.save();
        saveGame.vehiclesData.save();
        BinaryFormatter formatter = new BinaryFormatter();
        // File.Create replaces an existing save of the same name.
        FileStream file = File.Create(Application.dataPath + "/Saves/" + name + ".gd");
        formatter.Serialize(file, saveGame);
        file.Close();
        // After the file is written these caches are cleared; busStations, rails, allBusesS,
        // allTrucksS and allTrainsS keep their values.
        basicRails = null;
        stations = null;
        airports = null;
        basicRoads = null;
        depots = null;
        airdocks = null;
        tunnels = null;
    }

    /// <summary>
    /// Lets a save name only the types that a save holds: its own classes, enums, primitives,
    /// strings, and arrays and lists of those. Any other type fails the load.
    /// </summary>
    class SaveBinder : System.Runtime.Serialization.SerializationBinder {
        /// <summary>
        /// Resolves the type from its assembly-qualified name; a name that cannot be resolved gets
        /// the same exception as a type that is not allowed.
        /// </summary>
        public override Type BindToType(string assemblyName, string typeName) {
            Type type = Type.GetType(typeName + ", " + assemblyName);
            if (type == null || !allowed(type)) {
                throw new System.Runtime.Serialization.SerializationException("Not a save type: " + typeName);
            }
            return type;
        }

        /// <summary>
        /// Checks a type recursively: arrays by their element type, generics only as List&lt;T&gt;
        /// with an allowed T, then nesting inside SaveGame, then primitives, enums and string. For
        /// example List&lt;int&gt;[] passes through array, List and int; SaveGame+TrainsData passes
        /// because its declaring type is SaveGame; a Dictionary or a UnityEngine.Vector3 is
        /// rejected.
        /// </summary>
        static bool allowed(Type type) {
            if (type.IsArray) {
                return allowed(type.GetElementType());
            }
            if (type.IsGenericType) {
                return type.GetGenericTypeDefinition() == typeof(List<>) && allowed(type.GetGenericArguments()[0]);
            }
            // Walks outward through declaring types, so classes nested at any depth inside
            // SaveGame match, and SaveGame itself matches on the first step.
            for (Type outer = type; outer != null; outer = outer.DeclaringType) {
                if (outer == typeof(SaveGame)) {
                    return true;
                }
            }
            return type.IsPrimitive || type.IsEnum || type == typeof(string);
        }
    }

    /// <summary>
    /// Fills allTrainsS with every train in the scene, which the vehicle save reads later, and
    /// calls removeTrainSegmentsAfter on trains marked waitToRemove whose first precalculated
    /// junction connects to the junction of the rail just left.
    /// </summary>
    static void removeCriticalPartsFromTrains() {
        allTrainsS = UnityEngine.Object.FindObjectsOfType<TrainScript>();
        for (int i = 0; i < allTrainsS.Length; i++) {
            // The Count check comes before the [0] read, so trains with an empty junction cache
            // are skipped without an exception.
            if (allTrainsS[i].waitToRemove && allTrainsS[i].precalculatedJunctionsCache.Count > 0 && allTrainsS[i].previousRail.junction == allTrainsS[i].precalculatedJunctionsCache[0].connectedJunction) {
                allTrainsS[i].removeTrainSegmentsAfter();
            }
        }
    }


    /// <summary>
    /// Globals, camera, tree changes and revealed cities. save copies them from the running game
    /// and load writes most of them back; loadCities rebuilds the cities separately.
    /// </summary>
    [Serializable]
    public class saveDataGeneral {

        /// <summary>
        /// These three come from GameManager's world generation statics and are written back first
        /// in load.
        /// </summary>
        public int seed;
        public int forrestDensity;
        public int mountainDensity;
        public string homeTownName;
        public string hometownShortcut;
        public int passangersTransported;
        public int money;
        public int citiesRevealed;
        public int superTrainsLeft;
        /// <summary>
        /// Camera position and two rotation angles are stored as separate floats; load sets the
        /// third angle to 0.
        /// </summary>
        public float cameraPositionX;
        public float cameraPositionY;
        public float cameraPositionZ;
        public float cameraRotationX;
        public float cameraRotationY;
        /// <summary>
        /// Snapshot of GameManager.instance.allbasicResources; load clears that list and refills it
        /// from this array.
        /// </summary>
        public GameManager.Resource[] basicResources;
        public CityData[] citiesSaved;
        /// <summary>
        /// When this is null on load, GameManager rerandomizes instead of using saved seeds.
        /// </summary>
        public int[] citiesSeeds;
        public int[] sortedCities;
        public int totalPopulation;
        public GameManager.Difficulty hardMode;
        public bool hideTooltips;
        /// <summary>
        /// Positions of trees removed from and planted on the map, replayed on load after the map
        /// is generated.
        /// </summary>
        public MyVector3[] removedTrees;
        public MyVector3[] plantedTrees;

        /// <summary>
        /// Keeps only the x and z of a position, because the binder accepts only SaveGame's own
        /// types, primitives, enums and strings, so a UnityEngine Vector3 could not be read back.
        /// toPosition rebuilds the point on the ground, e.g. a tree at (4, 2.5, 7) returns as (4,
        /// 0, 7).
        /// </summary>
        [Serializable]
        public class MyVector3
        {
            public float x;
            public float z;

            public MyVector3(Vector3 position)
            {
                this.x = position.x;
                this.z = position.z;
            }

            public Vector3 toPosition()
            {
                return new Vector3(x, 0, z);
            }
        }

      

        /// <summary>
        /// Copies globals, camera and tree lists out of the running game. The camera values come
        /// from MyMovementTycoon.builderInstance, while load writes them to
        /// GameManager.instance.cameraTransform.
        /// </summary>
        public void save() {

            seed = GameManager.seed;
            forrestDensity = GameManager.numberOfSeedsForForrests;
            mountainDensity = GameManager.rangesOnMap;
            homeTownName = GameManager.instance.basicTownHall.name;
            hometownShortcut = GameManager.instance.basicTownHall.shortcut;
            passangersTransported = GameManager.instance.transportedPassangers;
            money = GameManager.money;
            citiesRevealed = GameManager.instance.numberOfrevealedCities;
            sortedCities = GameManager.instance.sortedCities;
            superTrainsLeft = GameManager.instance.SuperMachinesLeft;
            cameraPositionX = MyMovementTycoon.builderInstance.transform.position.x;
            cameraPositionY = MyMovementTycoon.builderInstance.transform.position.y;
            cameraPositionZ = MyMovementTycoon.builderInstance.transform.position.z;
            hardMode = GameManager.difficulty;
            cameraRotationX = MyMovementTycoon.builderInstance.transform.eulerAngles.x;
            cameraRotationY = MyMovementTycoon.builderInstance.transform.eulerAngles.y;
            // ToArray takes a copy of the list contents at save time.
            basicResources = GameManager.instance.allbasicResources.ToArray();
            citiesSeeds = GameManager.instance.seedsForCities;
            totalPopulation = GameManager.instance.totalPopulation;
            // Sized to numberOfrevealedCities and filled from the first that many entries of
            // citiesRevealed, keeping their order; loadCities relies on that order.
            citiesSaved = new CityData[GameManager.instance.numberOfrevealedCities];
            for (int i = 0; i < GameManager.instance.numberOfrevealedCities; i++) {
                citiesSaved[i] = new CityData(GameManager.instance.citiesRevealed[i]);
            }
            // Each spawned and each removed forest object is reduced to its ground position.
            plantedTrees = new MyVector3[GameManager.instance.allSpawnedForrests.Count];
            for (int i = 0; i < GameManager.instance.allSpawnedForrests.Count; i++) {
                plantedTrees[i] = new MyVector3(GameManager.instance.allSpawnedForrests[i].transform.position);
            }

            removedTrees = new MyVector3[GameManager.instance.allRemovedForrests.Count];
            for (int i = 0; i < GameManager.instance.allRemovedForrests.Count; i++) {
                removedTrees[i] = new MyVector3(GameManager.instance.allRemovedForrests[i].transform.position);
            }
            hideTooltips = toolTipScript.hideToolTips;
            
        }

        /// <summary>
        /// Writes saved globals back, replays planted trees and then removed trees at their saved
        /// ground positions, restores counters, camera, city seeds and resources, and refreshes the
        /// cost and population text. It does not rebuild cities; loadCities does that.
        /// </summary>
        public void load()
        {
            GameManager.seed = seed;
            GameManager.numberOfSeedsForForrests = forrestDensity;
            GameManager.rangesOnMap = mountainDensity;
            GameManager.money = money;
            GameManager.instance.basicTownHall.name = homeTownName;
            GameManager.instance.basicTownHall.shortcut = hometownShortcut;
            GameManager.instance.transportedPassangers = passangersTransported;
            GameManager.instance.sortedCities = sortedCities;
           
            // The null checks let a save without tree arrays load without replaying anything.
            if (plantedTrees != null) {
                for (int i = 0; i < plantedTrees.Length; i++) {
                    Forrest.plantTree(plantedTrees[i].toPosition());
                }
            }

            if (removedTrees != null) {
                for (int i = 0; i < removedTrees.Length; i++) {
                    Forrest.removeTree(removedTrees[i].toPosition());
                }
            }
      
            // The counter is restored as two below the saved value; a save with 5 revealed cities
            // sets it to 3.
            GameManager.instance.numberOfrevealedCities = citiesRevealed-2;
            GameManager.instance.SuperMachinesLeft = superTrainsLeft;
            GameManager.instance.cameraTransform.position = new Vector3(cameraPositionX, cameraPositionY, cameraPositionZ);
            // Roll is always restored as 0, since only two angles are stored.
            GameManager.instance.cameraTransform.eulerAngles = new Vector3(cameraRotationX, cameraRotationY, 0);
            GameManager.instance.seedsForCities = citiesSeeds;
            // Null seeds lead to rerandomize; otherwise saved seeds are kept, and on a custom map
            // assignSeedsToCities runs with them.
            if (GameManager.instance.seedsForCities == null) {
                GameManager.instance.rerandomize();
            }
            else if (GameManager.instance.customMap) {
                GameManager.instance.assignSeedsToCities();
            }
            
            GameManager.instance.totalPopulation = totalPopulation;
            // Clearing first makes the saved resources replace the current list instead of
            // appending to it.
            GameManager.instance.allbasicResources.Clear();
            if (basicResources.Length > 0) {
                GameManager.instance.allbasicResources.AddRange(basicResources);
            }
            GUI_Tycoon.instance.UpdateCost();
            GUI_Tycoon.instance.UpdatePopText();
            toolTipScript.hideToolTips = hideTooltips;
        }

        /// <summary>
        /// For each saved city, activates the city object at its saved index, rebuilds its quarters
        /// from stored positions and seeds, then applies the remaining saved data to the i-th entry
        /// of citiesRevealed. citiesSaved keeps the order of citiesRevealed, so its last entry
        /// becomes lastRevealedCity.
        /// </summary>
        public void loadCities() {
            for (int i = 0; i < citiesSaved.Length; i++) {
                GameManager.instance.cities[citiesSaved[i].index].gameObject.SetActive(true);
                GameManager.instance.cities[citiesSaved[i].index].init(citiesSaved[i].quarterPosX, citiesSaved[i].quarterPosZ, citiesSaved[i].quarterSeeds);
                citiesSaved[i].load(GameManager.instance.citiesRevealed[i]);
            }
            GameManager.instance.lastRevealedCity = GameManager.instance.cities[citiesSaved[citiesSaved.Length - 1].index];
        }
    }

    /// <summary>
    /// Flattened layout of all structures: positions as x,z float pairs, one int per structure for
    /// rotation, level and city, and fixed-width blocks of quarter indices with -1 for an empty
    /// slot. Arrays of one kind are parallel, so entry k of each train station array belongs to the
    /// same station, whose position sits at 2k and 2k+1.
    /// </summary>
    [Serializable]
    public class saveDataStructures
    {

        /// <summary>
        /// Station k has x at index 2k and z at 2k+1; Load steps through in pairs.
        /// </summary>
        public float[] trainStationPositions;
        public int[] trainStationRotations;
        public int[] trainStationLevels;
        /// <summary>
        /// Index into citiesRevealed at save time; Load resolves it against citiesRevealed as well.
        /// </summary>
        public int[] trainStationCityIndex;
        /// <summary>
        /// Six slots per station, each a quarter index in the station's city or -1; station k uses
        /// slots 6k to 6k+5.
        /// </summary>
        public int[] trainStationlockedIndexes;
        /// <summary>
        /// Parallel to trainStationlockedIndexes; each entry is a 4-bit mask of which of the
        /// quarter's four blocked entries equal 10, or -1 for an empty slot.
        /// </summary>
        public int[] trainStationlockedIndexesMask;

        /// <summary>
        /// Airports: x,z pairs, then one rotation, level and city per airport, and eight
        /// locked-quarter slots each.
        /// </summary>
        public float[] airfieldPositions;
        public int[] airfieldRotations;
        public int[] airfieldLevels;
        public int[] airfieldCityIndexes;
        /// <summary>
        /// Only the length of each airport's waiting list; Load fills that many null placeholders
        /// and plane data puts the planes back into them.
        /// </summary>
        public int[] airfieldsWaitingLists;
        public int[] airfieldlockedIndexes;

        /// <summary>
        /// Bus stations: x,z pairs, one value per station in the other arrays, and a single
        /// locked-quarter slot each.
        /// </summary>
        public float[] busStationPositions;
        public int[] busStationRotations;
        public int[] busStationLevels;
        public int[] busStationCityIndex;
        /// <summary>
        /// True when the station's road belongs to a different root object than the station; Load
        /// then builds a new road instead of reusing the station's own.
        /// </summary>
        public bool[] busStationUseForreignRoad;
        public int[] busStationlockedIndexes;

        /// <summary>
        /// Rails in basicRails order: x,z pairs, rounded y rotation, type, and the indices of the
        /// rails on each end (-1 for none).
        /// </summary>
        public float[] railPositions;
        public int[] railRotations;
        public int[] railOnEnd1Index;
        public int[] railOnEnd2Index;
        /// <summary>
        /// Station rails are written as diagonalType.station whatever their usedType, which tells
        /// Load to take them from the rebuilt stations instead of creating them.
        /// </summary>
        public railScript_Tycoon.diagonalType[] railType;

        /// <summary>
        /// Roads in basicRoads order: x,z pairs, y rotation, six neighbor indices, owner indices
        /// and the three values from getSaveData.
        /// </summary>
        public float[] roadPositions;
        public int[] roadRotations;
        public int[] roadOnEnd1Index;
        /// <summary>
        /// The End1 fields hold roadA1 to roadA3 and the End2 fields hold roadB1 to roadB3; Left
        /// stores the A2/B2 neighbor and Right stores the A3/B3 neighbor.
        /// </summary>
        public int[] roadOnEnd1RightIndex;
        public int[] roadOnEnd1LeftIndex;
        public int[] roadOnEnd2Index;
        public int[] roadOnEnd2RightIndex;
        public int[] roadOnEnd2LeftIndex;
        /// <summary>
        /// Index into busStations of the station that owns the road, or -1.
        /// </summary>
        public int[] roadstationalIndex;
        /// <summary>
        /// Index into depots of the depot that owns the road, or -1.
        /// </summary>
        public int[] roadDepotIndex;
        public int[] roadBodyIndex;
        public int[] roadEndAIndex;
        public int[] roadEndBIndex;

        /// <summary>
        /// One entry per bus station: positions in allBusesS of the buses in its waiting list, or
        /// null when the list was empty.
        /// </summary>
        public List<int>[] waitingQueueS;
        /// <summary>
        /// One entry per bus station: positions in allBusesS of buses queued as incoming, or null
        /// when empty.
        /// </summary>
        public List<int>[] incomingQueueS;
        /// <summary>
        /// One entry per depot: positions in allTrucksS of the trucks in its waiting queue, or null
        /// when empty.
        /// </summary>
        public List<int>[] waitingQueueDepots;

        /// <summary>
        /// One entry per rail that is a junction, built against basicRails.
        /// </summary>
        public railJunctionDataStructures[] railJunctionSaves;

        /// <summary>
        /// Depots: x,z pairs, one rotation, city, foreign-road flag and locked-quarter slot each.
        /// </summary>
        public float[] depotPositions;
        public int[] depotRotations;
        public int[] depotCityIndex;
        public bool[] depotUseForreignRoad;
        public int[] depotlockedIndexes;

        /// <summary>
        /// Airship docks: x,z pairs, one rotation, city and waiting-list length each, and two
        /// locked-quarter slots.
        /// </summary>
        public float[] airDocksPositions;
        public int[] airDocksRotations;
        public int[] airDocksCityIndexes;
        public int[] airDocksWaitingLists;
        public int[] airDocksLockedIndexes;

        /// <summary>
        /// Three floats per tunnel in the order x, y rotation, z.
        /// </summary>
        public float[] tunnelPositionsAndRotations;
        /// <summary>
        /// Road indices of all tunnels one after another; tunnelRoadsIndexesLength says how many
        /// belong to each tunnel.
        /// </summary>
        public int[] tunnelRoadsIndexes;
        public int[] tunnelRoadsIndexesLength;
        
        


        public saveDataStructures() {
        }

        /// <summary>
        /// Returns the position of the quarter in allQuarters by reference equality, or -1 when it
        /// is absent.
        /// </summary>
        public int getQuarterIndex(TesterScript quarter, List<TesterScript> allQuarters) {
            for (int i = 0; i < allQuarters.Count; i++) {
                if (quarter == allQuarters[i]) { return i; }
            }
            return -1;
        }

        /// <summary>
        /// Works in two passes. The first walks revealed cities in order and records each city's
        /// train stations, airport, airship dock, bus stations and truck depot, filling the static
        /// caches; the second finds every road, tunnel and rail in the scene and records their
        /// links as indices. The second pass depends on the first, because roads store indices into
        /// busStations and depots.
        /// </summary>
        public void save() {

            // Must run first: the bus queues encoded in the first pass are written as positions in
            // allBusesS.
            findAllBuses();


            // Gathers the trucks of every saved depot; its order becomes the truck ids.
            List<TruckScript> trucksToSave = new List<TruckScript>();
            //stanice

            List<float> trainStationPositions = new List<float>();
            List<int> trainStationRotations = new List<int>();
            List<int> trainStationLevels = new List<int>();
            List<int> trainStationCityIndex = new List<int>();
            List<int> trainStationlockedIndexes = new List<int>();
            List<int> trainStationlockedIndexesMask = new List<int>();

            //letiste
            List<float> airfieldPositions = new List<float>();
            List<int> airfieldRotations = new List<int>();
            List<int> airfieldLevels = new List<int>();
            List<int> airfieldCityIndexes = new List<int>();
            List<int> airfieldsWaitingLists = new List<int>();
            List<int> airfieldlockedIndexes = new List<int>();

            //busove stanice
            List<float> busStationPositions = new List<float>();
            List<int> busStationRotations = new List<int>();
            List<int> busStationLevels = new List<int>();
            List<int> busStationCityIndex = new List<int>();
            List<bool> busStationUseForreignRoad = new List<bool>();
            List<int> busStationlockedIndexes = new List<int>();
            List<List<int>> waitingQueueS = new List<List<int>>();
            List<List<int>> incomingQueueS = new List<List<int>>();

            //depo

            List<float> depotPositions = new List<float>();
            List<int> depotRotations = new List<int>();
            List<int> depotCityIndex = new List<int>();
            List<bool> depotUseForreignRoad = new List<bool>();
            List<int> depotlockedIndexes = new List<int>();
        
            //letiste vzducholodi
            List<float> airDocksPositions = new List<float>();
            List<int> airDocksRotations = new List<int>();
            List<int> airDocksCityIndexes = new List<int>();
            List<int> airDocksWaitingLists = new List<int>();
            List<int> airDocksLockedIndexes = new List<int>();

            //tunnel
            List<float> tunnelPositionsAndRotations = new List<float>();
            List<int> tunnelRoadsIndexes = new List<int>();
            List<int> tunnelRoadsIndexesLength = new List<int>();

            //cache
            stations = new List<StationScript>();
            airports = new List<AirPort>();
            busStations = new List<BusStation>();
            depots = new List<TruckDepot>();
            airdocks = new List<AirshipDockyard>();
            SaveGame.tunnels = new List<TunnelScript>();

            // i is the city's position in citiesRevealed; it is written as the city index of each
            // structure in this city.
            for (int i = 0; i < GameManager.instance.numberOfrevealedCities; i++) {
                CityScript city = GameManager.instance.citiesRevealed[i];
                //vlaky
                List<TrainStation> allTrainsInCity = city.allTrainStations;
                // The cache and the position arrays are filled in the same order, so a station's
                // cache index equals its array index.
                for (int j = 0; j < allTrainsInCity.Count; j++) {
                    stations.Add((StationScript)allTrainsInCity[j]);
                }

                for (int j = 0; j < allTrainsInCity.Count; j++) {
                    trainStationPositions.Add(allTrainsInCity[j].transform.position.x);
                    trainStationPositions.Add(allTrainsInCity[j].transform.position.z);
                    // The cast truncates the y angle to whole degrees.
                    trainStationRotations.Add((int)allTrainsInCity[j].transform.eulerAngles.y);
                    trainStationLevels.Add(allTrainsInCity[j].level);
                    trainStationCityIndex.Add(i);

                    // A station without locked quarters still writes six -1 slots and six -1
                    // masks, keeping the stride of six that Load relies on.
                    if (allTrainsInCity[j].lockedQuarters == null) {
                        trainStationlockedIndexes.Add(-1);
                        trainStationlockedIndexes.Add(-1);
                        trainStationlockedIndexes.Add(-1);
                        trainStationlockedIndexes.Add(-1);
                        trainStationlockedIndexes.Add(-1);
                        trainStationlockedIndexes.Add(-1);
                        trainStationlockedIndexesMask.Add(-1);
                        trainStationlockedIndexesMask.Add(-1);
                        trainStationlockedIndexesMask.Add(-1);
                        trainStationlockedIndexesMask.Add(-1);
                        trainStationlockedIndexesMask.Add(-1);
                        trainStationlockedIndexesMask.Add(-1);
                    }
                    else {
                        int length = allTrainsInCity[j].lockedQuarters.Count;
                       
                        for (int l = 0; l < length; l++) {
                            trainStationlockedIndexes.Add(getQuarterIndex(allTrainsInCity[j].lockedQuarters[l], allTrainsInCity[j].city.quarters));
                            // Bit n is set when blocked[n] equals 10; e.g. blocked {10, 0, 10, 0}
                            // gives 1 + 4 = 5.
                            int mask = (allTrainsInCity[j].lockedQuarters[l].blocked[0] == 10 ? 1 : 0) + (allTrainsInCity[j].lockedQuarters[l].blocked[1] == 10 ? 2 : 0) + (allTrainsInCity[j].lockedQuarters[l].blocked[2] == 10 ? 4 : 0) + (allTrainsInCity[j].lockedQuarters[l].blocked[3] == 10 ? 8 : 0);
                            trainStationlockedIndexesMask.Add(mask);
                        }
                        // Pads up to six slots, e.g. two locked quarters add four -1 entries.
                        for (int l = 6; l > length; l--) {
                            trainStationlockedIndexes.Add(-1);
                            trainStationlockedIndexesMask.Add(-1);
                        }
                    }
                }

                //letiate
                if (city.airport != null) {

                    airfieldPositions.Add(city.airport.transform.position.x);
                    airfieldPositions.Add(city.airport.transform.position.z);
                    airports.Add(city.airport);
                    airfieldRotations.Add((int)city.airport.transform.eulerAngles.y);
                    // Written as level + 1 + prelockedRunway; e.g. level 2 with prelockedRunway 1
                    // stores 4, and Load passes that number unchanged to
                    // AirPort.instantiateStation.
                    airfieldLevels.Add(city.airport.level+ 1 + city.airport.prelockedRunway);
                    airfieldCityIndexes.Add(i);
                    // Only the count is kept; the planes are written with the vehicle data and put
                    // back into these slots.
                    airfieldsWaitingLists.Add(city.airport.waitingList.Count);
                    // A null list writes eight -1 slots so airport k still starts at slot 8k.
                    if (city.airport.lockedQuarters == null) {
                        airfieldlockedIndexes.Add(-1);
                        airfieldlockedIndexes.Add(-1);
                        airfieldlockedIndexes.Add(-1);
                        airfieldlockedIndexes.Add(-1);
                        airfieldlockedIndexes.Add(-1);
                        airfieldlockedIndexes.Add(-1);
                        airfieldlockedIndexes.Add(-1);
                        airfieldlockedIndexes.Add(-1);
                    }
                    else {
                        int length = city.airport.lockedQuarters.Count;
                        for (int l = 0; l < length; l++) {
                            airfieldlockedIndexes.Add(getQuarterIndex(city.airport.lockedQuarters[l], city.airport.city.quarters));

                        }
                        // Pads up to eight slots, e.g. three locked quarters add five -1 entries.
                        for (int l = 8; l > length; l--) {
                            airfieldlockedIndexes.Add(-1);
                        }

                    }
                }

                //letiste vzducholodi
                if (city.airshipDepot != null) {

                    airDocksPositions.Add(city.airshipDepot.transform.position.x);
                    airDocksPositions.Add(city.airshipDepot.transform.position.z);
                    airdocks.Add(city.airshipDepot);
                    airDocksRotations.Add((int)city.airshipDepot.transform.eulerAngles.y);
                    airDocksCityIndexes.Add(i);
                    airDocksWaitingLists.Add(city.airshipDepot.waitingList.Count);
                    // Airship docks use two slots; a null list writes two -1 entries.
                    if (city.airshipDepot.lockedQuarters == null) {
                        airDocksLockedIndexes.Add(-1);
                        airDocksLockedIndexes.Add(-1);
                    }
                    else {
                        int length = city.airshipDepot.lockedQuarters.Count;
                        for (int l = 0; l < length; l++) {
                            airDocksLockedIndexes.Add(getQuarterIndex(city.airshipDepot.lockedQuarters[l], city.airshipDepot.city.quarters));

                        }
                        // Pads up to two slots.
                        for (int l = 2; l > length; l--) {
                            airDocksLockedIndexes.Add(-1);
                        }

                    }
                }

                //autaku

                List<BusStation> allBusStationCity = city.allBusStations;
                for (int k = 0; k < allBusStationCity.Count; k++) {
                    busStationPositions.Add(allBusStationCity[k].transform.position.x);
                    busStationPositions.Add(allBusStationCity[k].transform.position.z);
                    // Both queues are converted to positions in allBusesS; ToArray keeps the queue
                    // order.
                    incomingQueueS.Add(generateDataFromQueue(allBusStationCity[k].waitingListOfIncomingBuses.ToArray()));
                    waitingQueueS.Add(generateDataFromQueue(allBusStationCity[k].waitingList.ToArray()));
                    busStations.Add(allBusStationCity[k]);
                    busStationRotations.Add((int)allBusStationCity[k].transform.eulerAngles.y);
                    busStationLevels.Add(allBusStationCity[k].level);
                    busStationCityIndex.Add(i);
                    // The flag is true when the station's road hangs under another root object
                    // than the station.
                    busStationUseForreignRoad.Add(allBusStationCity[k].road.transform.root != allBusStationCity[k].transform.root);

                    // Only the first locked quarter is kept; no locked quarters gives -1.
                    if (allBusStationCity[k].lockedQuarters == null || allBusStationCity[k].lockedQuarters.Count == 0) {
                        busStationlockedIndexes.Add(-1);
                    }
                    else {
                        busStationlockedIndexes.Add(getQuarterIndex(allBusStationCity[k].lockedQuarters[0], allBusStationCity[k].city.quarters));
                    }
                }

                //nakladaky
                if (city.truckDepot) {

                    depots.Add(city.truckDepot);
                    // Non-null truck slots are collected in depot order, and that order becomes
                    // the truck ids.
                    for (int j = 0; j < city.truckDepot.trucks.Length; j++) {
                        if (city.truckDepot.trucks[j] != null) { trucksToSave.Add(city.truckDepot.trucks[j]); }
                    }

                    depotPositions.Add(city.truckDepot.transform.position.x);
                    depotPositions.Add(city.truckDepot.transform.position.z);
                    depotRotations.Add((int)city.truckDepot.transform.eulerAngles.y);
                    depotCityIndex.Add(i);
                    depotUseForreignRoad.Add(city.truckDepot.road.transform.root != city.truckDepot.transform);

                    if (city.truckDepot.lockedQuarters == null || city.truckDepot.lockedQuarters.Count == 0) {
                        depotlockedIndexes.Add(-1);
                    }
                    else {
                        depotlockedIndexes.Add(getQuarterIndex(city.truckDepot.lockedQuarters[0], city.truckDepot.city.quarters));
                    }

                   

                }

            }




            // Set here, before the depot queues below are encoded, because that encoding searches
            // allTrucksS.
            allTrucksS = trucksToSave.ToArray();



            // Queues are encoded in depots order, so queue i belongs to depots[i] on load.
            List<List<int>> waitingQueueDepots = new List<List<int>>();
            for (int i = 0; i < depots.Count; i++) {
                waitingQueueDepots.Add(generateDataFromQueue(depots[i].waitingList.ToArray()));
            }
            this.waitingQueueDepots = waitingQueueDepots.ToArray();

            this.trainStationPositions = trainStationPositions.ToArray();
            this.trainStationRotations = trainStationRotations.ToArray();
            this.trainStationLevels = trainStationLevels.ToArray();
            this.trainStationCityIndex = trainStationCityIndex.ToArray();
            this.trainStationlockedIndexes = trainStationlockedIndexes.ToArray();
            this.trainStationlockedIndexesMask = trainStationlockedIndexesMask.ToArray();

            this.airfieldlockedIndexes = airfieldlockedIndexes.ToArray();
            this.airfieldPositions = airfieldPositions.ToArray();
            this.airfieldRotations = airfieldRotations.ToArray();
            this.airfieldLevels = airfieldLevels.ToArray();
            this.airfieldCityIndexes = airfieldCityIndexes.ToArray();

            //queues
            this.waitingQueueS = waitingQueueS.ToArray();
            this.incomingQueueS = incomingQueueS.ToArray();

            this.busStationPositions = busStationPositions.ToArray();
            this.busStationRotations = busStationRotations.ToArray();
            this.busStationLevels = busStationLevels.ToArray();
            this.busStationCityIndex = busStationCityIndex.ToArray();
            this.busStationUseForreignRoad = busStationUseForreignRoad.ToArray();
            this.busStationlockedIndexes = busStationlockedIndexes.ToArray();
            this.depotlockedIndexes = depotlockedIndexes.ToArray();

            // ------ 2. POTOK GENERUJE


            List<float> railPositions = new List<float>();
            List<int> railRotations = new List<int>();
            List<int> railOnEnd1Index = new List<int>();
            List<int> railOnEnd2Index = new List<int>();
            List<railScript_Tycoon.diagonalType> railType = new List<railScript_Tycoon.diagonalType>();
            List<railJunctionDataStructures> railJunctionSaves = new List<railJunctionDataStructures>();

            //vozovky
            List<float> roadPositions = new List<float>();
            List<int> roadRotations = new List<int>();
            List<int> roadOnEnd1Index = new List<int>();
            List<int> roadOnEnd1RightIndex = new List<int>();
            List<int> roadOnEnd1LeftIndex = new List<int>();
            List<int> roadOnEnd2Index = new List<int>();
            List<int> roadOnEnd2RightIndex = new List<int>();
            List<int> roadOnEnd2LeftIndex = new List<int>();
            List<int> roadstationalIndex = new List<int>();
            List<int> roadDepotIndex = new List<int>();
            List<int> roadBodyIndex = new List<int>();
            List<int> roadEndAIndex = new List<int>();
            List<int> roadEndBIndex = new List<int>();

            // The order returned here defines every road index in the file.
            basicRoads = UnityEngine.Object.FindObjectsOfType<RoadScript>();
            for (int i = 0; i < basicRoads.Length; i++) {
                RoadScript aRoad = basicRoads[i];
                roadPositions.Add(aRoad.transform.position.x);
                roadPositions.Add(aRoad.transform.position.z);
                roadRotations.Add((int)aRoad.transform.eulerAngles.y);
                // Each neighbor is stored as its position in basicRoads, or -1 when the slot is
                // empty or the road is not in the array.
                roadOnEnd1Index.Add(indexOfRoad(aRoad.roadA1, basicRoads));
                roadOnEnd1LeftIndex.Add(indexOfRoad(aRoad.roadA2, basicRoads));
                roadOnEnd1RightIndex.Add(indexOfRoad(aRoad.roadA3, basicRoads));
                roadOnEnd2Index.Add(indexOfRoad(aRoad.roadB1, basicRoads));
                roadOnEnd2LeftIndex.Add(indexOfRoad(aRoad.roadB2, basicRoads));
                roadOnEnd2RightIndex.Add(indexOfRoad(aRoad.roadB3, basicRoads));
                // Uses the caches from the first pass; -1 when the road has no station or depot.
                roadstationalIndex.Add(indexOfBusStation(aRoad.station, busStations));
                roadDepotIndex.Add(indexOfDepot(aRoad.depot, depots));
                int bodyResult, endAResult, endBResult;
                aRoad.getSaveData(out bodyResult, out endAResult, out endBResult);
                roadBodyIndex.Add(bodyResult);
                roadEndAIndex.Add(endAResult);
                roadEndBIndex.Add(endBResult);
            }

            // This local array hides the static tunnels field, which is why the static list is
            // reached through SaveGame.tunnels.
            TunnelScript[] tunnels = UnityEngine.Object.FindObjectsOfType<TunnelScript>();

            for (int i = 0; i < tunnels.Length; i++) {
                // Tunnels without roads are left out completely, so the position array holds
                // exactly three floats per saved tunnel.
                if (tunnels[i].roads != null && tunnels[i].roads.Length > 0) {
                    TunnelScript tunnel = tunnels[i];
                    SaveGame.tunnels.Add(tunnel);
                    tunnelPositionsAndRotations.Add(tunnel.transform.position.x);
                    // The angle is written between x and z, and Load reads it back from the middle
                    // slot.
                    tunnelPositionsAndRotations.Add(tunnel.transform.eulerAngles.y);
                    tunnelPositionsAndRotations.Add(tunnel.transform.position.z);
                    tunnelRoadsIndexesLength.Add(tunnel.roads.Length);
                    for (int j = 0; j < tunnel.roads.Length; j++) {
                        // Road indices resolve against basicRoads, which was filled above.
                        tunnelRoadsIndexes.Add(indexOfRoad(tunnel.roads[j], basicRoads));
                    }
                }
            }

            this.tunnelPositionsAndRotations = tunnelPositionsAndRotations.ToArray();
            this.tunnelRoadsIndexes = tunnelRoadsIndexes.ToArray();
            this.tunnelRoadsIndexesLength = tunnelRoadsIndexesLength.ToArray();

            // The order returned here defines every rail index in the file, for rails, junctions
            // and trains.
            basicRails = UnityEngine.Object.FindObjectsOfType<railScript_Tycoon>();
            for (int i = 0; i < basicRails.Length; i++) {
                railScript_Tycoon aRail = basicRails[i];
                railPositions.Add(aRail.transform.position.x);
                railPositions.Add(aRail.transform.position.z);
                // Rail rotation is rounded to whole degrees, e.g. 89.9997 becomes 90; Load
                // compares station rail angles against this value exactly.
                railRotations.Add(Mathf.RoundToInt(aRail.transform.eulerAngles.y));
                railType.Add(aRail.stationRail ? railScript_Tycoon.diagonalType.station : aRail.usedType);
                railOnEnd1Index.Add(indexOfRail(aRail.FirstEnd, basicRails));
                railOnEnd2Index.Add(indexOfRail(aRail.SecondEnd, basicRails));

                // Junction data is built with the rail's own index and the full basicRails array,
                // so all its references use the same numbering as the rails.
                if (aRail.isJunction) {
                    railJunctionSaves.Add(new railJunctionDataStructures(i, aRail.junction, basicRails));
                }

            }

            this.railPositions = railPositions.ToArray();
            this.railRotations = railRotations.ToArray();
            this.railOnEnd1Index = railOnEnd1Index.ToArray();
            this.railOnEnd2Index = railOnEnd2Index.ToArray();
            this.railJunctionSaves = railJunctionSaves.ToArray();
            this.railType = railType.ToArray();

            this.roadPositions = roadPositions.ToArray();
            this.roadRotations = roadRotations.ToArray();
            this.roadOnEnd1Index = roadOnEnd1Index.ToArray();
            this.roadOnEnd1RightIndex = roadOnEnd1RightIndex.ToArray();
            this.roadOnEnd1LeftIndex = roadOnEnd1LeftIndex.ToArray();
            this.roadOnEnd2Index = roadOnEnd2Index.ToArray();
            this.roadOnEnd2RightIndex = roadOnEnd2RightIndex.ToArray();
            this.roadOnEnd2LeftIndex = roadOnEnd2LeftIndex.ToArray();
            this.roadstationalIndex = roadstationalIndex.ToArray();
            this.roadDepotIndex = roadDepotIndex.ToArray();
            this.roadBodyIndex = roadBodyIndex.ToArray();
            this.roadEndAIndex = roadEndAIndex.ToArray();
            this.roadEndBIndex = roadEndBIndex.ToArray();
            // The airport waiting-list counts are copied into their field here, after the second
            // pass.
            this.airfieldsWaitingLists = airfieldsWaitingLists.ToArray();

            this.depotPositions = depotPositions.ToArray();
            this.depotRotations = depotRotations.ToArray();
            this.depotCityIndex = depotCityIndex.ToArray();
            this.depotUseForreignRoad = depotUseForreignRoad.ToArray();

            this.airDocksPositions = airDocksPositions.ToArray();
            this.airDocksRotations = airDocksRotations.ToArray();
            this.airDocksCityIndexes = airDocksCityIndexes.ToArray();
            this.airDocksWaitingLists = airDocksWaitingLists.ToArray();
            this.airDocksLockedIndexes = airDocksLockedIndexes.ToArray();

        }


        /// <summary>
        /// Collects non-null buses from every BusStation in the scene, in scene order and then slot
        /// order. A bus's position in allBusesS is its id in queue data and in the saved bus array.
        /// </summary>
        void findAllBuses() {
            BusStation[] buses = UnityEngine.Object.FindObjectsOfType<BusStation>();
            allBusesS = new List<BusScript>();
            for (int i = 0; i < buses.Length; i++) {
                for (int j = 0; j < buses[i].buses.Length; j++) {
                    if (buses[i].buses[j] != null) {
                        allBusesS.Add(buses[i].buses[j]);
                    }
                }
            }
        }


        /// <summary>
        /// Turns a bus queue into positions in allBusesS, keeping queue order, e.g. queue [C, A]
        /// against allBusesS [A, B, C] gives [2, 0]. An empty queue gives null, which
        /// loadVehiclesData skips; a bus missing from allBusesS is left out.
        /// </summary>
        List<int> generateDataFromQueue(BusScript[] incomingBuses) {
            if (incomingBuses.Length == 0) {
                return null;
            }

            List<int> intValue = new List<int>();
            for (int i = 0; i < incomingBuses.Length; i++) {

                for (int j = 0; j < allBusesS.Count; j++) {
                    if (incomingBuses[i] == allBusesS[j]) {
                        intValue.Add(j);
                        break;
                    }
                }
            }
            return intValue;
        }

        /// <summary>
        /// Same encoding for trucks against allTrucksS, which must already be set.
        /// </summary>
        List<int> generateDataFromQueue(TruckScript[] incomingTrucks) {
            if (incomingTrucks.Length == 0) {
                return null;
            }


            List<int> intValue = new List<int>();
            for (int i = 0; i < incomingTrucks.Length; i++) {

                for (int j = 0; j < allTrucksS.Length; j++) {
                    if (incomingTrucks[i] == allTrucksS[j]) {
                        intValue.Add(j);
                        break;
                    }
                }
            }
            return intValue;
        }



        /// <summary>
        /// Position of the rail in the array by reference, or -1 for null or absent rails.
        /// </summary>
        int indexOfRail(railScript_Tycoon compare, railScript_Tycoon[] inList) {
            if (compare == null) { return -1; }
            for (int i = 0; i < inList.Length; i++) {
                if (inList[i] == compare) {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Position of the road in the array by reference, or -1 for null or absent roads.
        /// </summary>
        int indexOfRoad(RoadScript compare, RoadScript[] inList) {
            if (compare == null) { return -1; }
            for (int i = 0; i < inList.Length; i++) {
                if (inList[i] == compare) {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Position of the station in the list by reference, or -1 for null or absent stations.
        /// </summary>
        int indexOfBusStation(BusStation compare, List<BusStation> inList) {
            if (compare == null) { return -1; }
            for (int i = 0; i < inList.Count; i++) {
                if (inList[i] == compare) {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Position of the depot in the list by reference, or -1 for null or absent depots.
        /// </summary>
        int indexOfDepot(TruckDepot compare, List<TruckDepot> inList) {
            if (compare == null) { return -1; }
            for (int i = 0; i < inList.Count; i++) {
                if (inList[i] == compare) {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Returns the road of the first station whose road has exactly the same position and
        /// rotation as the given road, or null.
        /// </summary>
        RoadScript indexOfBusStationRoad(RoadScript compare, List<BusStation> inList) {
            if (compare == null) { return null; }
            for (int i = 0; i < inList.Count; i++) {
                if (inList[i].road.transform.position == compare.transform.position && inList[i].road.transform.rotation == compare.transform.rotation) {
                    return inList[i].road;
                }
            }
            return null;
        }
        /// <summary>
        /// Used on load to reuse the road that came with a newly built station: matches by exact
        /// position and euler angles. It returns null when the saved flag says the station used
        /// another object's road, so the caller builds a separate road. busStationUseForreignRoad
        /// is read by list position, which works because busStations is rebuilt in saved order.
        /// </summary>
        RoadScript indexOfBusStationRoad(Vector3 comparePos, Vector3 compareRot, List<BusStation> inList) {

            for (int i = 0; i < inList.Count; i++) {

                if (inList[i].road.transform.position == comparePos && inList[i].road.transform.eulerAngles == compareRot) {
                    if (busStationUseForreignRoad[i]) {
                        return null;
                    }
                    else
                        return inList[i].road;
                }
            }
            return null;
        }
        /// <summary>
        /// Depot version of the lookup above, using depotUseForreignRoad in depots order.
        /// </summary>
        RoadScript indexOfBusDepotRoad(Vector3 comparePos, Vector3 compareRot, List<TruckDepot> inList) {

            for (int i = 0; i < inList.Count; i++) {

                if (inList[i].road.transform.position == comparePos && inList[i].road.transform.eulerAngles == compareRot) {
                    if (depotUseForreignRoad[i]) {
                        return null;
                    }
                    else
                        return inList[i].road;
                }
            }
            return null;
        }

        /// <summary>
        /// Rebuilds structures in a fixed order: every kind of station, then rails (station rails
        /// come from the stations just built), rail links and junctions, then roads (reusing roads
        /// created with stations and depots), road links, and tunnels. Each list is appended in
        /// saved order so that stored indices keep pointing at the right objects. Cities and their
        /// quarters must already exist, since city and quarter indices are resolved here, and
        /// vehicle data must be loaded afterwards.
        /// </summary>
        public void Load() {

            stations = new List<StationScript>();
            rails = new List<railScript_Tycoon>();
            busStations = new List<BusStation>();
            airports = new List<AirPort>();
            roads = new List<RoadScript>();
            depots = new List<TruckDepot>();
            airdocks = new List<AirshipDockyard>();

            #region Spawn Stations
            // i steps over x,z pairs and index = i / 2 is the station number, e.g. i = 4 is
            // station 2, whose locked slots are 12 to 17.
            for (int i = 0; i < trainStationPositions.Length; i += 2) {
                int index = i / 2;
                List<TesterScript> lockedQuarters = new List<TesterScript>();
                int quarterIndex = index * 6;
                int ind = trainStationlockedIndexes[quarterIndex];
                int cityIndex = trainStationCityIndex[index];
                // A -1 slot is skipped; a real slot locks that quarter using the mask saved for
                // the same slot.
                if (ind > -1) {
                    TesterScript quarter = GameManager.instance.citiesRevealed[cityIndex].quarters[ind];
                    lockedQuarters.Add(quarter);
                    quarter.lockZoneFromSave(trainStationlockedIndexesMask[quarterIndex]);
                }
                ind = trainStationlockedIndexes[quarterIndex + 1];
                
                if (ind > -1) {
                    TesterScript quarter = GameManager.instance.citiesRevealed[cityIndex].quarters[ind];
                    lockedQuarters.Add(quarter);
                    quarter.lockZoneFromSave(trainStationlockedIndexesMask[quarterIndex + 1]);
                }
                ind = trainStationlockedIndexes[quarterIndex + 2];
                
                if (ind > -1) {
                    TesterScript quarter = GameManager.instance.citiesRevealed[cityIndex].quarters[ind];
                    lockedQuarters.Add(quarter);
                    quarter.lockZoneFromSave(trainStationlockedIndexesMask[quarterIndex + 2]);
                }
                ind = trainStationlockedIndexes[quarterIndex + 3];
                
                if (ind > -1) {
                    TesterScript quarter = GameManager.instance.citiesRevealed[cityIndex].quarters[ind];
                    lockedQuarters.Add(quarter);
                    quarter.lockZoneFromSave(trainStationlockedIndexesMask[quarterIndex + 3]);
                }
                ind = trainStationlockedIndexes[quarterIndex + 4];
                
                if (ind > -1) {
                    TesterScript quarter = GameManager.instance.citiesRevealed[cityIndex].quarters[ind];
                    lockedQuarters.Add(quarter);
                    quarter.lockZoneFromSave(trainStationlockedIndexesMask[quarterIndex + 4]);
                }
                ind = trainStationlockedIndexes[quarterIndex + 5];
               
                if (ind > -1) {
                    TesterScript quarter = GameManager.instance.citiesRevealed[cityIndex].quarters[ind];
                    lockedQuarters.Add(quarter);
                    quarter.lockZoneFromSave(trainStationlockedIndexesMask[quarterIndex + 5]);
                }

                // Stations are rebuilt on the ground with only a y rotation, in saved order, so
                // stations[index] is the saved station index.
                stations.Add(TrainStation.instantiateStation(new Vector3(trainStationPositions[i], 0, trainStationPositions[i + 1]), new Vector3(0, trainStationRotations[index], 0), trainStationLevels[index], cityIndex, lockedQuarters));
            }

            // Bus stations get at most one locked quarter, or null when the slot is -1.
            for (int i = 0; i < busStationPositions.Length; i += 2) {
                int index = i / 2;
                TesterScript quarter;
                int ind = busStationlockedIndexes[index];
                if (ind > -1) {
                    quarter = GameManager.instance.citiesRevealed[busStationCityIndex[index]].quarters[ind];
            }
            else { quarter = null; }
                busStations.Add(BusStation.instantiateStation(new Vector3(busStationPositions[i], 0, busStationPositions[i + 1]), new Vector3(0, busStationRotations[index], 0), busStationLevels[index], busStationCityIndex[index], quarter));
            }

            // Depots follow the same single-slot rule as bus stations.
            for (int i = 0; i < depotPositions.Length; i += 2) {
                int index = i / 2;
                TesterScript quarter;
                int ind = depotlockedIndexes[index];
                if (ind > -1) {
                    quarter = GameManager.instance.citiesRevealed[depotCityIndex[index]].quarters[ind];
            }
            else { quarter = null; }
                depots.Add(TruckDepot.instantiateStation(new Vector3(depotPositions[i], 0, depotPositions[i + 1]), new Vector3(0, depotRotations[index], 0), depotCityIndex[index], quarter));
            }

            // Airports have eight locked slots each, starting at index * 8.
            for (int i = 0; i < airfieldPositions.Length; i += 2) {
                int index = i / 2;
                int cityIndex = airfieldCityIndexes[index];
                List<TesterScript> lockedQuarters = new List<TesterScript>();
                int quarterIndex = index * 8;
                // The slots are read only when the array holds all eight for this airport;
                // otherwise the airport is built with no locked quarters.
                if (airfieldlockedIndexes.Length > quarterIndex + 7) {

                    int ind = airfieldlockedIndexes[quarterIndex];
                    if (ind > -1) {
                        TesterScript quarter = GameManager.instance.citiesRevealed[cityIndex].quarters[ind];
                        lockedQuarters.Add(quarter);
                    }

                    ind = airfieldlockedIndexes[quarterIndex + 1];
                    if (ind > -1) {
                        TesterScript quarter = GameManager.instance.citiesRevealed[cityIndex].quarters[ind];
                        lockedQuarters.Add(quarter);
                    }

                    ind = airfieldlockedIndexes[quarterIndex + 2];
                    if (ind > -1) {
                        TesterScript quarter = GameManager.instance.citiesRevealed[cityIndex].quarters[ind];
                        lockedQuarters.Add(quarter);
                    }

                    ind = airfieldlockedIndexes[quarterIndex + 3];
                    if (ind > -1) {
                        TesterScript quarter = GameManager.instance.citiesRevealed[cityIndex].quarters[ind];
                        lockedQuarters.Add(quarter);
                    }

                    ind = airfieldlockedIndexes[quarterIndex + 4];
                    if (ind > -1) {
                        TesterScript quarter = GameManager.instance.citiesRevealed[cityIndex].quarters[ind];
                        lockedQuarters.Add(quarter);
                    }

                    ind = airfieldlockedIndexes[quarterIndex + 5];
                    if (ind > -1) {
                        TesterScript quarter = GameManager.instance.citiesRevealed[cityIndex].quarters[ind];
                        lockedQuarters.Add(quarter);
                    }

                    ind = airfieldlockedIndexes[quarterIndex + 6];
                    if (ind > -1) {
                        TesterScript quarter = GameManager.instance.citiesRevealed[cityIndex].quarters[ind];
                        lockedQuarters.Add(quarter);
                    }

                    ind = airfieldlockedIndexes[quarterIndex + 7];
                    if (ind > -1) {
                        TesterScript quarter = GameManager.instance.citiesRevealed[cityIndex].quarters[ind];
                        lockedQuarters.Add(quarter);
                    }
                }
                
            
            // After building the airport, its waiting list is filled with the saved number of null
            // placeholders, which plane data later overwrites with the planes themselves.
            airports.Add(AirPort.instantiateStation(new Vector3(airfieldPositions[i], 0, airfieldPositions[i + 1]), new Vector3(0, airfieldRotations[index], 0), airfieldLevels[index], airfieldCityIndexes[index], lockedQuarters));
                for (int j = 0; j < airfieldsWaitingLists[index]; j++) {
                    airports[index].waitingList.Add(null);
                }
            }

            // Airship docks use two locked slots each, starting at index * 2.
            for (int i = 0; i < airDocksPositions.Length; i += 2) {
                int index = i / 2;
                int quarterIndex = index * 2;
                int cityIndex = airDocksCityIndexes[index];
                List<TesterScript> lockedQuarters = new List<TesterScript>();
                int ind = airDocksLockedIndexes[quarterIndex];
                if (ind > -1) {
                    TesterScript quarter = GameManager.instance.citiesRevealed[cityIndex].quarters[ind];
                    lockedQuarters.Add(quarter);
                }
                ind = airDocksLockedIndexes[quarterIndex + 1];
                if (ind > -1) {
                    TesterScript quarter = GameManager.instance.citiesRevealed[cityIndex].quarters[ind];
                    lockedQuarters.Add(quarter);
                }

                airdocks.Add(AirshipDockyard.instantiateStation(new Vector3(airDocksPositions[i], 0, airDocksPositions[i + 1]), new Vector3(0, airDocksRotations[index], 0), cityIndex, lockedQuarters));
               
                // Null placeholders of the saved waiting-list length, replaced later by airship
                // data.
                for (int j = 0; j < airDocksWaitingLists[index]; j++) {
                    airdocks[index].waitingList.Add(null);
                }

            }

            // Registers the rebuilt ports in the global port lists.
            AirPort.allPorts.AddRange(airports);
            AirshipDockyard.allPorts.AddRange(airdocks);
            #endregion

            for (int i = 0; i < railPositions.Length; i += 2) {
                int index = i / 2;
                Vector3 position = new Vector3(railPositions[i], 0, railPositions[i + 1]);
                Vector3 rotation = new Vector3(0, railRotations[index], 0);
                railScript_Tycoon.diagonalType inType = railType[index];
                // Station rails are not created here: they are looked up among the stations' rails
                // by exact position and euler angles and then get modifyRotation. Bridges and
                // ramps are created through BridgeScript, and every other type through
                // instantiateFromSave with its saved type.
                switch (inType) {
                    case railScript_Tycoon.diagonalType.station:
                        for (int j = 0; j < stations.Count; j++) {
                            if (stations[j].rail.transform.position == position && stations[j].rail.transform.eulerAngles == rotation) {
                                rails.Add(stations[j].rail);
                                stations[j].rail.modifyRotation();
                                break;
                            }
                        }
                        break;
                    case railScript_Tycoon.diagonalType.SteelBridge:
                        rails.Add(BridgeScript.instantiateSteelSave(position, rotation));
                        break;
                    case railScript_Tycoon.diagonalType.stoneBridge:
                        rails.Add(BridgeScript.instantiateStoneSave(position, rotation));
                        break;
                    case railScript_Tycoon.diagonalType.ramp:
                        rails.Add(BridgeScript.instantiateRampSave(position, rotation));
                        break;
                    default:
                        rails.Add(railScript_Tycoon.instantiateFromSave(position, rotation, inType));
                        break;
                }
            }

            // End links resolve against rails; -1 or an index past the end leaves that end unset.
            for (int i = 0; i < rails.Count; i++) {
                int index = railOnEnd1Index[i];
                if (index >= 0 && index < rails.Count) {
                    rails[i].FirstEnd = rails[index];
                }
                index = railOnEnd2Index[i];
                if (index >= 0 && index < rails.Count) {
                    rails[i].SecondEnd = rails[index];
                }
            }

            // Every junction component is created before any junction is rebuilt, because load
            // reads the junction component of other rails for links and connections.
            for (int i = 0; i < railJunctionSaves.Length; i++) {
                railJunctionSaves[i].addJunction(rails);        //add junctions
            }

            for (int i = 0; i < railJunctionSaves.Length; i++) {
                railJunctionSaves[i].load(rails);       //rebuild junctions
            }



            // Each branch below appends exactly one road, so roads[i] stays the counterpart of
            // saved road i, which the link step after this loop needs.
            for (int i = 0; i < roadPositions.Length; i += 2) {
                int index = i / 2;
                Vector3 position = new Vector3(roadPositions[i], 0, roadPositions[i + 1]);
                Vector3 rotation = new Vector3(0, roadRotations[index], 0);
                // A road owned by a bus station first tries the station's own road; failing that,
                // a road also owned by a depot tries the depot's road and gives it to the station;
                // otherwise a new road is built and given to every owner.
                if (roadstationalIndex[index] >= 0) {
                    RoadScript road = indexOfBusStationRoad(position, rotation, busStations);
                    // Unity's bool conversion of objects, so destroyed objects also count as
                    // missing.
                    if (road) {
                        roads.Add(road);
                        // A station road that a depot also uses is handed to that depot.
                        if (roadDepotIndex[index] >= 0) {
                            depots[roadDepotIndex[index]].replaceRoad(road);
                        }
                    }
                    else if (roadDepotIndex[index] >= 0) {
                        road = indexOfBusDepotRoad(position, rotation, depots);
                        if (road) {
                            roads.Add(road);
                            busStations[roadstationalIndex[index]].replaceRoad(road);
                        }
                        else {
                            road = RoadScript.instantiateRoad(position, rotation, roadBodyIndex[index]);
                            roads.Add(road);
                            busStations[roadstationalIndex[index]].replaceRoad(road);
                            depots[roadDepotIndex[index]].replaceRoad(road);
                        }

                    }
                    else {
                        road = RoadScript.instantiateRoad(position, rotation, roadBodyIndex[index]);
                        roads.Add(road);
                        busStations[roadstationalIndex[index]].replaceRoad(road);
                    }
                }
                else if (roadDepotIndex[index] >= 0) {
                    RoadScript road = indexOfBusDepotRoad(position, rotation, depots);

                    if (road) {
                        roads.Add(road);
                        if (roadstationalIndex[index] >= 0) {
                            busStations[roadstationalIndex[index]].replaceRoad(road);
                        }
                    }
                    else {
                        road = RoadScript.instantiateRoad(position, rotation, roadBodyIndex[index]);
                        roads.Add(road);
                        depots[roadDepotIndex[index]].replaceRoad(road);
                    }

                }
                else {
                    // A road without owner is simply built from its saved position, rotation and
                    // body value.
                    roads.Add(RoadScript.instantiateRoad(position, rotation, roadBodyIndex[index]));
                }
            }

            // Neighbors resolve into roads, so linking has to follow the creation of all roads; -1
            // leaves a neighbor unset. The saved end values are applied last for each road.
            for (int i = 0; i < roads.Count; i++) {
                if (roadOnEnd1Index[i] >= 0) {
                    roads[i].roadA1 = roads[roadOnEnd1Index[i]];
                }
                if (roadOnEnd1LeftIndex[i] >= 0) {
                    roads[i].roadA2 = roads[roadOnEnd1LeftIndex[i]];
                }
                if (roadOnEnd1RightIndex[i] >= 0) {
                    roads[i].roadA3 = roads[roadOnEnd1RightIndex[i]];
                }
                if (roadOnEnd2Index[i] >= 0) {
                    roads[i].roadB1 = roads[roadOnEnd2Index[i]];
                }

                if (roadOnEnd2LeftIndex[i] >= 0) {
                    roads[i].roadB2 = roads[roadOnEnd2LeftIndex[i]];
                }

                if (roadOnEnd2RightIndex[i] >= 0) {
                    roads[i].roadB3 = roads[roadOnEnd2RightIndex[i]];
                }
                roads[i].updateEndsFromLoad(roadEndAIndex[i], roadEndBIndex[i]);
            }

            // Running cursor into the flat tunnelRoadsIndexes; e.g. lengths [2, 3] make tunnel 0
            // read entries 0 and 1 and tunnel 1 read entries 2 to 4.
            int tunnelIndex = 0;

            for (int i = 0; i < tunnelPositionsAndRotations.Length; i += 3) {
                // Reads x from i, the angle from i + 1 and z from i + 2, matching the write order.
                TunnelScript tunnel = TunnelScript.InstantiateFromSave(new Vector3(tunnelPositionsAndRotations[i], 0, tunnelPositionsAndRotations[i + 2]), new Vector3(0, tunnelPositionsAndRotations[i + 1], 0));
                int tunnelCount = tunnelRoadsIndexesLength[i / 3];
                tunnel.roads = new RoadScript[tunnelCount];
                for (int j = 0; j < tunnelCount; j++) {
                    RoadScript road = roads[tunnelRoadsIndexes[tunnelIndex]];
                    tunnel.roads[j] = road;
                    // Links each road back to its tunnel as well as the tunnel to its roads.
                    road.attachedTunel = tunnel;
                    tunnelIndex++;
                }
            }
        }

        /// <summary>
        /// Restores bus and truck queues; must run after the vehicle section has loaded, because
        /// saved numbers are mapped through allBusesOutput and allTrucksOutput. Queue i belongs to
        /// busStations[i] or depots[i].
        /// </summary>
        public void loadVehiclesData() {
            //waiting queues
            for (int i = 0; i < waitingQueueS.Length; i++) {
                if (waitingQueueS[i] != null) {
                    for (int j = 0; j < waitingQueueS[i].Count; j++) {
                        BusScript bus = allBusesOutput[waitingQueueS[i][j]];
                        busStations[i].waitingList.Add(bus);
                        //remove parking lines
                        for (int k = 0; k < busStations[i].level; k++) {
                            if (busStations[i].linesOccupied[k] == bus) {
                                busStations[i].unlogBus(k);
                            }
                        }
                    }
                }
            }

            for (int i = 0; i < incomingQueueS.Length; i++) {
                if (incomingQueueS[i] != null) {
                    for (int j = 0; j < incomingQueueS[i].Count; j++) {
                        BusScript bus = allBusesOutput[incomingQueueS[i][j]];
                        // An incoming entry is restored only when the bus still targets this
                        // station; the bus is marked as waiting and gets a check time 20 seconds
                        // ahead.
                        if (bus.targetStation == busStations[i]) {
                            busStations[i].waitingListOfIncomingBuses.Enqueue(bus);
                            bus.inWaitingList = true;
                            bus.TimerToCheckStation = Time.time + 20;
                        }
                    }
                }
            }

            for (int i = 0; i < waitingQueueDepots.Length; i++) {
                if (waitingQueueDepots[i] != null) {
                    for (int j = 0; j < waitingQueueDepots[i].Count; j++) {
                        TruckScript truck = allTrucksOutput[waitingQueueDepots[i][j]];
                        depots[i].waitingList.Enqueue(truck);
                        // Trucks in a depot queue are hidden by deactivating their game objects.
                        truck.gameObject.SetActive(false);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Stores one rail junction as indices into basicRails. The constructor runs during save; on
    /// load, addJunction must run for every junction before load runs for any, and both resolve
    /// indices against the rebuilt rails list.
    /// </summary>
    [Serializable]
    public class railJunctionDataStructures {
        /// <summary>
        /// Position of the junction's own rail in the rail arrays.
        /// </summary>
        public int onRailIndex;
        /// <summary>
        /// The four switch rails, each as a rail index or -1.
        /// </summary>
        public int FE_1_index;
        public int FE_2_index;
        public int SE_1_index;
        public int SE_2_index;


        /// <summary>
        /// Parallel arrays, one entry per connection that had a connected junction: that junction's
        /// rail, the way-to-go rail, the end rail, the incoming train count and the length.
        /// </summary>
        public int[] connectionsJunctionsIndexes;
        public int[] connectionsJunctionsIndexesWayToGo;
        public int[] connectionsJunctionsIndexesWayToEnd;
        public int[] connectionsJunctionsIndexesBlockedWayToEnd;
        public int[] connectionsIncomings;
        public float[] connectionsJunctionDistances;

        //-16bit bool - chains

        public int chainInt;

        /// <summary>
        /// Parallel arrays for blocked connections, in the same shape as the normal ones.
        /// </summary>
        public int[] connectionsBlockedJunctionsIndexes;
        public int[] connectionsBlockedJunctionsIndexesWayToGo;
        public float[] connectionsJunctionBlockedDistances;
        public int[] connectionsBlockedIncomings;

        /// <summary>
        /// NonSerialized fields are not written by the BinaryFormatter and are null on every loaded
        /// object.
        /// </summary>
        [NonSerialized]
        public int[] connectionsJunctionIncommingTrains;
        [NonSerialized]
        public int[] connectionsBlockedJunctionIncommingTrains;

        [NonSerialized]
        public int[] pathsOverJunctionsIndexes;
        [NonSerialized]
        public int[] paths_ToJunction;
        [NonSerialized]
        public List<int>[] paths_PathList;
        [NonSerialized]
        public float[] paths_distance;

        [NonSerialized]
        public int[] pathClusters_ToJunction;
        [NonSerialized]
        public float[] pathClusters_distance;
        [NonSerialized]
        public List<int>[] pathClusters_pathWay;

        /// <summary>
        /// Rail index of the linked junction, or -1 when there is none.
        /// </summary>
        public int referenceJunctionIndex;

        /// <summary>
        /// network holds rail indices of junctions in the network list and connectedStations holds
        /// rail indices of connected stations; both stay null when the junction had no network
        /// list.
        /// </summary>
        public int[] network;
        public int[] connectedStations;


        /// <summary>
        /// Built during save with firstIndex being the junction rail's position in allrails; every
        /// reference is stored as a position in allrails.
        /// </summary>
        public railJunctionDataStructures(int firstIndex, RailJunction fromThisJunction, railScript_Tycoon[] allrails) {
            onRailIndex = firstIndex;

            FE_1_index = indexOfRail(fromThisJunction.FE_vyhybka1, allrails);
            FE_2_index = indexOfRail(fromThisJunction.FE_vyhybka2, allrails);
            SE_1_index = indexOfRail(fromThisJunction.SE_vyhybka1, allrails);
            SE_2_index = indexOfRail(fromThisJunction.SE_vyhybka2, allrails);
            referenceJunctionIndex = fromThisJunction.linkedJunction == null ? -1 : indexOfRail(fromThisJunction.linkedJunction.thisRail, allrails);
            // Packs six flags into bits 1 to 32, e.g. chain_FE and chain_SE set gives 1 + 8 = 9.
            chainInt = (fromThisJunction.chain_FE ? 1 : 0) +
                (fromThisJunction.chain_FE_1 ? 2 : 0) +
                (fromThisJunction.chain_FE_2 ? 4 : 0) +
                (fromThisJunction.chain_SE ? 8 : 0) +
                (fromThisJunction.chain_SE_1 ? 16 : 0) +
                (fromThisJunction.chain_SE_2 ? 32 : 0);

            List<int> connectionsJunctionsIndexes = new List<int>();
            List<int> conectionsJunctionsIndexesWayToGo = new List<int>();
            List<int> conectionsJunctionsIndexesWayToEnd = new List<int>();
            List<int> conectionsJunctionsIndexesBlockedToEnd = new List<int>();
            List<int> connectionsIncomings = new List<int>();
            List<int> connectionsBlockedIncomings = new List<int>();
            List<int> conectionsBlockedJunctionsIndexes = new List<int>();
            List<int> conectionsBlockedJunctionsIndexesWayToGo = new List<int>();
            List<float> connectionsJunctionDistances = new List<float>();
            List<float> connectionsJunctionDistancesBlocked = new List<float>();

            for (int i = 0; i < fromThisJunction.connections.Count; i++) {

                // A connection without a connected junction is first passed to
                // RailStar.fixJunction; if it is still null it is left out, so the saved arrays
                // can be shorter than the live connections list.
                if (fromThisJunction.connections[i].connectedJunction == null) {
                    RailStar.fixJunction(fromThisJunction.connections[i], fromThisJunction);
                }

                if (fromThisJunction.connections[i].connectedJunction != null) {
                    connectionsJunctionsIndexes.Add(indexOfRail(fromThisJunction.connections[i].connectedJunction.thisRail, allrails));
                    conectionsJunctionsIndexesWayToGo.Add(indexOfRail(fromThisJunction.connections[i].wayToGo, allrails));
                    conectionsJunctionsIndexesWayToEnd.Add(indexOfRail(fromThisJunction.connections[i].endRail, allrails));
                    connectionsJunctionDistances.Add(fromThisJunction.connections[i].length);
                    connectionsIncomings.Add(fromThisJunction.connections[i].incomingTrains);
                }
            }

            // Blocked connections follow the same rule as normal ones.
            for (int i = 0; i < fromThisJunction.connectionsBlocked.Count; i++) {

                if (fromThisJunction.connectionsBlocked[i].connectedJunction == null) {
                    RailStar.fixJunction(fromThisJunction.connectionsBlocked[i], fromThisJunction);
                }

                if (fromThisJunction.connectionsBlocked[i].connectedJunction != null) {
                    conectionsBlockedJunctionsIndexes.Add(indexOfRail(fromThisJunction.connectionsBlocked[i].connectedJunction.thisRail, allrails));
                    conectionsJunctionsIndexesBlockedToEnd.Add(indexOfRail(fromThisJunction.connectionsBlocked[i].endRail, allrails));
                    connectionsJunctionDistancesBlocked.Add(fromThisJunction.connectionsBlocked[i].length);
                    conectionsBlockedJunctionsIndexesWayToGo.Add(indexOfRail(fromThisJunction.connectionsBlocked[i].wayToGo, allrails));
                    connectionsBlockedIncomings.Add(fromThisJunction.connectionsBlocked[i].incomingTrains);
                }

            }

            this.connectionsIncomings = connectionsIncomings.ToArray();
            this.connectionsBlockedIncomings = connectionsBlockedIncomings.ToArray();
            this.connectionsJunctionsIndexes = connectionsJunctionsIndexes.ToArray();
            this.connectionsJunctionsIndexesWayToGo = conectionsJunctionsIndexesWayToGo.ToArray();
            this.connectionsJunctionsIndexesWayToEnd = conectionsJunctionsIndexesWayToEnd.ToArray();
            this.connectionsJunctionDistances = connectionsJunctionDistances.ToArray();
            this.connectionsJunctionBlockedDistances = connectionsJunctionDistancesBlocked.ToArray();
            this.connectionsJunctionsIndexesBlockedWayToEnd = conectionsJunctionsIndexesBlockedToEnd.ToArray();
            this.connectionsBlockedJunctionsIndexes = conectionsBlockedJunctionsIndexes.ToArray();
            this.connectionsBlockedJunctionsIndexesWayToGo = conectionsBlockedJunctionsIndexesWayToGo.ToArray();

            // Without a network list, network and connectedStations stay null and load does not
            // touch the junction's network lists.
            if (fromThisJunction.networkList != null) {
                List<int> network = new List<int>(fromThisJunction.networkList.Count);
                List<int> connectedStations = new List<int>(fromThisJunction.networkList.Count);

                for (int i = 0; i < fromThisJunction.networkList.Count; i++) {
                    // Null entries are removed from the live networkList while saving; i-- makes
                    // the loop look at the element that moved into slot i.
                    if (fromThisJunction.networkList[i] == null) {
                        Debug.Log(fromThisJunction.transform.position);
                        fromThisJunction.networkList.RemoveAt(i);
                        i--;
                    }
                    else {
                        network.Add(indexOfRail(fromThisJunction.networkList[i].thisRail, allrails));
                    }

                   
                }
                for (int i = 0; i < fromThisJunction.ConnectedStations.Count; i++) {
                    // Stations are stored through their rail's index; load gets the station back
                    // from that rail's StopStation.
                    connectedStations.Add(indexOfRail(fromThisJunction.ConnectedStations[i].rail, allrails));
                }

                this.network = network.ToArray();
                this.connectedStations = connectedStations.ToArray();
            }
        }



        /// <summary>
        /// Gets the junction component on the saved rail, or adds one and links it both ways with
        /// the rail, then assigns the switch rails that were saved (-1 leaves a switch as it is).
        /// The rails are taken from SaveGame.rails, which is the same list Load passes in.
        /// </summary>
        public void addJunction(List<railScript_Tycoon> railsAll) {

            RailJunction rjunct = railsAll[onRailIndex].gameObject.GetComponent<RailJunction>();
            if (rjunct == null) {
                rjunct = railsAll[onRailIndex].gameObject.AddComponent<RailJunction>();
                rjunct.thisRail = railsAll[onRailIndex];
                rjunct.thisRail.isJunction = true;
                rjunct.thisRail.junction = rjunct;
            }

            if (FE_1_index >= 0) {
                rjunct.FE_vyhybka1 = SaveGame.rails[FE_1_index];
            }

            if (FE_2_index >= 0) {
                rjunct.FE_vyhybka2 = SaveGame.rails[FE_2_index];
            }

            if (SE_1_index >= 0) {
                rjunct.SE_vyhybka1 = SaveGame.rails[SE_1_index];
            }

            if (SE_2_index >= 0) {
                rjunct.SE_vyhybka2 = SaveGame.rails[SE_2_index];
            }

        }

        /// <summary>
        /// Scratch variable for the rail walks in load; it holds the rail the walk came from.
        /// </summary>
        static railScript_Tycoon superCachedRail;
        /// <summary>
        /// Rebuilds the junction's links from saved indices. It needs addJunction to have run for
        /// every junction, since it reads the junction component of other rails.
        /// </summary>
        public void load(List<railScript_Tycoon> railsAll) {

            RailJunction rjunct = railsAll[onRailIndex].junction;

            if (referenceJunctionIndex >= 0) {
                rjunct.linkedJunction = railsAll[referenceJunctionIndex].junction;
            }
            //normal
            for (int i = 0; i < connectionsJunctionsIndexes.Length; i++) {

                // A negative connected index means the connection is skipped.
                if (connectionsJunctionsIndexes[i] >= 0) {

                    // When the way-to-go rail is missing, the walk starts at the saved end rail
                    // and follows the rail chain until it reaches this junction's rail. The
                    // segment gets the same argument layout as the direct case, with the missing
                    // rail replaced by the rail where the walk stopped.
                    if (connectionsJunctionsIndexesWayToGo[i] == -1) {

                        int endIndex = connectionsJunctionsIndexesWayToEnd[i];

                        if (endIndex != -1) {

                            railScript_Tycoon cache = railsAll[connectionsJunctionsIndexes[i]], cache2 = cache;
                            railScript_Tycoon endRail = railsAll[endIndex], wayToGo = endRail;

                            // The walk ends either by reaching this junction's rail, which adds
                            // the segment, or at a rail with no further neighbor, which adds
                            // nothing.
                            while (true) {
                                if (endRail == rjunct.thisRail) {
                                    rjunct.connections.Add(new RailJunction.pathSegment(connectionsJunctionDistances[i], cache.junction, endRail, wayToGo, rjunct, connectionsIncomings[i]));
                                    break;
                                }

                                //iterating
                                superCachedRail = cache2;
                                cache2 = endRail;
                                // Each step moves to whichever end of the current rail is not the
                                // rail just left; e.g. moving from R1 onto R2 with R2.FirstEnd ==
                                // R1 continues to R2.SecondEnd.
                                if (superCachedRail == endRail.FirstEnd) {
                                    endRail = endRail.SecondEnd;
                                }
                                else {
                                    endRail = endRail.FirstEnd;
                                }

                                if (endRail == null) { break; }

                            }
                        }
                        else {
                            Debug.LogError("Cannot reconstruct");
                        }
                    }
                    else if (connectionsJunctionsIndexesWayToEnd[i] == -1) {
                        // When the end rail is missing, the walk starts at the saved way-to-go
                        // rail, coming from this junction's rail, and stops at the connected
                        // junction's rail, which then fills the end slot.
                        int wayToGo = connectionsJunctionsIndexesWayToGo[i];

                        if (wayToGo != -1) {
                            railScript_Tycoon cache = railsAll[connectionsJunctionsIndexes[i]], cache2 = rjunct.thisRail;
                            railScript_Tycoon wayToGoRail = railsAll[wayToGo], endRail = wayToGoRail;

                            while (true) {

                                if (wayToGoRail == cache) {
                                    rjunct.connections.Add(new RailJunction.pathSegment(connectionsJunctionDistances[i], cache.junction, endRail, wayToGoRail, rjunct, connectionsIncomings[i]));
                                    break;
                                }

                                //iterating
                                superCachedRail = cache2;
                                cache2 = wayToGoRail;
                                if (superCachedRail == wayToGoRail.FirstEnd) {
                                    wayToGoRail = wayToGoRail.SecondEnd;
                                }
                                else {
                                    wayToGoRail = wayToGoRail.FirstEnd;
                                }

                                if (wayToGoRail == null) { break; }


                            }
                        }
                        else {
                            Debug.LogError("Cannot reconstruct");
                        }
                    }
                    else {
                        // With every index present, the segment is built directly.
                        rjunct.connections.Add(new RailJunction.pathSegment(connectionsJunctionDistances[i], railsAll[connectionsJunctionsIndexes[i]].junction, railsAll[connectionsJunctionsIndexesWayToGo[i]], railsAll[connectionsJunctionsIndexesWayToEnd[i]], rjunct, connectionsIncomings[i]));
                    }

                }
            }

            //blocked
            for (int i = 0; i < connectionsBlockedJunctionsIndexes.Length; i++) {

                // Blocked connections are always built directly from their saved indices.
                rjunct.connectionsBlocked.Add(new RailJunction.pathSegment(connectionsJunctionBlockedDistances[i], railsAll[connectionsBlockedJunctionsIndexes[i]].junction, railsAll[connectionsBlockedJunctionsIndexesWayToGo[i]], railsAll[connectionsJunctionsIndexesBlockedWayToEnd[i]], rjunct, connectionsBlockedIncomings[i]));

            }

            // Blocks are rechecked only when at least one blocked connection was restored.
            if (connectionsBlockedJunctionsIndexes.Length > 0) {
                rjunct.checkBlocksAfterLoad();
            }

            //network and cities
            if (network != null) {
                // The lists are replaced rather than appended; negative indices are skipped, and
                // connected cities are derived from the stations' cities without duplicates.
                rjunct.networkList = new List<RailJunction>();
                rjunct.ConnectedStations = new List<TrainStation>();
                rjunct.ConnectedCities = new List<CityScript>();
                for (int i = 0; i < network.Length; i++) {
                    if (network[i] >= 0) {
                        rjunct.networkList.Add(SaveGame.rails[network[i]].junction);
                    }
                }
                for (int i = 0; i < connectedStations.Length; i++) {
                    if (connectedStations[i] >= 0) {
                        rjunct.ConnectedStations.Add(SaveGame.rails[connectedStations[i]].StopStation);
                    }
                }

                for (int i = 0; i < rjunct.ConnectedStations.Count; i++) {
                    if (!rjunct.ConnectedCities.Contains(rjunct.ConnectedStations[i].city)) {
                        rjunct.ConnectedCities.Add(rjunct.ConnectedStations[i].city);
                    }
                }
            }

            // Unpacks the six bits written by the constructor, e.g. 9 sets chain_FE and chain_SE
            // only.
            rjunct.chain_FE = (chainInt & 1) == 1;
            rjunct.chain_FE_1 = (chainInt & 2) == 2;
            rjunct.chain_FE_2 = (chainInt & 4) == 4;
            rjunct.chain_SE = (chainInt & 8) == 8;
            rjunct.chain_SE_1 = (chainInt & 16) == 16;
            rjunct.chain_SE_2 = (chainInt & 32) == 32;

            //switches
            if (!rjunct.isStation) {
                rjunct.createSwitches(rjunct.thisRail.isDiagonal);
            }
            else {
                rjunct.attachedSwitch.createSemafors(true);
            }
            
            rjunct.attachedSwitch.updateSaveData();
            rjunct.fixMissingStationAAfterLoad();
        }

        /// <summary>
        /// Position of the rail by reference, or -1 for null or absent rails.
        /// </summary>
        int indexOfRail(railScript_Tycoon compare, railScript_Tycoon[] inList) {
            if (compare == null) { return -1; }
            for (int i = 0; i < inList.Length; i++) {
                if (inList[i] == compare) {
                    return i;
                }
            }
            return -1;
        }
    }

    /// <summary>
    /// Every vehicle kind, stored by index into the structure caches. save must follow the
    /// structural save; Load must follow the structural Load and come before loadVehiclesData.
    /// </summary>
    [Serializable]
    public class saveDataVehicles {

        #region trains
        public TrainsData[] allTrains;
        #endregion

        #region vehicles
        public AirplaneData[] allPlanes;

        public BusesData[] allBuses;
        public TruckData[] allTrucks;
        public NPCDATA[] AllNPCCars;

        public AirShipData[] airships;
        #endregion

        /// <summary>
        /// Converts trains, planes, buses, trucks, NPC cars and airships into data objects, reading
        /// the static caches filled earlier in the same save.
        /// </summary>
        public void save() {
            #region trains

            allTrains = new TrainsData[SaveGame.allTrainsS.Length];
            for (int i = 0; i < SaveGame.allTrainsS.Length; i++) {
                allTrains[i] = new TrainsData(SaveGame.allTrainsS[i]);
            }

            // Stores the train in front as its position in allTrainsS, or -1; e.g. if train 0
            // follows train 3, allTrains[0].hasTrainInfront is 3.
            for (int i = 0; i < allTrains.Length; i++) {
                if (SaveGame.allTrainsS[i].trainInfront) {
                    for (int j = 0; j < SaveGame.allTrainsS.Length; j++) {
                        if (SaveGame.allTrainsS[i].trainInfront == SaveGame.allTrainsS[j]) {
                            allTrains[i].hasTrainInfront = j;
                            break;
                        }
                    }
                }
                else {
                    allTrains[i].hasTrainInfront = -1;
                }
            }

            #endregion

            // Planes are gathered from the non-null slots of each saved airport, so a plane
            // outside those slots is not saved.
            List<AirPlane> planes = new List<AirPlane>();
            for (int i = 0; i < SaveGame.airports.Count; i++) {
                for (int j = 0; j < SaveGame.airports[i].planes.Length; j++) {
                    if (SaveGame.airports[i].planes[j] != null) {
                        planes.Add(SaveGame.airports[i].planes[j]);
                    }
                }
            }

            allPlanes = new AirplaneData[planes.Count];
            for (int i = 0; i < planes.Count; i++) {
                allPlanes[i] = new AirplaneData(planes[i]);
            }

            // Entry i is bus i of allBusesS, which is the numbering the queue data uses.
            allBuses = new BusesData[SaveGame.allBusesS.Count];
            for (int i = 0; i < SaveGame.allBusesS.Count; i++) {
                allBuses[i] = new BusesData(SaveGame.allBusesS[i]);
            }

            // Entry i is truck i of allTrucksS, matching the depot queue numbering.
            allTrucks = new TruckData[SaveGame.allTrucksS.Length];
            for (int i = 0; i < SaveGame.allTrucksS.Length; i++) {
                allTrucks[i] = new TruckData(SaveGame.allTrucksS[i]);
            }

            // NPC cars are taken from everything in the scene, not from the caches.
            npcCar[] NPCCars = UnityEngine.Object.FindObjectsOfType<npcCar>();
            AllNPCCars = new NPCDATA[NPCCars.Length];
            for (int i = 0; i < NPCCars.Length; i++) {
                AllNPCCars[i] = new NPCDATA(NPCCars[i]);
            }


            //airships

           List<airship> airSh = new List<airship>();
            // Airships are gathered from the non-null vessel slots of each saved dock.
            for (int i = 0; i < SaveGame.airdocks.Count; i++) {
                for (int j = 0; j < SaveGame.airdocks[i].vessels.Length; j++) {
                    if (SaveGame.airdocks[i].vessels[j] != null) {
                        airSh.Add(SaveGame.airdocks[i].vessels[j]);
                    }
                }
            }

            airships = new AirShipData[airSh.Count];
            for (int i = 0; i < airSh.Count; i++) {
                airships[i] = new AirShipData(airSh[i]);
            }
        }

        /// <summary>
        /// Trains come first because the link step at the end reads each entry's thisTrain. The bus
        /// and truck output lists are created before their loads, which append to them in saved
        /// order.
        /// </summary>
        public void Load() {

            #region trains

            for (int i = 0; i < allTrains.Length; i++) {
                allTrains[i].load();
            }

            #endregion

            #region vehicles

            for (int i = 0; i < allPlanes.Length; i++) {
                allPlanes[i].Load();
            }

            // Only the capacity is set; each BusesData.Load appends its bus.
            SaveGame.allBusesOutput = new List<BusScript>(allBuses.Length);
            for (int i = 0; i < allBuses.Length; i++) {
                allBuses[i].Load();
            }

            SaveGame.allTrucksOutput = new List<TruckScript>(allTrucks.Length);
            for (int i = 0; i < allTrucks.Length; i++) {
                allTrucks[i].Load();
            }

            for (int i = 0; i < AllNPCCars.Length; i++) {
                AllNPCCars[i].Load();
            }


            for (int i = 0; i < airships.Length; i++) {
                airships[i].Load();
            }

            // Links run after all trains exist. A saved link is restored only when the train is
            // off a station rail or past evaluation time 0.805 on it; every train then gets
            // FixRestartTrain.
            for (int i = 0; i < allTrains.Length; i++) {
                if (allTrains[i].hasTrainInfront != -1) {
                    if (!allTrains[i].thisTrain.onThisRail.stationRail || allTrains[i].thisTrain.evaluationTime > 0.805f) {
                        allTrains[i].thisTrain.trainInfront = allTrains[allTrains[i].hasTrainInfront].thisTrain;
                    }
                }

                allTrains[i].FixRestartTrain();
            }

            #endregion
        }
    }

    #region TrainsData
    /// <summary>
    /// One train: state copied from TrainScript during save, and references stored as indices into
    /// basicRails and stations. load rebuilds the train; FixRestartTrain runs after all trains are
    /// linked.
    /// </summary>
    [Serializable]
    public class TrainsData {
        public int level;
        public int
            passangersUnsorted;
        public int[] passangersSorted;
        public float accumulatedCosts;
        /// <summary>
        /// The rail fields hold indices into basicRails, which load resolves against rails; -1
        /// means no rail.
        /// </summary>
        public int OnThisRailIndex;
        public int dirRailIndex;
        public int railBehindIndex;

        public int railPreBehindIndex;
        /// <summary>
        /// One entry per wagon after the first, true for passenger wagons.
        /// </summary>
        public bool[] allVagonsArePassangers;
        /// <summary>
        /// One encoded value per wagon, the first included; the encoding is shown in the
        /// constructor.
        /// </summary>
        public float[] allVagonsRoation;
        public int[] materialsCarried;
        /// <summary>
        /// The station fields hold indices into stations, -1 when unset.
        /// </summary>
        public int referenceStationIndex;
        public int targetStationIndex;
        public int fromStationIndex;
        public int lastPassedStationIndex;
        public int StationCacheIndex;
        public int StationCache2Index;

        /// <summary>
        /// indexInArray of each city on the train's route; load resolves them against
        /// GameManager.instance.cities.
        /// </summary>
        public int[] citiesOnRouteIndexes;

        //Unconfigured - runtime data

        [NonSerialized]
        public TrainScript thisTrain;



        public int nextjunctionIndex;

        public float positionX;
        public float positionZ;
        public float rotationY;
        public float evaluationTime;
        public TrainScript.type animationType;

        public float originalRotationX;
        public float originalRotationY;
        public int junctionIndex;

        public float originalPositionX;
        public float originalPositionZ;


        public float targetPositionX;
        public float targetPositionZ;

        public float differentialX;
        public float differentialZ;
        public bool inversed;
        public float typeMultiplier;
        public bool running;
        public bool waitsInStation;
        public float timerToUnload;
        public bool crash;


        /// <summary>
        /// Bit mask of rails whose hasTrain points at this train: 1 current rail, 2 previous, 4 the
        /// one before, 8 dirRail.
        /// </summary>
        public int hasTrainBehind;
        public float targetStopTime;
        public bool circle;
        public bool waitsForStart;
        public bool stopInNextStation;

        public float trainSpeed;

        public bool breaking;
        public bool speedingUp;
        public int stationRailNumber;
        public int materialsUnsorted;
        public int currentResourceFreeVagoons;
        /// <summary>
        /// -1 when the train holds no station line; otherwise a line of the from station, or 4 plus
        /// a line of the target station.
        /// </summary>
        public int blocksLineInsStation;
        public float slowBreak;
        /// <summary>
        /// Flat pairs of city index and passenger count.
        /// </summary>
        public int[] higherLevelIndirectPassengers;

        /// <summary>
        /// Set by load when the train was put into its station stop, so FixRestartTrain leaves it
        /// alone.
        /// </summary>
        private bool onceCalled;
        public bool smokeIsOff;
        public float targetBreakSpeed;
        public int hasTrainInfront;

        /// <summary>
        /// Copies the train state, turning rail and station references into indices and live timers
        /// into remaining time. Relies on basicRails and stations already filled by the structural
        /// save.
        /// </summary>
        public TrainsData(TrainScript train) {
            level = train.level;
            slowBreak = train.slowBreak;
            passangersUnsorted = train.passangersUnsorted;
            currentResourceFreeVagoons = train.currentResourceFreeVagoons;
            passangersSorted = train.passangersSorted;
            accumulatedCosts = train.costAccomodating;
            OnThisRailIndex = indexOfRail(train.onThisRail);
            dirRailIndex = indexOfRail(train.dirRail);
            railBehindIndex = indexOfRail(train.previousRail);
            railPreBehindIndex = indexOfRail(train.prepreviousRail);
            targetBreakSpeed = train.targetBreakSpeed;

            // e.g. a train owning its current and previous rails and dirRail stores 1 + 2 + 8 =
            // 11.
            hasTrainBehind = 0;
            if (train.onThisRail && train.onThisRail.hasTrain == train) {
                hasTrainBehind += 1;
            }
            if (train.previousRail && train.previousRail.hasTrain == train) {
                hasTrainBehind += 2;
            }
            if (train.prepreviousRail && train.prepreviousRail.hasTrain == train) {
                hasTrainBehind += 4;
            }
            if (train.dirRail && train.dirRail.hasTrain == train) {
                hasTrainBehind += 8;
            }

            // Stored as pairs, e.g. one entry of city index 3 with 12 passengers becomes [3, 12].
            if (train.indirectPassengersHigherLevels.Count == 0) {
                higherLevelIndirectPassengers = new int[0];
            }
            else {
                int length = train.indirectPassengersHigherLevels.Count * 2;
                higherLevelIndirectPassengers = new int[length];
                int j = 0;
                for (int i = 0; i < length; i += 2) {
                    higherLevelIndirectPassengers[i] = train.indirectPassengersHigherLevels[j].Key.indexInArray;
                    higherLevelIndirectPassengers[i + 1] = train.indirectPassengersHigherLevels[j].Value;
                    j++;
                }
            }

            List<bool> allPassanger = new List<bool>();
            List<float> allRotationsCore = new List<float>();

            //hack - convert rotation to positive


            //VP1
            float Yptr = train.vagons[0].OriginalRotation.y;

            // A single 360 wrap brings the y angle into 0 to 360 when it starts between -360 and
            // 720, e.g. -90 becomes 270.
            if (Yptr < 0) {
                Yptr += 360;
            }
            else if (Yptr >= 360) {
                Yptr -= 360;
            }
            // Adding 1 keeps the value above zero, so the sign applied below survives even for a 0
            // angle.
            Yptr += 1;
            float Xptr = train.vagons[0].OriginalRotation.x;

            if (Xptr < 0) {
                Xptr += 360;
            }
            else if (Xptr >= 360) {
                Xptr -= 360;
            }
            

            // Each wagon value is sign * (y + 1 + x * 1000), with the sign taken from the wagon's
            // Differential.x; e.g. y -90, x 0 and negative Differential.x give -271.
            allRotationsCore.Add((train.vagons[0].Differential.x < 0 ? -1 : 1) * (Yptr + Xptr * 1000.0f));

            // Passenger flags start at wagon 1, so allVagonsArePassangers has one entry fewer than
            // allVagonsRoation.
            for (int i = 1; i < train.vagons.Count; i++) {
                allPassanger.Add(train.vagons[i].type == GameManager.Resource.passanger);
                //hack - convert rotation to positive
                Yptr = train.vagons[i].OriginalRotation.y;

                if (Yptr < 0) {
                    Yptr += 360;
                }
                else if (Yptr >= 360) {
                    Yptr -= 360;
                }
                Yptr += 1;
                Xptr = train.vagons[i].OriginalRotation.x;

                if (Xptr < 0) {
                    Xptr += 360;
                }
                else if (Xptr >= 360) {
                    Xptr -= 360;
                }
              
                allRotationsCore.Add((train.vagons[i].Differential.x < 0 ? -1 : 1) * (Yptr + Xptr * 1000.0f));
            }

            allVagonsRoation = allRotationsCore.ToArray();
            allVagonsArePassangers = allPassanger.ToArray();
            materialsCarried = train.materialsSorted;
            referenceStationIndex = indexOfStation(train.referenceStation);
            targetStationIndex = indexOfStation(train.targetStation);
            StationCacheIndex = indexOfStation(train.stationRailCache);
            StationCache2Index = indexOfStation(train.stationRailCache2);
            fromStationIndex = indexOfStation(train.fromStation);
            // Position and rotation come from the root transform of the train.
            positionX = train.transform.root.position.x;
            positionZ = train.transform.root.position.z;
            rotationY = train.transform.root.eulerAngles.y;
            evaluationTime = (float)train.evaluationTime;
            animationType = train.typ;

            originalRotationX = train.OriginalRotation.x;
            originalRotationY = train.OriginalRotation.y;

            originalPositionX = train.CorrectPosition.x;
            originalPositionZ = train.CorrectPosition.z;

            targetPositionX = train.TargetPosition.x;
            targetPositionZ = train.TargetPosition.z;

            differentialX = train.Differential.x;
            differentialZ = train.Differential.z;
            materialsUnsorted = train.materialsUnsorted;
            inversed = train.inversed;
            circle = train.circle;
            typeMultiplier = train.typeMultiplier;
            running = train.running;
            waitsInStation = train.waitsInStation;
            waitsForStart = train.waitForStart;
            // Stored as remaining time, at least 0, e.g. waitsForLoadTime 103 at Time.time 100
            // stores 3.
            timerToUnload = Mathf.Max(train.waitsForLoadTime - Time.time, 0);
            smokeIsOff = train.smokeIsOff;

            // The last passed junction is stored by the index of its rail.
            junctionIndex = indexOfJunction(train.lastPassedJunction);
            crash = train.crash;
            stopInNextStation = train.stopInNextStation;
            targetStopTime = train.targetStopTime;
            nextjunctionIndex = train.routeIndex;

            trainSpeed = (float)train.trainSpeed;

            stationRailNumber = train.stationRailNumber;

            List<int> cityIndexes = new List<int>();
            for (int i = 0; i < train.runThisRoute.citiesOnRoute.Count; i++) {
                cityIndexes.Add(train.runThisRoute.citiesOnRoute[i].indexInArray);
            }
            citiesOnRouteIndexes = cityIndexes.ToArray();

            breaking = train.breaking;
            speedingUp = train.speedingUp;

            blocksLineInsStation = -1;
            if (fromStationIndex >= 0) { //station line is occupied

                for (int i = 0; i < train.fromStation.pendingTrains.Length; i++) {
                    if (train.fromStation.pendingTrains[i] == train) {
                        blocksLineInsStation = i;
                    }
                }

                if (blocksLineInsStation == -1 && train.targetStation != null) {
                    for (int i = 0; i < train.targetStation.pendingTrains.Length; i++) {
                        if (train.targetStation.pendingTrains[i] == train) {
                            blocksLineInsStation = i + 4;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds a new train at the saved ground position and applies the saved state. It needs
        /// rails and stations rebuilt already, and the other trains' links are set later by
        /// saveDataVehicles.Load.
        /// </summary>
        public void load() {

            TrainScript aTrain = TrainScript.instantiateTrainFromLoad(level, new Vector3(positionX, 0, positionZ), new Vector3(0, rotationY, 0));

            aTrain.evaluationTime = evaluationTime;

            aTrain.trainSpeed = trainSpeed;
            aTrain.targetBreakSpeed = targetBreakSpeed;
            aTrain.typ = animationType;
            aTrain.typeMultiplier = typeMultiplier;
            aTrain.running = running;
            aTrain.crash = crash;

            aTrain.circle = circle;

            aTrain.waitsInStation = waitsInStation;
            aTrain.breaking = breaking;
            aTrain.speedingUp = speedingUp;
            // Detaches the first wagon from its parent.
            aTrain.vagons[0].transform.parent = null;
            thisTrain = aTrain;
            aTrain.slowBreak = slowBreak;
            aTrain.inversed = inversed;
            aTrain.waitForStart = waitsForStart;
            // A train that waited for its start gets startTrainAgain restarted as a coroutine.
            if (waitsForStart) {
                aTrain.StartCoroutine(aTrain.startTrainAgain());
            }

            aTrain.materialsUnsorted = materialsUnsorted;
            aTrain.stationRailNumber = stationRailNumber;

            aTrain.ignoreStart = true;

            aTrain.routeIndex = nextjunctionIndex;

            aTrain.targetStopTime = targetStopTime;
            aTrain.stopInNextStation = stopInNextStation;

            aTrain.Differential = new Vector3(differentialX, 0, differentialZ);
            aTrain.TargetPosition = new Vector3(targetPositionX, 0, targetPositionZ);
            aTrain.OriginalRotation = new Vector3(originalRotationX, originalRotationY, 0);

            aTrain.vagons[0].TargetPosition = aTrain.CorrectPosition;
            aTrain.passangersSorted = passangersSorted;
            aTrain.passangersUnsorted = passangersUnsorted;


            aTrain.costAccomodating = accumulatedCosts;

            // The current rail index is used without a -1 check, so every saved train must have
            // had a current rail.
            aTrain.onThisRail = SaveGame.rails[OnThisRailIndex];
            // The smoke emitter is warmed up and then disabled unless the train is running.
            aTrain.emiter.HeatUp();
            if (!aTrain.running) {
                aTrain.emiter.enabled = false;
            }

            if (dirRailIndex >= 0) {

                aTrain.dirRail = SaveGame.rails[dirRailIndex];
            }
            if (railBehindIndex >= 0) {
                aTrain.previousRail = SaveGame.rails[railBehindIndex];
            }
            if (railPreBehindIndex >= 0) {
                aTrain.prepreviousRail = SaveGame.rails[railPreBehindIndex];

            }
            aTrain.materialsSorted = materialsCarried;

            // On a ramp, the height depends on the previous rail: after a bridge it is raised to
            // 0.27; after another ramp it is raised only when the current rail is closer to that
            // ramp's otherSide than to its position; otherwise it stays at 0.
            if (aTrain.onThisRail.type == railScript_Tycoon.animationType.ramp && aTrain.previousRail != null) {
                if (aTrain.previousRail.type == railScript_Tycoon.animationType.bridgeSteel || aTrain.previousRail.type == railScript_Tycoon.animationType.bridgeStone) {
                    aTrain.CorrectPosition = new Vector3(originalPositionX, 0.27f, originalPositionZ);
                }
                else if (aTrain.previousRail.type == railScript_Tycoon.animationType.ramp) {

                    if (Vector3.Distance(aTrain.onThisRail.transform.position, aTrain.previousRail.transform.position) >
                        Vector3.Distance(aTrain.onThisRail.transform.position, aTrain.previousRail.otherSide.position)) {
                        aTrain.CorrectPosition = new Vector3(originalPositionX, 0.27f, originalPositionZ);


                    }
                    else {
                        aTrain.CorrectPosition = new Vector3(originalPositionX, 0f, originalPositionZ);


                    }
                }
                else {
                    aTrain.CorrectPosition = new Vector3(originalPositionX, 0f, originalPositionZ);
                }
                aTrain.updateLocomotive();
            }
            else {
                aTrain.CorrectPosition = new Vector3(originalPositionX, 0f, originalPositionZ);
            }

            // Wagons are added from the passenger flags, so the wagon count after this equals the
            // saved count.
            for (int i = 0; i < allVagonsArePassangers.Length; i++) {
                aTrain.AddVagoon(!allVagonsArePassangers[i]);
            }

            aTrain.currentResourceFreeVagoons = currentResourceFreeVagoons;
            // Cargo is refilled only when the train carried unsorted materials.
            if (materialsUnsorted > 0) {
                aTrain.fillCariageFromSave();
            }
            if (referenceStationIndex >= 0) {
                aTrain.referenceStation = SaveGame.stations[referenceStationIndex];
            }
            if (targetStationIndex >= 0) {
                aTrain.targetStation = SaveGame.stations[targetStationIndex];
            }
            if (StationCacheIndex >= 0) {
                aTrain.stationRailCache = SaveGame.stations[StationCacheIndex];
            }
            if (StationCache2Index >= 0) {
                aTrain.stationRailCache2 = SaveGame.stations[StationCache2Index];
            }
            if (fromStationIndex >= 0) {
                aTrain.fromStation = SaveGame.stations[fromStationIndex];
            }

            // Bits are decoded from the highest down, e.g. 11 gives dirRail, then previous rail,
            // then the current rail.
            if (hasTrainBehind >= 8) {
                hasTrainBehind -= 8;
                aTrain.dirRail.hasTrain = aTrain;
            }

            //Special rule - violently braked trains stops in station rail
            if (!aTrain.onThisRail.stationRail || aTrain.evaluationTime < 0.6f) {

                // Bits 4, 2 and 1 are restored only inside the station-rail rule above; otherwise
                // the rails are not marked as occupied by this train.
                if (hasTrainBehind >= 4) {
                    hasTrainBehind -= 4;
                    aTrain.prepreviousRail.hasTrain = aTrain;
                }
                if (hasTrainBehind >= 2) {
                    hasTrainBehind -= 2;
                    aTrain.previousRail.hasTrain = aTrain;
                }
                if (hasTrainBehind >= 1) {
                    aTrain.onThisRail.hasTrain = aTrain;
                }
            }

            if (blocksLineInsStation >= 0) {
                if (blocksLineInsStation < 4) {
                    aTrain.fromStation.pendingTrains[blocksLineInsStation] = aTrain;
                }
                else {
                    aTrain.targetStation.pendingTrains[blocksLineInsStation - 4] = aTrain;
                }
            }


            // A train without a station line number waits for one; otherwise, if its rail belongs
            // to a stop station, it takes its saved slot there.
            if (aTrain.stationRailNumber == -1) {
                aTrain.waitForStationRailAfterLoad();
            }
            //fix position
            else if (aTrain.onThisRail.StopStation) {
                aTrain.onThisRail.StopStation.pendingTrains[aTrain.stationRailNumber] = aTrain;
            }

            // Animation speed follows the saved speed, and a moving train gets its sound back.
            aTrain.thisAnimator.speed = trainSpeed;

            if (trainSpeed > 0) {
                aTrain.loadSound();
            }

            // The route is rebuilt from city indices; colors are added once per city type, and
            // each city gets the train in its trainsOverThisCity list.
            aTrain.runThisRoute = new Routes();

            for (int i = 0; i < citiesOnRouteIndexes.Length; i++) {
                CityScript cache = GameManager.instance.cities[citiesOnRouteIndexes[i]];
                aTrain.runThisRoute.citiesOnRoute.Add(cache);

                if (!aTrain.runThisRoute.colorsOnRoute.Contains(cache.typeOfCity)) {
                    aTrain.runThisRoute.colorsOnRoute.Add(cache.typeOfCity);
                }

                GameManager.instance.cities[citiesOnRouteIndexes[i]].trainsOverThisCity.Add(aTrain);
            }

            #region HigherPassengers

            // Reads the pairs written by the constructor, e.g. [3, 12] gives city 3 with 12
            // passengers.
            if (higherLevelIndirectPassengers != null && higherLevelIndirectPassengers.Length > 0) {

                int length = higherLevelIndirectPassengers.Length / 2;

                for (int i = 0; i < length; i++) {
                    aTrain.indirectPassengersHigherLevels.Add(new KeyValuePair<CityScript, int>(GameManager.instance.cities[higherLevelIndirectPassengers[i * 2]], higherLevelIndirectPassengers[i * 2 + 1]));
                }

            }

            #endregion

            // Without saved rotations every wagon receives 0.
            if (allVagonsRoation == null) {
                allVagonsRoation = new float[aTrain.vagons.Count];
            }

            for (int i = 0; i < aTrain.vagons.Count; i++) {
                // The encoded value is truncated to int before it is handed to the wagon.
                aTrain.vagons[i].loadStationFromSave((int)allVagonsRoation[i]);
            }

            aTrain.updateVagoons();

            // Cities are assigned only to running trains.
            if (aTrain.running) {
                aTrain.assignCities();
            }

            onceCalled = false;

            if (junctionIndex >= 0) {
                aTrain.lastPassedJunction = SaveGame.rails[junctionIndex].junction;
            }

            // A pending unload timer is rebased on the current clock, e.g. 3 seconds left at
            // Time.time 5 gives 8, and its coroutine restarts.
            if (timerToUnload > 0) {
                aTrain.waitsForLoadTime = Time.time + timerToUnload;
                aTrain.StartCoroutine(aTrain.waitsToUnload(timerToUnload));
            }

            // A running train that already reached its stop point on its target station's rail
            // (evaluation time at least targetStopTime - 0.05, e.g. 0.75 for 0.8) is put into the
            // station brake now and marked so FixRestartTrain skips it.
            if (aTrain.running && aTrain.onThisRail.stationRail && aTrain.targetStation == aTrain.onThisRail.StopStation) {

                if (aTrain.evaluationTime >= targetStopTime - 0.05f) {
                    onceCalled = true;
                    if (aTrain.trainSpeed == 0) {
                        aTrain.doNotForceRecalc = true;
                    }
                    aTrain.hitBreakStation();

                }
            }

            // Smoke is turned off after the emitter set-up above, so a saved smoke-off state wins.
            if (smokeIsOff) {
                aTrain.smokeIsOff = true;
                aTrain.emiter.enabled = false;
            }
        }

        /// <summary>
        /// Restarts the motion of a train that was braking at save time, unless load already put it
        /// into a station stop. A waiting train that is running and slow enough either speeds up
        /// again or brakes in the station depending on how far it got; a faster waiting train
        /// brakes in the station. A non-waiting train with speed resumes braking, and one standing
        /// still runs the restart check.
        /// </summary>
        public void FixRestartTrain() {

            if (breaking && !onceCalled) {



                if (waitsInStation) {

                    if (thisTrain.running) {
                        if (trainSpeed < 0.2f) {
                            {
                                if (evaluationTime < targetStopTime - 0.05f || !thisTrain.onThisRail.stationRail) {
                                    thisTrain.StartCoroutine(thisTrain.speedUpBeforeStationSpec());
                                }
                                else {
                                    thisTrain.StartCoroutine(thisTrain.breaksOnStation());
                                }
                            }
                        }
                        else {
                            thisTrain.StartCoroutine(thisTrain.breaksOnStation());
                        }
                    }
                }

                else if (thisTrain.trainSpeed > 0f) {
                    thisTrain.loadBreaking();
                }
                else {
                    thisTrain.restartTrainCheckAfterLoad();
                }
            }
        }


        /// <summary>
        /// Position of the rail in basicRails, or -1; only valid during save while basicRails is
        /// filled.
        /// </summary>
        int indexOfRail(railScript_Tycoon compare) {
            if (compare == null) { return -1; }
            for (int i = 0; i < SaveGame.basicRails.Length; i++) {
                if (SaveGame.basicRails[i] == compare) {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Finds a junction by its rail's position in basicRails, or -1.
        /// </summary>
        int indexOfJunction(RailJunction compare) {
            if (compare == null) { return -1; }
            for (int i = 0; i < SaveGame.basicRails.Length; i++) {
                if (SaveGame.basicRails[i] == compare.thisRail) {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Position of the station in stations, or -1.
        /// </summary>
        int indexOfStation(TrainStation compare) {
            if (compare == null) { return -1; }
            for (int i = 0; i < SaveGame.stations.Count; i++) {
                if (SaveGame.stations[i] == compare) {
                    return i;
                }
            }
            return -1;
        }
    }

    #endregion

    #region AirplaneData

    /// <summary>
    /// One plane, stored with its airports as indices into airports. Load must run after the
    /// structural Load, which rebuilt the airports and filled their waiting lists with null
    /// placeholders.
    /// </summary>
    [Serializable]
    public class AirplaneData {
        public int homeAirportIndex;
        public int targetAirportIndex;
        public int newTargetAirportIndex;
        public int checkPointsPassed;
        public int inAirportPlanesIndex;
        public int isOnRunway;
        public int passangersOnBoard;
        public bool hasIndirectPassangers;
        public int[] passangersSorted;

        /// <summary>
        /// Eight flags in fixed order; index 7 is advancedPlane, which load passes to
        /// AirPlane.loadPlane.
        /// </summary>
        public bool[] checkers = new bool[8];
        /// <summary>
        /// Eight vectors of three floats: start point, three landing traces, old and new rotation,
        /// position and euler angles (slots 18 to 23).
        /// </summary>
        public float[] allTraces = new float[24];
        /// <summary>
        /// Seven values in the order of the assignments in the constructor, read back in the same
        /// order.
        /// </summary>
        public float[] timersAndValues = new float[7];

        /// <summary>
        /// Copies the plane state and records where it sits at its airports.
        /// </summary>
        public AirplaneData(AirPlane plane) {
            homeAirportIndex = getIndexFromAirport(plane.homeAirport);
            targetAirportIndex = getIndexFromAirport(plane.targetAirport);
            newTargetAirportIndex = getIndexFromAirport(plane.newTarget);
            checkPointsPassed = plane.checkPointsPassed;
            passangersOnBoard = plane.passangersOnBoard;
            hasIndirectPassangers = plane.hasIndirectPassangers;
            passangersSorted = plane.passangersSorted;

            allTraces[0] = plane.startPoint.x;
            allTraces[1] = plane.startPoint.y;
            allTraces[2] = plane.startPoint.z;

            allTraces[3] = plane.landingTrace.x;
            allTraces[4] = plane.landingTrace.y;
            allTraces[5] = plane.landingTrace.z;

            allTraces[6] = plane.landingTrace2.x;
            allTraces[7] = plane.landingTrace2.y;
            allTraces[8] = plane.landingTrace2.z;

            allTraces[9] = plane.landingTrace3.x;
            allTraces[10] = plane.landingTrace3.y;
            allTraces[11] = plane.landingTrace3.z;

            allTraces[12] = plane.oldRotation.x;
            allTraces[13] = plane.oldRotation.y;
            allTraces[14] = plane.oldRotation.z;

            allTraces[15] = plane.newRotation.x;
            allTraces[16] = plane.newRotation.y;
            allTraces[17] = plane.newRotation.z;

            allTraces[18] = plane.transform.position.x;
            allTraces[19] = plane.transform.position.y;
            allTraces[20] = plane.transform.position.z;

            allTraces[21] = plane.transform.eulerAngles.x;
            allTraces[22] = plane.transform.eulerAngles.y;
            allTraces[23] = plane.transform.eulerAngles.z;

            checkers[0] = plane.targetIsHome;
            checkers[1] = plane.hasFlightShedule;
            checkers[2] = plane.killPropellers;
            checkers[3] = plane.fastProppelersActive;
            checkers[4] = plane.slowProppelersActive;
            checkers[5] = plane.speedUp;
            checkers[6] = plane.slowdown;
            checkers[7] = plane.advancedPlane;

            timersAndValues[0] = plane.takeOfftimeRemains;
            timersAndValues[1] = plane.landDownTime;
            timersAndValues[2] = plane.Distance;
            timersAndValues[3] = plane.progress;
            timersAndValues[4] = plane.startRot;
            timersAndValues[5] = plane.currentSpeed;
            timersAndValues[6] = plane.rotorsSpeed;
            // -1 for no place; 0 and 1 are home airport lines, 2 and 3 target airport lines, and 4
            // or more a waiting-list position plus 4.
            isOnRunway = -1;

            // The checks are independent, so when several match, the last one wins.
            if (plane.homeAirport.linesOccupied[0] == plane) {
                isOnRunway = 0;
            }
            if (plane.homeAirport.linesOccupied[1] == plane) {
                isOnRunway = 1;
            }
            if (plane.targetAirport != null) {
                if (plane.targetAirport.linesOccupied[0] == plane) {
                    isOnRunway = 2;
                }
                if (plane.targetAirport.linesOccupied[1] == plane) {
                    isOnRunway = 3;
                }
            }

            // The waiting position is recorded only when no line matched, e.g. position 2 stores
            // 6.
            if (isOnRunway == -1 && plane.homeAirport.waitingList.Contains(plane)) {
                for (int i = 0; i < plane.homeAirport.waitingList.Count; i++) {
                    if (plane.homeAirport.waitingList[i] == plane) {
                        isOnRunway = i + 4;
                    }
                }
            }

            // The plane's slot in its home airport's planes array; it stays 0 when the plane is
            // not found there.
            for (int i = 0; i < plane.homeAirport.planes.Length; i++) {
                if (plane.homeAirport.planes[i] == plane) {
                    inAirportPlanesIndex = i;
                    break;
                }
            }


        }

        /// <summary>
        /// Creates the plane from its saved position and angles, restores flags, timers and
        /// airports, puts it into its home airport's slot and restores its line or waiting place.
        /// </summary>
        public void Load() {
            AirPlane aPlane = AirPlane.loadPlane(checkers[7], new Vector3(allTraces[18], allTraces[19], allTraces[20]), new Vector3(allTraces[21], allTraces[22], allTraces[23]));
            aPlane.startPoint = new Vector3(allTraces[0], allTraces[1], allTraces[2]);
            aPlane.landingTrace = new Vector3(allTraces[3], allTraces[4], allTraces[5]);
            aPlane.landingTrace2 = new Vector3(allTraces[6], allTraces[7], allTraces[8]);
            aPlane.landingTrace3 = new Vector3(allTraces[9], allTraces[10], allTraces[11]);

            aPlane.oldRotation = new Vector3(allTraces[12], allTraces[13], allTraces[14]);
            aPlane.newRotation = new Vector3(allTraces[15], allTraces[16], allTraces[17]);

            aPlane.targetIsHome = checkers[0];
            aPlane.hasFlightShedule = checkers[1];
            aPlane.killPropellers = checkers[2];
            aPlane.fastProppelersActive = checkers[3];
            aPlane.slowProppelersActive = checkers[4];
            aPlane.speedUp = checkers[5];
            aPlane.slowdown = checkers[6];
            aPlane.passangersOnBoard = passangersOnBoard;

            aPlane.takeOfftimeRemains = timersAndValues[0];
            aPlane.landDownTime = timersAndValues[1];
            aPlane.Distance = timersAndValues[2];
            aPlane.progress = timersAndValues[3];
            aPlane.startRot = timersAndValues[4];
            aPlane.currentSpeed = timersAndValues[5];
            aPlane.rotorsSpeed = timersAndValues[6];

            // The home index is used without a -1 check, so a saved plane needs a home airport.
            aPlane.homeAirport = SaveGame.airports[homeAirportIndex];
            aPlane.targetAirport = targetAirportIndex >= 0 ? SaveGame.airports[targetAirportIndex] : null;
            aPlane.newTarget = newTargetAirportIndex >= 0 ? SaveGame.airports[newTargetAirportIndex] : null;

            // The new target takes precedence over the current target for city tracking; the home
            // city always gets the plane.
            if (aPlane.newTarget) {
                aPlane.newTarget.city.planesOverThisCity.Add(aPlane);
            }
            else if (aPlane.targetAirport) {
                aPlane.targetAirport.city.planesOverThisCity.Add(aPlane);
            }
            aPlane.homeAirport.city.planesOverThisCity.Add(aPlane);

            SaveGame.airports[homeAirportIndex].planes[inAirportPlanesIndex] = aPlane;
            aPlane.indexInAirport = inAirportPlanesIndex;
            aPlane.checkPointsPassed = checkPointsPassed;
            aPlane.hasIndirectPassangers = hasIndirectPassangers;
            aPlane.passangersSorted = passangersSorted;
            // Rotor objects whose mode was off are hidden.
            if (!aPlane.slowProppelersActive) {
                for (int i = 0; i < aPlane.slowRotor.Length; i++) {
                    aPlane.slowRotor[i].gameObject.SetActive(false);
                }
            }

            if (!aPlane.fastProppelersActive) {
                for (int i = 0; i < aPlane.speedRotor.Length; i++) {
                    aPlane.speedRotor[i].gameObject.SetActive(false);
                }
            }

            if (isOnRunway >= 0) {
                switch (isOnRunway) {
                    case 0:
                        aPlane.homeAirport.linesOccupied[0] = aPlane;
                        break;
                    case 1:
                        aPlane.homeAirport.linesOccupied[1] = aPlane;
                        break;
                    case 2:
                        aPlane.targetAirport.linesOccupied[0] = aPlane;
                        break;
                    case 3:
                        aPlane.targetAirport.linesOccupied[1] = aPlane;
                        break;
                    // Positions 0 to 2 of the waiting list overwrite the null placeholders made by
                    // the structural Load, and the plane is deactivated.
                    case 4:
                        aPlane.homeAirport.waitingList[0] = aPlane;
                        aPlane.deactivateFromLoad();
                        break;
                    case 5:
                        aPlane.homeAirport.waitingList[1] = aPlane;
                        aPlane.deactivateFromLoad();
                        break;
                    case 6:
                        aPlane.homeAirport.waitingList[2] = aPlane;
                        aPlane.deactivateFromLoad();
                        break;
                    default:
                        // Later positions first pad the list with nulls while it is shorter than
                        // the index, then the plane is placed and its object deactivated.
                        int index = isOnRunway - 4;
                        while (aPlane.homeAirport.waitingList.Count < index) {
                            aPlane.homeAirport.waitingList.Add(null);
                        }
                        aPlane.homeAirport.waitingList[index] = aPlane;
                        aPlane.deactivateFromLoad();
                        aPlane.gameObject.SetActive(false);
                        break;
                }
            }
            aPlane.LoadSound();

            aPlane.loadRotationMultiply();




        }

        /// <summary>
        /// Position of the airport in airports, or -1 for null or absent airports.
        /// </summary>
        public int getIndexFromAirport(AirPort compare) {
            if (compare == null) { return -1; }
            for (int i = 0; i < SaveGame.airports.Count; i++) {
                if (SaveGame.airports[i] == compare) {
                    return i;
                }
            }
            return -1;
        }
    }




    #endregion

    #region AirShipData

    /// <summary>
    /// One airship, stored with its docks as indices into airdocks; the same load order rules as
    /// for planes apply.
    /// </summary>
    [Serializable]
    public class AirShipData {
        public int homeAirportIndex;
        public int targetAirportIndex;
        public int newTargetAirportIndex;
        public int inAirportPlanesIndex;
        public int isOnRunway;
        public int passangersOnBoard;
        public bool hasIndirectPassangers;
        public int[] passangersSorted;

        /// <summary>
        /// Flags, nine trace floats (current target, position, euler angles), eight timer values
        /// and eight integers, each in the order of the constructor.
        /// </summary>
        public bool[] checkers = new bool[6];
        public float[] allTraces = new float[9];
        public float[] timersAndValues = new float[8];
        public int[] integerData = new int[8];

        public AirShipData(airship plane) {
            homeAirportIndex = getIndexFromAirport(plane.homeAirport);
            targetAirportIndex = getIndexFromAirport(plane.targetAirport);
            newTargetAirportIndex = getIndexFromAirport(plane.newTarget);
            passangersOnBoard = plane.passangersOnBoard;
            hasIndirectPassangers = plane.hasIndirectPassangers;
            passangersSorted = plane.passangersSorted;

            allTraces[0] = plane.currentTarget.x;
            allTraces[1] = plane.currentTarget.y;
            allTraces[2] = plane.currentTarget.z;




            allTraces[3] = plane.transform.position.x;
            allTraces[4] = plane.transform.position.y;
            allTraces[5] = plane.transform.position.z;

            allTraces[6] = plane.transform.eulerAngles.x;
            allTraces[7] = plane.transform.eulerAngles.y;
            allTraces[8] = plane.transform.eulerAngles.z;

            checkers[0] = plane.targetIsHome;
            checkers[1] = plane.hasFlightShedule;
            checkers[2] = plane.waitForLogout;
            checkers[3] = plane.fastProppelersActive;
            checkers[4] = plane.slowProppelersActive;
            checkers[5] = plane.accelerate;


            // The park timer is stored as time left relative to the current clock, and load adds
            // the new clock back.
            timersAndValues[0] = plane.patkTimeLeft - Time.time;

            timersAndValues[1] = plane.rudderShift;
            timersAndValues[2] = plane.Distance;
            timersAndValues[3] = plane.distPrec;
            timersAndValues[4] = plane.precalcSpeed;
            timersAndValues[5] = plane.currentSpeed;
            timersAndValues[6] = plane.rotorsSpeed;
            timersAndValues[7] = plane.testedDistance;

            // Resources, amounts, airport index, park line, stage reached and flight stage, with
            // enums stored as ints.
            integerData[0] = (int)plane.resourcePrimary;
            integerData[1] = (int)plane.resourceSecondary;
            integerData[2] = plane.primaryResAmount;
            integerData[3] = plane.secondaryResAmount;
            integerData[4] = plane.indexInAirport;
            integerData[5] = plane.parkLine;
            integerData[6] = plane.stageReached;
            integerData[7] = (int)plane.flightStage;

            // 0 to 2 are home dock lines, 3 to 5 target dock lines; within one dock the first
            // matching line wins, and a target match overrides a home match.
            isOnRunway = -1;

            if (plane.homeAirport.linesOccupied[0] == plane) {
                isOnRunway = 0;
            }
            else if (plane.homeAirport.linesOccupied[1] == plane) {
                isOnRunway = 1;
            }
            else if (plane.homeAirport.linesOccupied[2] == plane) {
                isOnRunway = 2;
            }
            if (plane.targetAirport != null) {
                if (plane.targetAirport.linesOccupied[0] == plane) {
                    isOnRunway = 3;
                }
                else if (plane.targetAirport.linesOccupied[1] == plane) {
                    isOnRunway = 4;
                }
                else if (plane.targetAirport.linesOccupied[2] == plane) {
                    isOnRunway = 5;
                }
            }

            // A waiting place is recorded only for an inactive airship, as position plus 6, e.g.
            // position 1 stores 7.
            if (isOnRunway == -1 && !plane.gameObject.activeSelf && plane.homeAirport.waitingList.Contains(plane)) {
                for (int i = 0; i < plane.homeAirport.waitingList.Count; i++) {
                    if (plane.homeAirport.waitingList[i] == plane) {
                        isOnRunway = i + 6;
                    }
                }
            }

            // The airship's slot in its home dock's vessels array; 0 when not found.
            for (int i = 0; i < plane.homeAirport.vessels.Length; i++) {
                if (plane.homeAirport.vessels[i] == plane) {
                    inAirportPlanesIndex = i;
                    break;
                }
            }


        }

        /// <summary>
        /// Creates the airship, restores flags, timers and integers, links it to docks and cities,
        /// puts it back into its vessel slot and restores its line or waiting place.
        /// </summary>
        public void Load() {
            airship aPlane = airship.loadPlane(new Vector3(allTraces[3], allTraces[4], allTraces[5]), new Vector3(allTraces[6], allTraces[7], allTraces[8]));
            aPlane.currentTarget = new Vector3(allTraces[0], allTraces[1], allTraces[2]);

            aPlane.targetIsHome = checkers[0];
            aPlane.hasFlightShedule = checkers[1];
            aPlane.waitForLogout = checkers[2];
            aPlane.fastProppelersActive = checkers[3];
            aPlane.slowProppelersActive = checkers[4];
            aPlane.accelerate = checkers[5];


            aPlane.flightStage = (airship.flightLevelEnum)integerData[7];
            aPlane.passangersOnBoard = passangersOnBoard;

            // The remaining park time is rebased on the current clock, e.g. 4 seconds left at
            // Time.time 10 gives 14.
            aPlane.patkTimeLeft = timersAndValues[0] + Time.time;
            aPlane.rudderShift = timersAndValues[1];
            aPlane.Distance = timersAndValues[2];
            aPlane.distPrec = timersAndValues[3];
            aPlane.precalcSpeed = timersAndValues[4];
            aPlane.currentSpeed = timersAndValues[5];
            aPlane.rotorsSpeed = timersAndValues[6];
            aPlane.testedDistance = timersAndValues[7];

            aPlane.resourcePrimary = (GameManager.Resource)integerData[0];
            aPlane.resourceSecondary = (GameManager.Resource)integerData[1];
            aPlane.primaryResAmount = integerData[2];
            aPlane.secondaryResAmount = integerData[3];
            aPlane.indexInAirport = integerData[4];
            aPlane.parkLine = integerData[5];
            aPlane.stageReached = integerData[6];

            if (aPlane.stageReached == 2) {
                aPlane.setTime();
            }

            // The home index is used without a -1 check, so a saved airship needs a home dock.
            aPlane.homeAirport = SaveGame.airdocks[homeAirportIndex];
            aPlane.targetAirport = targetAirportIndex >= 0 ? SaveGame.airdocks[targetAirportIndex] : null;
            aPlane.newTarget = newTargetAirportIndex >= 0 ? SaveGame.airdocks[newTargetAirportIndex] : null;

            // The new target dock's city takes precedence over the target dock's city; the home
            // city always gets the airship.
            if (aPlane.newTarget) {
                aPlane.newTarget.city.airshipsOverThisCity.Add(aPlane);
            }
            else if (aPlane.targetAirport) {
                aPlane.targetAirport.city.airshipsOverThisCity.Add(aPlane);
            }
            aPlane.homeAirport.city.airshipsOverThisCity.Add(aPlane);

            SaveGame.airdocks[homeAirportIndex].vessels[inAirportPlanesIndex] = aPlane;
            aPlane.hasIndirectPassangers = hasIndirectPassangers;
            aPlane.passangersSorted = passangersSorted;
            if (!aPlane.slowProppelersActive) {
                for (int i = 0; i < aPlane.slowRotor.Length; i++) {
                    aPlane.slowRotor[i].gameObject.SetActive(false);
                }
            }

            if (!aPlane.fastProppelersActive) {
                for (int i = 0; i < aPlane.speedRotor.Length; i++) {
                    aPlane.speedRotor[i].gameObject.SetActive(false);
                }
            }

            if (isOnRunway >= 0) {
                switch (isOnRunway) {
                    case 0:
                        aPlane.homeAirport.linesOccupied[0] = aPlane;
                        break;
                    case 1:
                        aPlane.homeAirport.linesOccupied[1] = aPlane;
                        break;
                    case 2:
                        aPlane.homeAirport.linesOccupied[2] = aPlane;
                        break;
                    case 3:
                        aPlane.targetAirport.linesOccupied[0] = aPlane;
                        break;
                    case 4:
                        aPlane.targetAirport.linesOccupied[1] = aPlane;
                        break;
                    case 5:
                        aPlane.targetAirport.linesOccupied[2] = aPlane;
                        break;

                    // Waiting places are restored only for an airship that was standing still; it
                    // pads the list with nulls up to its index, takes the slot and is deactivated.
                    default:
                        if (aPlane.currentSpeed == 0) {
                            int index = isOnRunway - 6;
                            while (aPlane.homeAirport.waitingList.Count < index) {
                                aPlane.homeAirport.waitingList.Add(null);
                            }
                            aPlane.homeAirport.waitingList[index] = aPlane;
                            aPlane.deactivateFromLoad();
                            aPlane.gameObject.SetActive(false);
                        }
                        break;
                }
            }
            aPlane.checkPosition();
            aPlane.LoadSound();


        }

        /// <summary>
        /// Position of the dock in airdocks, or -1 for null or absent docks.
        /// </summary>
        public int getIndexFromAirport(AirshipDockyard compare) {
            if (compare == null) { return -1; }
            for (int i = 0; i < SaveGame.airdocks.Count; i++) {
                if (SaveGame.airdocks[i] == compare) {
                    return i;
                }
            }
            return -1;
        }
    }
    #endregion

    #region BusesData

    /// <summary>
    /// One bus, with roads as indices into basicRoads, stations into busStations and cities by
    /// indexInArray. Load must run after the structural Load and append to allBusesOutput in saved
    /// order.
    /// </summary>
    [Serializable]
    public class BusesData {
        public int level;
        public int passangers;
        public float accumulatedCosts;
        public int OnThisRoadIndex;
        public int dirRoadIndex;

        public bool targetIsHome;
        public int homeStationIndex;
        public int targetCityIndex;
        public int newTargetCityIndex;
        public int[] passangersSorted;
        public int targetStationIndex;
        public int parkLine;
        public float speed;
        public float evaTime;
        public CarScript.wayType anim;
        public float typeMultiplier;
        public float StarTposX;
        /// <summary>
        /// rotationX stores the transform's y angle, while rotY stores bus.rotation; they are
        /// restored separately.
        /// </summary>
        public int rotY;
        public float StartposZ;
        public bool started;
        public float parkTime;
        public bool parkInStation;
        public int IndexInStation;
        public bool enabled;
        /// <summary>
        /// waitToUnlogTimer and waitTime are stored as time left relative to the save clock.
        /// </summary>
        public float waitToUnlogTimer;
        public float waitTime;
        public float rotationX;
        public bool takeDirectPassangers;
        public float curposX;
        public float curposZ;
        public bool crashed;


        /// <summary>
        /// Copies the bus state and converts references and timers.
        /// </summary>
        public BusesData(BusScript bus) {
            level = bus.level;
            takeDirectPassangers = bus.takeDirectPassangers;
            enabled = bus.enabled;
            rotationX = bus.transform.eulerAngles.y;
            passangers = bus.passangersOnBoard;

            accumulatedCosts = bus.accumulatedCost;


            OnThisRoadIndex = RoadToIndex(bus.onThisRoad);
            dirRoadIndex = RoadToIndex(bus.NextRoad);


            targetIsHome = bus.targetIsHome;


            curposX = bus.transform.position.x;
            curposZ = bus.transform.position.z;

            homeStationIndex = StationToIndex(bus.homeStation);
            targetStationIndex = StationToIndex(bus.targetStation);
            targetCityIndex = CityToIndex(bus.targetCity);
            newTargetCityIndex = CityToIndex(bus.newTarget);
            parkLine = bus.parkLine;
            speed = bus.speed;
            evaTime = bus.evaluationTime;
            anim = bus.animType;
            typeMultiplier = bus.typeMultiplier;
            StarTposX = bus.startPosition.x;
            StartposZ = bus.startPosition.z;
            rotY = bus.rotation;
            started = bus.started;
            parkTime = bus.parkTime;
            parkInStation = bus.parkInStation;
            IndexInStation = bus.indexInStation;
            // The unlog timer is kept only for an enabled bus; a disabled bus stores 0.
            if (enabled) {
                waitToUnlogTimer = bus.waitToUnlogTimer - Time.time;
            }
            else { waitToUnlogTimer = 0; }
            passangersSorted = bus.passangersSorted;
            // e.g. waitTime 50 at Time.time 45 stores 5; a negative result is not restored on
            // load.
            waitTime = bus.waitTime - Time.time;
            crashed = bus.crashed;
        }

        /// <summary>
        /// Rebuilds one bus from saved data and links it to roads, stations and cities.
        /// </summary>
        public void Load() {

            // A bus without a home station is not created and is not added to allBusesOutput.
            if (homeStationIndex == -1) {
                Debug.Log("Bypassed loading error BUS");
                return;
            }

            BusScript aBus = BusScript.loadBusFromSave(level);
            SaveGame.allBusesOutput.Add(aBus);

            aBus.passangersOnBoard = passangers;
            aBus.accumulatedCost = accumulatedCosts;

            if (OnThisRoadIndex >= 0) {
                aBus.onThisRoad = SaveGame.roads[OnThisRoadIndex];
            }
            if (dirRoadIndex >= 0) {
                aBus.NextRoad = SaveGame.roads[dirRoadIndex];
            }
            aBus.enabled = enabled;
            aBus.sphereCol.enabled = enabled;
            aBus.targetIsHome = targetIsHome;
            aBus.homeStation = SaveGame.busStations[homeStationIndex];
            // Puts the bus back into its saved slot at the home station.
            aBus.homeStation.buses[IndexInStation] = aBus;
            aBus.homeStation.city.busesOverThisCity.Add(aBus);
            aBus.transform.eulerAngles = new Vector3(0, rotationX, 0);

            if (targetStationIndex >= 0) {
                aBus.targetStation = SaveGame.busStations[targetStationIndex];
            }
            if (targetCityIndex >= 0) {
                aBus.targetCity = GameManager.instance.cities[targetCityIndex];
            }

            // A bus heading away from home whose target station is not in its target city is
            // redirected to that city's first bus station if it has one; a bus heading home
            // targets its home station.
            if (!aBus.targetIsHome) {
                if (aBus.targetStation != null && aBus.targetStation.city != aBus.targetCity && aBus.targetCity.allBusStations.Count > 0) {
                    aBus.targetStation = aBus.targetCity.allBusStations[0];
                }
            }
            else {
                aBus.targetStation = aBus.homeStation;
            }

            if (newTargetCityIndex >= 0) {
                aBus.newTarget = GameManager.instance.cities[newTargetCityIndex];
            }

            // The bus is registered with its new target city if it has one, otherwise with its
            // target city.
            if (aBus.newTarget) {
                aBus.newTarget.busesOverThisCity.Add(aBus);
            }
            else if (aBus.targetCity) {
                aBus.targetCity.busesOverThisCity.Add(aBus);
            }

            aBus.parkLine = parkLine;
            aBus.speed = speed;
            aBus.evaluationTime = evaTime;
            aBus.animType = anim;
            aBus.typeMultiplier = typeMultiplier;

            // On roads whose bodyResult is 100 or 101 the start position gets height 0.267; on
            // other roads and with no road it stays at 0.
            if (aBus.onThisRoad) {
                if (aBus.onThisRoad.bodyResult == 100 || aBus.onThisRoad.bodyResult == 101) {
                    aBus.transform.position = new Vector3(aBus.transform.position.x, 0.267f, aBus.transform.position.z);
                    aBus.startPosition = new Vector3(StarTposX, 0.267f, StartposZ);
                }
                else
                    aBus.startPosition = new Vector3(StarTposX, 0, StartposZ);
            }
            else
                aBus.startPosition = new Vector3(StarTposX, 0, StartposZ);

            aBus.rotation = rotY;
            aBus.started = started;
            aBus.parkTime = parkTime;
            aBus.parkInStation = parkInStation;
            aBus.indexInStation = IndexInStation;
            aBus.passangersSorted = passangersSorted;
            aBus.takeDirectPassangers = takeDirectPassangers;

            aBus.transform.position = new Vector3(curposX, 0, curposZ);
            if (crashed) {
                aBus.crash();
            }

            // A pending unlog timer puts the bus back on its parking line at the station of its
            // current road and queues a timed event with the remaining time.
            if (waitToUnlogTimer > 0) {
                aBus.onThisRoad.station.linesOccupied[parkLine] = aBus;
                aBus.waitToUnlogTimer = Time.time + waitToUnlogTimer;
                aBus.pendingEvents.Add(new BusScript.timedEvents(waitToUnlogTimer, 1));
            }

            if (waitTime > 0) {
                aBus.waitTime = Time.time + waitTime;
            }
            if (speed > 0) {
                aBus.audio.clip = aBus.ongoingSound;
                aBus.audio.Play();
            }

          
            // Registers the bus in the navigation cells for its restored position.
            vehicleNavigation.setCellsUnconditianaly(aBus.transform.position, ref aBus.currentCellPosX, ref aBus.currentCellPosZ, aBus);

            // Any positive count among the first seven sorted passenger entries marks the bus as
            // carrying indirect passengers.
            for (int i = 0; i < 7; i++) {
                if (passangersSorted[i] > 0) {
                    aBus.hasIndirectPassangers = true;
                }
            }
        }

        /// <summary>
        /// Position of the road in basicRoads, or -1; valid only during save.
        /// </summary>
        int RoadToIndex(RoadScript compare) {
            if (compare == null) { return -1; }
            for (int i = 0; i < SaveGame.basicRoads.Length; i++) {
                if (SaveGame.basicRoads[i] == compare) {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Position of the bus station in busStations, or -1.
        /// </summary>
        int StationToIndex(BusStation busStation) {
            if (busStation == null) { return -1; }
            for (int i = 0; i < SaveGame.busStations.Count; i++) {
                if (SaveGame.busStations[i] == busStation) {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Uses the city's indexInArray, which Load resolves against GameManager.instance.cities.
        /// </summary>
        int CityToIndex(CityScript city) {
            if (city) {
                return city.indexInArray;
            }
            return -1;
        }

    }
    #endregion

    #region TruckData

    /// <summary>
    /// One truck, with roads as indices into basicRoads and depots as indices into depots. Load
    /// appends to allTrucksOutput in saved order, which the depot queues rely on.
    /// </summary>
    [Serializable]
    public class TruckData {

        public int level;
        public int materials;
        public float accumulatedCosts;
        public int OnThisRoadIndex;
        public int dirRoadIndex;

        public bool targetIsHome;
        public int homeStationIndex;
        public int targetStationIndex;
        public int newTargetStationIndex;
        public GameManager.Resource resourceOnBoard;
        public float speed;
        public float evaTime;
        public CarScript.wayType anim;
        public float typeMultiplier;
        public float StarTposX;
        public int rotY;
        public float StartposZ;
        public bool started;
        public int IndexInStation;
        public bool enabled;
        /// <summary>
        /// Unlike the bus field of the same name, this is a flag copied as it is, without time
        /// conversion.
        /// </summary>
        public bool waitToUnlogTimer;
        public float waitTime;
        public float rotationX;

        public float curposX;
        public float curposZ;
        public bool crashed;


        /// <summary>
        /// Copies the truck state, turning road and depot references into indices and the wait time
        /// into time left.
        /// </summary>
        public TruckData(TruckScript truck) {
            level = truck.level;

            enabled = truck.enabled;
            rotationX = truck.transform.eulerAngles.y;
            materials = truck.loadedCapacity;

            accumulatedCosts = truck.accumulatedCost;


            OnThisRoadIndex = RoadToIndex(truck.onThisRoad);
            dirRoadIndex = RoadToIndex(truck.NextRoad);


            targetIsHome = truck.targetIsHome;


            curposX = truck.transform.position.x;
            curposZ = truck.transform.position.z;

            homeStationIndex = StationToIndex(truck.homeStation);
            targetStationIndex = StationToIndex(truck.targetStation);

            newTargetStationIndex = StationToIndex(truck.newTarget);

            speed = truck.speed;
            evaTime = truck.evaluationTime;
            anim = truck.animType;
            typeMultiplier = truck.typeMultiplier;
            StarTposX = truck.startPosition.x;
            StartposZ = truck.startPosition.z;
            rotY = truck.rotation;
            started = truck.started;
            IndexInStation = truck.indexInStation;
            waitToUnlogTimer = truck.waitToUnlogTimer;
            waitTime = truck.waitTime - Time.time;
            resourceOnBoard = truck.resource;

            crashed = truck.crashed;

        }

        /// <summary>
        /// Rebuilds one truck, links it to roads and depots, and restores its height, cargo model
        /// and sound.
        /// </summary>
        public void Load() {
            TruckScript aTruck = TruckScript.loadBusFromSave(level);
            SaveGame.allTrucksOutput.Add(aTruck);

            aTruck.loadedCapacity = materials;
            aTruck.resource = resourceOnBoard;

            aTruck.accumulatedCost = accumulatedCosts;

            if (OnThisRoadIndex >= 0) {
                aTruck.onThisRoad = SaveGame.roads[OnThisRoadIndex];
            }
            if (dirRoadIndex >= 0) {
                aTruck.NextRoad = SaveGame.roads[dirRoadIndex];
            }
            aTruck.enabled = enabled;
            aTruck.sphereCol.enabled = enabled;
            aTruck.targetIsHome = targetIsHome;
            // The home index is used without a -1 check, so a saved truck needs a home depot; the
            // truck is put back into its saved slot there.
            aTruck.homeStation = SaveGame.depots[homeStationIndex];
            aTruck.homeStation.trucks[IndexInStation] = aTruck;
            aTruck.transform.eulerAngles = new Vector3(0, rotationX, 0);

            if (targetStationIndex >= 0) {
                aTruck.targetStation = SaveGame.depots[targetStationIndex];
            }

            if (newTargetStationIndex >= 0) {
                aTruck.newTarget = SaveGame.depots[newTargetStationIndex];
            }

            aTruck.speed = speed;
            aTruck.evaluationTime = evaTime;
            aTruck.animType = anim;
            aTruck.typeMultiplier = typeMultiplier;

            aTruck.rotation = rotY;
            aTruck.started = started;
            aTruck.indexInStation = IndexInStation;

            aTruck.transform.position = new Vector3(curposX, 0, curposZ);
            // On roads whose bodyResult is 100 or 101 the truck and its start position are raised
            // to 0.267; otherwise both stay at ground height.
            if (aTruck.onThisRoad) {
                if (aTruck.onThisRoad.bodyResult == 100 || aTruck.onThisRoad.bodyResult == 101) {
                    aTruck.transform.position = new Vector3(aTruck.transform.position.x, 0.267f, aTruck.transform.position.z);
                    aTruck.startPosition = new Vector3(StarTposX, 0.267f, StartposZ);

                }
                else
                    aTruck.startPosition = new Vector3(StarTposX, 0, StartposZ);
            }
            else
                aTruck.startPosition = new Vector3(StarTposX, 0, StartposZ);

            aTruck.waitToUnlogTimer = waitToUnlogTimer;

            // A truck recorded as not started but with a target other than home and both roads set
            // is marked started.
            if (!started && aTruck.targetStation != null && aTruck.targetStation != aTruck.homeStation && aTruck.onThisRoad != null && aTruck.NextRoad != null) {
                aTruck.started = true;
            }

            if (crashed) {
                aTruck.crash();
            }

            vehicleNavigation.setCellsUnconditianaly(aTruck.transform.position, ref aTruck.currentCellPosX, ref aTruck.currentCellPosZ, aTruck);

            // Only bricks, wood, coal, oil and containers have a cargo model; any other resource
            // shows none.
            switch (resourceOnBoard) {
                case GameManager.Resource.bricks:
                    aTruck.bricksLoad.SetActive(true);
                    break;
                case GameManager.Resource.wood:
                    aTruck.woodLoad.SetActive(true);
                    break;
                case GameManager.Resource.coal:
                    aTruck.coalLoad.SetActive(true);
                    break;
                case GameManager.Resource.oil:
                    aTruck.oilLoad.SetActive(true);
                    break;
                case GameManager.Resource.containers:
                    aTruck.boxLoad.SetActive(true);
                    break;
            }

            if (speed > 0) {
                aTruck.audio.clip = aTruck.ongoingSound;
                aTruck.audio.Play();
            }

            // A remaining wait time is rebased on the current clock.
            if (waitTime > 0) {
                aTruck.waitTime = Time.time + waitTime;
            }

        }

        /// <summary>
        /// Position of the road in basicRoads, or -1; valid only during save.
        /// </summary>
        int RoadToIndex(RoadScript compare) {
            if (compare == null) { return -1; }
            for (int i = 0; i < SaveGame.basicRoads.Length; i++) {
                if (SaveGame.basicRoads[i] == compare) {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Position of the depot in depots, or -1.
        /// </summary>
        int StationToIndex(TruckDepot busStation) {
            if (busStation == null) { return -1; }
            for (int i = 0; i < SaveGame.depots.Count; i++) {
                if (SaveGame.depots[i] == busStation) {
                    return i;
                }
            }
            return -1;
        }
    }
    #endregion
    #region NPCDATA

    /// <summary>
    /// One NPC car, stored with its roads as indices into basicRoads, its prefab index and its
    /// city.
    /// </summary>
    [Serializable]
    public class NPCDATA {

        public int OnThisRoadIndex;
        public int dirRoadIndex;
        public float speed;
        public float evaTime;
        public CarScript.wayType anim;
        public float typeMultiplier;
        public float StarTposX;
        public int rotY;
        public float StartposZ;
        public bool started;
        public float rotationX;

        public float curposX;
        public float curposZ;
        public bool crashed;
        public int cityIndex;
        public int prefabIndex;

        /// <summary>
        /// Copies the NPC car's motion state and its prefab and city indices.
        /// </summary>
        public NPCDATA(npcCar truck) {
            rotationX = truck.transform.eulerAngles.y;

            OnThisRoadIndex = RoadToIndex(truck.onThisRoad);
            dirRoadIndex = RoadToIndex(truck.NextRoad);

            curposX = truck.transform.position.x;
            curposZ = truck.transform.position.z;

            speed = truck.speed;
            evaTime = truck.evaluationTime;
            anim = truck.animType;
            typeMultiplier = truck.typeMultiplier;
            StarTposX = truck.startPosition.x;
            StartposZ = truck.startPosition.z;
            rotY = truck.rotation;
            crashed = truck.crashed;
            prefabIndex = truck.prefabIndex;
            cityIndex = truck.cityIndex;
        }

        /// <summary>
        /// Rebuilds one NPC car from its prefab index, restores its motion, and counts it as a
        /// working car of its city.
        /// </summary>
        public void Load() {
            npcCar aTruck = npcCar.loadBusFromSave(prefabIndex);


            if (OnThisRoadIndex >= 0) {
                aTruck.onThisRoad = SaveGame.roads[OnThisRoadIndex];
            }
            if (dirRoadIndex >= 0) {
                aTruck.NextRoad = SaveGame.roads[dirRoadIndex];
            }

            aTruck.transform.eulerAngles = new Vector3(0, rotationX, 0);

            aTruck.speed = speed;
            aTruck.evaluationTime = evaTime;
            aTruck.animType = anim;
            aTruck.typeMultiplier = typeMultiplier;

            aTruck.rotation = rotY;

            aTruck.cityIndex = cityIndex;

            aTruck.transform.position = new Vector3(curposX, 0, curposZ);
            // On roads whose bodyResult is 100 or 101 the car and its start position are raised to
            // 0.267.
            if (aTruck.onThisRoad) {
                if (aTruck.onThisRoad.bodyResult == 100 || aTruck.onThisRoad.bodyResult == 101) {
                    aTruck.transform.position = new Vector3(aTruck.transform.position.x, 0.267f, aTruck.transform.position.z);
                    aTruck.startPosition = new Vector3(StarTposX, 0.267f, StartposZ);

                }
                else
                    aTruck.startPosition = new Vector3(StarTposX, 0, StartposZ);
            }
            else
                aTruck.startPosition = new Vector3(StarTposX, 0, StartposZ);

            GameManager.instance.cities[cityIndex].workingCars++;

            if (crashed) {
                aTruck.crash();
            }
            // A moving car gets its running sound clip, but its audio source is turned off; a
            // crashed car standing still is set to scrap.
            if (speed > 0) {
                aTruck.audio.clip = aTruck.ongoingSound;
                aTruck.audio.enabled = false;
            }
            else if (crashed) {
                aTruck.setScrap();
            }

            // A car with a current road restarts its animation; a car without one is replaced
            // through its city's instantiateCarFromCrash and then destroyed.
            if (aTruck.onThisRoad != null) {
                aTruck.calculateAnimation();
            }
            else {
                GameManager.instance.cities[aTruck.cityIndex].instantiateCarFromCrash();
                aTruck.destroy();
            }

            vehicleNavigation.setCellsUnconditianaly(aTruck.transform.position, ref aTruck.currentCellPosX, ref aTruck.currentCellPosZ, aTruck);

        }

        int RoadToIndex(RoadScript compare) {
            if (compare == null) { return -1; }
            for (int i = 0; i < SaveGame.basicRoads.Length; i++) {
                if (SaveGame.basicRoads[i] == compare) {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Position of the depot in depots, or -1.
        /// </summary>
        int StationToIndex(TruckDepot busStation) {
            if (busStation == null) { return -1; }
            for (int i = 0; i < SaveGame.depots.Count; i++) {
                if (SaveGame.depots[i] == busStation) {
                    return i;
                }
            }
            return -1;
        }
    }
    #endregion

    #region Cities
    /// <summary>
    /// One revealed city: stats, factory and warehouse, quarters, and every building with its
    /// quarter and slot. The constructor runs during save; load runs from loadCities after the
    /// city's quarters are rebuilt.
    /// </summary>
    [Serializable]
    public class CityData {

        public int population;
        public float cityValue;
        public float nextBuildBreak;
        public BuildingData[] buildings;
        public float passangers;
        public int[] passangersSorted;
        public int index;

        /// <summary>
        /// Six floats per quarter that has content: quarter index, SkyValue, then four price
        /// values.
        /// </summary>
        public float[] quarterValues;
        /// <summary>
        /// Six ints per quarter that has content, in step with quarterValues: quarter index,
        /// blockedSky as 0 or 1, then four blocked values.
        /// </summary>
        public int[] blockedQuarters;

        public GameManager.Resource production;
        public GameManager.cityType type;
        public float lowestClosedBuildingPrice;
        public int level;
        public float greenRotation;

        /// <summary>
        /// Factory and warehouse fields are filled only for cities above level 1.
        /// </summary>
        public float FactoryPosX, FactoryPosZ, FactoryRotY;
        public int FactoryLvl;
        public int FactoryXp;

        public float WarehousePosX, WarehousePosZ, WarehouseRotY;

        public float resources;
        /// <summary>
        /// Warehouse stock in the order boxes, bricks, wood, coal, oil.
        /// </summary>
        public int[] materialsStoredInWarehouse;

        /// <summary>
        /// Time left until the warehouse's next consumption, relative to the save clock.
        /// </summary>
        public float TimeToNextConsumption;

        public string nameCity;
        public string shortcut;

        public GameManager.cityType[] intermediaryCities;

        //quarter archs
        public float[] quarterPosX;
        /// <summary>
        /// Together with quarterPosX and quarterSeeds, one entry per quarter in city.quarters
        /// order; loadCities passes all three to init.
        /// </summary>
        public float[] quarterPosZ;
        public int[] quarterSeeds;



        /// <summary>
        /// Copies city stats and, above level 1, factory and warehouse state, then walks every
        /// quarter to record its position, seed, buildings and, for quarters with content, their
        /// value and block blocks.
        /// </summary>
        public CityData(CityScript city) {
            List<BuildingData> buildings = new List<BuildingData>();
            List<float> values = new List<float>();
            List<int> blockQuarters = new List<int>();
            List<int> seeds = new List<int>();
            production = city.production;
            shortcut = city.shortcut;
            nameCity = city.name;
            population = city.population;
            nextBuildBreak = city.breakLimit;
            cityValue = city.currentRatingBilancy;
            passangers = city.passangers;
            passangersSorted = city.passangersSorted;
            index = city.indexInArray;
            lowestClosedBuildingPrice = city.lowestClosedBuildingPrice;
            level = city.level;
            type = city.typeOfCity;
            intermediaryCities = city.intermediaryCities.ToArray();
            greenRotation = city.GreensLevel.transform.eulerAngles.y;
            if (city.level > 1) {
                FactoryPosX = city.fac.transform.position.x;
                FactoryPosZ = city.fac.transform.position.z;
                FactoryRotY = city.fac.transform.eulerAngles.y;

                WarehousePosX = city.cityWareHouse.transform.position.x;
                WarehousePosZ = city.cityWareHouse.transform.position.z;
                WarehouseRotY = city.cityWareHouse.transform.eulerAngles.y;

                materialsStoredInWarehouse = new int[] {
                    city.cityWareHouse.boxes,
                    city.cityWareHouse.bricks,
                    city.cityWareHouse.wood,
                    city.cityWareHouse.coal,
                    city.cityWareHouse.oil,
                };

                TimeToNextConsumption = city.cityWareHouse.NextTimeEvaluation - Time.time;
                FactoryLvl = city.fac.lvl;
                FactoryXp = city.fac.XP;

                resources = city.resources;
            }
            List<float> quarterPosX = new List<float>();
            List<float> quarterPosZ = new List<float>();

            for (int i = 0; i < city.quarters.Count; i++) {
                quarterPosX.Add(city.quarters[i].transform.position.x);
                quarterPosZ.Add(city.quarters[i].transform.position.z);
                seeds.Add(city.quarters[i].seed);
                // A quarter counts as having content when it has a building, a skyscraper, or any
                // blocked entry above 0.
                bool isAdded = false;
                for (int j = 0; j < city.quarters[i].buildingScripts.Length; j++) {
                    if (city.quarters[i].buildingScripts[j] != null) {
                        buildings.Add(new BuildingData(city.quarters[i].buildingScripts[j], j, i, city.closedBuildings.Contains( city.quarters[i].buildingScripts[j])));
                        isAdded = true;
                    }
                }
                if (city.quarters[i].SkyScript != null) {
                    buildings.Add(new BuildingData(city.quarters[i].SkyScript, -1, i, city.closedBuildings.Contains(city.quarters[i].SkyScript)));
                    isAdded = true;
                }
                if (!isAdded) {
                    for (int k = 0; k < city.quarters[i].blocked.Length; k++) {
                        if (city.quarters[i].blocked[k] > 0) {
                            isAdded = true;
                            break;
                        }
                    }
                }

                // e.g. quarter 3 with SkyValue 7 and prices {1, 2, 3, 4} adds [3, 7, 1, 2, 3, 4]
                // to values and [3, sky flag, four blocked values] to blockQuarters, six entries
                // each.
                if (isAdded) {
                    values.Add(i);
                    blockQuarters.Add(i);

                    values.Add(city.quarters[i].SkyValue);

                    values.AddRange(city.quarters[i].priceValues);

                    blockQuarters.Add(city.quarters[i].blockedSky ? 1 : 0);

                    blockQuarters.AddRange(city.quarters[i].blocked);

                }

            }
            this.quarterPosX = quarterPosX.ToArray();
            this.quarterPosZ = quarterPosZ.ToArray();
            this.quarterSeeds = seeds.ToArray();
            this.buildings = buildings.ToArray();
            quarterValues = values.ToArray();
            blockedQuarters = blockQuarters.ToArray();
        }
    
    /// <summary>
    /// Writes the saved stats into the city, builds factory and warehouse or level 1 state, places
    /// buildings, restores quarter values and blocks, recalculates every quarter and creates the
    /// city detail panel.
    /// </summary>
    public void load(CityScript city)
    {
            city.population = population;
            city.breakLimit = nextBuildBreak;
            city.currentRatingBilancy = cityValue;
            city.passangers = passangers;
            city.passangersSorted = passangersSorted;
            // Rounds up, e.g. 12.3 passengers gives 13.
            city.nextPassangerSorting = Mathf.CeilToInt(passangers);
            // Material arrays are indexed by the city type; the CB set is used when
            // terrainColorisator.useGreenTerrain is 2 or more.
            if (terrainColorisator.useGreenTerrain >= 2) {
                city.render.material = GameManager.instance.MaterialsOfCitiesCB[(int)type];
            }
            else {
                city.render.material = GameManager.instance.MaterialsOfCities[(int)type];
            }

            city.shortcut = shortcut;
            city.name = nameCity;
            city.typeOfCity = type;
            city.production = production;
            city.loaded = true;
            city.lowestClosedBuildingPrice = lowestClosedBuildingPrice;
            city.intermediaryCities.AddRange(intermediaryCities);
        // Factory, warehouse stock and timer are restored only above level 1; otherwise initLevel1
        // runs.
        if (level > 1) {
                city.setLevelFromLoad(level);
                city.loadFactory(new Vector3(FactoryPosX, 0, FactoryPosZ), new Vector3(0, FactoryRotY, 0), new Vector3(WarehousePosX, 0, WarehousePosZ), new Vector3(0, WarehouseRotY, 0));
                city.fac.loadAtLevel(FactoryLvl);
                city.fac.XP = FactoryXp;

                city.resources = resources;
                city.cityWareHouse.setResourcesBoxes(materialsStoredInWarehouse[0]);
                city.cityWareHouse.setResourcesBricks(materialsStoredInWarehouse[1]);
                city.cityWareHouse.setResourcesWood(materialsStoredInWarehouse[2]);
                city.cityWareHouse.setResourcesCoal(materialsStoredInWarehouse[3]);
                city.cityWareHouse.setResourcesOil(materialsStoredInWarehouse[4]);

                city.cityWareHouse.NextTimeEvaluation = Time.time + TimeToNextConsumption;
                
            }
            else {
                city.initLevel1();
            }
            city.level = level;
            city.GreensLevel.transform.eulerAngles = new Vector3(0, greenRotation, 0);

            // Each building goes into the quarter at its saved index.
            for (int i = 0; i < buildings.Length; i++) {

                buildings[i].load(city.quarters[buildings[i].QuarterIndex], city);
            }

            // Steps six entries at a time through both parallel arrays, e.g. i = 6 reads the
            // second stored quarter.
            for (int i = 0; i < quarterValues.Length; i += 6) {

                TesterScript quarter = city.quarters[blockedQuarters[i]];
                quarter.SkyValue = quarterValues[i + 1];
                quarter.priceValues[0] = quarterValues[i + 2];
                quarter.priceValues[1] = quarterValues[i + 3];
                quarter.priceValues[2] = quarterValues[i + 4];
                quarter.priceValues[3] = quarterValues[i + 5];

                quarter.blockedSky = blockedQuarters[i + 1] == 1 ? true : false;
                quarter.blocked[0] = blockedQuarters[i + 2];
                quarter.blocked[1] = blockedQuarters[i + 3];
                quarter.blocked[2] = blockedQuarters[i + 4];
                quarter.blocked[3] = blockedQuarters[i + 5];

                // Every slot whose blocked value is 10 has its position collider disabled.
                for (int j = 0; j < 4; j++) {
                    if (quarter.blocked[j] == 10) {
                        quarter.PosCol[j].enabled = false;
                    }
                }

                // The core price is the price minus twice the building's rating cost when a
                // building stands in the slot, e.g. 50 - 2 * 10 = 30; an empty slot keeps the full
                // price.
                for (int j = 0; j < 4; j++) {
                    if (quarter.buildingScripts[j] != null) {
                        quarter.priceValuesCore[j] = quarter.priceValues[j] - quarter.buildingScripts[j].ratingCost * 2;
                    }
                    else {
                        quarter.priceValuesCore[j] = quarter.priceValues[j];
                    }
                }
            }

            // Every quarter recalculates its value after all saved values are in place.
            for (int i = 0; i < city.quarters.Count; i++) {
                city.quarters[i].recalcValue();
            }

            GUI_Tycoon.instance.createCityDetails(city);
        }

        
    }
    
    /// <summary>
    /// One building: type, prefab, rotation in quarter turns, slot in its quarter (-1 for the
    /// skyscraper), quarter index, closed state and height.
    /// </summary>
    [Serializable]
    public class BuildingData
    {
        public BuildingScript.type type;
        public int prefabIndex;
        public int rotation;
        public int positionInQuarter;
        public int QuarterIndex;
        public bool isEmpty;
        public float height;
        public BuildingData(BuildingScript bScript, int bIndex, int qIndex, bool closed) {
            prefabIndex = bScript.prefabIndex;
            // The angle is cast to int before the integer division, e.g. 270 degrees gives 3 and
            // 179.9 gives 1.
            rotation = (int)bScript.transform.eulerAngles.y / 90;
            positionInQuarter = bIndex;
            QuarterIndex = qIndex;
            isEmpty = closed;
            type = bScript.buildingType;
            height = bScript.transform.position.y;
        }

        /// <summary>
        /// Recreates the building at the skyscraper anchor or at the slot's collider position; a
        /// closed building is marked closed, added to the city's closed list and emptied.
        /// </summary>
        public void load(TesterScript inQuarter, CityScript city) {
            
            if (positionInQuarter == -1) {
                inQuarter.SkyScript = BuildingScript.instantiateBuilding(type, prefabIndex, rotation, height, isEmpty, inQuarter.Skycraper.transform.position);
                if (isEmpty) {
                    inQuarter.SkyScript.closed = true;
                    city.closedBuildings.Add(inQuarter.SkyScript);
                    inQuarter.SkyScript.leaveBuilding();
                }
            }
            else if (inQuarter.PosCol[positionInQuarter] != null) {
               
                // A regular building is placed only when the slot's collider exists.
                inQuarter.buildingScripts[positionInQuarter] = BuildingScript.instantiateBuilding(type, prefabIndex, rotation, height, isEmpty, inQuarter.PosCol[positionInQuarter].transform.position);
                if (isEmpty) {
                    inQuarter.buildingScripts[positionInQuarter].closed = true;
                    city.closedBuildings.Add(inQuarter.buildingScripts[positionInQuarter]);
                    inQuarter.buildingScripts[positionInQuarter].leaveBuilding();
                }
            }
           
        }
    }
    
    #endregion

}
