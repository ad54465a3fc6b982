/*
 * Moves one non-player car along road pieces, keeps its engine sound in step with its motion, and
 * removes it when it is scrapped or has stood still too long. CallUpdate does the per-frame work
 * in a fixed order: it switches audio on or off by distance and fires any due timed event. It then
 * decides from triggeringBuses whether to brake, changes speed, and advances evaluationTime scaled
 * by typeMultiplier. When evaluationTime passes 1, setNextWay picks the next path before
 * setMultiplier reads the new animType, and calculateAnimation places the car. A single deadline,
 * nextEventEvaluation, serves both the sound switch and the scrap, and evaluationScrapEvent
 * decides which one runs when it comes due.
 */
using UnityEngine;
using System.Collections.Generic;

public class npcCar : CarScript {

	public int prefabIndex;

	/// <summary>
	/// Used as typeMultiplier for wayType.right paths in setMultiplier.
	/// </summary>
	private const float straightMultiplier = 1.1173185f;

	public AudioSource audio;

	public AudioClip startSound;
	public AudioClip ongoingSound;
	public AudioClip stopSound;

	/// <summary>
	/// Used as typeMultiplier for wayType.turnBack paths.
	/// </summary>
	private const float turnBackMultiplier = 0.777339f;

	/// <summary>
	/// Set by getOutOfBack so the wrap in CallUpdate keeps the fixed start evaluationTime it
	/// assigned instead of multiplying it by the new typeMultiplier.
	/// </summary>
	private bool exception = false;

	public int cityIndex;

	/// <summary>
	/// Together with onWaitToRemoveTimer, tracks a continuous stop; the car is removed after 60
	/// seconds at speed 0.
	/// </summary>
	private bool onWaitToRemove;
	private float onWaitToRemoveTimer;

	/// <summary>
	/// When true, the next due deadline calls scrapThis instead of switching to ongoingSound.
	/// </summary>
	private bool evaluationScrapEvent;

	/// <summary>
	/// float.MaxValue means nothing is pending; CallUpdate resets it to that value on firing, so
	/// each deadline fires once.
	/// </summary>
	private float nextEventEvaluation = float.MaxValue;

	/// <summary>
	/// Registers the audio source and the car in global lists; on a fresh spawn it plays startSound
	/// and schedules the switch to ongoingSound for when that clip ends, while a loaded car keeps
	/// no deadline.
	/// </summary>
	void Awake(){

		GUI_Tycoon.instance.allAudioSources.Add (audio);

		GameManager.instance.allNPCCars.Add (this);

		if (!SaveGame.loading) {
			audio.enabled = getDistanceCheck ();
			audio.clip = startSound;

			nextEventEvaluation = Time.time + startSound.length;
		}
	}

	/// <summary>
	/// Schedules removal 25 to 35 seconds from now, e.g. Random.value 0.5 gives Time.time + 30.
	/// </summary>
	public void setScrap(){
		evaluationScrapEvent = true;
		nextEventEvaluation = 25f + Random.value * 10f + Time.time;
	}

