/*
 * Holds every piece of UI text as a public string field with an English default, and keeps one
 * instance alive across scene loads. Languages are stored as JSON files under the Languages folder
 * of the data path, named after the language. SaveIt writes the instance's current fields to such
 * a file. LoadIt reads a file and, through loadLanguage, overwrites the matching fields of the
 * shared instance, so any key missing from the file keeps its current text. Because JsonUtility
 * matches keys to field names, renaming a field changes the key that existing language files must
 * use.
 */
using System;
using System.IO;
using UnityEngine;

public class TextHolder : MonoBehaviour
{
	public void Awake()
	{
		// A second copy, for example from a reloaded scene that contains this object, destroys
		// itself so only the first instance survives.
		if (TextHolder.instance)
		{
			UnityEngine.Object.Destroy(base.gameObject);
			return;
		}
		TextHolder.instance = this;
		UnityEngine.Object.DontDestroyOnLoad(base.gameObject);
	}

	public static string getLanguageText(TextHolder.Language language)
	{
		// The returned name is the file base name used by SaveIt and LoadIt.
		switch (language)
		{
		case TextHolder.Language.English:
			return "English";
		case TextHolder.Language.Czech:
			return "Czech";
		case TextHolder.Language.Spanish:
			return "Spanish";
		case TextHolder.Language.French:
			return "French";
		case TextHolder.Language.German:
			return "German";
		case TextHolder.Language.Turkish:
			return "Turkish";
		case TextHolder.Language.Russian:
			return "Russian";
		case TextHolder.Language.Polish:
			return "Polish";
		case TextHolder.Language.Romanian:
			return "Romanian";
		case TextHolder.Language.Custom:
			return "Custom";
		case TextHolder.Language.Hungarian:
			return "Hungarian";
		case TextHolder.Language.Portugese:
			return "Portugese";
		// Chinese, Slovak, Italian, Japanese, English_USA and newOne have no case here, so they
		// read and write the English file.
		default:
			return "English";
		}
	}

	public void loadLanguage(string loadedString)
	{
		if (TextHolder.instance == null)
		{
			TextHolder.instance = this;
		}
		// Only keys present in the JSON are written, and the target is the shared instance even
		// when called on another object.
		JsonUtility.FromJsonOverwrite(loadedString, TextHolder.instance);
	}

	public void SaveIt(TextHolder.Language language)
	{
		// Setting ending here also affects any later LoadIt call until it is changed again.
		TextHolder.ending = TextHolder.getLanguageText(language);
		if (TextHolder.instance == null)
		{
			TextHolder.instance = this;
		}
		// JsonUtility skips static fields, so instance and ending are never part of the file.
		string contents = JsonUtility.ToJson(TextHolder.instance);
		if (!Directory.Exists(Application.dataPath + "/Languages"))
		{
			Directory.CreateDirectory(Application.dataPath + "/Languages");
		}
		// FileMode.Create replaces an existing file of the same name.
		using (FileStream fileStream = new FileStream(Application.dataPath + "/Languages/" + TextHolder.ending + ".json", FileMode.Create))
		{
			using (StreamWriter streamWriter = new StreamWriter(fileStream))
			{
				streamWriter.Write(contents);
			}
		}
	}

	public void LoadIt(TextHolder.Language language)
	{
		TextHolder.ending = TextHolder.getLanguageText(language);
		// When no file exists the text stays as it is, which at first means the English defaults.
		if (File.Exists(Application.dataPath + "/Languages/" + TextHolder.ending + ".json"))
		{
			StreamReader streamReader = new StreamReader(Application.dataPath + "/Languages/" + TextHolder.ending + ".json");
			this.loadLanguage(streamReader.ReadToEnd());
			streamReader.Close();
		}
	}

	/// <summary>
	/// Set by the first Awake, or by loadLanguage or SaveIt if no instance exists yet.
	/// </summary>
	public static TextHolder instance;

	/// <summary>
	/// Holds the file base name of the last language saved or loaded.
	/// </summary>
	public static string ending;

	/// <summary>
	/// These two arrays have no default here, so they keep whatever the scene or a loaded language
	/// file assigns.
	/// </summary>
	public string[] allCities;

