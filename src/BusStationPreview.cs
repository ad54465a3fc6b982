/*
 * Drives the panel for one bus station: it mirrors which loading lanes are occupied, lets the
 * player buy buses, upgrade or remove the station, and pick each bus's destination city. Bus slots
 * form rows offset by 5, so slots i, i + 5 and i + 10 share one destination, and each later row
 * opens as the station level goes from 1 to 3. Start wires every button once. activateIt rebuilds
 * the panel for the assigned busStation, and each purchase or upgrade calls updateLevel to redraw
 * the slot grid and destination labels. The shared position field carries the chosen slot or
 * column from one button handler to the next.
 */
using UnityEngine;
using UnityEngine.UI;

public class BusStationPreview : MonoBehaviour {
	public BusStation busStation;
	public Image[] blockedPositions;
	/// <summary>
	/// activateIt skips its rebuild only while both flags are set and the same station is shown
	/// again.
	/// </summary>
	public bool hardActive, activated;
	public Button close;
	public bool visible;
	/// <summary>
	/// One array per row of slots: the first row maps to slots 0.., the second to 5.. and the third
	/// to 10...
	/// </summary>
	public Button[] addBus, addBusSec, addBusThird, currentBus, currentBusSec, currentBusThird;
	public Text nameText;
	public Image background, singlePixel;
	public Button[] ChangeDestination;
	public Text[] destinationText;
	public GameObject selectMachine;
	public GameObject defaultScreen;
	public Button BusA, BusB, BusC, Back;
	public Sprite BusASprite, BusBSprite, BusCSprite;
	public CityScript[] citiesDisplayed;
	public GameObject showCitiesCanvas;
	public Button closeCitiesSelection;
	public Color DefaultColor;
	public Button upgrade;
	/// <summary>
	/// Index into the station's connectedCities where the visible page of city buttons starts;
	/// paging moves it by one page, the number of city buttons.
	/// </summary>
	int startSelectionIndex;
	public Text noMoreCities;
	public Button showNextCities, showPreviousCities;
	/// <summary>
	/// Slot chosen by an add-bus button (row offset included) or column chosen by a destination
	/// button, read later by the bus-type and city handlers.
	/// </summary>
	int position;
	public Button[] selectCityButtons;
	public Text[] selectCitiesNames;
	public GameObject priceOfUpgade2, priceOfUpgade3;
	/// <summary>
	/// Cached occupancy per lane, so Update recolors a lane image only when its state flips.
	/// </summary>
	public bool[] activatedLanes;
	public Button recycle;
	public GameObject recycleBus;
	public Button recycleConfirm, recycleBack;
	public BusStation lastStation;
	/// <summary>
	/// Upgrade clicks are ignored until Time.realtimeSinceStartup passes this value.
	/// </summary>
	public float hardTime;
	
	/// <summary>
	/// Compares each lane in linesOccupied with the cache and recolors only on a change; e.g. lane
	/// 1 getting a bus turns fullPositionColor once, not every frame.
	/// </summary>
	void Update(){
		for(int i = 0; i < blockedPositions.Length; i++){
			if(busStation.linesOccupied[i] == null){
				if(activatedLanes[i]){
					activatedLanes[i] = false;
					blockedPositions[i].color = GUI_Tycoon.instance.emptyPositionColor;
				}
			}else{
				if(!activatedLanes[i]){
					activatedLanes[i] = true;
					blockedPositions[i].color = GUI_Tycoon.instance.fullPositionColor;
				}
			}
		}
	}