	public void CallUpdate () {

        // With the game paused, audio toggling, deadlines and movement all freeze.
        if (Time.timeScale == 0)
            return;

		// The source is disabled and stopped out of range and replays its current clip on coming
		// back in range, so clip changes made while disabled take effect later.
		if (audio.enabled) {
			if (!getDistanceCheck ()) {
				audio.enabled = false;
				audio.Stop ();
			}
		} else {
			if (getDistanceCheck ()) {
				audio.enabled = true;
				audio.Play ();
			}
		}
			

		// Only one of scrapping or the sound switch runs per deadline.
		if (nextEventEvaluation < Time.time) {
			nextEventEvaluation = float.MaxValue;

			if (evaluationScrapEvent) {
				scrapThis ();
			} else {
				waitForSoundSwitch ();
			}
		}

		CalcCollisions ();
		// Starts as true if any triggering car is listed; the branches below narrow it to the cars
		// that really block.
		givesOrder = (triggeringBuses.Count > 0);

		if (givesOrder) {

			// Late in a right turn: up to 0.825 it brakes only for a straight-moving car heading
			// to the same NextRoad. Past that, it brakes only for a car that has just started
			// (evaluationTime < 0.15) on the same road with a local z offset below -0.025.
			if (animType == wayType.right && evaluationTime > 0.7f) {
				givesOrder = false;

				if (evaluationTime <= 0.825f) {
					
					for (int i = 0; i < triggeringBuses.Count; i++) {
						triggerCar = triggeringBuses [i];

						if (triggerCar == null) {
							// Destroyed cars compare equal to null and are removed in place; i--
							// keeps the next entry from being skipped.
							triggeringBuses.RemoveAt (i);
							i--;
							continue;
						}

						if (triggerCar.animType == wayType.straight && triggerCar.NextRoad == NextRoad) {

							//Instant Break
							givesOrder = true;
							break;
						}
					}
				} else {
					for (int i = 0; i < triggeringBuses.Count; i++) {
						triggerCar = triggeringBuses [i];

						if (triggerCar == null) {
							triggeringBuses.RemoveAt (i);
							i--;
							continue;
						}

						if (triggerCar.evaluationTime < 0.15f && triggerCar.onThisRoad == onThisRoad) {
							if (transform.InverseTransformDirection (triggerCar.transform.position - transform.position).z < -0.025f) {
								//Instant Break
								givesOrder = true;
								break;
							}
						}
					}
				}

			} else {
				givesOrder = false;

				for (int i = 0; i < triggeringBuses.Count; i++) {
					triggerCar = triggeringBuses [i];

					if (triggerCar == null) {
						triggeringBuses.RemoveAt (i);
						i--;
						continue;
					}

					// lpos is the other car's offset in this car's frame; calcPos is this car's
					// forward offset in the other car's frame, nudged by 0.001.
					Vector3 lpos = transform.InverseTransformDirection (triggerCar.transform.position - transform.position);
					float calcPos = triggerCar.transform.InverseTransformDirection ((transform.position) - (triggerCar.transform.position)).z - 0.001f;

					// A car counts only with local z below -0.025, within 1.25 times calcPos, and
					// within smallRadius sideways.
					if (lpos.z < -0.025f && lpos.z < calcPos*1.25f && Mathf.Abs (lpos.x) < smallRadius) {
						if (calcPos < 0f && animType == wayType.right) {
							continue;
						}

						// On straight paths, a car with a different rotation that is still before
						// 0.825 blocks only if it is also straight and this car's rotation is 0 or
						// 180. Otherwise the continue skips it, e.g. this at 90 and other at 0 is
						// ignored.
						if (animType == wayType.straight || animType == wayType.bridgeRampDownStraight) {
							if (triggerCar.rotation != rotation && triggerCar.evaluationTime <= 0.825f) {

								if (triggerCar.animType == wayType.bridgeRampDownStraight || triggerCar.animType == wayType.straight) {

									if (rotation == 0 || rotation == 180) {
										givesOrder = true;

										// Beyond instaStopDistance, speed also drops by 30% each
										// frame on top of normal braking.
										if (instaStopDistance < lpos.z) {
											speed *= 0.7f;
										}
									}
								}
								continue;
							}
						}

						givesOrder = true;

						if (instaStopDistance < lpos.z) {
							speed *= 0.7f;
						}
						// The first blocking car is enough, so the scan stops.
						break;
					} else
						continue;
				}
			}
		}
		// Brakes when a train-collision check holds (not on turnBack, height below 0.1,
		// evaluationTime between 0.4 and 0.85), or when blocked, or when crashed.
		if (((trainCollisions && animType != wayType.turnBack) && transform.position.y < 0.1f && evaluationTime > 0.4f && evaluationTime < 0.85f) || (givesOrder || crashed)) {
			if (speed > 0) {
				speed = Mathf.Max (speed - Time.deltaTime * breakingSpeed, 0f);
			}
				

			// Switches to the non-looping stopSound only once per stop, so it is not restarted
			// every frame.
			if (audio.clip != stopSound) {
				audio.clip = stopSound;
				audio.loop = false;
				if(audio.enabled)
					audio.Play ();
			}

			// The explosion is spawned and the scrap is scheduled once, as in CrashIt; the return
			// keeps a crashed car from advancing or hitting the 60-second removal.
			if (crashed) {
				if (expl == null) {
					expl = Instantiate (GameManager.instance.ExplosionCars, transform.position, Quaternion.Euler(0f, Random.Range(0, 360), 0f));
					evaluationScrapEvent = true;
					nextEventEvaluation = 25f + Random.value * 10f + Time.time;
				}

				return;
			}
		} else if (speed < maxSpeed) {
			speed += Time.deltaTime * acceleration;

			if (audio.clip == stopSound) { 
				audio.clip = startSound;
				audio.loop = true;
				if(audio.enabled)
					audio.Play ();
				
				// An already scheduled scrap deadline is not overwritten by the sound switch.
				if (!evaluationScrapEvent) {
					nextEventEvaluation = Time.time + startSound.length;
				}
			}
		}

		// After 60 seconds at rest, the city at cityIndex runs instantiateCarFromCrash and the car
		// is destroyed; returning skips animation while stopped.
		if (speed == 0) {
			if (!onWaitToRemove) {
				onWaitToRemove = true;
				onWaitToRemoveTimer = Time.time + 60f;
			} else if (Time.time > onWaitToRemoveTimer) {
				GameManager.instance.cities [cityIndex].instantiateCarFromCrash ();
				Destroy (gameObject);
			}

			return;
		}

		// Any movement restarts the 60-second wait.
		if(onWaitToRemove){
			onWaitToRemove = false;
		}
		evaluationTime += speed * Time.deltaTime * typeMultiplier;

		// The leftover is unscaled by the old multiplier and rescaled by the new one, e.g. on a
		// right turn 1.2 leaves 0.2 / 1.1173185 ≈ 0.179, which stays 0.179 if the next path is
		// straight.
		if (evaluationTime > 1) {
			evaluationTime = evaluationTime - 1;
			evaluationTime /= typeMultiplier;

			// setMultiplier must follow setNextWay because it reads the animType just chosen.
			setNextWay ();
			setMultiplier ();

			if (!exception) {
				evaluationTime *= typeMultiplier;

			} else {
				exception = false;
			}

			if (!hasBigCollider && speed > maxSpeed) {
				hasBigCollider = true;
			}
		}

		calculateAnimation ();
	}