	public string[] allCitiesShortcut;

	/// <summary>
	/// Main menu labels; like every string field below, each value is an English default that a
	/// loaded language file can replace.
	/// </summary>
	public string newGame = "New game";

	public string loadGame = "Load game";

	public string credits = "Credits";

	public string settings = "Settings";

	public string howToPlay = "How to play";

	public string exitPlay = "Exit game";

	public string loading = "Loading...";

	/// <summary>
	/// Labels for new game options: difficulty, town name and how many forests and mountains.
	/// </summary>
	public string difficulty = "Difficulty";

	public string townName = "Town name";

	public string forests = "Forests";

	public string mountains = "Mountains";

	public string back = "Back";

	public string play = "Play";

	public string easy = "Easy";

	public string normal = "Normal";

	public string hard = "Hard";

	public string few = "Few";

	public string dense = "Dense";

	public string medium = "Medium";

	/// <summary>
	/// Settings labels for background colour, volumes, graphics quality, autosave intervals and
	/// mouse inversion.
	/// </summary>
	public string background = "Background";

	public string white = "White";

	public string green = "Green";

	public string colorblind = "Colorblind";

	public string soundsVol = "Sounds vol.";

	public string musicVol = "Music vol.";

	public string appearance = "Appearance";

	public string autosave = "Autosave";

	public string fantastic = "Fantastic";

	public string potatoQuality = "Potato";

	public string lowQuality = "Low";

	public string crisis = "Transport crisis";

	public string invertMouse = "Invert mouse";

	public string off = "Off";

	public string min5 = "5 Minutes";

	public string min15 = "15 Minutes";

	/// <summary>
	/// Credits headings, followed by the message shown when the Saves folder is empty.
	/// </summary>
	public string coder = "Coder";

	public string artist = "Artist";

	public string music = "Music";

	public string Translation = "Translation";

	public string noSavesFound = "No saves found in the game Saves folder";

	/// <summary>
	/// Headings and prompts for contract notices and for warnings about crowded platforms and
	/// immobile vehicles.
	/// </summary>
	public string FactoryContract = "Factory contract!";

	public string newCityContract = "New city contract!";

	public string megaCityContract = "Huge city reward!";

	public string clickToSeeCity = "New city contract:";

	public string clickToSeeFactory = "New factory contract:";

	public string clickToSeeCityBig = "Huge city reward:";

	public string overcrowdedPlatforms = "Platforms overcrowded:";

	public string immobileTrain = "Show immobile train:";

	public string immobileCar = "Show immobile car:";

	/// <summary>
	/// Vehicle state words such as parked, running and stopped, followed by the tooltip for
	/// starting or stopping a train.
	/// </summary>
	public string noDestination = "No Destination";

	public string parked = "parked";

	public string running = "running";

	public string stopped = "stopped";

	public string inStation = "in station";

	public string startStopTrain = "Start / Stop this train. (stops in the next station on the way)";

	public string noWayFound = "No way found";

	/// <summary>
	/// Building type names and train station dialog texts, including the confirmation before
	/// demolishing a station.
	/// </summary>
	public string trainStation = "Train station";

	public string busStation = "Bus station";

	public string warehouse = "Warehouse";

	public string factory = "Factory";

	public string loadingAreaStatus = "Loading area status (green-empty / yellow-occupied)";

	public string addOrChangeStation = "Add or change station on the path";

	public string selectDestination = "Select destination";

	public string loadingDocks = "Loading docks";

	public string emptyPlatform = "Empty platform";

	public string BuyNewLocomotive = "Buy new Locomotive";

	public string AreYouSureToDestroyTrainStation = "Are you sure to demolish this train station?";

	public string demolishTrainStation = "Demolish this train station";

	public string addFreightCarriage = "Add freight carriage";

	public string addPassengerCoach = "Add passenger coach";

	public string returnBackWithoutRemovingTheTrainStation = "Return back without removing the train station";

	public string upgradeTrainStation = "Upgrade train station, to get another rail and bigger passanger capacity";

	public string backStationOverview = "Back to the train station overview";

