/*
 * Spins the object about local X at rotSpeed degrees per second.
 */
using UnityEngine;

public class Rotor : MonoBehaviour 
{
    public float rotSpeed;

    public void UpdateCall()
    {
        transform.Rotate(rotSpeed * Time.deltaTime, 0, 0);
    }
}