	private void setNextWay(){
		switch (animType) {
		case wayType.turnBack:
			getOutOfBack ();
			break;
		case wayType.bridgeRampDown:
			searchNextWayOutTheBridge ();
			break;
		default:
			searchNextWay ();
			break;
		}
	}

	/// <summary>
	/// Leaves a turnBack by matching NextRoad against onThisRoad's neighbours, then starts the exit
	/// path at a fixed evaluationTime (0.73333 or 0.8193676) instead of at 0.
	/// </summary>
	private void getOutOfBack(){
		if (onThisRoad == null)
			return;
		
		if (onThisRoad.roadA3 == NextRoad || onThisRoad.roadB3 == NextRoad) {
			if (onThisRoad.roadB3 == NextRoad) {
				startPosition = onThisRoad.animPointA.position;
			}else{
				startPosition = onThisRoad.animPointB.position;
			}

			animType = wayType.straight;
			startPosition -= transform.right * 0.033f;
		
			evaluationTime = 0.733330f;

		} else if (onThisRoad.roadA2 == NextRoad || onThisRoad.roadB2 == NextRoad) {
			if (onThisRoad.roadA2 == NextRoad) {
				animType = wayType.left;
				evaluationTime = 0.733330f;
				startPosition = onThisRoad.animPointB.position;
				rotation = (int)onThisRoad.transform.eulerAngles.y;
			}else{
				animType = wayType.right;
				evaluationTime = 0.8193676f;
				startPosition = onThisRoad.animPointA.position;
				// Adding 180 to a yaw in [0, 360) needs one subtraction to wrap, e.g. 270 + 180 =
				// 450 becomes 90.
				rotation = ((int)onThisRoad.transform.eulerAngles.y) + 180;
				if (rotation >= 360) {
					rotation -= 360;
				}
			}
		}else if(onThisRoad.roadA1 == NextRoad){
			animType = wayType.right;
			evaluationTime = 0.8193676f;
			startPosition = onThisRoad.animPointB.position;
			rotation = (int)onThisRoad.transform.eulerAngles.y;
		}else{			
			animType = wayType.left;
			evaluationTime = 0.733330f;
			startPosition = onThisRoad.animPointA.position;
			rotation = ((int)onThisRoad.transform.eulerAngles.y) + 180;
			if (rotation >= 360) {
				rotation -= 360;
			}
		}

		exception = true;
	}

	/// <summary>
	/// Marks the car crashed; the explosion and the 25 to 35 second scrap are set up only if no
	/// explosion exists yet.
	/// </summary>
	public override void CrashIt(){
		crashed = true;

		if (expl == null) {
			expl = Instantiate (GameManager.instance.ExplosionCars, transform.position, Quaternion.Euler(0f, Random.Range(0, 360), 0f));
			evaluationScrapEvent = true;
			nextEventEvaluation = 25f + Random.value * 10f + Time.time;
		}
	}

