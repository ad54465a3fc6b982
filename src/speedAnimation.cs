using UnityEngine;

//Description: Attached to prefabs only. Calculates and applies the flow of a given object.
public class speedAnimation : MonoBehaviour
{
	public Animation anime;
	public float speed = 0.075f;
	public static Vector3 target = new Vector3(1f,0f,-1f);
	public static float criticalArea = 700f;
	
	void Awake ()
	{
		anime["Flow"].speed = speed;
		anime["Flow"].normalizedTime = Random.value;
	}

	void Update ()
	{
		Vector3 newPos = transform.position + target * Time.deltaTime;

		if (transform.position.x > criticalArea)
		{
			// Once x passes 700, the object jumps 700 back along the (1,0,-1) diagonal, so the
			// drift repeats on the same line.
			newPos += new Vector3(-criticalArea, 0f, criticalArea);
		}

		transform.position = newPos;
	}
}
