using UnityEngine;

//Description: Attached to prefabs only. Holds references to the rail variants.
public class SmallCurvedRailsManager : MonoBehaviour
{
    /// <summary>
    /// Only holds the variant references; nothing here chooses which one is used.
    /// </summary>
    public GameObject rail,rail_i, rail_r, rail_r_i;
}
