/*
 * Shows one row in a city list. Init colours the row by city type, sets the name and production
 * icon, and wires the button to move the builder camera next to the city and hide the data
 * display. UpdateStat refreshes the row. It shows crowding as a percentage, packs stored-resource
 * icons and station icons into the leftmost slots, and shows totals and the most common passenger
 * group. city must be assigned before Init.
 */
using UnityEngine;
using UnityEngine.UI;

public class cityRow : MonoBehaviour
{
	public UnityEngine.UI.Image	cityBacground, mostPop,resource;
	public Image[] resourcesOnStore;
	public Image[] stations;
	
	public Text cityName, crowd, mostPopText, totalPopText, resourcesText;
	
	public CityScript city;
	public Button btn;

	public void Init()
	{
		cityBacground.color = GameManager.instance.ColorsOfCities[(int)city.typeOfCity];
		// A useGreenTerrain value of 2 or more switches to colour-blind materials, and UpdateStat
		// applies the same rule to sprites.
		if (terrainColorisator.useGreenTerrain >= 2)
		{
			cityBacground.material = GUI_Tycoon.instance.backgroundBlindPass[(int)city.typeOfCity];
		}
		cityName.text = city.name;
		resource.sprite = GameManager.instance.getProduction(city.production);
		UpdateStat();
		btn.onClick.AddListener(()=> {
			// Moves the builder 5 units along X and 3 units up from the city, then faces it.
			MyMovementTycoon.builderInstance.transform.position = city.transform.position+new Vector3(5,3,0);
			MyMovementTycoon.builderInstance.transform.LookAt(city.transform);
			dataDisplay.instance.gameObject.SetActive(false);
		});
	}

	/// <summary>
	/// Cached slot index per station type, with -1 meaning absent. The sprite is rewritten only
	/// when a type's slot changes.
	/// </summary>
	private int hasTrainStation = -1, hasBusStation = -1, hasAirfield = -1, hasAirshipDocks = -1, hasDepot = -1;

	public void UpdateStat()
	{
		// A capacity of 0 shows "-" and avoids dividing by zero.
		if (city.passangersapacity == 0)
		{
			crowd.text = "-";
		}
		
		else
		{
			// For example, 45 passengers with a capacity of 50 gives 90, which is over 80, so the
			// text turns red.
			int i = Mathf.RoundToInt(100 * city.passangers / city.passangersapacity);
			crowd.text = i + "%";

			if (i > 80)
			{
				crowd.color = Color.red;
			}
			else
			{
				crowd.color = Color.white;
			}
		}

		
		// j is the next free icon slot. Stored resources fill slots in the fixed order bricks,
		// wood, oil, containers, coal. The city's own production is skipped even when it is in
		// stock.
		int j = 0;
		if (city.cityWareHouse == null)
		{
			for (int k = 0; k < resourcesOnStore.Length; k++)
			{
				resourcesOnStore[k].gameObject.SetActive(false);
			}
		}
		else
		{
			if (city.cityWareHouse.bricks > 0)
			{
				if (city.production != GameManager.Resource.bricks)
				{
					resourcesOnStore[j].gameObject.SetActive(true);
					resourcesOnStore[j].sprite = GameManager.instance.getProduction(GameManager.Resource.bricks);
					j++;
				}
			}

			if (city.cityWareHouse.wood > 0)
			{
				if (city.production != GameManager.Resource.wood)
				{
					resourcesOnStore[j].gameObject.SetActive(true);
					resourcesOnStore[j].sprite = GameManager.instance.getProduction(GameManager.Resource.wood);
					j++;
				}
			}

			if (city.cityWareHouse.oil > 0)
			{
				if (city.production != GameManager.Resource.oil)
				{
					resourcesOnStore[j].gameObject.SetActive(true);
					resourcesOnStore[j].sprite = GameManager.instance.getProduction(GameManager.Resource.oil);
					j++;
				}
			}

			if (city.cityWareHouse.boxes > 0)
			{
				if (city.production != GameManager.Resource.containers)
				{
					resourcesOnStore[j].gameObject.SetActive(true);
					resourcesOnStore[j].sprite =
						GameManager.instance.getProduction(GameManager.Resource.containers);
					j++;
				}
			}
			if (city.cityWareHouse.coal > 0)
			{
				if (city.production != GameManager.Resource.coal)
				{
					resourcesOnStore[j].gameObject.SetActive(true);
					resourcesOnStore[j].sprite =
						GameManager.instance.getProduction(GameManager.Resource.coal);
					j++;
				}
			}

			// Hides the unused slots up to index 3, so resourcesOnStore needs at least four
			// entries.
			for (; j < 4; j++)
			{
				resourcesOnStore[j].gameObject.SetActive(false);
			}
		}

		// Station icons pack in the order bus, truck depot, train, airfield, airship. For example,
		// with no bus station but a depot, the depot takes slot 0.
		int i1 = 0;
		if (city.allBusStations.Count > 0)
		{
			if (hasBusStation != i1)
			{
				stations[i1].sprite = GameManager.instance.busIconFotCharts;
				stations[i1].gameObject.SetActive(true);
				hasBusStation = i1;
			}

			i1++;

		}
		else
		{
			hasBusStation = -1;
		}

		if (city.truckDepot != null)
		{
			if (hasDepot != i1)
			{
				stations[i1].sprite = GameManager.instance.truckIconFotCharts;
				stations[i1].gameObject.SetActive(true);
				hasDepot = i1;
			}

			i1++;
		}
		else
		{
			hasDepot = -1;
		}

		if (city.allTrainStations.Count > 0)
		{
			if (hasTrainStation != i1)
			{
				stations[i1].sprite = GameManager.instance.TrainIconFotCharts;
				stations[i1].gameObject.SetActive(true);
				hasTrainStation = i1;
			}

			i1++;
		}
		else
		{
			hasTrainStation = -1;
		}

		if (city.airport != null)
		{
			if (hasAirfield != i1)
			{
				stations[i1].sprite = GameManager.instance.planeIconFotCharts;
				stations[i1].gameObject.SetActive(true);
				hasAirfield = i1;
			}

			i1++;
		}
		else
		{
			hasAirfield = -1;
		}

		if (city.airshipDepot != null)
		{
			if (hasAirshipDocks != i1)
			{
				stations[i1].sprite = GameManager.instance.airshipIconFotCharts;
				stations[i1].gameObject.SetActive(true);
				hasAirshipDocks = i1;
			}

			i1++;
		}
		else
		{
			hasAirshipDocks = -1;
		}

		// Hides the slots after the last station, up to index 4, so stations needs five entries.
		for (; i1 < 5; i1++)
		{
			stations[i1].gameObject.SetActive(false);
		}

		totalPopText.text = Mathf.Floor(city.passangers).ToString();
		// Finds the largest of the first seven passangersSorted entries, and on a tie the earlier
		// index wins. That index picks a colour from ColorsOfCities, the same array Init indexes
		// by city type.
		int max = city.passangersSorted[0];
		int ind = 0;
		for (int i = 1; i < 7; i++)
		{
			if (city.passangersSorted[i] > max)
			{
				ind = i;
				max = city.passangersSorted[i];
			}
		}

		mostPopText.text = max.ToString();
		resourcesText.text =  Mathf.Floor(city.resources).ToString();
		mostPop.color = GameManager.instance.ColorsOfCities[ind];
		if (terrainColorisator.useGreenTerrain >= 2)
		{
			mostPop.sprite = GUI_Tycoon.instance.colorBlindPass[ind];
		}
	}
}