	public void destroy(){
		Destroy (gameObject);
	}

	public void scrapThis(){
		GameManager.instance.cities [cityIndex].instantiateCarFromCrash ();

		expl.GetComponent<Explosion> ().destroy ();
		Destroy (gameObject);
	}

	/// <summary>
	/// Used when there is no next road: freezes the car on a straight path from its current pose,
	/// and the crashed flag makes the next CallUpdate brake and explode.
	/// </summary>
	public void crash(){
		crashed = true;
		animType = wayType.straight;
		evaluationTime = 0f;
		startPosition = transform.position;
		rotation = (int)transform.eulerAngles.y;
	}

	private void waitForSoundSwitch(){
		audio.clip = ongoingSound;
		if(audio.enabled)
			audio.Play ();
	}

	/// <summary>
	/// Moves onto NextRoad; dir is true when the car arrives from NextRoad's A side, so it prefers
	/// a B-side exit and falls back to the A side. The slot matched picks animType, the start point
	/// and the rotation.
	/// </summary>
	private void searchNextWay(){
		if (NextRoad == null) {
			crash ();
			return;
		}

		bool dir = (NextRoad.roadA3 == onThisRoad ||
					NextRoad.roadA2 == onThisRoad ||
					NextRoad.roadA1 == onThisRoad);

		if (NextRoad == null) {
			
			enabled = false;
			GameManager.instance.parkedCars.Add (this);
			return;
		}

		onThisRoad = NextRoad;

		if (dir == true) {
			NextRoad = (randomRoadSelector (new List<RoadScript> () {onThisRoad.roadB3, onThisRoad.roadB2, onThisRoad.roadB1}));

			if (NextRoad == null) {
				NextRoad = (randomRoadSelector (new List<RoadScript> () {onThisRoad.roadA3, onThisRoad.roadA2, onThisRoad.roadA1}));
			}

			// A bodyResult of 102 or more takes the bridge ramp paths, with ramp up when
			// NextRoad.bodyResult exceeds 90.
			if (onThisRoad.bodyResult >= 102) {
				if (transform.eulerAngles.y != 90f) {
					// Snaps yaw to the nearest multiple of 90, e.g. 87.6 becomes 90.
					float snappedRot = Mathf.Round (transform.eulerAngles.y / 90) * 90;
					transform.eulerAngles = new Vector3 (0f, snappedRot, 0f);
				}
				startPosition = onThisRoad.animPointA.position - transform.right * 0.033f;

				if (NextRoad.bodyResult > 90) {
					animType = wayType.bridgeRampUp;
				} else {
					animType = wayType.bridgeRampDown;
				}

				// A yaw near 360 rounds to 360, e.g. 359 / 90 ≈ 3.99 rounds to 4, and is folded
				// back to 0.
				rotation = Mathf.RoundToInt (transform.eulerAngles.y / 90) * 90;
				if (rotation >= 360) {
					rotation -= 360;
				}
				return;
			}

			if (onThisRoad.roadB3 == NextRoad) {
				animType = wayType.straight;

				if (transform.eulerAngles.y != 90f) {
					float snappedRot = Mathf.Round (transform.eulerAngles.y / 90) * 90;
					transform.eulerAngles = new Vector3 (0f, snappedRot, 0f);
				}

				startPosition = onThisRoad.animPointA.position - transform.right * 0.033f;
			} else if (onThisRoad.roadB2 == NextRoad) {
				animType = wayType.right;
				startPosition = onThisRoad.animPointA.position;
			} else if (onThisRoad.roadB1 == NextRoad) {
				animType = wayType.left;
				startPosition = onThisRoad.animPointA.position;
			} else {
				startPosition = onThisRoad.animPointA.position;
				animType = wayType.turnBack;
			}

			rotation = ((int)onThisRoad.transform.eulerAngles.y) + 180;
			if (rotation >= 360) {
				rotation -= 360;
			}
		} else {
			NextRoad = (randomRoadSelector (new List<RoadScript> () {onThisRoad.roadA3, onThisRoad.roadA2, onThisRoad.roadA1}));

			if (NextRoad == null) {
				NextRoad = (randomRoadSelector (new List<RoadScript> () {onThisRoad.roadB3, onThisRoad.roadB2, onThisRoad.roadB1}));
			}

			if (onThisRoad.bodyResult >= 102) {
				if (transform.eulerAngles.y != 90f) {
					float snappedRot = Mathf.Round (transform.eulerAngles.y / 90) * 90;
					transform.eulerAngles = new Vector3 (0f, snappedRot, 0f);
				}
				startPosition = onThisRoad.animPointA.position - transform.right * 0.033f;

				if (NextRoad.bodyResult > 90) {
					animType = wayType.bridgeRampUp;
				} else {
					animType = wayType.bridgeRampDown;
				}
				rotation = Mathf.RoundToInt (transform.eulerAngles.y / 90) * 90;
				if (rotation >= 360) {
					rotation -= 360;
				}
				return;
			}

			if (onThisRoad.roadA3 == NextRoad) {
				if (transform.eulerAngles.y != 90f) {
					float snappedRot = Mathf.Round (transform.eulerAngles.y / 90) * 90;
					transform.eulerAngles = new Vector3 (0f, snappedRot, 0f);
				}

				animType = wayType.straight;
				startPosition = onThisRoad.animPointB.position - transform.right * 0.033f;
			} else if (onThisRoad.roadA2 == NextRoad) {
				animType = wayType.left;
				startPosition = onThisRoad.animPointB.position;
			} else if (onThisRoad.roadA1 == NextRoad) {
				animType = wayType.right;
				startPosition = onThisRoad.animPointB.position;
			} else {
				startPosition = onThisRoad.animPointB.position;
				animType = wayType.turnBack;
			}

			rotation = (int)onThisRoad.transform.eulerAngles.y;
			if (rotation < 0) {
				rotation += 360;
			}
		}
	}

