/*
 * Once in Awake, scatters spawnClouds randomly picked cloud prefabs within a square of half-width
 * Area, between minHeight and maxHeight, each with a random yaw.
 */
using UnityEngine;

public class CloudSpawner : MonoBehaviour {

	public float maxHeight;
	public float minHeight;
	public GameObject[] clouds;
	public float Area;
	public int spawnClouds;

	void Awake () {
	    for(int q = 0; q < spawnClouds; q++){
            GameObject cl = Instantiate(clouds[Random.Range(0, clouds.Length)], new Vector3(Random.Range(-Area, Area), Random.Range(minHeight, maxHeight), Random.Range(-Area, Area)), Quaternion.Euler(new Vector3(0, Random.value*360f, 0)));
            // Uniform scale from 0.5 up to just under 1.
            float s = Random.value * 0.5f + 0.5f;
            cl.transform.localScale = new Vector3(s,s,s);
        }
	}
}
