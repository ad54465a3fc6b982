/*
 * Rocks the object about local z at 5°/s, between about -5° and 40°.
 */
using UnityEngine;

public class radarMover : MonoBehaviour
{
    bool up = true;

    private void Update()
    {
        if (up)
        {
            transform.localEulerAngles += Vector3.forward * Time.deltaTime * 5;
            if (transform.localEulerAngles.z > 40)
            {
                up = false;
            }
        }
        else
        {
            transform.localEulerAngles -= Vector3.forward * Time.deltaTime * 5;
            // Below zero, localEulerAngles.z reads near 360, so over 355 ends the downward swing.
            if (transform.localEulerAngles.z > 355 || transform.localEulerAngles.z < -5)
            {
                up = true;
            }
        }
    }
}