	/// <summary>
	/// With no road ahead, the car is disabled and listed in parkedCars to wait.
	/// </summary>
	public void startCheck(){
		if (NextRoad == null) {

			enabled = false;
			GameManager.instance.parkedCars.Add (this);
		}
	}

	/// <summary>
	/// Retries a parked car: with a road found, it leaves parkedCars, is re-enabled, and gets a
	/// path like the B-side case of searchNextWay.
	/// </summary>
	public void searchNextWayOutOfPark(){
		NextRoad = (randomRoadSelector (new List<RoadScript> () {onThisRoad.roadB3, onThisRoad.roadB2, onThisRoad.roadB1}));

		if (NextRoad == null) {
			NextRoad = (randomRoadSelector (new List<RoadScript> () {onThisRoad.roadA3, onThisRoad.roadA2, onThisRoad.roadA1}));
		}

		if (NextRoad == null) {
			return;
		}

		GameManager.instance.parkedCars.Remove (this);

		if (this == null) {
			return;
		}

		enabled = true;

		if (onThisRoad.bodyResult >= 102) {
			if (transform.eulerAngles.y != 90f) {
				float snappedRot = Mathf.Round (transform.eulerAngles.y / 90) * 90;
				transform.eulerAngles = new Vector3 (0f, snappedRot, 0f);
			}
			startPosition = onThisRoad.animPointA.position - transform.right * 0.033f;

			if (NextRoad.bodyResult > 90) {
				animType = wayType.bridgeRampUp;
			} else {
				animType = wayType.bridgeRampDown;
			}
			rotation = Mathf.RoundToInt (transform.eulerAngles.y / 90) * 90;
			if (rotation >= 360) {
				rotation -= 360;
			}
			return;
		}

		if (onThisRoad.roadB3 == NextRoad) {
			animType = wayType.straight;

			if (transform.eulerAngles.y != 90f) {
				float snappedRot = Mathf.Round (transform.eulerAngles.y / 90) * 90;
				transform.eulerAngles = new Vector3 (0f, snappedRot, 0f);
			}
			startPosition = onThisRoad.animPointA.position - transform.right * 0.033f;
		}else if (onThisRoad.roadB2 == NextRoad) {
			animType = wayType.right;
			startPosition = onThisRoad.animPointA.position;
		} else if (onThisRoad.roadB1 == NextRoad) {
			animType = wayType.left;
			startPosition = onThisRoad.animPointA.position;
		} else {
			startPosition = onThisRoad.animPointA.position;
			animType = wayType.turnBack;
		}

		rotation = ((int)onThisRoad.transform.eulerAngles.y) + 180;
		if (rotation >= 360) {
			rotation -= 360;
		}
	}