	public string removeTheTrainStation = "Remove the train station";

	/// <summary>
	/// The seat and coach counts in these texts are display text only; nothing in this class reads
	/// them as numbers.
	/// </summary>
	public string basicLocomotive = "Buy most basic locomotive, which can have up to 3 coaches with 12 seats";

	public string mediumLocomotive = "Buy mediocore locomotive, which can have up to 5 coaches with 12 seats";

	public string powerfullLocomotive = "Buy powerfull locomotive, which can have up to 7 coaches with 20 seats";

	public string specialLocomotive = "Buy very fast locomotive, which can have up to 6 coaches with 20 seats, limited and very fast";

	/// <summary>
	/// Tooltips for the money and city counters and for the build menus.
	/// </summary>
	public string moneyHint = "Your available money deposits";

	public string citiesHint = "Contracted cities";

	public string backFromroadTrafficHint = "Back from road traffic build";

	public string buildRoads = "build roads";

	public string buildLoadingDocks = "Build truck loading docks";

	public string buildBusStation = "Build bus station";

	public string removeAssets = "Remove your assets (with reduced returns)";

	public string buildRailways = "Enter railways build menu";

	public string buildRoadTraffic = "Enter road traffic build menu";

	public string buildAirTraffic = "Enter air traffic build menu";

	public string buildRailwaysTraffic = "Enter railways traffic build menu";

	public string openMenu = "Open Menu";

	public string openDataOverview = "Show data overview";

	public string totalPopulation = "Total population";

	public string ZoomIn = "Zoom in Minimap";

	public string ZoomOut = "Zoom out Minimap";

	public string showHideMinimap = "Show/Hide minimap";

	/// <summary>
	/// Texts for the speed and pause buttons and the railway build tools.
	/// </summary>
	public string playAtNormalSpeed = "play at 1x speed";

	public string playAtFastSpeed = "play at 3x speed";

	public string pauseTheGame = "Pause the game";

	public string buildRails = "Build rails";

	public string backFromRailwaysBuild = "Back from railways build";

	public string displayAndSetRailSwitches = "Display and set rail-switches";

	public string BuildTrainStation = "Build train station";

	public string buildTunnelThroughMountains = "Build tunnel through mountains";

	public string BuildDoubleLineRails = "Build double line rails";

	/// <summary>
	/// Air traffic build texts, followed by the message shown when a save cannot be loaded.
	/// </summary>
	public string BackFromAirTrafficBuild = "Back from air traffic build ";

	public string buildAirshipDocks = "build airship docks";

	public string buildCityAirfield = "Build city airfield";

	public string loadIssue = "Game cannot be loaded. Probably caused by the older and incompatible save version.";

	/// <summary>
	/// Pause menu labels and the warning shown before quitting.
	/// </summary>
	public string continueText = "Continue";

	public string save = "Save";

	public string Load = "Load";

	public string Menu = "Menu";

	public string Tooltips = "Tooltips";

	public string quitConfirm = "You will quit the game and lose all unsaved progress.";

	public string quit = "Quit";

	public string tile = "tile";

	/// <summary>
	/// Bridge and forest tool labels.
	/// </summary>
	public string buildBridge = "Build bridge";

	public string buildSteelBridge = "Build steel bridge";

	public string buildStoneBridge = "Build stone bridge";

	public string buildRampToTheBridge = "Build ramp to the bridge";

	public string backFromBridgeBuildingRoad = "Back from";

	public string removeForests = "Remove forrests";

	public string plantForrests = "Plant forrests";

	/// <summary>
	/// Headings for the data overview: money, cities and transport, report periods and the income
	/// and cost rows.
	/// </summary>
	public string money = "Money";

	public string cities = "Cities";

	public string transport = "Transport";

	public string trains = "Trains";

	public string cars = "Cars";

	public string air = "Air";

	public string period = "Period";

	public string current = "Current";

	public string previous = "Previous";

	public string preprevious = "Pre-previous";

	public string growth = "Growth";

	public string fares = "Fares";

	public string rewards = "Rewards";

	public string runCosts = "Run costs";

