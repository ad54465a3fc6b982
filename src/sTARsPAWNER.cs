/*
 * Scatters starCount copies of Star on a ring of radius Distance around the world origin, at
 * random heights. Each copy faces back across the ring, with a random roll and a uniform random
 * scale.
 */
using UnityEngine;

public class sTARsPAWNER : MonoBehaviour
{
    public Transform rotor;
    public GameObject Star;
    public float Distance = 400.0f;
    public float minSize = 0.5f;
    public float maxSize = 3.0f;
    public float minHeight = 10.0f;
    public float maxHeight = 150.0f;
    public int starCount = 100;



    void Start()
    {
        for (int i = 0; i < starCount; i++)
        {
            // The integer overload gives whole degrees from 0 to 359, and rotor keeps the last
            // yaw.
            rotor.eulerAngles = new Vector3(0, Random.Range(0, 360), 0);
            Vector3 pos = rotor.TransformDirection(Vector3.forward * Distance);
            pos.y = Random.Range(minHeight, maxHeight);
            GameObject star = Object.Instantiate(Star, pos, Quaternion.Euler(0, rotor.eulerAngles.y + 180, Random.Range(0, 360)));
            float scale = Random.Range(minSize, maxSize);
            star.transform.localScale = new Vector3(scale, scale, scale);
        }
    }
}
