/*
 * Sorts up to four building slots of a city quarter into zones and tracks what may still be built
 * in each. init gives each slot a zone from 1 to 4 from its distance to the city plus seeded
 * random jitter. It removes slots that overlap another quarter, fail the custom map's
 * verifyWaterSoftWide check or lie too far out, and gives each remaining slot a distance-based
 * base price. Assign, lockZone, unlockZones and the lockZoneFromSave overloads then change the
 * per-slot blocked levels, and most of them finish by calling recalcValue to pick the cheapest
 * slot the city level allows. init must run first, since it allocates the four-element arrays the
 * other methods index.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TesterScript : MonoBehaviour
{
	/// <summary>
	/// Returns false after destroying this object when all four slots were removed; otherwise it
	/// fills Zones, Distances and both price arrays and returns true.
	/// </summary>
	public bool init()
	{
		this.Distances = new float[4];
		this.blocked = new int[4];
		this.buildingScripts = new BuildingScript[4];
		this.priceValues = new float[4];
		this.priceValuesCore = new float[4];
		this.Zones = new int[4];
		// Seeding here makes the jitter and price draws below repeat for the same seed.
		UnityEngine.Random.InitState(this.seed);
		int num = 0;
		if (GameManager.instance.customMap != null && !SaveGame.loading)
		{
			// quartersLayer is the layer mask for the overlap query, and more than four hits means
			// colliders beyond this quarter's own are present.
			Collider[] array = Physics.OverlapSphere(base.transform.position, 0.4f, quartersLayer);
			if (array.Length > 4)
			{
				for (int i = 0; i < this.PosCol.Length; i++)
				{
					for (int j = 0; j < array.Length; j++)
					{
						// A different collider at exactly the same position as slot i means the
						// slot is already covered, so it becomes zone 4 and is removed;
						// DestroyImmediate makes PosCol[i] compare equal to null at once, so the
						// later loops skip it.
						if (array[j] != null && this.PosCol[i] != null && array[j] != this.PosCol[i] && array[j].transform.position == this.PosCol[i].transform.position)
						{
							this.highestZone = 4;
							this.Zones[i] = 4;
							if (this.Skycraper)
							{
								UnityEngine.Object.Destroy(this.Skycraper.gameObject);
							}
							UnityEngine.Object.DestroyImmediate(this.PosCol[i].gameObject);
							num++;
							break;
						}
					}
				}
				// Four removals means no slot is left, so the whole quarter is discarded.
				if (num == 4)
				{
					UnityEngine.Object.DestroyImmediate(base.gameObject);
					return false;
				}
			}
		}
		for (int k = 0; k < this.PosCol.Length; k++)
		{
			if (this.PosCol[k] == null)
			{
				// Missing slots get 1000 so they read as very far from the city.
				this.Distances[k] = 1000f;
			}
			else
			{
				this.Distances[k] = Vector3.Distance(this.city.transform.position, this.PosCol[k].transform.position);
			}
		}
		for (int l = 0; l < this.PosCol.Length; l++)
		{
			// Both values are drawn even for missing slots, so each slot index always receives the
			// same draws for a given seed.
			float value = UnityEngine.Random.value;
			float value2 = UnityEngine.Random.value;
			if (this.PosCol[l] != null)
			{
				if (GameManager.instance.customMap == null || GameManager.instance.customMap.verifyWaterSoftWide(this.PosCol[l].transform.position))
				{
					// Each outer ring gets more jitter: with value 0.4 the three limits grow by
					// 0.4, 0.6 and 1.0.
					if (this.Distances[l] <= GameManager.instance.maxCityDistance1 + value)
					{
						this.lowestZone = 1;
						if (this.highestZone < 1)
						{
							this.highestZone = 1;
						}
						this.Zones[l] = 1;
					}
					else if (this.Distances[l] <= GameManager.instance.maxCityDistance2 + value * 1.5f)
					{
						if (this.lowestZone > 2)
						{
							this.lowestZone = 2;
						}
						if (this.highestZone < 2)
						{
							this.highestZone = 2;
						}
						this.Zones[l] = 2;
						// The skyscraper collider survives only if every slot is in zone 1, or in
						// zone 2 below maxCityDistance2H plus jitter.
						if (this.Skycraper && this.Distances[l] >= GameManager.instance.maxCityDistance2H + value)
						{
							UnityEngine.Object.DestroyImmediate(this.Skycraper.gameObject);
						}
					}
					else if (this.Distances[l] <= GameManager.instance.maxCityDistance3 + value * 2.5f)
					{
						this.Zones[l] = 3;
						if (this.lowestZone > 3)
						{
							this.lowestZone = 3;
						}
						if (this.highestZone < 3)
						{
							this.highestZone = 3;
						}
						if (this.Skycraper)
						{
							UnityEngine.Object.DestroyImmediate(this.Skycraper.gameObject);
						}
					}
					else
					{
						this.highestZone = 4;
						this.Zones[l] = 4;
						if (this.Skycraper)
						{
							UnityEngine.Object.DestroyImmediate(this.Skycraper.gameObject);
						}
						UnityEngine.Object.DestroyImmediate(this.PosCol[l].gameObject);
						num++;
					}
					// Example: distance 8 and value2 0.5 give (8+2)² × 1.5 = 150.
					float num2 = this.Distances[l] + 2f;
					this.priceValuesCore[l] = num2 * num2 * (value2 + 1f);
					this.priceValues[l] = this.priceValuesCore[l];
				}
				else
				{
					this.highestZone = 4;
					this.Zones[l] = 4;
					if (this.Skycraper)
					{
						UnityEngine.Object.DestroyImmediate(this.Skycraper.gameObject);
					}
					UnityEngine.Object.DestroyImmediate(this.PosCol[l].gameObject);
					num++;
				}
			}
		}
		if (num == 4)
		{
			UnityEngine.Object.DestroyImmediate(base.gameObject);
			return false;
		}
		this.recalcValue();
		return true;
	}

	public void Instantiate()
	{
		if (this.SkyScript != null)
		{
			// Range(0, 4) on ints returns 0 to 3, so the rotation is 0, 90, 180 or 270 degrees; an
			// assigned skyscraper is placed instead of the per-slot buildings.
			UnityEngine.Object.Instantiate(this.SkyScript.gameObject, this.Skycraper.transform.position, Quaternion.Euler(new Vector3(0f, (float)(90 * UnityEngine.Random.Range(0, 4)), 0f)));
			return;
		}
		for (int i = 0; i < this.buildingScripts.Length; i++)
		{
			if (this.buildingScripts[i] != null)
			{
				UnityEngine.Object.Instantiate(this.buildingScripts[i].gameObject, this.PosCol[i].transform.position, Quaternion.Euler(new Vector3(0f, (float)(90 * UnityEngine.Random.Range(0, 4)), 0f)));
			}
		}
	}

	public void Assign(BuildingScript scr, int index)
	{
		this.buildingScripts[index] = scr;
		switch (this.buildingScripts[index].buildingType)
		{
		case BuildingScript.type.house:
			this.blocked[index] = 1;
			break;
		case BuildingScript.type.apartment:
			// In a quarter that spans several zones, an apartment in zone 1 counts as level 3.
			if (this.Zones[index] == 1 && this.highestZone != this.lowestZone)
			{
				this.blocked[index] = 3;
			}
			else
			{
				this.blocked[index] = 2;
			}
			break;
		case BuildingScript.type.skyscraper:
			this.blocked[index] = 3;
			break;
		}
		// A slot is full when blocked ≥ 4 − zone: zone 1 needs 3, zone 2 needs 2, zone 3 needs 1
		// and zone 4 needs 0.
		if (this.blocked[0] >= 4 - this.Zones[0] && this.blocked[1] >= 4 - this.Zones[1] && this.blocked[2] >= 4 - this.Zones[2] && this.blocked[3] >= 4 - this.Zones[3] && (this.Skycraper == null || this.SkyScript != null))
		{
			this.lockQuarter = true;
		}
		// The slot's price grows by twice the placed building's ratingCost on top of its
		// distance-based base.
		this.priceValues[index] = scr.ratingCost * 2f + this.priceValuesCore[index];
		this.recalcValue();
	}

	public void recalcValue()
	{
		// 1000000 marks that no slot has been chosen yet.
		this.lowestValue = 1000000f;
		if (this.SkyScript)
		{
			this.lowestValue = this.SkyValue;
			return;
		}
		// 9 is above any level set here, so it marks that no slot can still grow; the first loop
		// finds the smallest blocked level among slots still below city.level − zone.
		int num = 9;
		for (int i = 0; i < this.PosCol.Length; i++)
		{
			if (this.PosCol[i] != null && this.blocked[i] < num && this.blocked[i] < this.city.level - this.Zones[i])
			{
				num = this.blocked[i];
			}
		}
		for (int j = 0; j < this.PosCol.Length; j++)
		{
			// Example: with city.level 3, a zone 1 slot at level 1 sets num to 1, and a zone 2
			// slot at level 1 also qualifies here because 1 ≤ 3 − 2.
			if (this.Zones[j] <= this.city.level && this.PosCol[j] != null && (this.blocked[j] == num || num == 9) && this.blocked[j] <= this.city.level - this.Zones[j] && this.priceValues[j] < this.lowestValue)
			{
				this.lowestValue = this.priceValues[j];
				this.lowestPriceIndex = j;
			}
		}
		if (this.Skycraper)
		{
			// Whenever a skyscraper collider exists, SkyValue is the sum of all four slot prices;
			// it also becomes the fallback when no single slot qualifies.
			this.SkyValue = this.priceValues[0] + this.priceValues[1] + this.priceValues[2] + this.priceValues[3];
			if (this.lowestValue == 1000000f)
			{
				this.lowestValue = this.SkyValue;
			}
		}
	}

	public void lockZone(GameObject go)
	{
		for (int i = 0; i < this.PosCol.Length; i++)
		{
			if (this.PosCol[i] != null && this.PosCol[i].gameObject == go)
			{
				// Level 10 exceeds every fullness threshold, so this slot counts as full and is
				// never chosen by recalcValue.
				this.blocked[i] = 10;
				if (this.buildingScripts[i])
				{
					if (this.buildingScripts[i].closed)
					{
						this.city.closedBuildings.Remove(this.buildingScripts[i]);
						this.city.recalcLockedBuildings();
					}
					UnityEngine.Object.Destroy(this.buildingScripts[i].gameObject);
				}
				this.PosCol[i].enabled = false;
			}
		}
		this.blockedSky = true;
		if (this.SkyScript)
		{
			if (this.SkyScript.closed)
			{
				this.city.closedBuildings.Remove(this.SkyScript);
				this.city.recalcLockedBuildings();
			}
			UnityEngine.Object.Destroy(this.SkyScript.gameObject);
		}
		if (this.blocked[0] >= 4 - this.Zones[0] && this.blocked[1] >= 4 - this.Zones[1] && this.blocked[2] >= 4 - this.Zones[2] && this.blocked[3] >= 4 - this.Zones[3])
		{
			this.lockQuarter = true;
			return;
		}
		this.recalcValue();
	}

	public void unlockZones()
	{
		this.lockQuarter = false;
		for (int i = 0; i < this.PosCol.Length; i++)
		{
			// Only disabled slots, the ones the lock methods switched off, are reset, and their
			// price returns to the distance-based base.
			if (this.PosCol[i] != null && !this.PosCol[i].enabled)
			{
				this.blocked[i] = 0;
				this.PosCol[i].enabled = true;
				this.priceValues[i] = this.priceValuesCore[i];
			}
		}
		this.blockedSky = false;
		this.recalcValue();
	}

	public void lockZoneFromSave()
	{
		for (int i = 0; i < this.PosCol.Length; i++)
		{
			if (this.PosCol[i] != null)
			{
				this.blocked[i] = 10;
				this.PosCol[i].enabled = false;
			}
		}
		this.blockedSky = true;
		this.lockQuarter = true;
	}

	public void lockZoneFromSave(int combo)
	{
		for (int i = 0; i < this.PosCol.Length; i++)
		{
			// Bit i of combo selects slot i; for example, 5 (binary 0101) locks slots 0 and 2.
			if (this.PosCol[i] != null && (combo & 1 << i) != 0)
			{
				this.blocked[i] = 10;
				this.PosCol[i].enabled = false;
			}
		}
		this.blockedSky = true;
		if (this.blocked[0] >= 4 - this.Zones[0] && this.blocked[1] >= 4 - this.Zones[1] && this.blocked[2] >= 4 - this.Zones[2] && this.blocked[3] >= 4 - this.Zones[3])
		{
			this.lockQuarter = true;
			return;
		}
		this.recalcValue();
	}

	public CityScript city;

	/// <summary>
	/// The other arrays have exactly four entries, so at most four slots fit here.
	/// </summary>
	public BoxCollider[] PosCol;

	public BoxCollider Skycraper;

	public BuildingScript[] buildingScripts;

	public BuildingScript SkyScript;

	public bool lockQuarter;

	public float[] priceValues;

	public float[] priceValuesCore;

	public float SkyValue;

	/// <summary>
	/// Starts above every zone and only falls as slots are zoned in init.
	/// </summary>
	public int lowestZone = 1000;

	public int highestZone = -1;

	public float[] Distances;

	/// <summary>
	/// Per-slot fill level: 0 empty, 1 house, 2 or 3 for larger buildings, 10 locked.
	/// </summary>
	public int[] blocked;

	public bool blockedSky;

	public int lowestPriceIndex;

	public float lowestValue;

	public int[] Zones;

	public int seed;

	private const int quartersLayer = 512;
}
