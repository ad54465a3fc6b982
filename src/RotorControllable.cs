/*
 * Spins the object about local X at maxSpeed times speedUpMultiplier degrees per second.
 */
using UnityEngine;

public class RotorControllable : MonoBehaviour
{
    public float maxSpeed = 3500f;
    public float speedUpMultiplier = 1f;

    public void UpdateCall()
    {
        transform.Rotate(maxSpeed * speedUpMultiplier * Time.deltaTime, 0, 0);
    }
}
