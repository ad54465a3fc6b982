/*
 * Spawns a minimap icon for the object it sits on and ties the two together. Start instantiates
 * the imageOnMinimap prefab, parents it under the minimapScript container that matches
 * Layerpriority, and points its minimapParticle at this transform so the icon follows the object.
 * OnDestroy removes the icon along with its owner. The static hiddenIcons list lets Hide and
 * RevealHidden switch the listed icons off and on together.
 */
using System.Collections.Generic;
using UnityEngine;

public class MinimapIconHolder : MonoBehaviour
{
    /// <summary>
    /// Shared by every holder; destroyed entries stay until the next Hide or RevealHidden prunes
    /// them.
    /// </summary>
    public static List<MinimapIconHolder> hiddenIcons=new List<MinimapIconHolder>();




    public enum priority { Low, Medium, High, backGround }
    public GameObject imageOnMinimap;
    public priority Layerpriority;
    GameObject newIcon;
    public CityScript city;



    void Start()
    {
        newIcon = Instantiate(imageOnMinimap);
        GameObject icon = base.gameObject;
        switch (Layerpriority)
        {
            case priority.High:
                icon = minimapScript.instance.hiPriority;
                break;
            case priority.Medium:
                icon = minimapScript.instance.midPriority;

                break;

            case priority.Low:
                icon = minimapScript.instance.lowPriority;

                break;

            case priority.backGround:
                icon = minimapScript.instance.backgroundPriority;

                break;
        }

        // If the container is missing, this holder is destroyed at once, and OnDestroy then
        // destroys the icon already instantiated.
        if (!icon)
        {
            DestroyImmediate(gameObject);
            return;
        }
        // Passing false keeps the icon's local layout instead of preserving its world position
        // under the new parent.
        newIcon.transform.SetParent(icon.transform, false);
        newIcon.GetComponent<minimapParticle>().TargetReference = base.gameObject.transform;
        // Only city markers get a city, and their prefab must then carry MinimapCityScript.
        if (city != null)
        {
            newIcon.GetComponent<MinimapCityScript>().refCity = city;





        }
    }
    private void OnDestroy()
    {
        Destroy(newIcon);

    }

    public static void RevealHidden()
    {
        // Activates each listed icon. A removed entry is followed by i-- so the element that
        // shifted into its slot is not skipped.
        for(int i=0; i< hiddenIcons.Count; i++)
        {
            if (hiddenIcons[i] != null)
            {
                hiddenIcons[i].newIcon.SetActive(true);

            }
            else
            {
                hiddenIcons.RemoveAt(i);
                i--;
            }
        }

    }

    public static void Hide()
    {
        // Deactivates each listed icon, pruning destroyed holders the same way.
        for (int i = 0; i < hiddenIcons.Count; i++)
        {
            if (hiddenIcons[i] != null)
            {
                hiddenIcons[i].newIcon.SetActive(false);

            }
            else
            {
                hiddenIcons.RemoveAt(i);
                i--;
            }
        }

    }


}
