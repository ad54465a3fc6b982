/*
 * Holds one static flag, available, readable without any instance.
 */
using UnityEngine;

public class previewManager : MonoBehaviour {
    public static bool available;
}
