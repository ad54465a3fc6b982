/*
 * Holds a city's stock of five resources, each capped at 100, and shows the amounts in the scene:
 * coal by the height of one object, the others by switching on one pile object per filled level.
 * The set methods rebuild that display from a loaded amount, and the store methods add a delivery
 * and return how much fit. consume takes one unit of each stocked resource the city does not
 * produce, then pays or charges money and moves the city's rating by how many were taken. Mouse
 * handlers open the warehouse panel on hover and pin it on click.
 */
using UnityEngine;

public class WareHouse : MonoBehaviour
{

	public int bricks = 0;
	public int wood = 0;
	public int oil = 0;
	public int boxes = 0;
	public int coal = 0;

	/// <summary>
	/// Number of piles currently shown per resource; with n shown the amount lies above (n-1) times
	/// the units per pile.
	/// </summary>
	public int currentLevelBricks = 0;
	public int currentLevelOil = 0;
	public int currentLevelBoxes = 0;
	public int currentLevelWood = 0;

	/// <summary>
	/// Units each pile stands for: 13 for bricks, wood and boxes, 20 for oil.
	/// </summary>
	public const int perMaterialLevel = 13;
	public const int perOilLevel = 20;
	public const int resourceLimit = 100;
	
	public const float maxCoalYScale = 0.75f;
	public const float minCoalYScale = 0.07f;
	/// <summary>
	/// Height added per unit of coal, (0.75 - 0.07) / 100 = 0.0068, so 50 coal gives 0.0068 * 50 +
	/// 0.07 = 0.41 and 100 gives the full 0.75.
	/// </summary>
	public const float coalPercentil = (maxCoalYScale - minCoalYScale) / 100;

	public GameObject[] bricksGO;
	public GameObject[] oilGO;
	public GameObject[] woodGO;
	public GameObject[] boxesGO;
	public GameObject coalGO;

	/// <summary>
	/// Set when coal runs out and its object is hidden, so the coal setters know to show it again.
	/// </summary>
	public bool coalDisabled = false;

	public CityScript city;
	public float NextTimeEvaluation = 0;
	/// <summary>
	/// Consumes the resources.
	/// </summary>
	public void consume ()
	{
		// How many resources lost a unit in this call, 0 to 5; it selects the reward below.
		int consumedResources = 0;
		
		
		// coal
		if (coal > 0 && city.production != GameManager.Resource.coal) {
			coal --;
			if (coal == 0) {
				coalDisabled = true;
				coalGO.SetActive (false);
			} else {
				// At zero the object is hidden, because the formula would still leave the minimum
				// height.
				coalGO.transform.localScale = new Vector3 (coalGO.transform.localScale.x, coalPercentil * coal + minCoalYScale, coalGO.transform.localScale.z);
			}
			consumedResources++;
		}
		
		// bricks
		if (bricks > 0 && city.production != GameManager.Resource.bricks) {
			bricks --;
			// Hides the top pile once the amount reaches its lower edge: with 3 piles and 27
			// bricks, taking one leaves 26 = (3-1) * 13, so pile 2 is hidden and the level drops
			// to 2.
			if ((currentLevelBricks-1) * perMaterialLevel == bricks) {
				currentLevelBricks--;
				bricksGO [currentLevelBricks].SetActive (false);
			}
			consumedResources++;
		}
		
		// wood
		if (wood > 0 && city.production != GameManager.Resource.wood) {
			wood --;
			if ((currentLevelWood-1) * perMaterialLevel == wood) {
				currentLevelWood--;
				woodGO [currentLevelWood].SetActive (false);
			}
			consumedResources++;
		}
		
		// containers
		if (boxes > 0 && city.production != GameManager.Resource.containers) {
			boxes --;
			if ((currentLevelBoxes-1) * perMaterialLevel == boxes) {
				currentLevelBoxes--;
				boxesGO [currentLevelBoxes].SetActive (false);
			}
			consumedResources++;
		}
		
		// oil
		if (oil > 0  && city.production != GameManager.Resource.oil) {
			oil --;
			if ((currentLevelOil-1) * perOilLevel == oil) {
				currentLevelOil--;
				oilGO [currentLevelOil].SetActive (false);
			}
			consumedResources++;
		}

		const int requestBonus = 7;

		// Nothing taken costs 3 money (not on easy) and 10 rating; taking 1 to 4 earns 8, 30, 54
		// or 90 and adds 7, 17, 36 or 60 rating. A count of five matches no case.
		switch(consumedResources){
		case 0:
			if(GameManager.difficulty != GameManager.Difficulty.easy){
				GUI_Tycoon.instance.pay(3);
				DataStorage.instance.addPayment(DataStorage.kindOfPayment.fee,3,DataStorage.kindOfSource.other);
			}
			city.currentRatingBilancy -= 10;
			break;
		case 1:
			city.currentRatingBilancy += requestBonus;
			GUI_Tycoon.instance.earnMoney(8);
			DataStorage.instance.addPayment(DataStorage.kindOfPayment.fare,8,DataStorage.kindOfSource.other);
			break;
		case 2:
			city.currentRatingBilancy += 2 * requestBonus + 3;
			GUI_Tycoon.instance.earnMoney(30);
			DataStorage.instance.addPayment(DataStorage.kindOfPayment.fare,30,DataStorage.kindOfSource.other);
			break;
		case 3:
			city.currentRatingBilancy += 4 * requestBonus + 8;
			GUI_Tycoon.instance.earnMoney(54);
			DataStorage.instance.addPayment(DataStorage.kindOfPayment.fare,54,DataStorage.kindOfSource.other);
			break;
		case 4:
			city.currentRatingBilancy += 8 * requestBonus + 4;
			GUI_Tycoon.instance.earnMoney(90);
			DataStorage.instance.addPayment(DataStorage.kindOfPayment.fare,90,DataStorage.kindOfSource.other);
			break;
		}

	}//void
	