	void Start () {
		// Sized to the number of city buttons so button k always picks the city drawn on it by
		// updateCitiesData.
		citiesDisplayed = new CityScript[selectCityButtons.Length];

		close.onClick.AddListener (() => {
			deactivate();
		});


		BusA.onClick.AddListener (() => {
			// Money is checked before the purchase, but payment is taken only if addBus accepts
			// the slot, so a refused slot costs nothing; 0, 1 and 2 are the type ids for A, B and
			// C.
			if(GameManager.money >= GameManager.instance.busACost){
				if(busStation.addBus (position, 0)){
					GUI_Tycoon.instance.pay(GameManager.instance.busACost);
					showOverview ();
					updateLevel ();
					GUI_Tycoon.instance.tooltipGO.SetActive(false);
				}
			}
		});

		recycle.onClick.AddListener (() => {
			recycleBus.SetActive(true);
			defaultScreen.SetActive(false);
			showCitiesCanvas.SetActive(false);
			GUI_Tycoon.instance.tooltipGO.SetActive(false);
			GUI_Tycoon.openedCitySelection = false;
		});
		
		recycleBack.onClick.AddListener (() => {
			recycleBus.SetActive(false);
			defaultScreen.SetActive(true);
			GUI_Tycoon.instance.tooltipGO.SetActive(false);
		});

		// Removes the station and closes the panel.
		recycleConfirm.onClick.AddListener (() => {
			busStation.RemoveStation();
			deactivate();
		});
		BusB.onClick.AddListener (() => {
			if(GameManager.money >= GameManager.instance.busBCost){
				if(busStation.addBus (position, 1)){
					GUI_Tycoon.instance.pay(GameManager.instance.busBCost);
					showOverview ();
					updateLevel ();
					GUI_Tycoon.instance.tooltipGO.SetActive(false);
				}
			}
		});

		BusC.onClick.AddListener (() => {
			if(GameManager.money >= GameManager.instance.busCCost){
				if(busStation.addBus (position, 2)){
					showOverview ();
					GUI_Tycoon.instance.pay(GameManager.instance.busCCost);
					updateLevel ();
					GUI_Tycoon.instance.tooltipGO.SetActive(false);
				}
			}
		});

		Back.onClick.AddListener (() => {
			showOverview();
			GUI_Tycoon.instance.tooltipGO.SetActive(false);
		});


		for(int i = 0; i < addBus.Length; i++){
			// Copies the loop index so each listener keeps its own slot instead of the final value
			// of i.
			int ind = i;
			addBus[i].onClick.AddListener (() => {
				position = ind;
				showSelection();
				GUI_Tycoon.instance.tooltipGO.SetActive(false);
			});
		}
		for(int i = 0; i < addBusSec.Length; i++){
			int ind = i;
			addBusSec[i].onClick.AddListener (() => {
				// Second-row buttons address slots 5 and up; e.g. addBusSec[2] sets position 7.
				position = ind + 5;
				showSelection();
				GUI_Tycoon.instance.tooltipGO.SetActive(false);
			});
		}
		for(int i = 0; i < addBusThird.Length; i++){
			int ind = i;
			addBusThird[i].onClick.AddListener (() => {
				position = ind + 10;
				showSelection();
				GUI_Tycoon.instance.tooltipGO.SetActive(false);
			});
		}

		for(int i = 0; i < ChangeDestination.Length; i++){
			int ind = i;
			ChangeDestination[i].onClick.AddListener (() => {
				showCitiesCanvas.SetActive(true);
				GUI_Tycoon.openedCitySelection = true;
				// Here position is a column index; findConnectedCities refreshes the candidate
				// list before the page is drawn for that column's first bus.
				position = ind;
				busStation.findConnectedCities();
				updateCitiesData(busStation.buses[position]);
			});
		}

		showNextCities.onClick.AddListener (() => {
			// Moves one page forward; updateCitiesData then sets whether the previous and next
			// buttons show.
			startSelectionIndex += selectCityButtons.Length;
			updateCitiesData(busStation.buses[position]);
		});
		
		showPreviousCities.onClick.AddListener (() => {
			startSelectionIndex -= selectCityButtons.Length;
			updateCitiesData(busStation.buses[position]);
		});


		closeCitiesSelection.onClick.AddListener (() => {
			showCitiesCanvas.SetActive(false);
			GUI_Tycoon.instance.tooltipGO.SetActive(false);
			GUI_Tycoon.openedCitySelection = false;
		});

		upgrade.onClick.AddListener (() => {
			// On a successful upgrade the button hides at level 3, the last level updateLevel
			// handles.
			if(hardTime < Time.realtimeSinceStartup){
				if(busStation.Upgrade()){
					if(busStation.level == 3){
						upgrade.gameObject.SetActive(false);
					}
					updateLevel();
				}
			}
		});

		for(int i = 0; i < selectCityButtons.Length; i++){
			int ind = i;
			selectCityButtons[i].onClick.AddListener (() => {
				// Reduces a slot to its column, e.g. 12 becomes 2, since destinations are chosen
				// for the first-row bus.
				if(position >=5){
					position = position % 5;
				}
				CityScript selection = citiesDisplayed[ind];
				BusScript bus = busStation.buses[position];
				// First destination: the bus is listed on both cities, each city records the
				// other's type as intermediate, and the bus starts riding; buses in the same
				// column (slots +5 and +10) get the same target if present.
				if(bus.targetCity == null){
					busStation.city.busesOverThisCity.Add(bus);
					selection.busesOverThisCity.Add(bus);
					selection.addIntermediateCity(busStation.city.typeOfCity);
					busStation.city.addIntermediateCity(selection.typeOfCity);
					bus.targetCity = selection;
					bus.prepareToRide();
					int shift = position + 5;
					if(busStation.buses[shift]){
						busStation.buses[shift].targetCity = selection;
						busStation.buses[shift].prepareToRide();
						shift += 5;
						if(busStation.buses[shift]){
							busStation.buses[shift].targetCity = selection;
							busStation.buses[shift].prepareToRide();
						}
					}
				}else{
					// updateCitiesData hides the bus's current effective target (newTarget when
					// set), so its targetCity is only offered while a newTarget is pending;
					// picking it cancels that pending change.
					if(selection == bus.targetCity){
						bus.newTarget.busesOverThisCity.Remove(bus);
						bus.newTarget.recalculateIntermediateCities();
						bus.newTarget = null;
					}else{
						// Otherwise the bus is taken off the city it was last listed on, the
						// pending one if any, and the new city becomes pending.
						if(bus.newTarget){
							bus.newTarget.busesOverThisCity.Remove(bus);
							bus.newTarget.recalculateIntermediateCities();
						}else{
							bus.targetCity.busesOverThisCity.Remove(bus);
							bus.targetCity.recalculateIntermediateCities();
						}
						bus.newTarget = selection;
					}
					selection.busesOverThisCity.Add(bus);
					selection.addIntermediateCity(busStation.city.typeOfCity);
					selection.recalculateIntermediateCities();
					// Same-column buses get newTarget cleared if the first bus's newTarget equals
					// its targetCity, and set to the selection otherwise.
					int shift = position + 5;
					if(busStation.buses[shift]){
						if(bus.newTarget == bus.targetCity){
							busStation.buses[shift].newTarget = null;
						}else{
							busStation.buses[shift].newTarget = selection;
						}
						shift += 5;
						if(busStation.buses[shift]){
							if(bus.newTarget == bus.targetCity){
								busStation.buses[shift].newTarget = null;
							}else{
								busStation.buses[shift].newTarget = selection;
							}
						}
					}
				}

				// With buses queued, each free lane below the station level calls unlogBus.
				if(busStation.waitingList.Count > 0){
					for(int j = 0; j < busStation.level; j++){
						if(busStation.linesOccupied[j] == null){
							busStation.unlogBus(j);
						}
					}
				}
				// Redraws the list and the column label, then closes the city selection.
				updateCitiesData(bus);
				updateDestination(bus);
				showCitiesCanvas.SetActive(false);
				GUI_Tycoon.openedCitySelection = false;
			});
		}
	}

