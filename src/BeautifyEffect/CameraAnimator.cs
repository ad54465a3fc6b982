/*
 * Spins its object about its local z axis at 10 degrees per second.
 */
using UnityEngine;

namespace BeautifyEffect
{
    public class CameraAnimator : MonoBehaviour
    {
        private void Update()
        {
            transform.Rotate(new Vector3(0, 0, Time.deltaTime * 10f));
        }
    }
}