	/// <summary>
	/// loads the save data
	/// </summary>
	/// <param name="Value">Value.</param>
	public void setResourcesBricks (int Value)
	{
		bricks = Value;
		// Shows piles from the current level up until they cover the amount, stopping at the array
		// end: 27 bricks from level 0 shows piles 0, 1 and 2 and leaves the level at 3.
		while (currentLevelBricks * perMaterialLevel < bricks) {
			bricksGO [currentLevelBricks].SetActive (true);
			currentLevelBricks++;
			if (currentLevelBricks == bricksGO.Length)
				break;
		}
	}
	
	/// <summary>
	/// Wood, oil and boxes load the same way as bricks, oil using 20 units per pile.
	/// </summary>
	public void setResourcesWood (int Value)
	{
		wood = Value;
		while (currentLevelWood * perMaterialLevel < wood) {
			woodGO [currentLevelWood].SetActive (true);
			currentLevelWood++;
			if (currentLevelWood == woodGO.Length)
				break;
		}
	}
	
	public void setResourcesOil (int Value)
	{
		oil = Value;
		while (currentLevelOil * perOilLevel < oil) {
			oilGO [currentLevelOil].SetActive (true);
			currentLevelOil++;
			if (currentLevelOil == oilGO.Length)
				break;
		}
	}
	
	public void setResourcesBoxes (int Value)
	{
		boxes = Value;
		while (currentLevelBoxes * perMaterialLevel < boxes) {
			boxesGO [currentLevelBoxes].SetActive (true);
			currentLevelBoxes++;
			if (currentLevelBoxes == boxesGO.Length)
				break;
		}
	}
	
	public void setResourcesCoal (int Value)
	{
		coal = Value;
		// Coal has no piles: a hidden object is shown again and its height follows the amount.
		if (coal > 0 && coalDisabled) {
			coalDisabled = false;
			coalGO.SetActive (true);
		}
		coalGO.transform.localScale = new Vector3 (coalGO.transform.localScale.x, coalPercentil * coal + minCoalYScale, coalGO.transform.localScale.z);
	}