	/// <summary>
	/// Clearing activated and hardActive lets the next activateIt rebuild the panel.
	/// </summary>
	public void deactivate(){
		GUI_Tycoon.instance.tooltipGO.SetActive(false);
		
		activated = false;
		visible = false;
		gameObject.SetActive(false);
		hardActive = false;
		GUI_Tycoon.openedCitySelection = false;
	}

	public void activateIt(){
		if(activated && hardActive && busStation == lastStation){
			return;
		}
		recycleBus.SetActive(false);
		// Resets subpanels, title and city paging for the current busStation and remembers it as
		// lastStation.
		nameText.text = TextHolder.instance.busStation + " " + busStation.city.name;
		showOverview ();
		showCitiesCanvas.SetActive(false);
		lastStation = busStation;
		activated = true;
		updateLevel();

		if(busStation.level == 3){
			upgrade.gameObject.SetActive(false);
		}else{
			upgrade.gameObject.SetActive(true);
		}

		startSelectionIndex = 0;
		GUI_Tycoon.openedCitySelection = false;

	}

	/// <summary>
	/// Shows an add button for an empty slot and the bus icon for a filled one; a later row's add
	/// button appears only when the slot above it is filled. E.g. at level 2 with buses[0] set and
	/// buses[5] empty, addBusSec[0] shows, while with buses[1] empty addBusSec[1] hides.
	/// </summary>
	void updateLevel(){
		switch (busStation.level) {
		case 1:
			for(int i = 0; i < addBus.Length; i++){
				if(busStation.buses[i] == null){
					addBus[i].gameObject.SetActive(true);
					currentBus[i].gameObject.SetActive(false);
				}else{
					addBus[i].gameObject.SetActive(false);
					currentBus[i].gameObject.SetActive(true);
					currentBus[i].image.sprite = busStation.buses[i].icon;
				}
				addBusSec[i].gameObject.SetActive(false);
				currentBusSec[i].gameObject.SetActive(false);
				addBusThird[i].gameObject.SetActive(false);
				currentBusThird[i].gameObject.SetActive(false);
			}
			// Lane images 1 and 2 show only from level 2 and 3 on, matching the lanes that level
			// opens.
			blockedPositions[1].gameObject.SetActive(false);
			blockedPositions[2].gameObject.SetActive(false);
			priceOfUpgade2.SetActive(true);
			priceOfUpgade3.SetActive(false);
			break;
		case 2:
			for(int i = 0; i < addBus.Length; i++){
				if(busStation.buses[i] == null){
					addBus[i].gameObject.SetActive(true);
					currentBus[i].gameObject.SetActive(false);
				}else{
					addBus[i].gameObject.SetActive(false);
					currentBus[i].gameObject.SetActive(true);
					currentBus[i].image.sprite = busStation.buses[i].icon;
				}
				if(busStation.buses[i + 5] == null){
					if(busStation.buses[i]){
						addBusSec[i].gameObject.SetActive(true);
					}else{
						addBusSec[i].gameObject.SetActive(false);
					}
					currentBusSec[i].gameObject.SetActive(false);
				}else{
					addBusSec[i].gameObject.SetActive(false);
					currentBusSec[i].gameObject.SetActive(true);
					currentBusSec[i].image.sprite = busStation.buses[i + 5].icon;
				}
				addBusThird[i].gameObject.SetActive(false);
				currentBusThird[i].gameObject.SetActive(false);
			}
			priceOfUpgade2.SetActive(false);
			priceOfUpgade3.SetActive(true);
			blockedPositions[1].gameObject.SetActive(true);
			blockedPositions[2].gameObject.SetActive(false);
			break;
		case 3:
			for(int i = 0; i < addBus.Length; i++){
				if(busStation.buses[i] == null){
					addBus[i].gameObject.SetActive(true);
					currentBus[i].gameObject.SetActive(false);
				}else{
					addBus[i].gameObject.SetActive(false);
					currentBus[i].gameObject.SetActive(true);
					currentBus[i].image.sprite = busStation.buses[i].icon;
				}
				if(busStation.buses[i + 5] == null){
					if(busStation.buses[i]){
						addBusSec[i].gameObject.SetActive(true);
					}else{
						addBusSec[i].gameObject.SetActive(false);
					}
					currentBusSec[i].gameObject.SetActive(false);
				}else{
					addBusSec[i].gameObject.SetActive(false);
					currentBusSec[i].gameObject.SetActive(true);
					currentBusSec[i].image.sprite = busStation.buses[i + 5].icon;
				}
				if(busStation.buses[i + 10] == null){
					if(busStation.buses[i + 5]){
						addBusThird[i].gameObject.SetActive(true);
					}else{
						addBusThird[i].gameObject.SetActive(false);
					}
					currentBusThird[i].gameObject.SetActive(false);
				}else{
					addBusThird[i].gameObject.SetActive(false);
					currentBusThird[i].gameObject.SetActive(true);
					currentBusThird[i].image.sprite = busStation.buses[i + 10].icon;
				}
			}
			blockedPositions[1].gameObject.SetActive(true);
			blockedPositions[2].gameObject.SetActive(true);
			upgrade.gameObject.SetActive(false);
			break;
		}
		// Each column's label follows its first-row bus: a prompt in DefaultColor with no target,
		// else the pending newTarget's name over targetCity's, colored by city type; when
		// useGreenTerrain is 2 or more the matching backgroundBlindPass material is set too, index
		// 0 for no city.
		for (int i = 0; i < addBus.Length; i++) {
			if (busStation.buses [i]) {
				destinationText[i].transform.parent.gameObject.SetActive (true);
				if (busStation.buses [i].targetCity == null) {
					destinationText [i].text = TextHolder.instance.selectDestination;
					ChangeDestination [i].image.color = DefaultColor;
					if(terrainColorisator.useGreenTerrain >= 2){
						ChangeDestination [i].image.material = GUI_Tycoon.instance.backgroundBlindPass[0];
					}
				} else if (busStation.buses [i].newTarget == null) {
					destinationText [i].text = busStation.buses [i].targetCity.name;
					ChangeDestination [i].image.color = GameManager.instance.ColorsOfCities [(int)busStation.buses [i].targetCity.typeOfCity];
					if(terrainColorisator.useGreenTerrain >= 2){
						ChangeDestination [i].image.material = GUI_Tycoon.instance.backgroundBlindPass [(int)busStation.buses [i].targetCity.typeOfCity];
					}
				} else {
					destinationText [i].text = busStation.buses [i].newTarget.name;
					ChangeDestination [i].image.color = GameManager.instance.ColorsOfCities [(int)busStation.buses [i].newTarget.typeOfCity];
					if(terrainColorisator.useGreenTerrain >= 2){
						ChangeDestination [i].image.material = GUI_Tycoon.instance.backgroundBlindPass [(int)busStation.buses [i].newTarget.typeOfCity];
					}
				}
				} else {
				destinationText [i].transform.parent.gameObject.SetActive (false);
				}
			}
	}

