/*
 * Keeps a floating label over activeCity. Each frame it projects a point 1.5 units above the city
 * to screen space, and it rebuilds the population text only when the value changes. activateIt
 * sets the name.
 */
using UnityEngine;
using UnityEngine.UI;

public class CityCanvasManager : MonoBehaviour
{
	public CityScript activeCity;
	public Transform parent;
	public Text nameText;
	public Text population;
	/// <summary>
	/// Starting at -1 forces the first Update to write the text.
	/// </summary>
	private int lastPop = -1;
	
	public void activateIt()
	{
		nameText.text = activeCity.name;
	}
	
	void Update ()
	{
		parent.position = MyMovementTycoon.builderInstance.cam.WorldToScreenPoint(activeCity.transform.position+Vector3.up*1.5f);
		if (lastPop != activeCity.population)
		{
			population.text = activeCity.population.ToString();
			lastPop = activeCity.population;
		}
		
	}
}