	/// <summary>
	/// Stores the resources.
	/// </summary>
	/// <param name="Value">Value.</param>
	public int storeResourcesBricks (int Value)
	{
		// Only the room under the limit is taken: with 90 bricks, storing 25 imports 10, which is
		// what the caller gets back.
		int imported = Mathf.Min(resourceLimit - bricks, Value);
		bricks += imported;
		// At most one further pile is shown per call: storing 30 into an empty store shows pile 0
		// only.
		if (currentLevelBricks < bricksGO.Length && currentLevelBricks * perMaterialLevel < bricks) {
			bricksGO [currentLevelBricks].SetActive (true);
			currentLevelBricks++;
		}

		return imported;
	}
	
	/// <summary>
	/// Wood, boxes and oil store the same way as bricks.
	/// </summary>
	public int storeResourcesWood (int Value)
	{
		int imported = Mathf.Min(resourceLimit - wood , Value);
		wood += imported;
		if (currentLevelWood < woodGO.Length && currentLevelWood * perMaterialLevel < wood) {
			woodGO [currentLevelWood].SetActive (true);
			currentLevelWood++;
		}
		
		return imported;
	}
	
	public int storeResourcesBoxes (int Value)
	{
		int imported = Mathf.Min(resourceLimit - boxes , Value);
		boxes += imported;
		if (currentLevelBoxes < boxesGO.Length && currentLevelBoxes * perMaterialLevel < boxes) {
			boxesGO [currentLevelBoxes].SetActive (true);
			currentLevelBoxes++;
		}
		return imported;
	}
	
	public int storeResourcesOil (int Value)
	{
		int imported = Mathf.Min(resourceLimit - oil, Value);
		oil += imported;
		if (currentLevelOil < oilGO.Length && currentLevelOil * perOilLevel < oil) {
			oilGO [currentLevelOil].SetActive (true);
			currentLevelOil++;
		}
		return imported;
	}

	public int storeResourcesCoal (int Value)
	{
		int imported = Mathf.Min(resourceLimit - coal, Value);
		coal += imported;
		if (coal > 0 && coalDisabled) {
			coalDisabled = false;
			coalGO.SetActive (true);
		}
		coalGO.transform.localScale = new Vector3 (coalGO.transform.localScale.x, coalPercentil * coal + minCoalYScale, coalGO.transform.localScale.z);
		return imported;
	}
	
	/// <summary>
	/// Fills only the resource the city produces to the limit, showing all its piles or the
	/// full-height coal object.
	/// </summary>
	public void maxOutResources ()
	{
		
		switch (city.production) {
			
		case GameManager.Resource.bricks:
			bricks = resourceLimit;
			for (int i=0; i<bricksGO.Length; i++) {
				bricksGO [i].SetActive (true);
			}
			break;
			
		case GameManager.Resource.coal:
			coalGO.transform.localScale = new Vector3 (coalGO.transform.localScale.x, maxCoalYScale, coalGO.transform.localScale.z);
			coalGO.SetActive (true);
			coal = resourceLimit;
			break;
			
		case GameManager.Resource.wood:
			wood = resourceLimit;
			for (int i=0; i<woodGO.Length; i++) {
				woodGO [i].SetActive (true);
			}
			break;
			
		case GameManager.Resource.oil:
			oil = resourceLimit;
			for (int i=0; i<oilGO.Length; i++) {
				oilGO [i].SetActive (true);
			}
			break;
			
		case GameManager.Resource.containers:
			boxes = resourceLimit;
			for (int i=0; i<boxesGO.Length; i++) {
				boxesGO [i].SetActive (true);
			}
			break;
		}
	}

	void OnMouseEnter() {
		GUI_Tycoon.instance.activateWarehouseCanvas(this);
		GUI_Tycoon.instance.warehouseCanvas.activeTransform = transform;
	}

	void OnMouseExit() {
		// A panel pinned by a click stays open when the mouse leaves; the tooltip is hidden either
		// way.
		if(!GUI_Tycoon.instance.warehouseCanvas.hardActive){
			GUI_Tycoon.instance.warehouseCanvas.deactivate();
		}
		GUI_Tycoon.instance.tooltipGO.SetActive(false);
	}

	void OnMouseOver() {
		// A left click pins a panel already opened by hovering.
		if(Input.GetMouseButtonDown(0)){
			if(GUI_Tycoon.instance.warehouseCanvas.activated){
				GUI_Tycoon.instance.warehouseCanvas.hardActive = true;
			}
		}
	}
}