	void showOverview(){
		selectMachine.SetActive (false);
		defaultScreen.SetActive (true);
	}
	void showSelection(){
		selectMachine.SetActive(true);
		defaultScreen.SetActive (false);
	}

	/// <summary>
	/// Uses position as the column; with neither target set the label shows noWayFound in the
	/// aggressive color.
	/// </summary>
	void updateDestination(BusScript busBase){
		if (busBase.newTarget == null) {
			if (busBase.targetCity == null) {
				destinationText [position].text = TextHolder.instance.noWayFound;
				ChangeDestination[position].image.color = GameManager.instance.aggresive;
				if(terrainColorisator.useGreenTerrain >= 2){
					ChangeDestination[position].image.material = GUI_Tycoon.instance.backgroundBlindPass[0];
				}

			} else {
				destinationText[position].text = busBase.targetCity.name;
				ChangeDestination[position].image.color = GameManager.instance.ColorsOfCities[(int)busBase.targetCity.typeOfCity];
				if(terrainColorisator.useGreenTerrain >= 2){
					ChangeDestination[position].image.material = GUI_Tycoon.instance.backgroundBlindPass[(int)busBase.targetCity.typeOfCity];
				}
			}
		}else{
			destinationText[position].text = busBase.newTarget.name;
			ChangeDestination[position].image.color = GameManager.instance.ColorsOfCities [(int)busBase.newTarget.typeOfCity];
			if(terrainColorisator.useGreenTerrain >= 2){
				ChangeDestination[position].image.material = GUI_Tycoon.instance.backgroundBlindPass [(int)busBase.newTarget.typeOfCity];
			}
		}
	}


