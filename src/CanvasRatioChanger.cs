/*
 * At startup moves and rescales HUD elements to match the screen aspect ratio by copying
 * transforms from layout templates, then destroys the two template canvases.
 */
using UnityEngine;
using UnityEngine.UI;

public class CanvasRatioChanger : MonoBehaviour {
	public Transform can21, can4;
	public Transform moneyOrig, money21_9, money4_3, populationOrig, population21_9, population4_3;
	public Transform revealedOrig, revealed21_9, revealed4_3;
	public Transform overviewOrig, overview21_9, overview4_3;
	public Transform roadOrig, railOrig, rail21_9, rail4_3;
	public Transform timersOrig, timers21_9, timers4_3;
	public Transform minimapOrig, minimapOrig2, minimap4_3, minimapPM, minimapPM_25_16, minimapPM_4_3, minimapPM_21_9, minimapPM_216_90;
	public Transform charts, charts_21_9, charts_4_3;

	void Start(){
		// E.g. 2560x1080 gives about 2.37 and takes the wide layout; 1024x768 gives 1.33 and takes
		// the 4:3 one; other ratios keep the default layout.
		float screenRatio = (float)Screen.width / (float)Screen.height;
		if (screenRatio > 2.3f && screenRatio <= 2.45f) {
			moneyOrig.position = money21_9.position;
			moneyOrig.localScale = money21_9.localScale;
			populationOrig.position = population21_9.position;
			populationOrig.localScale = population21_9.localScale;
			revealedOrig.position = revealed21_9.position;
			revealedOrig.localScale = revealed21_9.localScale;
			overviewOrig.position = overview21_9.position;
			overviewOrig.localScale = overview21_9.localScale;
			// The road bar takes the rail template, so both bars share one spot.
			roadOrig.position = rail21_9.position;
			roadOrig.localScale = rail21_9.localScale;
			railOrig.position = rail21_9.position;
			railOrig.localScale = rail21_9.localScale;
			charts.position = charts_21_9.position;
			charts.localScale = charts_21_9.localScale;
			timersOrig.position = timers21_9.position;
			timersOrig.localScale = timers21_9.localScale;
			// Ratios above 2.39, e.g. 2.4, take the other wide minimap template.
			if (screenRatio > 2.39f) {
				minimapPM.transform.position = minimapPM_216_90.transform.position;
			} else {
				minimapPM.transform.position = minimapPM_21_9.transform.position;
			}
		} else if(screenRatio > 1.2f && screenRatio < 1.4f){
			moneyOrig.position = money4_3.position;
			moneyOrig.localScale = money4_3.localScale;
			populationOrig.position = population4_3.position;
			populationOrig.localScale = population4_3.localScale;
			revealedOrig.position = revealed4_3.position;
			revealedOrig.localScale = revealed4_3.localScale;
			overviewOrig.position = overview4_3.position;
			overviewOrig.localScale = overview4_3.localScale;
			roadOrig.position = rail4_3.position;
			roadOrig.localScale = rail4_3.localScale;
			railOrig.position = rail4_3.position;
			railOrig.localScale = rail4_3.localScale;
			charts.position = charts_4_3.position;
			charts.localScale = charts_4_3.localScale;
			timersOrig.position = timers4_3.position;
			timersOrig.localScale = timers4_3.localScale;
			// The 4:3 layout moves both minimaps only vertically, keeping their x and z.
			minimapOrig.position = new Vector3(minimapOrig.position.x, minimap4_3.position.y, minimapOrig.position.z);
			minimapOrig2.position = new Vector3(minimapOrig2.position.x, minimap4_3.position.y, minimapOrig2.position.z);

			minimapPM.transform.position = minimapPM_4_3.transform.position;
		}else if(screenRatio > 1.54f && screenRatio < 1.58f){
			minimapPM.transform.position = minimapPM_25_16.transform.position;
		}
		// Template canvases are destroyed only after their transforms are read.
		Destroy (can21.gameObject);
		Destroy (can4.gameObject);
	}
}
