/*
 * Holds a visibility flag together with one image and one text reference.
 */
using UnityEngine;
using UnityEngine.UI;

public class DistantCityGUINavigation : MonoBehaviour
{
    public bool visible;
    public Image img;
    public Text txt;
}
