/*
 * Runs one game session in a Unity scene. Awake resets the shared registries, optionally restores
 * a save, reads the player's Steam achievement state and seeds UnityEngine.Random. It then builds
 * the world either procedurally (48 hidden cities on a jittered 7×7 grid, mountain ranges grown as
 * random walks, forests grown from seeds) or from a custom map's colour data. revealCity activates
 * one hidden city per call and counts revealed cities per type in sortedCities, which
 * getPassangerCityTarget draws from. Update ticks buildings, signals and NPC cars every frame. The
 * select methods set currentPrice and selectedPrefab and return the matching preview object for
 * the build tool.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;


public class GameManager : MonoBehaviour {

    public PreviewDiagonalRails prevRailsDiagonal;

    public UnityEngine.Mesh longRamp;
    public UnityEngine.Mesh shortRamp;
    public UnityEngine.Mesh blockSignal;
    public UnityEngine.Mesh chainSignal;

    public CustomMap customMap;



    public enum Difficulty { easy, medium, hard};
    /// <summary>
    /// Static, so the chosen difficulty keeps its value across scene loads. Awake copies it into
    /// difficultyInt, and the achievement code uses it to pick the easy, normal or hard key set.
    /// </summary>
    public static Difficulty difficulty= Difficulty.easy;

    /// <summary>
    /// When true, Awake restores the session from SaveGame under saveName instead of calling
    /// defaultStart. It also skips revealing a first city when a save instance exists.
    /// </summary>
    public static bool loadGame = false;

    public GameObject treesPreview;

    
    public Sprite busIconFotCharts;
    public Sprite TrainIconFotCharts;
    public Sprite planeIconFotCharts;
    public Sprite airshipIconFotCharts;
    public Sprite truckIconFotCharts;

    /// <summary>
    /// Name passed to SaveGame.LoadGame when loadGame is set.
    /// </summary>
    public static string saveName = "Autosave";
    public enum Resource { wood, oil, bricks, containers, coal, passanger, empty }

    public Sprite emptyIcon;

    /// <summary>
    /// Prefab and ...Prev preview pairs. In the select methods shown, the prefab is stored in
    /// selectedPrefab and the preview is returned to the caller.
    /// </summary>
    public GameObject roadSteelPrefab;
    public GameObject roadStonePrefab;
    public GameObject roadRampPrefab;
    public GameObject roadSteelPrev;
    public GameObject roadStonePrev;
    public GameObject roadRampPrev;

    public GameObject railSteelPrefab;
    public GameObject railStonePrefab;
    public GameObject railRampPrefab;
    public GameObject railSteelPrev;
    public GameObject railStonePrev;
    public GameObject railRampPrev;
    

    public DataStorage ds;


    /// <summary>
    /// Built in Awake with one block per entry of propertyBlockColors, each holding that colour
    /// under "_Color", so index i of both arrays refers to the same colour.
    /// </summary>
    public MaterialPropertyBlock[] allInstantiatedPropertyBlocks;
    public Color[] propertyBlockColors;


    /// <summary>
    /// Build rotation step read by selectRail: 0, 2, 4 and 6 choose straight rail, and any other
    /// value chooses diagonal rail.
    /// </summary>
    public static int rotation=0;

    /// <summary>
    /// Static balance; defaultStart sets it to startMoney for a new game.
    /// </summary>
    public static int money;
    


    public RoadMaster roadMaster;

    public AudioClip airplaneAStart;
    public AudioClip airplaneAStop;
    public AudioClip airplaneAFly;

    public AudioClip airplaneBStart;
    public AudioClip airplaneBStop;
    public AudioClip airplaneBFly;

    public Material redmaterial;
    public Material whitematerial;
    public Material yellowMaterial;

    public GameObject airshipPrefab;
    public GameObject airshipDocksPrefab;
    public GameObject airshipDocksPreview;

    public int removeForestCost = 400;
    public int plantForestCost = 100;
    

    public int airshipCost = 6000;
    public int airshipDockCost = 6500;

    /// <summary>
    /// Four purchase prices, paired by index with the four refunds in locoScrapRefund.
    /// </summary>
    public int[] locoCost = new int[] { 100, 400, 1250, 3000 };
    public int locoCostBUpgrade = 350;
    public int locoCostCUpgrade = 1200;
    public int locoCostC2Upgrade = 1000;

    public int[] locoScrapRefund = new int[] { 50, 200, 750, 2000 };


    /// <summary>
    /// Registries of live vehicles, cleared in Awake. The achievement checks compare their counts
    /// with 100, counting planes and airships together.
    /// </summary>
    public List<TrainScript> allTrains = new List<TrainScript>(64);
    public List<BusScript> allBuses = new List<BusScript>(128);
    public List<TruckScript> allTrucks = new List<TruckScript>(128);
    public List<AirPlane> allPlanes = new List<AirPlane>(32);
    /// <summary>
    /// NPC cars are ticked from UpdateVehicles rather than by their own Update, and destroyed
    /// entries are pruned during that pass.
    /// </summary>
    public List<npcCar> allNPCCars = new List<npcCar>(2048);
    public List<airship> allAirships = new List<airship>(16);

    public int SuperMachinesLeft = 0;

    public Color[] colorOfProducts;

    public GameObject helper;

    /// <summary>
    /// Set first thing in Awake, so other scripts and revealCity (which reads GameManager.instance)
    /// reach the active manager.
    /// </summary>
    public static GameManager instance;

    /// <summary>
    /// Only value 0 produces a rail in selectRail; any other value makes it return null.
    /// </summary>
    public int selection = 0;
    public GameObject SingleRail;
    public GameObject SingleRailPrev;

    public GameObject SingleRailDiagonal;
    public GameObject SingleRailDiagonalPrev;

    /// <summary>
    /// Every spawned city in spawn order. indexInArray and the seedsForCities entries are aligned
    /// with positions in this list.
    /// </summary>
    public List<CityScript> cities = new List<CityScript>(50);
    public List<CityScript> citiesRevealed = new List<CityScript>(50);

    /// <summary>
    /// Spacing of the 7×7 city grid and the total random jitter around each grid point, both in
    /// world units; SpawnCities traces a position.
    /// </summary>
    public float gridDistance = 30;
    public float gridDifference = 10;

    /// <summary>
    /// Bounds for Random.Range in revealCity. The upper bound is exclusive, so with 10 and 100 the
    /// base value is 10..99.
    /// </summary>
    public int minimalcitySize = 10;
    public int maximalcitySize = 100;
    
    public int maxCityDistance1=3;
    public int maxCityDistance2 = 5;
    public int maxCityDistance3 = 8;
    public float maxCityDistance2H = 4.5f;
    public int lvlUp2 = 150;
    public int lvlUp3 = 3500;
    public int minimalPopulation = 30;

    /// <summary>
    /// Square forest area in world units. With -250 and 300 the grid in SpawnForrests is 550 cells
    /// wide. MinAreaCustom offsets the 512-cell custom-map grid so that it spans -256..255.
    /// </summary>
    public int MinArea = -250;
    public int MinAreaCustom = -256;
    public int MaxArea = 300;
    public float MaxCityDistance = 5;
    /// <summary>
    /// Chance, per neighbour and per round, that a forest seed spreads. It is multiplied by
    /// DegradChance after each of the precision rounds.
    /// </summary>
    public float ChanceToLiveForrest = 0.4f;
    public static int maxForrestSize = 10;
    public float DegradChance=0.5f;
    public int precision = 2;
    /// <summary>
    /// Number of cityType values; sortedCities and getPassangerCityTarget loop over this many
    /// types.
    /// </summary>
    public const int citiesTypeCount = 7;


    /// <summary>
    /// Forest seed count used by SpawnForrests. SpawnForrestCustom turns it into a colour threshold
    /// relative to forrestSeedsDense. The three presets below are the values it is set against.
    /// </summary>
    public static int numberOfSeedsForForrests = 500;
    public static int forrestSeedsLow = 500;
    public static int forrestSeedsNormal = 1000;
    public static int forrestSeedsDense = 1600;

    /// <summary>
    /// Number of mountain ranges grown by spawnMountains. spawnMountainsCustom turns it into a
    /// threshold relative to MountainsDense.
    /// </summary>
    public static int rangesOnMap = 50;
    public static int MountainsLow = 50;
    public static int MountainsNormal = 125;
    public static int MountainsDense = 200;

    /// <summary>
    /// Passed as the layer mask to Physics.Raycast in SpawnForrests, so only colliders on the layer
    /// of bit 16 clear a forest cell.
    /// </summary>
    public const int mountainLayer = 65536;
    /// <summary>
    /// Money granted and recorded as a reward by defaultStart.
    /// </summary>
    public const int startMoney = 1000;

    /// <summary>
    /// Starting survival chance of each mountain range. After each placed mountain it is multiplied
    /// by rangeDegrad, and the range ends when a random value exceeds it.
    /// </summary>
    public float RangeChance = 0.9f;
    public float rangeDegrad = 0.66f;
    public int MinAreaMountain = -300;
    public int MaxAreaMountain = 300;
    public float MaxCityDistanceMountain = 10;
    /// <summary>
    /// Mountains must be at least minDistanceMountain apart: within one range in spawnMountains,
    /// and across the whole map in spawnMountainsCustom. Each walk step has a length between
    /// minDistanceMountain and maxDistanceMountain.
    /// </summary>
    public float minDistanceMountain = 8.5f;
    public float maxDistanceMountain = 12;

    /// <summary>
    /// Static world seed; a negative value means unset, and defaultStart then draws one. Awake
    /// reseeds UnityEngine.Random with it before generating terrain.
    /// </summary>
    public static int seed = -1;

    public GameObject ExplosionCars;

    /// <summary>
    /// Applied to basicTownHall by defaultStart.
    /// </summary>
    public static string homeTownname = "Hometown";
    public static string homeTownnameShortcut = "Ho";

    public static float[] FacProduction = new float[] { 0.06f, 0.09f, 0.15f, 0.25f };

    public Texture2D[] mountainSprites;

    public Color aggresive;

    /// <summary>
    /// Pixel arrays copied from mountainSprites by Call, after which mountainSprites is set to
    /// null.
    /// </summary>
    public List<Color[]> mountainSpritesColors;

    public GameObject explosion;

    public GameObject CrossPreview;
    public GameObject CrossPreviewGray;

    public GameObject railTunelPreview;
    public GameObject railTunelPrefab;
    public GameObject roadTunelPreview;
    public GameObject roadTunelPrefab;


    public GameObject TrainStationPreview;
    public GameObject TrainStation;


    public GameObject junctionSwitchesCasual;
    public GameObject junctionSwitchesDiagonal;
    public GameObject junctionSwitchesCurve;
    public GameObject junctionSwitchesCurveRot;
    public GameObject junctionSwitchesSmallCurveA;
    public GameObject junctionSwitchesSmallCurveRotA;
    public GameObject junctionSwitchesSmallCurveB;
    public GameObject junctionSwitchesSmallCurveRotB;

    /// <summary>
    /// City name pool, index-aligned with shortcuts. SpawnCities removes each pair it uses, and
    /// Awake may refill both from TextHolder.
    /// </summary>
    public List<string> names;
    public List<string> shortcuts;

    /// <summary>
    /// One generation seed per city. defaultStart sizes it to 49 (or to the custom map's city
    /// count), and assignSeedsToCities resizes it to cities.Count.
    /// </summary>
    public int[] seedsForCities;

    public GameObject BusA;
    public GameObject BusB;
    public GameObject BusC;

    public GameObject truckA;
    public GameObject truckB;
    public GameObject truckC;

    public GameObject depot;
    public GameObject depotPreview;

    public GameObject LocoA;
    public GameObject LocoB;
    public GameObject LocoC;
    public GameObject LocoD;

    public GameObject VagoonPeople;
    public GameObject VagoonPeople2;

    public RailMaster railMaster;

    public GameObject VagoonResource;
    /// <summary>
    /// Index into spawnOrder for revealCity and the reveal count used for town achievements. Awake
    /// adds 2 to it after loading a save.
    /// </summary>
    public int numberOfrevealedCities;
    /// <summary>
    /// Static flag set by selectRail and selectStation; it is true while diagonal rail is the
    /// current selection.
    /// </summary>
    public static bool diagonal = false;

    /// <summary>
    /// Home town. defaultStart names it, and revealCity uses it as the "nothing found" value when
    /// searching for a city to reveal.
    /// </summary>
    public CityScript basicTownHall;

    /// <summary>
    /// SpawnCities picks one of these at random for each grid point.
    /// </summary>
    public CityScript[] cityPrefab;

    public List<BuildingScript> houses;
    public List<BuildingScript> apartmens;
    public List<BuildingScript> scycrapers;
    public List<BuildingScript> hirises;

    public GameObject Quarter;
    public GameObject[] Trees;
    public GameObject ForrestBase;
    /// <summary>
    /// allRemovedForrests holds forests that were created inactive because Forrest.verifyForrest
    /// rejected their position.
    /// </summary>
    public List<Forrest> allRemovedForrests = new List<Forrest>();
    public List<Forrest> allSpawnedForrests = new List<Forrest>();

    public GameObject[] mountainPrefabs;

    public GameObject bricksFactory;
    public GameObject woodFactory;
    public GameObject petrolFactory;
    public GameObject containerFactory;
    public GameObject weirdFactory;

    /// <summary>
    /// City activated by the previous revealCity call; the next reveal searches near it about 60%
    /// of the time.
    /// </summary>
    public CityScript lastRevealedCity = null;
    public float factoryHeight = 0.003f;

    public Color[] ColorsOfCities;

    /// <summary>
    /// Seven values, matching citiesTypeCount, used to index ColorsOfCities, both material arrays
    /// and sortedCities.
    /// </summary>
    public enum cityType {green, yellow, purple, red, gray, brown, blue };

    /// <summary>
    /// Indexed by cityType. The CB array is used instead when terrainColorisator.useGreenTerrain is
    /// 2 or more.
    /// </summary>
    public Material[] MaterialsOfCities;
    public Material[] MaterialsOfCitiesCB;
    /// <summary>
    /// Type given to the n-th revealed city when a custom map does not supply colours. Without a
    /// custom map its length also caps the number of reveals.
    /// </summary>
    public cityType[] spawnOrder;
    
    /// <summary>
    /// Per-reveal passenger thresholds. Awake multiplies them by 1.5 on easy and medium, and
    /// getBreakPoint sums them to locate the millionth passenger.
    /// </summary>
    public int[] transportedPassangersToReveal;
    public int transportedPassangers = 0;
    /// <summary>
    /// Number of revealed cities per cityType, incremented in revealCity and read by
    /// getPassangerCityTarget.
    /// </summary>
    public int[] sortedCities = new int[7];

     
    public DisplayCityData DisplayCityPrefab;

    public int totalPopulation = 0;

    public Sprite coalIcon;
    public Sprite logsIcon;
    public Sprite bricksIcon;
    public Sprite oilIcon;
    public Sprite containerIcon;

    public PriceDisplayHolder priceDisplay;

    // For building cost
    public int priceOfRail=2;
    public int priceOfRailTunnel=50;
    public int priceOfRoadTunnel = 30;
    public int priceOfDiagonalRail= 3;
    public int priceOfBasicTrainStation=150;
    public int priceOfRoad = 1;
    public int priceOfBasicAirfield = 10000;
    public int priceOfUpgradedAirfield = 25000;
    public int priceOfUpgradedTrainStation2 = 3250;
    public int priceOfUpgradedTrainStation = 750;
    
    public int priceOfAeroplaneBasic=3500;
    public int priceOfUpgradeToAeroplaneAdvanced=14000;
    public int priceOfAeroplaneAdvanced = 16000;
    public int priceOfScrapPlaneA= 1500;
    public int priceOfScrapPlaneB=10000;

    public int priceofBasicBusStop=60;
    public int priceofUpgradedBusStop = 300;
    public int priceofUpgradedBusStop2 = 1000;

    /// <summary>
    /// Price of the currently selected build piece, set by each select method together with
    /// selectedPrefab.
    /// </summary>
    public int currentPrice = 0;


    public int trainstationLevel2Capacity = 225;
    public int trainstationLevel3Capacity = 2700;
    public int busStationLevel2Capacity = 75;
    public int busStationLevel3Capacity = 150;

    public float[] Fac1LvlUP = new float[] { 5, 15, 60, 300, 1500 };

    /// <summary>
    /// Starts at -1, so the first Update sees a difference from totalPopulation and refreshes the
    /// population text.
    /// </summary>
    public int lastUpdatedPop = -1;


    public int[] stationDistances;
   

    public int busACost = 10;
    public int busBCost = 45;
    public int busCCost = 225;
    public int truckACost = 10;
    public int truckBCost = 45;
    public int truckCCost = 225;

    public int upgradeBusB = 40;
    public int upgradeBusC = 220;
    public int upgradeBusC2 = 200;

    public int upgradetruckB = 40;
    public int upgradetruckC = 220;
    public int upgradetruckC2 = 200;
    public int priceOfTruckDepot = 250;

    public GameObject plane1;
    public GameObject plane2;

    public GameObject airport;
    public GameObject airportPrev;

    public float TrainHeight = 0.03f;
    
    /// <summary>
    /// Object the build tool places; each select method sets it while returning the matching
    /// preview.
    /// </summary>
    public GameObject selectedPrefab;
    public GameObject roadPrefab;
    public GameObject roadPrev;

    public GameObject busStop;
    public GameObject busStopPrev;

    public Transform cameraTransform;

    public bool mainScreen = false;

    public GameObject warehouse;

   
    public List<Resource> allbasicResources;


    /// <summary>
    /// Cars waiting to leave a parking spot; Update asks each of them to search for an exit at most
    /// every five seconds.
    /// </summary>
    public List<npcCar> parkedCars= new List<npcCar>();

    public GameObject[] regularCarPrefabs;


    /// <summary>
    /// Time.time after which Update may retry the parked cars again.
    /// </summary>
    private float nextevaTime;

    

    public Sprite passangerSprite;

    public minimapScript minimap;

    public static int difficultyInt;

    public Material originalMaterial;
    public Material replacementMaterial;
    public Material originalMaterialInst;
    public Material replacementMaterialInst;

    /// <summary>
    /// Per-difficulty achievement flags. True means already unlocked, or achievements unavailable,
    /// and the matching check method then does nothing.
    /// </summary>
    public bool hasSkyscraper;
    public bool hasStation;
    public bool hasAirLink;
    public bool has100Planes;
    public bool has100Trains;
    public bool has100Buses;
    public bool has1Mpas;

    /// <summary>
    /// Set by getBreakPoint: the revealed-city count and the remaining passenger count that
    /// together mark one million transported passengers.
    /// </summary>
    private int milionthCity;
    private int milionthRest;

    /// <summary>
    /// Raised by newCity and compared with 4, 14 and 24 to unlock the city tiers.
    /// </summary>
    public int bigCities = 0;

    /// <summary>
    /// Highest city tier (5/15/25) and town tier (15/25/35) already held. Both are read from Steam
    /// at start and raised on unlock; a value of 100 blocks every tier.
    /// </summary>
    private int lastCityAchievement;
    private int lastAchievement;

    /// <summary>
    /// Calls CallUpdate on each NPC car and removes entries that compare equal to null, as a
    /// destroyed Unity object does. After RemoveAt the index steps back, so the element shifted
    /// into slot i is not skipped.
    /// </summary>
    private void UpdateVehicles()
    {
        for (int i = 0; i < allNPCCars.Count; i++)
        {
            if (allNPCCars[i] == null)
            {
                allNPCCars.RemoveAt(i);
                i--;
            }
            else allNPCCars[i].CallUpdate();
        }
    }


    public const float constValue = 2.0f;

    /// <summary>
    /// Picks a city type other than ignoreThistype, weighted by how many revealed cities each type
    /// has. The draw covers numberOfrevealedCities minus the ignored type's count, and a running
    /// sum over the other types finds the bucket. Example: counts {2,3,0,1,0,0,0}, 6 revealed,
    /// ignore type 1. Then val is 3 and rng is 0..2. rng 0 or 1 returns 0 (sum 2). rng 2 passes
    /// type 2 (sum still 2) and returns 3 (sum 3). If no bucket exceeds rng, the result is 0.
    /// </summary>
    public int getPassangerCityTarget(cityType ignoreThistype)
    {
        int val=numberOfrevealedCities - sortedCities[(int)ignoreThistype];

        int rng = UnityEngine.Random.Range(0, val);

        int a = 0;
        for(int i=0;i< citiesTypeCount; i++)
        {
            if (i == (int) ignoreThistype) continue;

            a += sortedCities[i];
            if (a > rng)
            {
                return i;
            }
               
        }

        return 0;
    }



    public Color getColour(cityType type)
    {
        return ColorsOfCities[(int)type];
    }

    /// <summary>
    /// Maps a resource to its icon; any value outside the listed cases gives null.
    /// </summary>
    public Sprite getProduction(Resource res)
    {
        switch (res)
        {
            case Resource.bricks:
                return bricksIcon;
            case Resource.containers:
                return containerIcon;
            case Resource.wood:
                return logsIcon;
            case Resource.oil:
                return oilIcon;
            case Resource.coal:
                return coalIcon;
            case Resource.passanger:
                return passangerSprite;
            case Resource.empty:
                return emptyIcon;
            default:
                return null;
        }
    }


    /// <summary>
    /// Coroutine that waits two frames before clearing SaveGame.loading and refreshing the signal
    /// animations. The flag therefore stays set through the frames right after Awake's synchronous
    /// load steps.
    /// </summary>
    IEnumerator deactivateLoading()
    {
        yield return null;
        yield return null;
        SaveGame.loading = false;
        railSwitch.updateSemaforAnimation();
    }

    /// <summary>
    /// Reads the easy town achievements from the highest tier down and stores the first one held in
    /// lastAchievement. If none is held, the field keeps its value. An exception from the Steam API
    /// is logged and leaves the field unchanged.
    /// </summary>
    private void setTownEasy()
    {
        try
        {
            bool value;

            Steamworks.SteamUserStats.GetAchievement("TOWN_35_EASY", out value);
            if (value == true)
            {
                lastAchievement = 35;
                return;
            }

            Steamworks.SteamUserStats.GetAchievement("TOWN_25_EASY", out value);
            if (value == true)
            {
                lastAchievement = 25;
                return;
            }

            Steamworks.SteamUserStats.GetAchievement("TOWN_15_EASY", out value);
            if (value == true)
            {
                lastAchievement = 15;
                return;
            }
        }
        catch (Exception e)
        {
            Debug.LogError(e + "  Achievements deactivated ");
        }
    }

    /// <summary>
    /// Same top-down lookup for the easy city tiers 25, 15 and 5, stored in lastCityAchievement.
    /// </summary>
    private void setCityEasy()
    {
        try
        {
            bool value;

            Steamworks.SteamUserStats.GetAchievement("CITY_25_EASY", out value);
            if (value == true)
            {
                lastCityAchievement = 25;
                return;
            }

            Steamworks.SteamUserStats.GetAchievement("CITY_15_EASY", out value);
            if (value == true)
            {
                lastCityAchievement = 15;
                return;
            }

            Steamworks.SteamUserStats.GetAchievement("CITY_5_EASY", out value);
            if (value == true)
            {
                lastCityAchievement = 5;
                return;
            }

        }
        catch (Exception e)
        {
            Debug.LogError(e + "  Achievements deactivated ");
        }
    }

    /// <summary>
    /// Same top-down town lookup as setTownEasy, using the normal-difficulty keys.
    /// </summary>
    private void setTownMedium()
    {
        try
        {
            bool value;

            Steamworks.SteamUserStats.GetAchievement("TOWN_35_NORMAL", out value);
            if (value == true)
            {
                lastAchievement = 35;
                return;
            }

            Steamworks.SteamUserStats.GetAchievement("TOWN_25_NORMAL", out value);
            if (value == true)
            {
                lastAchievement = 25;
                return;
            }

            Steamworks.SteamUserStats.GetAchievement("TOWN_15_NORMAL", out value);
            if (value == true)
            {
                lastAchievement = 15;
                return;
            }

        }
        catch (Exception e)
        {
            Debug.LogError(e + "  Achievements deactivated ");
        }
    }

    /// <summary>
    /// Same top-down city lookup as setCityEasy, using the normal-difficulty keys.
    /// </summary>
    private void setCityMedium()
    {
        try
        {
            bool value;

            Steamworks.SteamUserStats.GetAchievement("CITY_25_NORMAL", out value);
            if (value == true)
            {
                lastCityAchievement = 25;
                return;
            }

            Steamworks.SteamUserStats.GetAchievement("CITY_15_NORMAL", out value);
            if (value == true)
            {
                lastCityAchievement = 15;
                return;
            }

            Steamworks.SteamUserStats.GetAchievement("CITY_5_NORMAL", out value);
            if (value == true)
            {
                lastCityAchievement = 5;
                return;
            }


        }
        catch (Exception e)
        {
            Debug.LogError(e + "  Achievements deactivated ");
        }
    }

    /// <summary>
    /// Same top-down town lookup as setTownEasy, using the hard-difficulty keys.
    /// </summary>
    private void setTownHard()
    {
        try
        {
            bool value;

            Steamworks.SteamUserStats.GetAchievement("TOWN_35_HARD", out value);
            if (value == true)
            {
                lastAchievement = 35;
                return;
            }

            Steamworks.SteamUserStats.GetAchievement("TOWN_25_HARD", out value);
            if (value == true)
            {
                lastAchievement = 25;
                return;
            }

            Steamworks.SteamUserStats.GetAchievement("TOWN_15_HARD", out value);
            if (value == true)
            {
                lastAchievement = 15;
                return;
            }

        }
        catch (Exception e)
        {
            Debug.LogError(e + "  Achievements deactivated ");
        }
    }


    /// <summary>
    /// Same top-down city lookup as setCityEasy, using the hard-difficulty keys.
    /// </summary>
    private void setCityHard()
    {
        try
        {
            bool value;

            Steamworks.SteamUserStats.GetAchievement("CITY_25_HARD", out value);
            if (value == true)
            {
                lastCityAchievement = 25;
                return;
            }

            Steamworks.SteamUserStats.GetAchievement("CITY_15_HARD", out value);
            if (value == true)
            {
                lastCityAchievement = 15;
                return;
            }

            Steamworks.SteamUserStats.GetAchievement("CITY_5_HARD", out value);
            if (value == true)
            {
                lastCityAchievement = 5;
                return;
            }


        }
        catch (Exception e)
        {
            Debug.LogError(e + "  Achievements deactivated ");
        }
    }

    #region Achievements
    /// <summary>
    /// Unlocks the first-skyscraper achievement for the current difficulty once. The flag is set
    /// before the Steam call, so a failing call is not retried this session. Unlike newCity, no
    /// StoreStats call follows.
    /// </summary>
    public void checkSkyScraper()
    {
        if (!hasSkyscraper)
        {
            hasSkyscraper = true;
            try
            {
                switch (difficulty)
                {
                    case Difficulty.easy:
                        Steamworks.SteamUserStats.SetAchievement("1ST_SKYSCAPER_EASY");
                        break;

                    case Difficulty.medium:
                        Steamworks.SteamUserStats.SetAchievement("1ST_SKYSCAPER_NORMAL");
                        break;

                    case Difficulty.hard:
                        Steamworks.SteamUserStats.SetAchievement("1ST_SKYSCAPER_HARD");
                        break;

                }
            }
            catch (Exception e)
            {
                Debug.LogError(e + "  Achievements deactivated ");
            }
        }
    }

    /// <summary>
    /// Fires once, the first time at least 100 trains are registered while the flag is false.
    /// </summary>
    public void checkAllTrains()
    {
        if (!has100Trains && allTrains.Count >= 100)
        {
            has100Trains = true;
            try
            {
                switch (difficulty)
                {
                    case Difficulty.easy:
                        Steamworks.SteamUserStats.SetAchievement("100_TRAIN_EASY");
                        break;

                    case Difficulty.medium:
                        Steamworks.SteamUserStats.SetAchievement("100_TRAIN_NORMAL");
                        break;

                    case Difficulty.hard:
                        Steamworks.SteamUserStats.SetAchievement("100_TRAIN_HARD");
                        break;

                }
            }

            catch (Exception e)
            {
                Debug.LogError(e + "  Achievements deactivated ");
            }
        }
    }

    /// <summary>
    /// Planes and airships count together toward the threshold of 100.
    /// </summary>
    public void checkAllPlanes()
    {
        if (!has100Planes && allPlanes.Count + allAirships.Count >= 100)
        {
            has100Planes = true;
            try
            {
                switch (difficulty)
                {
                    case Difficulty.easy:
                        Steamworks.SteamUserStats.SetAchievement("100_AIRPLANE_EASY");
                        break;

                    case Difficulty.medium:
                        Steamworks.SteamUserStats.SetAchievement("100_AIRPLANE_NORMAL");
                        break;

                    case Difficulty.hard:
                        Steamworks.SteamUserStats.SetAchievement("100_AIRPLANE_HARD");
                        break;

                }
            }
            catch (Exception e)
            {
                Debug.LogError(e + "  Achievements deactivated ");
            }

        }
    }

    /// <summary>
    /// Fires once when at least 100 buses are registered.
    /// </summary>
    public void checkAllBuses()
    {
        if (!has100Buses && allBuses.Count >= 100)
        {
            has100Buses = true;
            try
            {
                switch (difficulty)
                {
                    case Difficulty.easy:
                        Steamworks.SteamUserStats.SetAchievement("100_BUS_EASY");
                        break;

                    case Difficulty.medium:
                        Steamworks.SteamUserStats.SetAchievement("100_BUS_NORMAL");
                        break;

                    case Difficulty.hard:
                        Steamworks.SteamUserStats.SetAchievement("100_BUS_HARD");
                        break;

                }
            }
            catch (Exception e)
            {
                Debug.LogError(e + "  Achievements deactivated ");
            }
        }
    }

    /// <summary>
    /// Fires when the revealed-city count has reached milionthCity and transportedPassangers has
    /// reached milionthRest, the split computed by getBreakPoint.
    /// </summary>
    public void checkPassengers()
    {
        if (!has1Mpas && citiesRevealed.Count >= milionthCity && transportedPassangers >= milionthRest)
        {
            has1Mpas = true;
            try
            {
                switch (difficulty)
                {
                    case Difficulty.easy:
                        Steamworks.SteamUserStats.SetAchievement("PASSENGER_EASY");
                        break;

                    case Difficulty.medium:
                        Steamworks.SteamUserStats.SetAchievement("PASSENGER_NORMAL");
                        break;

                    case Difficulty.hard:
                        Steamworks.SteamUserStats.SetAchievement("PASSENGER_HARD");
                        break;

                }
            }
            catch (Exception e)
            {
                Debug.LogError(e + "  Achievements deactivated ");
            }

        }
    }

    /// <summary>
    /// Sets the air-link flag and unlocks the matching achievement on the first call; later calls
    /// do nothing.
    /// </summary>
    public void checkAirLink()
    {
        if (!hasAirLink)
        {
            hasAirLink = true;
            try {
                switch (difficulty)
                {
                    case Difficulty.easy:
                        Steamworks.SteamUserStats.SetAchievement("AIR_LINK_EASY");
                        break;

                    case Difficulty.medium:
                        Steamworks.SteamUserStats.SetAchievement("AIR_LINK_NORMAL");
                        break;

                    case Difficulty.hard:
                        Steamworks.SteamUserStats.SetAchievement("AIR_LINK_HARD");
                        break;

                }
            }
            catch (Exception e)
            {
                Debug.LogError(e + "  Achievements deactivated ");
            }
        }
    }

    public void checkStation()
    {
        if (!hasStation)
        {
            hasStation = true;
            try
            {
                switch (difficulty)
                {
                    case Difficulty.easy:
                        Steamworks.SteamUserStats.SetAchievement("1ST_GRAND_STATION_EASY");
                        break;

                    case Difficulty.medium:
                        Steamworks.SteamUserStats.SetAchievement("1ST_GRAND_STATION_NORMAL");
                        break;

                    case Difficulty.hard:
                        Steamworks.SteamUserStats.SetAchievement("1ST_GRAND_STATION_HARD");
                        break;

                }
            }
            catch (Exception e)
            {
                Debug.LogError(e + "  station deactivated ");
            }
        }
    }
    /// <summary>
    /// Adds up the reveal thresholds in order until the next one would pass one million.
    /// milionthCity becomes that index plus 2, and milionthRest the passengers still missing.
    /// Example: thresholds 400000, 500000, 300000 give sums 400000 and 900000, and the third would
    /// reach 1200000, so milionthCity is 4 and milionthRest is 100000. Only the first cities.Count
    /// entries are read, so Awake calls this last, after cities exist and thresholds are scaled.
    /// </summary>
    private void getBreakPoint()
    {
        int a = 0;
        for (int i = 0; i < cities.Count; i++)
        {
            int val = transportedPassangersToReveal[i];
            if (val + a > 1_000_000)
            {
                milionthCity = i + 2;
                milionthRest = 1_000_000 - a;
                break;
            }
            a += val;
        }
    }

    /// <summary>
    /// Loads the per-difficulty flags and tier counters from Steam. When Steam is not initialised,
    /// or any call throws, every flag is set true and both tiers to 100. All check methods and tier
    /// unlocks then stay silent for the session.
    /// </summary>
    private void getAchievements()
    {
        if (!SteamManager.Initialized)
        {
            has1Mpas = has100Planes = hasAirLink = hasSkyscraper = has100Trains = has100Buses = hasStation= true;
            lastCityAchievement = lastAchievement = 100;

            Debug.LogError("No Init -  Achievements deactivated ");
            return;
        }
        try
        {
            switch (difficulty)
            {
                case Difficulty.easy:
                    Steamworks.SteamUserStats.GetAchievement("1ST_GRAND_STATION_EASY", out hasStation);
                    Steamworks.SteamUserStats.GetAchievement("PASSENGER_EASY", out has1Mpas);
                    Steamworks.SteamUserStats.GetAchievement("100_AIRPLANE_EASY", out has100Planes);
                    Steamworks.SteamUserStats.GetAchievement("100_BUS_EASY", out has100Buses);
                    Steamworks.SteamUserStats.GetAchievement("100_TRAIN_EASY", out has100Trains);
                    Steamworks.SteamUserStats.GetAchievement("AIR_LINK_EASY", out hasAirLink);
                    Steamworks.SteamUserStats.GetAchievement("1ST_SKYSCAPER_EASY", out hasSkyscraper);

                    setTownEasy();
                    setCityEasy();
                    break;

                case Difficulty.medium:
                    Steamworks.SteamUserStats.GetAchievement("1ST_SKYSCAPER_NORMAL", out hasSkyscraper);
                    Steamworks.SteamUserStats.GetAchievement("1ST_GRAND_STATION_NORMAL", out hasStation);
                    Steamworks.SteamUserStats.GetAchievement("PASSENGER_NORMAL", out has1Mpas);
                    Steamworks.SteamUserStats.GetAchievement("100_AIRPLANE_NORMAL", out has100Planes);
                    Steamworks.SteamUserStats.GetAchievement("100_BUS_NORMAL", out has100Buses);
                    Steamworks.SteamUserStats.GetAchievement("100_TRAIN_NORMAL", out has100Trains);
                    Steamworks.SteamUserStats.GetAchievement("AIR_LINK_NORMAL", out hasAirLink);

                    setTownMedium();
                    setCityMedium();
                    break;

                case Difficulty.hard:
                    Steamworks.SteamUserStats.GetAchievement("1ST_SKYSCAPER_HARD", out hasSkyscraper);
                    Steamworks.SteamUserStats.GetAchievement("1ST_GRAND_STATION_HARD", out hasStation);
                    Steamworks.SteamUserStats.GetAchievement("PASSENGER_HARD", out has1Mpas);
                    Steamworks.SteamUserStats.GetAchievement("100_AIRPLANE_HARD", out has100Planes);
                    Steamworks.SteamUserStats.GetAchievement("100_BUS_HARD", out has100Buses);
                    Steamworks.SteamUserStats.GetAchievement("100_TRAIN_HARD", out has100Trains);
                    Steamworks.SteamUserStats.GetAchievement("AIR_LINK_HARD", out hasAirLink);

                    setTownHard();
                    setCityHard();

                    break;
            }
        }
        catch (Exception e)
        {
            has1Mpas = has100Planes = hasAirLink = hasSkyscraper = has100Trains = has100Buses = hasStation = true;
            lastCityAchievement = lastAchievement = 100;

            Debug.LogError(e+"  Achievements deactivated ");
        }
    }
    #endregion


    void Awake () {
        // instance is set even on the main screen, where the component then disables itself and
        // skips all world setup.
        instance = this;
        if (mainScreen)
        {
            enabled = false;
            return;
        }

        // Vehicle registries start empty; loading or play fills them again.
        allTrains.Clear();
        allBuses.Clear();
        allTrucks.Clear();
        allPlanes.Clear();
        allAirships.Clear();

        allNPCCars.Clear();

        DisplayCityPrefab.textSync();

        // Static collections keep their contents across scene loads, so they are reset here along
        // with the other static registries below.
        Forrest.removedTreesPosition.Clear();

        // The name pools are replaced from TextHolder only when it offers more than 48 names, one
        // per spawned city. A further condition is that there is no custom map or its getNames()
        // returns true.
        if (TextHolder.instance.allCities.Length > 48)
        {
            if (customMap == null || customMap.getNames() == true)
            {
                names.Clear();
                shortcuts.Clear();
                shortcuts.AddRange(TextHolder.instance.allCitiesShortcut);
                names.AddRange(TextHolder.instance.allCities);
            }
        }

        vehicleNavigation.buildCells();
        // One property block per configured colour; see allInstantiatedPropertyBlocks.
        allInstantiatedPropertyBlocks = new MaterialPropertyBlock[propertyBlockColors.Length];
        for(int i=0;i< propertyBlockColors.Length; i++)
        {
            allInstantiatedPropertyBlocks[i] = new MaterialPropertyBlock();
            allInstantiatedPropertyBlocks[i].SetColor("_Color", propertyBlockColors[i]);
        }
        SemaforController.allActiveSemafors.Clear();
        AirPort.allPorts.Clear();
        AirshipDockyard.allPorts.Clear();
        // Caches the mountain sprite pixels before any generation or load step.
        Call();
        difficultyInt=(int)difficulty;


        // The rail and road masters' static instances are pointed at this scene's objects before
        // the load and generation steps below run.
        RailMaster.instance = railMaster;
        RoadMaster.instance = roadMaster;

       

        minimap.LoadMapClear();

        // difficultyInt below 2 means easy or medium, where each reveal threshold is raised by
        // half; for example 150 becomes 225.
        if (difficultyInt < 2)
        {
            for(int i=0;i< transportedPassangersToReveal.Length;i++)
            {
                transportedPassangersToReveal[i] = Mathf.RoundToInt(transportedPassangersToReveal[i] * 1.5f);
            }
        }

        // For a custom map, the generator is seeded and the map activated before SaveGame.LoadGame
        // runs.
        if (loadGame)
        {
            if (customMap)
            {
                UnityEngine.Random.InitState(seed);
                customMap.ActivateIt();
            }
            SaveGame.LoadGame(saveName);
            
        }
        
        // Achievement state is read after any load and before defaultStart.
        getAchievements();

        if (!loadGame)
        {
            defaultStart();
        }
        // Reseeding here means the draws below start from the same state for the same seed,
        // whatever random numbers defaultStart or the load consumed.
        UnityEngine.Random.InitState(seed);


        Application.targetFrameRate = 60;

        if (mainScreen)
        {
            enabled = false;
            return;
        }


        // Cities must be spawned before mountains and forests, because both placement passes
        // measure distance to cities. Mountains come before forests because forest cells raycast
        // against the mountain layer.
        if (!customMap)
        {
            SpawnCities();
            spawnMountains();
            SpawnForrests();
        }
        else
        {
            // On a new game the custom map is activated here and the generator reseeded, so the
            // mountain and forest passes start from the seed.
            if (!loadGame)
            {
                customMap.ActivateIt();
                UnityEngine.Random.InitState(seed);
            }

            spawnMountainsCustom();
            SpawnForrestCustom();
            
            
        }
        Time.timeScale = 1;

        // A first city is revealed for a new game, or when no save instance exists.
        if (!loadGame || SaveGame.instance==null)
        { revealCity();}

        // Restore order: cities, structures, vehicles, then the structures' vehicle data, then
        // cleanData. The coroutine started first runs its body only two frames later.
        if (loadGame && SaveGame.instance!=null)
        {
            StartCoroutine(deactivateLoading());
            SaveGame.instance.generalData.loadCities();
            SaveGame.instance.structuralData.Load();
            SaveGame.instance.vehiclesData.Load();
            SaveGame.instance.structuralData.loadVehiclesData();
            SaveGame.instance.cleanData();

            // After loading, the reveal count is raised by 2 and the GUI text and every revealed
            // city's limits are refreshed.
            numberOfrevealedCities+=2;
            GUI_Tycoon.instance.updateRevealedCitiesText();
            for(int i = 0; i < citiesRevealed.Count; i++)
            {
                citiesRevealed[i].updateLimits();
            }
        }
        
        // With useGreenTerrain at 2 or more, the home town uses the MaterialsOfCitiesCB array, as
        // revealCity does for other cities.
        if(terrainColorisator.useGreenTerrain >= 2)
        {
            basicTownHall.render.material = MaterialsOfCitiesCB[(int)basicTownHall.typeOfCity];
        }
        railSwitch.switchActivated = false;
        getBreakPoint();
    }

    /// <summary>
    /// Replaces seedsForCities with fresh seeds in 1..int.MaxValue-1, one per existing city. It
    /// does not push them to the cities; assignSeedsToCities does that.
    /// </summary>
    public void rerandomize()
    {
        seedsForCities = new int[cities.Count];

        for (int i = 0; i < seedsForCities.Length; i++)
        {
            seedsForCities[i] = UnityEngine.Random.Range(1, int.MaxValue);
        }
    }

    /// <summary>
    /// Prepares a new game. It sets and records the starting money and makes sure there is one seed
    /// slot per expected city. It then fills every slot with a new seed, draws a world seed if none
    /// is set and names the home town.
    /// </summary>
    public void defaultStart()
    {
        money = startMoney;

        ds.addPayment(DataStorage.kindOfPayment.reward, startMoney, DataStorage.kindOfSource.other, 0);

        // Reallocates when the array is missing or its length differs from 49 (no custom map) or
        // from the active custom map's city count at CustomMap.index - 1.
        if (seedsForCities==null || (customMap==null? seedsForCities.Length != 49: seedsForCities.Length != customMap.allCities[CustomMap.index - 1].cities.Length))
        {
            if (customMap)
            {
                seedsForCities = new int[customMap.allCities[CustomMap.index - 1].cities.Length];
            }
            else
            {
                seedsForCities = new int[49];
            }
        }
        
        // Every slot is redrawn, even when a correctly sized array already existed.
        for (int i=0;i< seedsForCities.Length; i++)
        {
            seedsForCities[i] = UnityEngine.Random.Range(1,int.MaxValue);
        }

        // The seed drawn here comes from whatever state UnityEngine.Random is in; Awake reseeds
        // with it right after.
        if (seed < 0)
        {
            seed = UnityEngine.Random.Range(0, int.MaxValue);
        }

        if (basicTownHall)
        {
            basicTownHall.name = homeTownname;
            basicTownHall.shortcut = homeTownnameShortcut;
        }
    }



    /// <summary>
    /// Resizes seedsForCities to cities.Count when the two differ, keeping existing seeds by index
    /// and drawing new ones for added slots. It then copies each seed into its city. Example: 49
    /// stored seeds and 48 cities keeps the first 48 seeds and drops the last.
    /// </summary>
    public void assignSeedsToCities()
    {
        if (seedsForCities.Length != cities.Count)
        {
            int[] savedSeeds = seedsForCities;
            seedsForCities = new int[cities.Count];

            for (int i = 0; i < seedsForCities.Length; i++)
            {
                if (i < savedSeeds.Length)
                {
                    seedsForCities[i] = savedSeeds[i];
                }
                else
                {
                    seedsForCities[i] = UnityEngine.Random.Range(1, int.MaxValue);
                }
            }
        }
        for (int i = 0; i < cities.Count; i++)
        {
            cities[i].seedInGeneration = seedsForCities[i];
        }
        
    }

    /// <summary>
    /// Copies each mountain sprite's pixels into mountainSpritesColors in the same order, then
    /// drops the texture array. It runs from Awake, and afterwards only mountainSpritesColors holds
    /// the data.
    /// </summary>
    public void Call()
    {
        mountainSpritesColors = new List<Color[]>(mountainSprites.Length);
        for (int i = 0; i < mountainSprites.Length; i++)
        {
            mountainSpritesColors.Add(mountainSprites[i].GetPixels());
        }
        mountainSprites = null;
    }


    /// <summary>
    /// Per frame: building and signal updates, then NPC cars. The population text is refreshed only
    /// when totalPopulation has changed. Parked cars are retried at most once every five seconds.
    /// </summary>
    public void Update () {

        BuildingScript.updateBuilds();
        SemaforController.updateAllsemafors();


        UpdateVehicles();

        if (lastUpdatedPop!= totalPopulation)
        {
            lastUpdatedPop = totalPopulation;
            GUI_Tycoon.instance.UpdatePopText();
        }
        if (parkedCars.Count>0 && nextevaTime<Time.time)
        {
            for (int i = 0; i < parkedCars.Count; i++)
            {
                parkedCars[i].searchNextWayOutOfPark();
            }
            nextevaTime = Time.time + 5;
        }
    }

    

    /// <summary>
    /// Creates a random city prefab at every point of a 7×7 grid except the centre, 48 in all, each
    /// inactive until revealCity. Each axis is (index - 3) * gridDistance plus jitter in
    /// ±gridDifference/2, rounded and then shifted by -0.5. Example with 30 and 10: i = 0 with
    /// Random.value 0.8 gives -90 + 3 = -87, so x is -87.5. The yaw is a random multiple of 90
    /// degrees.
    /// </summary>
    void SpawnCities()
    {
        for (int i = 0; i < 7; i++)
        {
            for (int j = 0; j < 7; j++)
            {
                // The centre cell (3, 3) is skipped.
                if (j == 3 && i == 3) continue;

                GameObject cityInstantiate = Instantiate(cityPrefab[UnityEngine.Random.Range(0, cityPrefab.Length)].gameObject, 
                    new Vector3(Mathf.Round((i - 3) * gridDistance + (UnityEngine.Random.value -0.5f) * gridDifference)-0.5f,
                    0, Mathf.Round((j - 3) * gridDistance + (UnityEngine.Random.value - 0.5f) * gridDifference)-0.5f),
                    Quaternion.Euler(new Vector3(0, 90*UnityEngine.Random.Range(0,4), 0)));

                CityScript city = cityInstantiate.GetComponent<CityScript>();

                // The index runs from 0 to names.Count - 2, since the upper bound is exclusive.
                // The same index is used for names and shortcuts, so both lists must stay aligned.
                int rng = UnityEngine.Random.Range(0, names.Count - 1);
                city.name = names[rng];
                city.shortcut = shortcuts[rng];

                names.RemoveAt(rng);
                shortcuts.RemoveAt(rng);
                cities.Add(city);

                cityInstantiate.SetActive(false);
            }
        }

        // seedsForCities needs at least one entry per city; defaultStart provides 49.
        for (int i = 0; i < cities.Count; i++)
        {
            cities[i].seedInGeneration = seedsForCities[i];
            cities[i].indexInArray = i;
        }
    }

    /// <summary>
    /// Counts another big city and unlocks the city tiers in order: 5 above 4, 15 above 14 and 25
    /// above 24. Each tier unlocks only if lastCityAchievement is below it, and StoreStats follows
    /// each unlock. Example: going from 14 to 15 with tier 5 held unlocks tier 15. An exception is
    /// logged and skips the remaining tiers.
    /// </summary>
    public void newCity()
    {
        bigCities++;

        if (bigCities > 4)
        {
            try
            {
                if (lastCityAchievement < 5)
                {
                    lastCityAchievement = 5;
                    switch (difficulty) {
                        case Difficulty.easy:
                            Steamworks.SteamUserStats.SetAchievement("CITY_5_EASY");
                            break;

                        case Difficulty.medium:
                            Steamworks.SteamUserStats.SetAchievement("CITY_5_NORMAL");
                            break;

                        case Difficulty.hard:
                            Steamworks.SteamUserStats.SetAchievement("CITY_5_HARD");
                            break;

                    }
                    Steamworks.SteamUserStats.StoreStats();
                }

                if (bigCities > 14)
                {
                    if (lastCityAchievement < 15)
                    {
                        lastCityAchievement = 15;
                        switch (difficulty)
                        {
                            case Difficulty.easy:
                                Steamworks.SteamUserStats.SetAchievement("CITY_15_EASY");
                                break;

                            case Difficulty.medium:
                                Steamworks.SteamUserStats.SetAchievement("CITY_15_NORMAL");
                                break;

                            case Difficulty.hard:
                                Steamworks.SteamUserStats.SetAchievement("CITY_15_HARD");
                                break;

                        }
                        Steamworks.SteamUserStats.StoreStats();
                    }

                    if (bigCities > 24 && lastCityAchievement < 25)
                    {
                        lastCityAchievement = 25;
                        switch (difficulty)
                        {
                            case Difficulty.easy:
                                Steamworks.SteamUserStats.SetAchievement("CITY_25_EASY");
                                break;

                            case Difficulty.medium:
                                Steamworks.SteamUserStats.SetAchievement("CITY_25_NORMAL");
                                break;

                            case Difficulty.hard:
                                Steamworks.SteamUserStats.SetAchievement("CITY_25_HARD");
                                break;

                        }
                        Steamworks.SteamUserStats.StoreStats();
                    }

                }
            }
            catch(Exception e)
            {
                Debug.LogError(e);
            }
        }
    }

    /// <summary>
    /// Called by revealCity only when more than 14 cities are revealed, so the 15 tier needs no
    /// count test. The 25 and 35 tiers need more than 24 and more than 34.
    /// </summary>
    private void tryAchievemnts()
    {
        if (lastAchievement< 15)
        {
            lastAchievement = 15;
            switch (difficulty)
            {
                case Difficulty.easy:
                    Steamworks.SteamUserStats.SetAchievement("TOWN_15_EASY");
                    break;

                case Difficulty.medium:
                    Steamworks.SteamUserStats.SetAchievement("TOWN_15_NORMAL");
                    break;

                case Difficulty.hard:
                    Steamworks.SteamUserStats.SetAchievement("TOWN_15_HARD");
                    break;

            }
            Steamworks.SteamUserStats.StoreStats();
        }


        if (numberOfrevealedCities > 24)
        {
            if(lastAchievement<25)
            {
                lastAchievement = 25;

                switch (difficulty)
                {
                    case Difficulty.easy:
                        Steamworks.SteamUserStats.SetAchievement("TOWN_25_EASY");
                        break;

                    case Difficulty.medium:
                        Steamworks.SteamUserStats.SetAchievement("TOWN_25_NORMAL");
                        break;

                    case Difficulty.hard:
                        Steamworks.SteamUserStats.SetAchievement("TOWN_25_HARD");
                        break;

                }
                Steamworks.SteamUserStats.StoreStats();

            }

            if (numberOfrevealedCities >34 && lastAchievement < 35)
            {
                lastAchievement = 35;
                switch (difficulty)
                {
                    case Difficulty.easy:
                        Steamworks.SteamUserStats.SetAchievement("TOWN_35_EASY");
                        break;

                    case Difficulty.medium:
                        Steamworks.SteamUserStats.SetAchievement("TOWN_35_NORMAL");
                        break;

                    case Difficulty.hard:
                        Steamworks.SteamUserStats.SetAchievement("TOWN_35_HARD");
                        break;

                }
                Steamworks.SteamUserStats.StoreStats();
            }
        }

    }

    /// <summary>
    /// Activates the unrevealed city nearest to a reference point: the origin when nothing was
    /// revealed yet or on about 40% of calls, otherwise the previous reveal. The revealed flag and
    /// numberOfrevealedCities are read here but not changed.
    /// </summary>
    public void revealCity()
    {
        // Stops when the reveal count has reached the city count or, without a custom map, the
        // spawnOrder length.
        if ((customMap==null && numberOfrevealedCities >= spawnOrder.Length) || numberOfrevealedCities >= cities.Count) return;

        if (numberOfrevealedCities > 14)
        {
            try
            {
                tryAchievemnts();
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
        }

        // basicTownHall serves as "nothing found": if no unrevealed city is closer than 50000
        // units it stays selected and nothing changes.
        CityScript closestCity = basicTownHall;
        
        
        Vector3 pastPosition;
        if (lastRevealedCity == null || UnityEngine.Random.value > 0.6f)
        {
            pastPosition = Vector3.zero;
        }
        else
        {
            pastPosition = lastRevealedCity.transform.position;
        }

        float distance = 50000;

        for (int i = 0; i < cities.Count; i++)
        {
            if (cities[i].revealed == false ) {
                
                float newDistance = Vector3.Distance(cities[i].transform.position, pastPosition);
                if (newDistance < distance)
                {
                    closestCity =cities[i];
                    distance = newDistance;
                }
            }
        }
        if (closestCity != basicTownHall)
        {
            closestCity.gameObject.SetActive(true);
            lastRevealedCity = closestCity;
            // When CustomMap.customCols is set, the city keeps the type the custom map gave it.
            if (customMap == null || !CustomMap.customCols)
            {
                closestCity.typeOfCity = spawnOrder[numberOfrevealedCities];
            }
            if (terrainColorisator.useGreenTerrain >= 2)
            {
                closestCity.render.material = MaterialsOfCitiesCB[(int)closestCity.typeOfCity];
            }
            else
            {
                closestCity.render.material = MaterialsOfCities[(int)closestCity.typeOfCity];
            }
            // Base size in minimalcitySize..maximalcitySize-1 times the reveal count clamped to
            // 1..7. Example: base 50 gives 150 at reveal 3 and 350 at reveal 12.
            closestCity.currentRatingBilancy = UnityEngine.Random.Range(GameManager.instance.minimalcitySize, GameManager.instance.maximalcitySize) * Mathf.Max(1, Mathf.Min(7, numberOfrevealedCities));
            // Counted per type for getPassangerCityTarget.
            sortedCities[(int)closestCity.typeOfCity]++;
        }

    }


    /// <summary>
    /// Sets price and prefab and returns the preview for selection 0. Even rotation steps 0-6 give
    /// straight rail and the rest give diagonal rail. Any other selection returns null and leaves
    /// price and prefab as they were, though diagonal is still updated.
    /// </summary>
    public GameObject selectRail()
    {
        
        if (rotation == 0 || rotation == 2 || rotation == 4 || rotation == 6)//no Diagonal
        {
            diagonal = false;

            switch (selection)
            {
                case (0):
                    currentPrice = priceOfRail;
                    selectedPrefab = SingleRail;
                    return SingleRailPrev;
            }
        }
        else
        {
            diagonal = true;

            switch (selection)
            {
                case (0):
                    currentPrice = priceOfDiagonalRail;
                    selectedPrefab = SingleRailDiagonal;
                    return SingleRailDiagonalPrev;
            }
        }
        return null;
    }

    public GameObject selectTunnelR()
    {
        currentPrice = priceOfRailTunnel;
        selectedPrefab = railTunelPrefab;
        return railTunelPreview;
    }

    public GameObject selectTunnelRoad()
    {
        currentPrice = priceOfRoadTunnel;
        selectedPrefab = roadTunelPrefab;
        return roadTunelPreview;
    }

    /// <summary>
    /// The price is the literal 1, not priceOfRoad.
    /// </summary>
    public GameObject selectRoad()
    {
        currentPrice = 1;
        selectedPrefab = roadPrefab;
        return roadPrev;
    }

    /// <summary>
    /// Chooses the station by GUI build mode; only the rail case clears diagonal. Other modes
    /// return null without touching price or prefab.
    /// </summary>
    public GameObject selectStation()
    {
        switch (GUI_Tycoon.instance.currentMode)
        {
            case GUI_Tycoon.mode.railBuild:
                diagonal = false;
                currentPrice = priceOfBasicTrainStation;
                selectedPrefab = TrainStation;
                return TrainStationPreview;

            case GUI_Tycoon.mode.planeBuild:
                currentPrice = priceOfBasicAirfield;
                selectedPrefab = airport;
                return airportPrev;

            case GUI_Tycoon.mode.roadBuild:
                currentPrice = priceofBasicBusStop;
                selectedPrefab = busStop;
                return busStopPrev;
        }
        return null;
    }

    public GameObject selectTrucks()
    {
        currentPrice = priceOfTruckDepot;
        selectedPrefab = depot;
        return depotPreview;
    }

    public GameObject selectAirshipField()
    {
        currentPrice = airshipDockCost;
        selectedPrefab = airshipDocksPrefab;
        return airshipDocksPreview;
    }

    /// <summary>
    /// Grows forests on a square cell grid over MinArea..MaxArea. Each seed far enough from every
    /// city spreads over precision rounds into neighbouring cells. The cells are marked, and marks
    /// on mountain colliders are cleared. Every marked cell then becomes a forest object at its
    /// centre.
    /// </summary>
    public void SpawnForrests()
    {
        bool[,] angularMap = new bool[MaxArea - MinArea, MaxArea - MinArea];

        for (int i = 0; i < angularMap.GetLength(0); i++)
        {
            for (int j = 0; j < angularMap.GetLength(0); j++)
            {
                angularMap[i, j] = false;
            }
        }

        for (int i = 0; i < numberOfSeedsForForrests; i++)
        {
            Vector3 vec = Vector3.right;
            // Random.Range(int,int) excludes MaxArea, so the indices a and b below fall in
            // 0..width-1.
            Vector3 seed = new Vector3(UnityEngine.Random.Range(MinArea, MaxArea), 0, UnityEngine.Random.Range(MinArea, MaxArea));

            // The nearest-city search starts from the distance to the point (1,0,0), which acts as
            // one more city in this test.
            float minCityDistance = Vector3.Distance(Vector3.right, seed);
            for (int j = 0; j < cities.Count; j++)
            {
                float value = Vector3.Distance(cities[j].transform.position, seed);
                if (value < minCityDistance)
                {
                    
                    minCityDistance = value;
                    vec = cities[j].transform.position;
                }
            }

            // Seeds within MaxCityDistance of a city grow no forest.
            if (minCityDistance >= MaxCityDistance)
            {
                int a = (int)seed.x - MinArea;
                int b = (int)seed.z - MinArea;

                List<Vector2> positions = new List<Vector2>();
                positions.Add(new Vector2(a, b));

                float chance = ChanceToLiveForrest;
                // Growth rounds: every cell present when a round starts (count is taken first)
                // tries its four neighbours, each with probability chance. In-bounds cells not yet
                // in positions are appended. With 0.4, 0.5 and 2 rounds, neighbours join with 0.4
                // in the first round and 0.2 in the second.
                for (int degrad = 0; degrad < precision; degrad++)
                {
                    int count = positions.Count;
                    for (int j = 0; j < count; j++)
                    {
                        if (UnityEngine.Random.value < chance)
                        {
                            Vector2 addvec = new Vector2(positions[j].x - 1, positions[j].y);

                            if (addvec.x >= 0 && addvec.y >= 0 && addvec.x < angularMap.GetLength(0) && addvec.y < angularMap.GetLength(0))
                            {
                                // canAdd becomes true when the cell is already in positions; the
                                // cell is appended only while it stays false.
                                bool canAdd = false;
                                for (int k = 0; k < positions.Count; k++)
                                {
                                    if (addvec.y == positions[k].y)
                                    {
                                        if (addvec.x == positions[k].x)
                                        {
                                            canAdd = true;
                                            break;
                                        }
                                    }
                                }
                                if (!canAdd)
                                {
                                    positions.Add(addvec);
                                }
                            }
                        }

                        if (UnityEngine.Random.value < chance)
                        {
                            Vector2 addvec = new Vector2(positions[j].x + 1, positions[j].y);

                            if (addvec.x >= 0 && addvec.y >= 0 && addvec.x < angularMap.GetLength(0) && addvec.y < angularMap.GetLength(0))
                            {
                                bool canAdd = false;
                                for (int k = 0; k < positions.Count; k++)
                                {
                                    if (addvec.y == positions[k].y)
                                    {
                                        if (addvec.x == positions[k].x)
                                        {
                                            canAdd = true;
                                            break;
                                        }
                                    }
                                }
                                if (!canAdd)
                                {
                                    positions.Add(addvec);
                                }
                            }
                        }

                        if (UnityEngine.Random.value < chance)
                        {
                            Vector2 addvec = new Vector2(positions[j].x, positions[j].y - 1);

                            if (addvec.x >= 0 && addvec.y >= 0 && addvec.x < angularMap.GetLength(0) && addvec.y < angularMap.GetLength(0))
                            {
                                bool canAdd = false;
                                for (int k = 0; k < positions.Count; k++)
                                {
                                    if (addvec.y == positions[k].y)
                                    {
                                        if (addvec.x == positions[k].x)
                                        {
                                            canAdd = true;
                                            break;
                                        }
                                    }
                                }
                                if (!canAdd)
                                {
                                    positions.Add(addvec);
                                }
                            }

                        }

                        if (UnityEngine.Random.value < chance)
                        {
                            Vector2 addvec = new Vector2(positions[j].x, positions[j].y + 1);

                            if (addvec.x >= 0 && addvec.y >= 0 && addvec.x < angularMap.GetLength(0) && addvec.y < angularMap.GetLength(0))
                            {
                                bool canAdd = false;
                                for (int k = 0; k < positions.Count; k++)
                                {
                                    if (addvec.y == positions[k].y)
                                    {
                                        if (addvec.x == positions[k].x)
                                        {
                                            canAdd = true;
                                            break;
                                        }
                                    }
                                }
                                if (!canAdd)
                                {
                                    positions.Add(addvec);
                                }
                            }
                        }
                    }
                    chance *= DegradChance;
                }


                // Listed cells are marked. A downward ray from height 20 over 20 units that hits
                // the mountain layer clears the cell again, so forests stay off the mountains
                // placed earlier.
                for (int j = 0; j < positions.Count; j++)
                {
                    int x = (int)positions[j].x;
                    int y = (int)positions[j].y;
                    if (!angularMap[x, y])
                    {
                        angularMap[x, y] = true;

                        if (minCityDistance < MaxCityDistance) angularMap[x, y] = false;
                    }

                    if (angularMap[x, y])
                    {
                        RaycastHit raycastHit;
                        Physics.Raycast(new Ray(new Vector3(x + MinArea, 20, y + MinArea), Vector3.down), out raycastHit, 20, mountainLayer);
                        if (raycastHit.collider != null) angularMap[x, y] = false;
                    }
                }
            }
        }

        // Each marked cell becomes a forest at its centre. Forrest.verifyForrest decides whether
        // it starts active and painted on the minimap, or is created inactive and kept in
        // allRemovedForrests.
        for (int i = 0; i < angularMap.GetLength(0); i++)
        {
            for (int j = 0; j < angularMap.GetLength(0); j++)
            {
                if (angularMap[i, j])
                {
                    Vector3 pos = new Vector3(i + MinArea + 0.5f, 0, j + MinArea + 0.5f);
                    if (Forrest.verifyForrest(pos))
                    {
                        Instantiate(ForrestBase, pos, Quaternion.identity);
                        minimap.paintTree(pos);
                    }
                    else
                    {
                        Forrest myForrest = Instantiate(ForrestBase, pos, Quaternion.identity).GetComponent<Forrest>();
                        myForrest.gameObject.SetActive(false);
                        allRemovedForrests.Add(myForrest);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Reads the custom map's 1024-wide colour array at half resolution over 512×512 cells. A cell
    /// gets forest when its average green exceeds 1.05 - seeds / 1600 and its blue stays under
    /// 0.05. So 500 seeds give a threshold of 0.7375, 1000 give 0.425 and 1600 give 0.05.
    /// </summary>
    public void SpawnForrestCustom()
    {
        float saturation = 1.05f - (float)numberOfSeedsForForrests / forrestSeedsDense;
        for (int i = 0; i < 512; i++)
        {
            for (int j = 0; j < 512; j++)
            {
                int x = Mathf.RoundToInt(i * 2);
                int y = Mathf.RoundToInt(j * 2);
                // Averages the 2×2 pixels (x,y), (x,y+1), (x+1,y+1) and (x+1,y), with x as the
                // row. At i = 511, x + 1 is 1023, the last row.
                Color color = (customMap.plasticier.cols[y + x * 1024] + customMap.plasticier.cols[y + 1 + x * 1024] + customMap.plasticier.cols[y + 1025 + x * 1024] + customMap.plasticier.cols[y + 1024 + x * 1024]) * 0.25f;
                if (color.g > saturation && color.b < 0.05f)
                {
                    // Cell centre in world units, offset by MinAreaCustom.
                    Vector3 pos = new Vector3(i + MinAreaCustom + 0.5f, 0, j + MinAreaCustom + 0.5f);
                    if (Forrest.verifyForrest(pos))
                    {
                        Instantiate(ForrestBase, pos, Quaternion.identity);
                        minimap.paintTree(pos);
                    }
                    else
                    {
                        Forrest myForrest = Instantiate(ForrestBase, pos, Quaternion.identity).GetComponent<Forrest>();
                        myForrest.gameObject.SetActive(false);
                        allRemovedForrests.Add(myForrest);
                    }
                }
            }
        }
        
    }



    /// <summary>
    /// Scans the custom map at half resolution and places a mountain where a random value times the
    /// pixel's red channel exceeds 1 - rangesOnMap / MountainsDense * 0.1. So 50 gives 0.975, 125
    /// gives 0.9375 and 200 gives 0.9. A candidate must also be far enough from every city and at
    /// least minDistanceMountain from every mountain already placed on the map.
    /// </summary>
    public void spawnMountainsCustom()
    {
        List<Vector3> list = new List<Vector3>();

        // The cast to float applies before the division, so the ratio is not truncated.
        float saturation = 1 - (float)rangesOnMap / GameManager.MountainsDense *0.1f;
        for (int i = 0; i < 512; i++)
        {
            for (int j = 0; j < 512; j++)
            {
                int x =  Mathf.RoundToInt(i*2);
                int y = Mathf.RoundToInt(j*2);

                if (UnityEngine.Random.value * customMap.plasticier.cols[y + x * 1024].r > saturation)
                {
                    Vector3 seed = new Vector3(i + MinAreaCustom, 0, j + MinAreaCustom);


                    float minDistanceToCity;
                    // With CustomMap.currentIgnoreMountains set, the city test is bypassed by a
                    // distance large enough to pass.
                    if (!CustomMap.currentIgnoreMountains)
                    {
                        Vector3 closestCity = Vector3.right;
                        minDistanceToCity = Vector3.Distance(Vector3.right, seed);
                        for (int k = 0; k < cities.Count; k++)
                        {
                            float value = Vector3.Distance(cities[k].transform.position, seed);
                            if (value < minDistanceToCity)
                            {
                                minDistanceToCity = value;
                                closestCity = cities[k].transform.position;
                            }
                        }
                    }
                    else minDistanceToCity = 1_000_000;

                    // Cities closer than MaxCityDistanceMountain block the candidate.
                    if (minDistanceToCity >= MaxCityDistanceMountain)
                    {
                        bool canBePlaced = true;
                        for (int k = 0; k < list.Count; k++)
                        {
                            if (Vector3.Distance(seed, list[k]) < minDistanceMountain) canBePlaced = false;
                        }
            
                        if (canBePlaced)
                        {
                            

                            GameObject myMount = Instantiate(mountainPrefabs[UnityEngine.Random.Range(0, mountainPrefabs.Length)], seed, Quaternion.Euler(new Vector3(0, UnityEngine.Random.value * 360, 0)));
                            list.Add(seed);
                            Vector2 r = UnityEngine.Random.insideUnitCircle;
                            r.Normalize();
                            r *= UnityEngine.Random.Range(minDistanceMountain, maxDistanceMountain);

                            minimap.paintMountain(seed);
                            seed = seed + new Vector3(r.x, 0, r.y);

                        }
                        else
                        {
                            Vector2 r = UnityEngine.Random.insideUnitCircle;
                            r.Normalize();
                            r *= UnityEngine.Random.Range(minDistanceMountain, maxDistanceMountain);
                            seed = list[UnityEngine.Random.Range(0, list.Count)] + new Vector3(r.x, 0, r.y);
                        }
                    }
                    else
                    {
                        // With no mountain placed yet, a candidate too close to a city ends the
                        // current column, because the break leaves only the j loop.
                        if (list.Count == 0)
                        {
                            break;
                        }

                        Vector2 r = UnityEngine.Random.insideUnitCircle;
                        r.Normalize();
                        r *= UnityEngine.Random.Range(minDistanceMountain, maxDistanceMountain);
                        seed = list[UnityEngine.Random.Range(0, list.Count)] + new Vector3(r.x, 0, r.y);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Grows rangesOnMap mountain ranges as random walks from random points in the mountain area.
    /// Each placed mountain moves the walk by a random step, then lowers the range's survival
    /// chance by rangeDegrad and may end it. With RangeChance 0.9 and rangeDegrad 0.66, the walk
    /// continues after the first mountain with probability 0.594. After the second it is 0.392, and
    /// after the third about 0.259.
    /// </summary>
    public void spawnMountains()
    {

        for (int i = 0; i < rangesOnMap; i++)
        {
            float dieChance = RangeChance;
            Vector3 seed = new Vector3(UnityEngine.Random.Range(MinAreaMountain, MaxAreaMountain), 0, UnityEngine.Random.Range(MinAreaMountain, MaxAreaMountain));
            List<Vector3> list = new List<Vector3>();
            while (true)
            {
                Vector3 closestCity = Vector3.right;
                // The nearest-city search starts from the point (1,0,0), which counts as one more
                // city.
                float minDistanceToCity = Vector3.Distance(Vector3.right, seed);
                for (int j = 0; j < cities.Count; j++)
                {
                    float value = Vector3.Distance(cities[j].transform.position, seed);
                    if (value < minDistanceToCity)
                    {
                        minDistanceToCity = value;
                        closestCity = cities[j].transform.position;
                    }
                }

                bool range = false;

                // Placement needs at least MaxCityDistanceMountain to every city and
                // minDistanceMountain to this range's own mountains; mountains of other ranges are
                // not checked.
                if (minDistanceToCity >= MaxCityDistanceMountain)
                {
                    bool canBePlaced = true;
                    for (int j = 0; j < list.Count; j++)
                    {
                        if (Vector3.Distance(seed, list[j]) < minDistanceMountain) canBePlaced = false;
                    }
                    if (canBePlaced)
                    {
                        GameObject myMount = Instantiate(mountainPrefabs[UnityEngine.Random.Range(0, mountainPrefabs.Length)], seed, Quaternion.Euler(new Vector3(0, UnityEngine.Random.value * 360, 0)));
                        list.Add(seed);
                        // Next step: a random unit direction scaled to a length between
                        // minDistanceMountain and maxDistanceMountain.
                        Vector2 r = UnityEngine.Random.insideUnitCircle;
                        r.Normalize();
                        r *= UnityEngine.Random.Range(minDistanceMountain, maxDistanceMountain);

                        minimap.paintMountain(seed);

                        seed = seed + new Vector3(r.x, 0, r.y);
                        range = true;
                    }
                    else
                    {
                        // A blocked step restarts from a random mountain of this range. dieChance
                        // is not reduced, so only successful placements shorten the range.
                        Vector2 r = UnityEngine.Random.insideUnitCircle;
                        r.Normalize();
                        r *= UnityEngine.Random.Range(minDistanceMountain, maxDistanceMountain);
                        seed = list[UnityEngine.Random.Range(0, list.Count)] + new Vector3(r.x, 0, r.y);
                    }
                }
                else
                {
                    // A start point too close to a city abandons the range before anything is
                    // placed.
                    if (list.Count == 0)
                    {
                        break;
                    }

                    Vector2 r = UnityEngine.Random.insideUnitCircle;
                    r.Normalize();
                    r *= UnityEngine.Random.Range(minDistanceMountain, maxDistanceMountain);
                    seed = list[UnityEngine.Random.Range(0, list.Count)] + new Vector3(r.x, 0, r.y);
                }
                if (range)
                {
                    // Survival test after each placement: the range ends when a random value
                    // exceeds the reduced dieChance.
                    dieChance *= rangeDegrad;
                    if (UnityEngine.Random.value > dieChance) break;
                }

            }
        }
    }
}
