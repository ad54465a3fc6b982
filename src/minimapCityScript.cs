/*
 * Minimap marker for one city. It colours itself by the city's type and production and shows the
 * city's shortcut. On hover it shows the full name and moves into minimapScript's high-priority
 * container, and on exit it moves back to the mid-priority one. Clicks turn the builder camera
 * toward the city, and enter and click do nothing while GUI_Tycoon reports an open menu.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class MinimapCityScript : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler {


    public CityScript refCity;
    public RawImage backGround;

    public RawImage backGround2;

    public Text cityName;

    void Start()
    {
        // Both colour arrays are indexed by the enum's integer value, so each city type and
        // product needs an entry.
        backGround.color = GameManager.instance.ColorsOfCities[(int)refCity.typeOfCity];
        backGround2.color = GameManager.instance.colorOfProducts[(int)refCity.production];
        cityName.text = refCity.shortcut;
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (GUI_Tycoon.instance.activeMenu)
        {
            return;

        }

        cityName.text = refCity.name;

        transform.SetParent(minimapScript.instance.hiPriority.transform);

    }

    public void OnPointerExit(PointerEventData eventData)
    {
        GUI_Tycoon.instance.tooltipGO.SetActive(false);
        cityName.text = refCity.shortcut;
        transform.SetParent(minimapScript.instance.midPriority.transform);

    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (GUI_Tycoon.instance.activeMenu)
        {
            return;

        }

        switch (eventData.button)
        {
            case UnityEngine.EventSystems.PointerEventData.InputButton.Left:
                // Left click places the camera 5 units toward negative x and 3 up from the city,
                // then aims it at the city; right click only turns it.
                MyMovementTycoon.builderInstance.transform.position = refCity.transform.position + new Vector3(-5, 3, 0);
                MyMovementTycoon.builderInstance.transform.LookAt(refCity.transform.position);
               
                break;
            case UnityEngine.EventSystems.PointerEventData.InputButton.Right:
                MyMovementTycoon.builderInstance.transform.LookAt(refCity.transform.position);
                break;

        }
    }
}
