/*
 * Plays random build soundtracks in a row, skipping the previous pick when there is more than one,
 * and stays off when music volume is zero.
 */
using UnityEngine;

public class PlayList : MonoBehaviour {
	public AudioSource source;
	public AudioClip[] buildSoundtracks;
	int lastClip;
	float nextEvaTime;

	// Use this for initialization
	void Start () {
		if (Menu.musicVol == 0) {
			enabled = false;
			return;
		}
	}
	
	// Update is called once per frame
	void Update () {
		// A time under one second means the clip is stopped or just started. The three-second wait
		// stops it from being restarted during that second.
		if (source.time < 1) {
			if (Time.unscaledTime > nextEvaTime) {
				int index;
				do {
					index = Random.Range(0, buildSoundtracks.Length);
				} while (index == lastClip && buildSoundtracks.Length > 1);
				lastClip = index;
				source.clip = buildSoundtracks[index];
				source.Play();
				nextEvaTime = Time.unscaledTime + 3;
			}
		}
	}
}