	public string purchases = "Purchases";

	public string bilance = "Bilance";

	public string fees = "Fees";

	/// <summary>
	/// Column headings for vehicle lists, such as type, route, load and status.
	/// </summary>
	public string busType = "Car type";

	public string fromT = "From";

	public string toT = "To";

	public string vehicleLoad = "Load";

	public string lastTime = "last time";

	public string onTheWay = "On the way";

	public string status = "Status";

	public string planeType = "Plane type";

	public string trainType = "Train type";

	public string trainCoaches = "Train's Coaches";

	public string trainRoute = "Train's route";

	/// <summary>
	/// Filters and columns for the city overview.
	/// </summary>
	public string passengers = "Passengers";

	public string resources = "Resources";

	public string city = "City";

	public string overcrowd = "Overcrowd";

	public string all = "All";

	public string importedResources = "Res. import";

	public string containsStations = "Contains stations";

	public string mostColor = "Most color";

	public string resourcesDelivered = "Resources delivered";

	public string passengersDeliveredT = "Passengers delivered";

	public string passengersWaitingT = "Passengers waiting";

	public string avgOvercrowd = "Avg. overcrowd";

	/// <summary>
	/// Names of the seven destination colours.
	/// </summary>
	public string GreenDestination = "Green destination";

	public string YellowDestination = "Yellow destination";

	public string BrownDestination = "Brown destination";

	public string BlueDestination = "Blue destination";

	public string PurpleDestination = "Purple destination";

	public string GrayDestination = "Gray destination";

	public string RedDestination = "Red destination";

	/// <summary>
	/// Headings for the per-vehicle-type summary of vehicles, capacity, costs, income and profit.
	/// </summary>
	public string Vehicles = "Vehicles";

	public string Capacity = "Capacity";

	public string Costs = "Costs";

	public string Income = "Income";

	public string Profit = "Profit";

	public string Buses = "Buses";

	public string Trains = "Trains";

	public string Airplanes = "Airplanes";

	public string Total = "Total";

	/// <summary>
	/// Airfield dialog texts; the \n in the upgrade texts breaks the line where the text is shown.
	/// </summary>
	public string areYouSureToDestroyAirfield = "Are you sure to demolish this airfield and all its related planes?";

	public string returnToAirfieldOverview = "Return to the airfield overview.";

	public string destroyTHisAirfield = "Demolish this airfield.";

	public string buySmallPlane = "Buy small passenger plane.";

	public string buyBiggerPlane = "Buy bigger passenger airplane.";

	public string buyNewAirplane = "Buy a new airplane.";

	public string upgradeTheAirfield = "Upgrade the airfield to add an extra runway,\n plane capacity and bigger passanger capacity";

	public string upgradeTheAirfield2 = "Upgrade the airfield to add 2 extra runways\n and bigger passanger capacity";

	/// <summary>
	/// Texts for buying buses and planes and for upgrading or demolishing bus stations.
	/// </summary>
	public string addPlane = "Buy a new plane";

	public string addBus = "Buy a new bus";

	public string upgradeTheBusStation = "Upgrade the bus station to add extra platform,\n add space for more buses and increase passanger capacity";

	public string demolishTheBusStation = "Demolish the bus station";

	public string buyOutdatedBus = "Buy a new outdated bus";

	public string buyNormalBus = "Buy a new casual bus";

	public string buyModernBus = "Buy a new modern bus";

	public string returnToBusStationOverview = "Return to the bus station overview.";

	/// <summary>
	/// Warehouse storage labels for each resource and the timer explaining consumption rewards.
	/// </summary>
	public string storedAmountGoods = "Stored amount of packed goods";

	public string storedAmountLogs = "Stored amount of tree logs";

	public string storedAmountBricks = "Stored amount of bricks";

	public string storedAmountOil = "Stored amount of crude oil";

	public string storedAmountCoal = "Stored amount of black coal";

	public string nextConsumptionIn = "Next consumption in";

	public string consumptionExplained = "Remaining time up to the event when 1 of each possible kind of resource is consumed and rewarded";

