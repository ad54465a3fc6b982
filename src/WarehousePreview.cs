/*
 * Drives the panel showing one warehouse's stock: a slider and label per resource, a title and a
 * countdown to the next consumption. updateValues needs activeWarehouse set and rewrites only the
 * displays whose value changed since the last call. deactivate hides and unpins the panel and
 * resets the cached values, so the next update redraws everything.
 */
using UnityEngine;
using UnityEngine.UI;

public class WarehousePreview : MonoBehaviour
{
	
	public bool activated;
	public bool visible;
	public bool hardActive;
	public Transform activeTransform;
	public WareHouse activeWarehouse;
	
	public Button close;
	public Slider coal;
	public Slider boxes;
	public Slider bricks;
	public Slider oil;
	public Slider wood;
	
	public Text coalT;
	public Text boxesT;
	public Text bricksT;
	public Text oilT;
	public Text woodT;
		
	public Image background;
	public Image singlePixel;
	
	int lastShownTime = 0;
	public Text nextConsumptionTimer;

	public Text nameOfObject;
	
	void Start(){
		close.onClick.AddListener(() =>{
			GUI_Tycoon.instance.tooltipGO.SetActive(false);
			deactivate();
		});
	}
	
	/// <summary>
	/// -1 matches no stock amount, so the first update after a reset writes every display.
	/// </summary>
	int lastCoal = -1;
	int lastBricks = -1;
	int lastBoxes = -1;
	int lastWood = -1;
	int lastOil = -1;
	public bool factory = false;

	public void updateValues()
	{
		
		if (lastCoal != activeWarehouse.coal) {
			lastCoal = activeWarehouse.coal;
			coalT.text = lastCoal.ToString ();
			// Dividing by 100 maps the stock limit onto the slider range 0 to 1.
			coal.value = lastCoal / 100f;
		}
		if (lastBricks != activeWarehouse.bricks) {
			lastBricks = activeWarehouse.bricks;
			bricksT.text = lastBricks.ToString ();
			bricks.value = lastBricks / 100f;
		}
		if (lastBoxes != activeWarehouse.boxes) {
			lastBoxes = activeWarehouse.boxes;
			boxesT.text = lastBoxes.ToString ();
			boxes.value = lastBoxes / 100f;
		}
		if (lastWood != activeWarehouse.wood) {
			lastWood = activeWarehouse.wood;
			woodT.text = lastWood.ToString ();
			wood.value = lastWood / 100f;
		}
		if (lastOil != activeWarehouse.oil) {
			lastOil = activeWarehouse.oil;
			oilT.text = lastOil.ToString ();
			oil.value = lastOil / 100f;
		}

		// Whole seconds until the warehouse's next consumption time.
		int time = (int)(activeWarehouse.NextTimeEvaluation - Time.time);

		if (time != lastShownTime) {
			lastShownTime = time;
			// Below 10 a zero is prefixed (7 shows "07"); from 60 on, minutes holds the seconds
			// remainder, so 125 shows "2:05".
			if(time < 60){
				if(time < 10){
					nextConsumptionTimer.text = "0" + time;
				}else{
					nextConsumptionTimer.text = time.ToString();
				}
			}else{
				int minutes = time % 60;
				nextConsumptionTimer.text = (time/60) + ":" + (minutes < 10 ? "0"+minutes : minutes.ToString());
			}
		}

	}//void
	
	public void deactivate()
	{
		activated = false;
		visible = false;
		gameObject.SetActive (false);
		
		hardActive = false;
		
		lastCoal = -1;
		lastBricks = -1;
		lastBoxes = -1;
		lastWood = -1;
		lastOil = -1;
		
	}
	public void activateIt()
	{
		nameOfObject.text = (factory ? TextHolder.instance.factory : TextHolder.instance.warehouse) + " " + activeWarehouse.city.name;
		
		activated = true;
	}
}