	/// <summary>
	/// Fills city buttons in list order from startSelectionIndex, skipping the bus's effective
	/// target, and stops when all buttons are used; e.g. 4 buttons, list [A, B, C, D, E], target B:
	/// shows A, C, D, E. Unused buttons hide.
	/// </summary>
	public void updateCitiesData(BusScript referenceBus){
		int size = 0;
		CityScript target = (referenceBus.newTarget)? referenceBus.newTarget : referenceBus.targetCity;

		for (int i = startSelectionIndex; i < busStation.referenceBusStation.connectedCities.Count; i++) {
			CityScript newCity = busStation.referenceBusStation.connectedCities [i];
			if(newCity != target){
					selectCityButtons[size].image.color = GameManager.instance.ColorsOfCities[(int)newCity.typeOfCity];
					if(terrainColorisator.useGreenTerrain >= 2){
						selectCityButtons[size].image.material = GUI_Tycoon.instance.backgroundBlindPass [(int)newCity.typeOfCity];
					}
					selectCityButtons[size].gameObject.SetActive(true);
					selectCitiesNames[size].text = newCity.name;
					citiesDisplayed[size] = newCity;
					
					size++;
					if(size == selectCityButtons.Length){
						break;
					}
			}
		}

		noMoreCities.gameObject.SetActive (size == 0);
		for (int i = size; i < selectCityButtons.Length; i++) {
			selectCityButtons [i].gameObject.SetActive (false);
		}

		showPreviousCities.gameObject.SetActive ((startSelectionIndex != 0));
		// Counts the remaining cities minus one when the target lies among them, since that city is
		// skipped. With 10 remaining, the target among them and 8 buttons, total is 9 and the next
		// button shows.
		int total = busStation.referenceBusStation.connectedCities.Count - startSelectionIndex;
		// With no target, IndexOf returns -1, so nothing is subtracted.
		if (busStation.referenceBusStation.connectedCities.IndexOf(target) >= startSelectionIndex) {
			total--;
		}
		showNextCities.gameObject.SetActive ((total > selectCityButtons.Length));
	}

}