	/// <summary>
	/// Truck depot and airship dock dialogs.
	/// </summary>
	public string addTruck = "Buy a new truck";

	public string buyOutdatedTruck = "Buy a new outdated truck";

	public string buyNormalTruck = "Buy a new casual truck";

	public string buyModernTruck = "Buy a new modern truck";

	public string demolishTheDepot = "Demolish the depot";

	public string returnToDepotOverview = "Return to the depot overview.";

	public string areYouSureToDestroyDepot = "Are you sure to destroy this truck depot and all its related trucks?";

	public string areYouSureToBusStation = "Are you sure to destroy this bus station and all its related buses?";

	public string returnToAirshipDocksOverview = "Return to airship dockyard overview";

	public string areYouSureToAirshipDocks = "Are you sure to destroy this airship dockyard and all its related airships?";

	public string buyANewAirship = "Buy a new airship";

	public string demolishTheAirshipDocks = "Demolish this airship dockyard";

	/// <summary>
	/// Confirmations and buttons for scrapping each vehicle type.
	/// </summary>
	public string areYouSureToScrapTrain = "Are you sure to scrap this train?";

	public string areYouSureToScrapBus = "Are you sure to scrap this bus?";

	public string areYouSureToScrapTruck = "Are you sure to scrap this truck?";

	public string areYouSureToScrapPlane = "Are you sure to scrap this plane?";

	public string areYouSureToScrapAirship = "Are you sure to scrap this airship?";

	public string scrapThisTrain = "Scrap this train";

	public string scrapThisBus = "Scrap this bus";

	public string scrapThisTruck = "Scrap this truck";

	public string scrapThisPlane = "Scrap this plane";

	public string scrapThisAirship = "Scrap this airship";

	public string returnBackWithoutScrapTheTrain = "Return back without scraping this train";

	public string returnBackWithoutScrapTheBus = "Return back without scraping this bus";

	public string returnBackWithoutScrapTheTruck = "Return back without scraping this truck";

	public string returnBackWithoutScrapThePlane = "Return back without scraping this plane";

	public string returnBackWithoutScrapTheAirship = "Return back without scraping this airship";

	/// <summary>
	/// Upgrade and back buttons for each vehicle type.
	/// </summary>
	public string upgradeTrain = "Upgrade this train";

	public string upgradeBus = "Upgrade this bus";

	public string upgradeTruck = "Upgrade this truck";

	public string upgradePlane = "Upgrade this plane";

	public string backToOverviewTrain = "Back to the train overview";

	public string backToOverviewBus = "Back to the bus overview";

	public string backToOverviewTruck = "Back to the truck overview";

	public string backToOverviewPlane = "Back to the plane overview";

	/// <summary>
	/// Route editing buttons, save and load shortcuts and hints for the city detail panel.
	/// </summary>
	public string close = "Close";

	public string copyTrack = "Copy track";

	public string pasteTrack = "Paste track";

	public string setRouteOrder = "Set route station order to circuit or track";

	public string savetheGame = "Save the game";

	public string LoadTheGame = "Load the game";

	public string showHideDetails = "Show / Hide more details";

	public string howMuchStationsAreFull = "Shows how much are stations full of waiting passengers";

	public string cityPopulation = "City population, bigger cities produce more passangers";

	public string totalPassangers = "Total passangers waiting in this city";

	public string AmountofResources = "Amount of resources waiting to be exported";

	public string passengersToBeTransported = "Passengers who is willing to be transported to any city of the same colour";

	/// <summary>
	/// Singular names of the five vehicle types.
	/// </summary>
	public string bus = "Bus";

	public string train = "Train";

	public string airplane = "Airplane";

	public string truck = "Truck";

	public string airship = "Airship";

	/// <summary>
	/// Members take their numbers from their position, so inserting or reordering a member changes
	/// the value of every member after it.
	/// </summary>
	public enum Language
	{
		English,
		French,
		Czech,
		Spanish,
		German,
		Turkish,
		Chinese,
		Russian,
		Polish,
		Slovak,
		Italian,
		Japanese,
		English_USA,
		Romanian,
		Custom,
		newOne,
		Hungarian,
		Portugese
	}
}
