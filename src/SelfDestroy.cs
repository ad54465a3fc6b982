/*
 * Deactivates its game object seven seconds after Start, without destroying it.
 */
using UnityEngine;

public class SelfDestroy : MonoBehaviour
{
    void Start()
    {
        Invoke("Hide", 7);
    }

    void Hide()
    {
        gameObject.SetActive(false);
    }
}