	/// <summary>
	/// level indexes regularCarPrefabs; Awake runs inside Instantiate, so SaveGame.loading at that
	/// moment decides the audio setup.
	/// </summary>
	public static npcCar loadBusFromSave(int level){
		return Instantiate (GameManager.instance.regularCarPrefabs[level]).GetComponent<npcCar>();
	}

	/// <summary>
	/// Sets the first path for a new car; on a bridge piece a null NextRoad gives ramp down, and
	/// setMultiplier is applied at the end.
	/// </summary>
	public void searchNextWayFromCreate(){
		NextRoad = (randomRoadSelector (new List<RoadScript> () {onThisRoad.roadB3, onThisRoad.roadB2, onThisRoad.roadB1}));

		if (NextRoad == null) {
			NextRoad = (randomRoadSelector (new List<RoadScript> () {onThisRoad.roadA3, onThisRoad.roadA2, onThisRoad.roadA1}));
		}

		if (onThisRoad.bodyResult >= 102) {
			if (transform.eulerAngles.y != 90f) {
				float snappedRot = Mathf.Round (transform.eulerAngles.y / 90) * 90;
				transform.eulerAngles = new Vector3 (0f, snappedRot, 0f);
			}
			startPosition = onThisRoad.animPointA.position - transform.right * 0.033f;

			if (NextRoad != null && NextRoad.bodyResult > 90) {
				animType = wayType.bridgeRampUp;
			} else {
				animType = wayType.bridgeRampDown;
			}
			rotation = Mathf.RoundToInt (transform.eulerAngles.y / 90) * 90;
			if (rotation >= 360) {
				rotation -= 360;
			}
			return;
		}

		if (onThisRoad.roadB3 == NextRoad) {
			animType = wayType.straight;

			if (transform.eulerAngles.y != 90f) {
				float snappedRot = Mathf.Round (transform.eulerAngles.y / 90) * 90;
				transform.eulerAngles = new Vector3 (0f, snappedRot, 0f);
			}
				
			startPosition = onThisRoad.animPointA.position - transform.right * 0.033f;
		} else if (onThisRoad.roadB2 == NextRoad) {
			animType = wayType.right;
			startPosition = onThisRoad.animPointA.position;
		} else if (onThisRoad.roadB1 == NextRoad) {
			animType = wayType.left;
			startPosition = onThisRoad.animPointA.position;
		} else {
			startPosition = onThisRoad.animPointA.position;
			animType = wayType.turnBack;
		}

		rotation = ((int)onThisRoad.transform.eulerAngles.y) + 180;
		if (rotation >= 360) {
			rotation -= 360;
		}

		setMultiplier ();
	}

	/// <summary>
	/// An animType not listed here leaves typeMultiplier unchanged.
	/// </summary>
	public void setMultiplier(){
		switch (animType) {
		case wayType.straight:
			typeMultiplier = 1f;
			break;
		case wayType.left:
			typeMultiplier = 1f;
			break;
		case wayType.right:
			typeMultiplier = straightMultiplier;
			break;
		case wayType.turnBack:
			typeMultiplier = turnBackMultiplier;
			break;
		case wayType.bridgeRampUp:
			typeMultiplier = 0.72149f;
			break;
		case wayType.bridgeRampDown:
			typeMultiplier = 0.72149f;
			break;
		case wayType.bridgeRampDownStraight:

			typeMultiplier = 3.6585f;
			break;
		}
	}

	public void calculateAnimation(){
		switch (animType) {
		case wayType.straight:
			moveStraight ();
			break;
		case wayType.left:
			moveLeft ();
			break;
		case wayType.right:
			moveRight ();
			break;
		case wayType.turnBack:
			moveBack ();
			break;
		case wayType.bridgeRampUp:
			moveRampUp ();
			break;
		case wayType.bridgeRampDown:
			moveRampDownStraight ();
			break;
		case wayType.bridgeRampDownStraight:
			afterRampStraight ();
			break;
		}
	}

	/// <summary>
	/// Picks uniformly among the non-null entries by discarding each null drawn, e.g. {null, r2,
	/// null} always ends on r2. It changes the passed list and returns null when every entry is
	/// null.
	/// </summary>
	RoadScript randomRoadSelector(List<RoadScript> roads){
		while (roads.Count > 0) {
			int index = Random.Range (0, roads.Count);
			if (roads [index] == null) {
				roads.RemoveAt (index);
				continue;
			}

			return roads [index];
		}

		return null;
	}
}
