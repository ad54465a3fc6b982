/*
 * Runs in Awake and activates one of three canvases by screen aspect ratio: 21:9 for 2.3–2.4, 4:3
 * for 1.2–1.4, and 16:9 for everything else. The third branch and the else branch do the same
 * thing, so ratios between the ranges also get the 16:9 canvas.
 */
using UnityEngine;

public class CanvasSelector : MonoBehaviour
{
	public GameObject Canvas16_9;
	public GameObject Canvas4_3;
	public GameObject Canvas21_9;
	
	void Awake ()
	{
		float ratio =  Screen.width/(float) Screen.height;
		if (ratio > 2.3f && ratio < 2.4f)
		{
			Canvas16_9.SetActive(false);
			Canvas4_3.SetActive(false);
			Canvas21_9.SetActive(true);
		}
		else if (ratio > 1.2f && ratio < 1.4f)
		{
			Canvas16_9.SetActive(false);
			Canvas4_3.SetActive(true);
			Canvas21_9.SetActive(false);
		}
		else if (ratio > 1.55f && ratio < 1.8f)
		{
			Canvas16_9.SetActive(true);
			Canvas4_3.SetActive(false);
			Canvas21_9.SetActive(false);
		}
		else
		{
			Canvas16_9.SetActive(true);
			Canvas4_3.SetActive(false);
			Canvas21_9.SetActive(false);
		}
	}
}
