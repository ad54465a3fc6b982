/*
 * Each frame the left mouse button is held, calls minimapScript.changeZoom with plus.
 */
using UnityEngine;

public class ZoomExecutor : MonoBehaviour
{
    public bool plus;
    private void Update()
    {
        if (Input.GetMouseButton(0))
        {
            minimapScript.instance.changeZoom(plus);
        }
    }

}
