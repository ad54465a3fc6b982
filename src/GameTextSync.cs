/*
 * Fills the game's UI labels and tooltips with localized strings taken from the TextHolder
 * singleton, once, when the behaviour starts. Each public field is a reference assigned in the
 * Unity Inspector. Text fields get their text property set, and toolTipScript fields get their
 * showText field set. Start reads TextHolder.instance for every assignment, so that instance must
 * already exist when this Start runs. Values are copied once and never read again here, so later
 * changes in TextHolder do not reach these widgets. Some tooltips add fixed prices or capacities
 * to the translated text.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Start sets every single-reference field without a null check. An unassigned reference therefore
/// throws at its line and stops Start, and every widget after that point keeps its untranslated
/// text.
/// </summary>
public class GameTextSync : MonoBehaviour
{
	public Text buyNewTrain;
	/// <summary>
	/// Each element of this array gets the same close string in the loop in Start. The array can
	/// have any length, including zero.
	/// </summary>
	public toolTipScript[] close;
	public toolTipScript landingAreaStatusTT;

	/// <summary>
	/// Road bridge variant tooltips. They share their three strings with the rail bridge variants
	/// declared just below, and are assigned at the end of Start.
	/// </summary>
	public toolTipScript buildroadBridgeSteelTT;
	public toolTipScript buildroadBridgeStoneTT;
	public toolTipScript buildroadBridgeRampTT;

	public toolTipScript addvagonR2;
	public toolTipScript addvagonP2;
	public toolTipScript startStopTrain;
	/// <summary>
	/// Every element gets the same add-or-change-station string, whatever the array length.
	/// </summary>
	public toolTipScript[] addStationToRoute;

	public toolTipScript buildrailBridgeSteelTT;
	public toolTipScript buildrailBridgeStoneTT;
	public toolTipScript buildrailBridgeRampTT;

	/// <summary>
	/// Indexed with addWagonPasTT's bounds rather than its own, so this array must be at least as
	/// long as addWagonPasTT.
	/// </summary>
	public toolTipScript[] buyNewTrainTT;
	public toolTipScript upgradeTrainStationTT;
	public toolTipScript backToTrainStationOverviewTT;
	public Text recycleTrainConfirm;
	public Text areYouSureToDestroyTrainStation;
	/// <summary>
	/// The length of this array sets how many times the wagon and locomotive tooltip loop in Start
	/// runs.
	/// </summary>
	public toolTipScript[] addWagonPasTT;
	/// <summary>
	/// May be shorter than addWagonPasTT, because Start checks the index before writing to it.
	/// </summary>
	public toolTipScript[] addWagonCarTT;
	public toolTipScript returnBackWithoutRemovingTheTrainStationTT;
	public toolTipScript destroyTrainStationTT;
	public Text recycleDepotConfirm;
	public Text areYouSureToBusStation;
	public Text areYouSureToDestroyAirfield;
	public Text areYouSureToDestroyAirshipDocks;
	public Text destroyTHisAirfield;
	public toolTipScript returnToAirfieldOverview;
	public toolTipScript returnToAirfieldOverview2;
	public toolTipScript returnToAirfieldOverview3;
	public toolTipScript removeAirfield;
	public toolTipScript upgradeAirfield;
	public toolTipScript buySmallPlane;
	public toolTipScript buyBigPlane;
	public Text addPlaneT;
	public toolTipScript warehouseGoods;
	public toolTipScript warehouseLogs;
	public toolTipScript warehouseBricks;
	public toolTipScript warehouseCoal;
	public toolTipScript warehouseOil;
	public Text nextConsumptionIn;
	public toolTipScript nextConsumptionInTT;
	public Text destroyTHisBusStation;
	public Text destroyTHisdepot;
	public Text destroyTHisAirshipDocks;

	public toolTipScript buyOldTruck;
	public toolTipScript buyCurTruck;
	public toolTipScript buyModernTruck;
	public toolTipScript returnToDepotOverview;
	public toolTipScript returnToDepotOverview2;
	public Text addTruckT;
	public toolTipScript[] addTruck;
	public toolTipScript demolishTheDepot;
	public toolTipScript demolishAirshipDocks;
	public toolTipScript[] addAirship;
	public Text addAirshipT;
	public toolTipScript returnToAirshipDocksOverview;
	public toolTipScript returnToAirshipDocksOverview2;
	public toolTipScript buyAirship;
	public toolTipScript[] addPlane;
	public toolTipScript[] addBus;
	public toolTipScript upgradeTheBusStation;
	public toolTipScript demolishTheBusStation;
	public Text addBusT;
	public toolTipScript returnToBusStopOverview;
	public toolTipScript returnToBusStopOverview2;
	public toolTipScript buyOldBus;
	public toolTipScript buyCurBus;
	public toolTipScript buyModernBus;

	public toolTipScript buyTrainATT;
	public toolTipScript buyTrainBTT;
	public toolTipScript buyTrainCTT;
	public toolTipScript buyTrainDTT;

	/// <summary>
	/// Top bar tooltips for money, population and cities, with no price or capacity suffix.
	/// </summary>
	public toolTipScript moneyTT;
	public toolTipScript popTT;
	public toolTipScript citiesTT;

	public toolTipScript minimapPlusTT;
	public toolTipScript minimapMinusTT;
	public toolTipScript closeMinimapTT;

	public toolTipScript playTT;
	public toolTipScript pauseTT;
	public toolTipScript playfastTT;
	public toolTipScript roadTrafficTT;
	public toolTipScript railTrafficTT;
	public toolTipScript airTrafficTT;
	public toolTipScript chartsTT;
	public toolTipScript menuTT;

	/// <summary>
	/// Main menu labels. The quit dialog's cancel label reuses the same back string as saveBack.
	/// </summary>
	public Text menu;
	public Text save;
	public Text load;
	public Text continueT;
	public Text turnOffHints;
	public Text quitConfirm;
	public Text quitCancel;
	public Text quitText;
	public toolTipScript buildRoadTT;
	public toolTipScript buildRoadTunelTT;
	public toolTipScript buildBusStationTT;
	public toolTipScript buildTruckStationTT;
	public toolTipScript buildroadRemoveTT;
	public toolTipScript buildroadBackTT;
	public toolTipScript buildroadBridgeTT;
	public toolTipScript buildrailTT;
	public toolTipScript buildTrainStationTT;
	public toolTipScript buildrailSwitchesTT;
	public toolTipScript buildTrainTunneTT;
	public toolTipScript buildTrainBridgeTT;
	public toolTipScript buildTrainRemoveTT;
	public toolTipScript buildTrainBackTT;
	public toolTipScript buildAirfieldTT;
	public toolTipScript buildAirdocksTT;
	public toolTipScript buildAirBackTT;
	public toolTipScript defforestRoadTT;
	public toolTipScript defforestRailTT;
	public toolTipScript defforestAirTT;
	public toolTipScript plantTreesTT;

	public Text areYouSureToScrapTrain;
	public Text areYouSureToScrapBus;
	public Text areYouSureToScrapTruck;
	public Text areYouSureToScrapPlane;
	public Text areYouSureToScrapAirship;
	public toolTipScript scrapThisTrain;
	public toolTipScript scrapThisBus;
	public toolTipScript scrapThisTruck;
	public toolTipScript scrapThisPlane;
	public toolTipScript scrapThisAirship;
	public Text scrapThisTrainT;
	public Text scrapThisBusT;
	public Text scrapThisTruckT;
	public Text scrapThisPlaneT;
	public Text scrapThisAirshipT;
	public Text scrapThisTrainT2;
	public Text scrapThisBusT2;
	public Text scrapThisTruckT2;
	public Text scrapThisPlaneT2;
	public Text scrapThisAirshipT2;
	public toolTipScript returnBackWithoutScrapTheTrain;
	public toolTipScript returnBackWithoutScrapTheBus;
	public toolTipScript returnBackWithoutScrapTheTruck;
	public toolTipScript returnBackWithoutScrapThePlane;
	public toolTipScript returnBackWithoutScrapTheAirship;
	public toolTipScript upgradeTrain;
	public toolTipScript upgradeBus;
	public toolTipScript upgradeTruck;
	public toolTipScript upgradePlane;
	public toolTipScript backToOverviewTrain;
	public toolTipScript backToOverviewBus;
	public toolTipScript backToOverviewTruck;
	public toolTipScript backToOverviewPlane;
	public Text copyTrack;
	public Text pasteTrack;
	public toolTipScript setRouteOrder;
	public Text newSaveMenu;
	public Text saveBack;
	public toolTipScript[] showMore;
	public toolTipScript[] showLess;
	public Text saveTheGameMenu;
	public Text loadTheGameMenu;
	public Text save2;
	public Text load2;

	public toolTipScript addvagonR;
	public toolTipScript addvagonP;
	public Text upgradeTrainT;
	public toolTipScript buyBasicTrain;
	public toolTipScript buyAdvancedTrain;
	public Text upgradeBusT;
	public toolTipScript buyBasicBus;
	public toolTipScript buyAdvancedBus;
	public Text upgradeTruckT;
	public toolTipScript buyBasicTruck;
	public toolTipScript buyAdvancedTruck;
	public Text upgradePlaneT;
	public toolTipScript buyBasicPlane;

	/// <summary>
	/// Short vehicle type labels. Each gets the plain noun string for its kind.
	/// </summary>
	public Text Train;
	public Text Bus;
	public Text Truck;
	public Text Plane;
	public Text Airship;

	/// <summary>
	/// Unity calls this once, before the behaviour's first frame update while it is enabled. The
	/// assignments run in source order, and each one is independent of the others.
	/// </summary>
	void Start ()
	{
		buyNewTrain.text = TextHolder.instance.BuyNewLocomotive;
		recycleTrainConfirm.text = TextHolder.instance.demolishTrainStation;
		areYouSureToDestroyTrainStation.text = TextHolder.instance.AreYouSureToDestroyTrainStation;
		// Writes three arrays in one loop bounded by addWagonPasTT.Length. For example, with
		// addWagonPasTT of 3, buyNewTrainTT of 3 and addWagonCarTT of 2: steps 0 and 1 set all
		// three arrays, and step 2 sets buyNewTrainTT[2] and addWagonPasTT[2] but skips the
		// freight array.
		for (int i = 0; i < addWagonPasTT.Length; i++) {
			buyNewTrainTT [i].showText = TextHolder.instance.BuyNewLocomotive;
			// This guard is what lets the freight tooltip array be shorter than the passenger one.
			// buyNewTrainTT has no such guard.
			if (i < addWagonCarTT.Length)
				addWagonCarTT [i].showText = TextHolder.instance.addFreightCarriage;
			addWagonPasTT [i].showText = TextHolder.instance.addPassengerCoach;
		}
		landingAreaStatusTT.showText = TextHolder.instance.loadingAreaStatus;
		// The first pair of carriage buttons and the second pair below it get the same freight and
		// passenger strings.
		addvagonR.showText = TextHolder.instance.addFreightCarriage;
		addvagonP.showText = TextHolder.instance.addPassengerCoach;
		addvagonR2.showText = TextHolder.instance.addFreightCarriage;
		addvagonP2.showText = TextHolder.instance.addPassengerCoach;
		startStopTrain.showText = TextHolder.instance.startStopTrain;
		// Every element gets one shared string. An empty array simply skips the loop.
		for (int i = 0; i < addStationToRoute.Length; i++) {
			addStationToRoute [i].showText = TextHolder.instance.addOrChangeStation;
		}
		returnBackWithoutRemovingTheTrainStationTT.showText = TextHolder.instance.returnBackWithoutRemovingTheTrainStation;
		upgradeTrainStationTT.showText = TextHolder.instance.upgradeTrainStation;
		backToTrainStationOverviewTT.showText = TextHolder.instance.backStationOverview;
		destroyTrainStationTT.showText = TextHolder.instance.removeTheTrainStation;

		// Four locomotive tiers, each mapped to its own string. The medium and powerful strings
		// are reused later for the train upgrade panel.
		buyTrainATT.showText = TextHolder.instance.basicLocomotive;
		buyTrainBTT.showText = TextHolder.instance.mediumLocomotive;
		buyTrainCTT.showText = TextHolder.instance.powerfullLocomotive;
		buyTrainDTT.showText = TextHolder.instance.specialLocomotive;

		// HUD tooltips get plain translated text with nothing appended.
		moneyTT.showText = TextHolder.instance.moneyHint;
		popTT.showText = TextHolder.instance.totalPopulation;
		citiesTT.showText = TextHolder.instance.citiesHint;

		minimapPlusTT.showText = TextHolder.instance.ZoomIn;
		minimapMinusTT.showText = TextHolder.instance.ZoomOut;
		closeMinimapTT.showText = TextHolder.instance.showHideMinimap;

		// Speed and build mode toggle tooltips. The translated string is copied as is.
		playTT.showText = TextHolder.instance.playAtNormalSpeed;
		pauseTT.showText = TextHolder.instance.pauseTheGame;
		playfastTT.showText = TextHolder.instance.playAtFastSpeed;
		roadTrafficTT.showText = TextHolder.instance.buildRoadTraffic;
		railTrafficTT.showText = TextHolder.instance.buildRailwaysTraffic;
		airTrafficTT.showText = TextHolder.instance.buildAirTraffic;
		chartsTT.showText = TextHolder.instance.openDataOverview;
		menuTT.showText = TextHolder.instance.openMenu;

		// Prices are literal text added after the translation and read from no variable, so
		// changing a displayed cost means editing these strings. Here the result is the buildRoads
		// string followed by " ($1)".
		buildRoadTT.showText = TextHolder.instance.buildRoads + " ($1)";
		// Per-tile prices add the translated tile word inside the brackets, giving the tunnel
		// string followed by " ($30/", the tile string and ")". The rail tunnel below uses the
		// same pattern at $40.
		buildRoadTunelTT.showText = TextHolder.instance.buildTunnelThroughMountains + " ($30/" + TextHolder.instance.tile + ")";
		buildBusStationTT.showText = TextHolder.instance.buildBusStation + " ($60)";
		buildTruckStationTT.showText = TextHolder.instance.buildLoadingDocks + " ($250)";
		buildroadRemoveTT.showText = TextHolder.instance.removeAssets;
		buildroadBackTT.showText = TextHolder.instance.backFromroadTrafficHint;
		buildroadBridgeTT.showText = TextHolder.instance.buildBridge + " ($20/" + TextHolder.instance.tile + ")";
		// A single literal holds two prices separated by a slash. No tile word is added here.
		buildrailTT.showText = TextHolder.instance.buildRails + " ($2/$3)";
		buildTrainStationTT.showText = TextHolder.instance.BuildTrainStation + " ($150)";
		buildrailSwitchesTT.showText = TextHolder.instance.displayAndSetRailSwitches;
		buildTrainTunneTT.showText = TextHolder.instance.buildTunnelThroughMountains + " ($40/" + TextHolder.instance.tile + ")";
		buildTrainBridgeTT.showText = TextHolder.instance.buildBridge + " ($25/" + TextHolder.instance.tile + ")";
		// Road and rail remove tooltips share the removeAssets string. Each build menu has its own
		// back string.
		buildTrainRemoveTT.showText = TextHolder.instance.removeAssets;
		buildTrainBackTT.showText = TextHolder.instance.backFromRailwaysBuild;
		// The amounts are written with a space as the thousands separator, exactly as shown.
		buildAirfieldTT.showText = TextHolder.instance.buildCityAirfield + " ($10 000)";
		buildAirdocksTT.showText = TextHolder.instance.buildAirshipDocks + " ($16 000)";
		buildAirBackTT.showText = TextHolder.instance.BackFromAirTrafficBuild;

		menu.text = TextHolder.instance.Menu;
		save.text = TextHolder.instance.save;
		load.text = TextHolder.instance.Load;
		continueT.text = TextHolder.instance.continueText;
		turnOffHints.text = TextHolder.instance.Tooltips;
		quitConfirm.text = TextHolder.instance.quit;
		// The quit cancel label uses the generic back string rather than a quit-specific one.
		quitCancel.text = TextHolder.instance.back;
		quitText.text = TextHolder.instance.quitConfirm;

		// All three deforest tooltips, one for each build menu, get identical text with the same
		// $400 suffix.
		defforestRoadTT.showText = TextHolder.instance.removeForests + " ($400)";
		defforestRailTT.showText = TextHolder.instance.removeForests + " ($400)";
		defforestAirTT.showText = TextHolder.instance.removeForests + " ($400)";
		plantTreesTT.showText = TextHolder.instance.plantForrests + " ($100)";

		areYouSureToBusStation.text = TextHolder.instance.areYouSureToBusStation;
		areYouSureToDestroyAirfield.text = TextHolder.instance.areYouSureToDestroyAirfield;
		destroyTHisAirfield.text = TextHolder.instance.destroyTHisAirfield;
		// The three airfield return buttons share one string. The same happens for the bus
		// station, depot and airship dock return pairs further down.
		returnToAirfieldOverview.showText = TextHolder.instance.returnToAirfieldOverview;
		returnToAirfieldOverview2.showText = TextHolder.instance.returnToAirfieldOverview;
		returnToAirfieldOverview3.showText = TextHolder.instance.returnToAirfieldOverview;
		// The remove-airfield tooltip reuses the destroyTHisAirfield string, which is also the
		// text of the label set just above.
		removeAirfield.showText = TextHolder.instance.destroyTHisAirfield;
		upgradeAirfield.showText = TextHolder.instance.upgradeTheAirfield;
		// Capacity suffixes have the form "[", then the Capacity string, then ": 42]", with no
		// space before the bracket. The result is the buySmallPlane string followed by that
		// bracketed part.
		buySmallPlane.showText = TextHolder.instance.buySmallPlane + "[" + TextHolder.instance.Capacity + ": 42]";
		buyBigPlane.showText = TextHolder.instance.buyBiggerPlane + "[" + TextHolder.instance.Capacity + ": 100]";
		// Each add-vehicle group fills every tooltip in its array with one string, then gives the
		// matching single label the same string. Empty arrays leave only the label set.
		for (int i = 0; i < addPlane.Length; i++) {
			addPlane [i].showText = TextHolder.instance.addPlane;
		}
		addPlaneT.text = TextHolder.instance.addPlane;
		for (int i = 0; i < addBus.Length; i++) {
			addBus [i].showText = TextHolder.instance.addBus;
		}
		addBusT.text = TextHolder.instance.addBus;
		for (int i = 0; i < addTruck.Length; i++) {
			addTruck [i].showText = TextHolder.instance.addTruck;
		}
		addTruckT.text = TextHolder.instance.addTruck;
		// The airship add buttons and their label use the buyANewAirship string, which is also
		// reused for buyAirship further down.
		for (int i = 0; i < addAirship.Length; i++) {
			addAirship [i].showText = TextHolder.instance.buyANewAirship;
		}
		addAirshipT.text = TextHolder.instance.buyANewAirship;

		// Every close button tooltip gets the same string, whatever the array length.
		for (int i = 0; i < close.Length; i++) {
			close [i].showText = TextHolder.instance.close;
		}
		upgradeTheBusStation.showText = TextHolder.instance.upgradeTheBusStation;
		demolishTheBusStation.showText = TextHolder.instance.demolishTheBusStation;
		returnToBusStopOverview.showText = TextHolder.instance.returnToBusStationOverview;
		returnToBusStopOverview2.showText = TextHolder.instance.returnToBusStationOverview;
		// Bus tiers show capacities of 10, 18 and 32 as fixed literals in the same bracketed form
		// as the planes.
		buyOldBus.showText = TextHolder.instance.buyOutdatedBus + "[" + TextHolder.instance.Capacity + ": 10]";
		buyCurBus.showText = TextHolder.instance.buyNormalBus + "[" + TextHolder.instance.Capacity + ": 18]";
		buyModernBus.showText = TextHolder.instance.buyModernBus + "[" + TextHolder.instance.Capacity + ": 32]";
		// Each warehouse tooltip gets the stored-amount string for its own resource.
		warehouseGoods.showText = TextHolder.instance.storedAmountGoods;
		warehouseLogs.showText = TextHolder.instance.storedAmountLogs;
		warehouseBricks.showText = TextHolder.instance.storedAmountBricks;
		warehouseCoal.showText = TextHolder.instance.storedAmountCoal;
		warehouseOil.showText = TextHolder.instance.storedAmountOil;
		// The label and the tooltip next to it get different strings. The tooltip holds the longer
		// consumptionExplained text.
		nextConsumptionIn.text = TextHolder.instance.nextConsumptionIn;
		nextConsumptionInTT.showText = TextHolder.instance.consumptionExplained;
		// Truck tiers show capacities of 1, 2 and 3 in the same bracketed form.
		buyOldTruck.showText = TextHolder.instance.buyOutdatedTruck + "[" + TextHolder.instance.Capacity + ": 1]";	
		buyCurTruck.showText = TextHolder.instance.buyNormalTruck + "[" + TextHolder.instance.Capacity + ": 2]";
		buyModernTruck.showText = TextHolder.instance.buyModernTruck + "[" + TextHolder.instance.Capacity + ": 3]";
		returnToDepotOverview.showText = TextHolder.instance.returnToDepotOverview;
		returnToDepotOverview2.showText = TextHolder.instance.returnToDepotOverview;
		demolishTheDepot.showText = TextHolder.instance.demolishTheDepot;
		recycleDepotConfirm.text = TextHolder.instance.areYouSureToDestroyDepot;
		areYouSureToDestroyAirshipDocks.text = TextHolder.instance.areYouSureToAirshipDocks;
		returnToAirshipDocksOverview.showText = TextHolder.instance.returnToAirshipDocksOverview;
		returnToAirshipDocksOverview2.showText = TextHolder.instance.returnToAirshipDocksOverview;
		// These destroy labels reuse the demolish strings also assigned to the demolish tooltips,
		// so each building has one wording for both.
		destroyTHisBusStation.text = TextHolder.instance.demolishTheBusStation;
		destroyTHisdepot.text = TextHolder.instance.demolishTheDepot;
		destroyTHisAirshipDocks.text = TextHolder.instance.demolishTheAirshipDocks;
		demolishAirshipDocks.showText = TextHolder.instance.demolishTheAirshipDocks;
		buyAirship.showText = TextHolder.instance.buyANewAirship;

		// For each of the five vehicle kinds, a confirm question is set here. Then one scrap
		// string is copied into a tooltip and two separate labels.
		areYouSureToScrapTrain.text = TextHolder.instance.areYouSureToScrapTrain;
		areYouSureToScrapBus.text = TextHolder.instance.areYouSureToScrapBus;
		areYouSureToScrapTruck.text = TextHolder.instance.areYouSureToScrapTruck;
		areYouSureToScrapPlane.text = TextHolder.instance.areYouSureToScrapPlane;
		areYouSureToScrapAirship.text = TextHolder.instance.areYouSureToScrapAirship;
		// The scrap string for each kind goes into three widgets: this tooltip, the T label and
		// the T2 label.
		scrapThisTrain.showText = TextHolder.instance.scrapThisTrain;
		scrapThisBus.showText = TextHolder.instance.scrapThisBus;
		scrapThisTruck.showText = TextHolder.instance.scrapThisTruck;
		scrapThisPlane.showText = TextHolder.instance.scrapThisPlane;
		scrapThisAirship.showText = TextHolder.instance.scrapThisAirship;
		scrapThisTrainT.text = TextHolder.instance.scrapThisTrain;
		scrapThisBusT.text = TextHolder.instance.scrapThisBus;
		scrapThisTruckT.text = TextHolder.instance.scrapThisTruck;
		scrapThisPlaneT.text = TextHolder.instance.scrapThisPlane;
		scrapThisAirshipT.text = TextHolder.instance.scrapThisAirship;
		scrapThisTrainT2.text = TextHolder.instance.scrapThisTrain;
		scrapThisBusT2.text = TextHolder.instance.scrapThisBus;
		scrapThisTruckT2.text = TextHolder.instance.scrapThisTruck;
		scrapThisPlaneT2.text = TextHolder.instance.scrapThisPlane;
		scrapThisAirshipT2.text = TextHolder.instance.scrapThisAirship;
		returnBackWithoutScrapTheTrain.showText = TextHolder.instance.returnBackWithoutScrapTheTrain;
		returnBackWithoutScrapTheBus.showText = TextHolder.instance.returnBackWithoutScrapTheBus;
		returnBackWithoutScrapTheTruck.showText = TextHolder.instance.returnBackWithoutScrapTheTruck;
		returnBackWithoutScrapThePlane.showText = TextHolder.instance.returnBackWithoutScrapThePlane;
		returnBackWithoutScrapTheAirship.showText = TextHolder.instance.returnBackWithoutScrapTheAirship;
		// Four vehicle kinds have upgrade and back-to-overview tooltips. Airship has none here.
		upgradeTrain.showText = TextHolder.instance.upgradeTrain;
		upgradeBus.showText = TextHolder.instance.upgradeBus;
		upgradeTruck.showText = TextHolder.instance.upgradeTruck;
		upgradePlane.showText = TextHolder.instance.upgradePlane;
		backToOverviewTrain.showText = TextHolder.instance.backToOverviewTrain;
		backToOverviewBus.showText = TextHolder.instance.backToOverviewBus;
		backToOverviewTruck.showText = TextHolder.instance.backToOverviewTruck;
		backToOverviewPlane.showText = TextHolder.instance.backToOverviewPlane;
		copyTrack.text = TextHolder.instance.copyTrack;
		pasteTrack.text = TextHolder.instance.pasteTrack;
		setRouteOrder.showText = TextHolder.instance.setRouteOrder;
		// The save screen's back, save and load labels reuse the same strings as the main menu
		// labels set earlier.
		saveBack.text = TextHolder.instance.back;
		save2.text = TextHolder.instance.save;
		load2.text = TextHolder.instance.Load;
		saveTheGameMenu.text = TextHolder.instance.savetheGame;
		loadTheGameMenu.text = TextHolder.instance.loadGame;


		// The upgrade options reuse purchase strings. The train options get the medium and
		// powerful locomotive strings, the same as buyTrainBTT and buyTrainCTT.
		upgradeTrainT.text = TextHolder.instance.upgradeTrain;
		buyBasicTrain.showText = TextHolder.instance.mediumLocomotive;
		buyAdvancedTrain.showText = TextHolder.instance.powerfullLocomotive;
		upgradeBusT.text = TextHolder.instance.upgradeBus;
		// Bus and truck upgrade options get the normal and modern purchase strings without the
		// capacity suffix used on the buy tooltips.
		buyBasicBus.showText = TextHolder.instance.buyNormalBus;
		buyAdvancedBus.showText = TextHolder.instance.buyModernBus;
		upgradeTruckT.text = TextHolder.instance.upgradeTruck;
		buyBasicTruck.showText = TextHolder.instance.buyNormalTruck;
		buyAdvancedTruck.showText = TextHolder.instance.buyModernTruck;
		upgradePlaneT.text = TextHolder.instance.upgradePlane;
		// The plane upgrade panel has a single option. It gets buyBiggerPlane without the capacity
		// suffix that buyBigPlane carries.
		buyBasicPlane.showText = TextHolder.instance.buyBiggerPlane; 

		Train.text = TextHolder.instance.train;
		Bus.text = TextHolder.instance.bus;
		Truck.text = TextHolder.instance.truck;
		Plane.text = TextHolder.instance.airplane;
		Airship.text = TextHolder.instance.airship;



		// Road and rail bridge variants are filled from the same three strings, so each variant
		// reads identically in both build menus.
		buildroadBridgeSteelTT.showText = TextHolder.instance.buildSteelBridge;
		buildroadBridgeStoneTT.showText = TextHolder.instance.buildStoneBridge;
		buildroadBridgeRampTT.showText = TextHolder.instance.buildRampToTheBridge;
		buildrailBridgeSteelTT.showText = TextHolder.instance.buildSteelBridge;
		buildrailBridgeStoneTT.showText = TextHolder.instance.buildStoneBridge;
		buildrailBridgeRampTT.showText = TextHolder.instance.buildRampToTheBridge;
	}
}
