/*
 * Runs one plane of an airline game: it boards passengers at one airport, pays the running cost,
 * flies to the other airport, lands, collects fares and turns around. Update works in three
 * phases. First a landing/taxi countdown (landDownTime), then a takeoff spool-up
 * (takeOfftimeRemains), then fly(). fly() steps checkPointsPassed through takeoff, cruise, runway
 * approach, descent and the final landing glide, with a detour state used when landing is refused.
 * The end of the glide calls onLanded, which settles fares, hands indirect passengers to the
 * arrival city, boards the next load and flips targetIsHome. Rotor visuals and engine sounds
 * follow rotorsSpeed and the propeller flags, and level-3 airports share their runway choice
 * through prelockedRunway.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AirPlane : MonoBehaviour {
	/// <summary>
	/// Turns world distance between airports into fare per passenger, e.g. airports 500 units apart
	/// give Distance 20, so 10 passengers pay 200 on landing.
	/// </summary>
	public static float priceMultiplier = 0.04f; //ceny letů podle vzdálenosti


	public Rotor[] speedRotor;
	public RotorControllable[] slowRotor;
	public AirPort homeAirport, targetAirport;
	public AirPort port;
	public bool targetIsHome, advancedPlane;
	public int passangerCapacity=10;
	public Sprite icon;
	public float cruiseSpeed=4;
	public float takeOfftimeRemains = 3f;
	public bool[] visible;
	public bool hasFlightShedule;
	public Vector3 startPoint, landingTrace, landingTrace2, landingTrace3;
	/// <summary>
	/// TraceADistance normalises progress on the takeoff and final landing glides, and
	/// TraceBDistance on the cruise leg. At cruise speed 4 the cruise leg's progress reaches 1
	/// after about 17.788 / 4 ≈ 4.4 seconds.
	/// </summary>
	public const float TraceADistance = 2.8f, TraceBDistance = 17.788f, maxAngle = 20f; //maxAngle=stupně/sec,maximální rychlost natáčení
	public float currentSpeed, rotorsSpeed;
	/// <summary>
	/// Scales only the yaw step in rotateTowardsTarget: 0.3 on departure, 1 on approach, 0.4 on the
	/// final glide.
	/// </summary>
	private float rotationMultiply = 0.3f;
	public AirPort newTarget;
	public float Distance;
	public int passangersOnBoard;
	public float landDownTime;
	public static Vector3 defaultRotation = new Vector3(0, -90, 0);
	public Vector3 oldRotation, newRotation;
	public bool killPropellers, fastProppelersActive, slowProppelersActive, speedUp, slowdown;
	/// <summary>
	/// State index for fly(): 0 takeoff glide, 1 cruise, 2 approach to a runway nav point, 3 to the
	/// landing entry, 4 descent, 5 final glide, 6 detour after a refused landing.
	/// </summary>
	public int checkPointsPassed;
	public float progress;
	public float lastRouteTime = -1;
	public float TimeOnTheRoute = -1;
	public float startRot;
	public AudioSource audioSource;
	/// <summary>
	/// Instantiate runs Awake at once but Start only later, so loadPlane sets this in time for
	/// Start to treat the plane as restored.
	/// </summary>
	private bool loaded = false;
	/// <summary>
	/// Counts of indirect passengers on board per destination type, indexed the same way as the
	/// city's passangersSorted; filled only together with hasIndirectPassangers.
	/// </summary>
	public int[] passangersSorted;
	public bool hasIndirectPassangers;
	public int indexInAirport;
	private bool switchLanes;
	/// <summary>
	/// Static scratch values shared by every plane, used only inside one plane's lane-switch step
	/// within a single Update call.
	/// </summary>
	private static Vector3 positionVec;
	private static Vector3 rotationVec;
	private static float roationOut;
	/// <summary>
	/// cachedStart and cachedRotation are captured at the end of a glide on a level-3 airport and
	/// serve as the origin and heading of the lane-switch turn curve.
	/// </summary>
	private Vector3 cachedStart, specTrace;
	private float cachedRotation, stopspeed = 0.05f;
	
	private void Awake() {
		// Registers the plane in the global audio and plane lists; scrap and upgrade remove it
		// from allPlanes again.
		GUI_Tycoon.instance.allAudioSources.Add(audioSource);
		GameManager.instance.allPlanes.Add(this);
	}
	
	private void Start () {
		// A restored plane that is standing still without a schedule and holds one of its home
		// airport's runway lines gets a staggered takeoff and shows only slow rotors; every other
		// path just points port at the current destination.
		if(loaded) {
			if(hasFlightShedule == false && currentSpeed == 0) {
				for(int i = 0; i < homeAirport.linesOccupied.Length; i++)
				if(homeAirport.linesOccupied[i] == this) {
					rollOffWithDelay();
					for(int j = 0; j < speedRotor.Length; j++) {
						speedRotor[j].gameObject.SetActive(false);
						fastProppelersActive = false;
					}
					for(int j = 0; j < slowRotor.Length; j++) {
						slowRotor[j].gameObject.SetActive(true);
						slowProppelersActive = true;
					}
					port = targetIsHome ? homeAirport : targetAirport;
				return;
			}
		}
		port = targetIsHome ? homeAirport : targetAirport;
		return;
	}
	
	// Roll is -14 degrees at speed 0 and shrinks linearly to 0 as currentSpeed reaches 1, e.g.
	// speed 0.5 gives -7.
	transform.eulerAngles = new Vector3(0, transform.eulerAngles.y, -Mathf.Max(1f - currentSpeed, 0) * 14);
	
	// 0.8 is the same threshold at which takeoff shows and landing hides the fast rotors.
	if(rotorsSpeed < 0.8f) {
		for(int i = 0; i < speedRotor.Length; i++) {
			speedRotor[i].gameObject.SetActive(false);
			fastProppelersActive = false;
		}
	}
	for(int i = 0; i < speedRotor.Length; i++)
		slowRotor[i].speedUpMultiplier = rotorsSpeed;
}
	
/// <summary>
/// Moves passengers from fromCity into passangersSorted for destination types that fromCity cannot
/// reach at the second level but toCity can. Types already on board, types with nobody waiting, and
/// types listed in fromCity's intermediaryCities are skipped. Loading stops once currentLoad plus
/// the moved count reaches passangerCapacity, and the city's passangers and nextPassangerSorting
/// are lowered by the total moved.
/// </summary>
void fillPassengers2ndLevelIndirect(CityScript fromCity, CityScript toCity, int currentLoad) {
	int filled = 0;
	int spaceLeft = passangerCapacity - currentLoad;
	
	for(int i = 0; i < 7; i++) {
		int canFill = fromCity.passangersSorted[i];
		if(passangersSorted[i] != 0 || canFill <= 0 || fromCity.intermediaryCities.Contains((GameManager.cityType)i)) {
			continue;
		}
		if(!fromCity.indirect2ndLevel((GameManager.cityType) i)) {
			if(toCity.indirect2ndLevel((GameManager.cityType) i)) {
				// Takes at most the remaining room, e.g. capacity 10, currentLoad 7 gives
				// spaceLeft 3, and a type with 5 waiting yields removed = 3, which fills the plane
				// and returns.
				int removed = Mathf.Min((canFill + filled > spaceLeft ? (spaceLeft - filled) : canFill), canFill);
				fromCity.passangersSorted[i] -= removed;
				passangersSorted[i] += removed;
				filled += removed;
				if(filled == spaceLeft) {
					fromCity.passangers -= filled;
					fromCity.nextPassangerSorting -= filled;
					return;
				}
			} else {
				continue;
			}
		}
	}
	
	// Reached when the plane did not fill up; the city counters still have to drop by what was
	// taken.
	fromCity.nextPassangerSorting -= filled;
	fromCity.passangers -= filled;
}
	
/// <summary>
/// Boards passengers at the departure airport and charges the leg cost; true means leaving home for
/// targetAirport. Direct passengers come first. If seats remain and the city still has passengers,
/// indirect ones follow for destinations relayed by the arrival city, and then second-level
/// indirect ones.
/// </summary>
public void prepareToFlight(bool homeAirportB) {
	TimeOnTheRoute = Time.time;
	if(homeAirportB) {
		targetIsHome = false;
		port = targetAirport;
		passangersOnBoard = homeAirport.city.removePassangers(targetAirport.city.typeOfCity, passangerCapacity);
		if(passangersOnBoard < passangerCapacity && homeAirport.city.passangers >= 1) {
			//nedostali jsme dostatečný počet - indirect v první etapě
			List<GameManager.cityType> validDestinations = new List<GameManager.cityType>();
			//filter
			for(int i = 0; i < targetAirport.city.intermediaryCities.Count; i++) {
				// Keeps only intermediary types of the arrival city that the departure city does
				// not list itself.
				if(!homeAirport.city.intermediaryCities.Contains(targetAirport.city.intermediaryCities[i])) {
					validDestinations.Add(targetAirport.city.intermediaryCities[i]);
				}
			}
			int indirects;
			passangersSorted = homeAirport.city.removePassangersDirect(validDestinations, passangerCapacity - passangersOnBoard, out indirects);
			// Set even when removePassangersDirect moved nobody; onLanded then unloads whatever
			// counts passangersSorted holds.
			hasIndirectPassangers = true;
			int totalfilled = passangersOnBoard + indirects;
			
			if(totalfilled < passangerCapacity && homeAirport.city.passangers >= 1) { //jsou tam stále lidi, indirect v 2ndLevel
				fillPassengers2ndLevelIndirect(homeAirport.city, targetAirport.city, totalfilled);
			}
		}
	} else {
		targetIsHome = true;
		port = homeAirport;
		passangersOnBoard = targetAirport.city.removePassangers(homeAirport.city.typeOfCity, passangerCapacity);
		if(passangersOnBoard < passangerCapacity && targetAirport.city.passangers >= 1) {
			//nedostali jsme dostatečný počet - indirect v první etapě
			List<GameManager.cityType> validDestinations = new List<GameManager.cityType>();
			//filter
			for(int i = 0; i < homeAirport.city.intermediaryCities.Count; i++) {
				if(!targetAirport.city.intermediaryCities.Contains(homeAirport.city.intermediaryCities[i])) {
					validDestinations.Add(homeAirport.city.intermediaryCities[i]);
				}
			}
			int indirects;
			passangersSorted = targetAirport.city.removePassangersDirect(validDestinations, passangerCapacity - passangersOnBoard, out indirects);
			hasIndirectPassangers = true;

			int totalfilled = passangersOnBoard + indirects;
			if(totalfilled < passangerCapacity && targetAirport.city.passangers >= 1) { //jsou tam stále lidi, indirect v 2ndLevel
				fillPassengers2ndLevelIndirect(targetAirport.city, homeAirport.city, totalfilled);
			}
		}
	}
	// Refreshes the detail panel only when it is open on this plane.
	if(GUI_Tycoon.instance.planeCanvas.activated && GUI_Tycoon.instance.planeCanvas.activePlane == this) GUI_Tycoon.instance.planeCanvas.updatePassangerDetails();
	
	// Each departure is charged here for the first flight and in onLanded for every following leg.
	GUI_Tycoon.instance.pay((int) flightCost);
	DataStorage.instance.addPayment(DataStorage.kindOfPayment.run, (int) flightCost, DataStorage.kindOfSource.plane, 0);
}
	
public int flightCost = 50;
/// <summary>
/// Hovering opens the plane panel; a click while it is open pins it via hardActive, and OnMouseExit
/// then leaves a pinned panel open.
/// </summary>
void OnMouseEnter () {
	GUI_Tycoon.instance.activatePlaneCanvas(this);
}
	
void OnMouseExit () {
	if(!(GUI_Tycoon.instance.planeCanvas.hardActive))
	GUI_Tycoon.instance.planeCanvas.deactivate();
	
	GUI_Tycoon.instance.tooltipGO.SetActive(false);
}
	
void OnMouseOver() {
	if(Input.GetMouseButtonDown(0) && GUI_Tycoon.instance.planeCanvas.activated) {
		GUI_Tycoon.instance.planeCanvas.hardActive = true;
	}
}
	
public void TakeOffFirst() { //zde se příznaky nastaví jen párkrát na začátku hry, jinak se to nastavuje automaticky Landed
	// killPropellers makes Update, once the 3-second spool-up ends, hide the slow rotors and reset
	// the route from the current position. The engine start sound plays only if the plane holds
	// one of its home runway lines.
	slowProppelersActive = true;
	killPropellers = true;
	takeOfftimeRemains = 3;
	for(int i = 0; i < homeAirport.linesOccupied.Length; i++)
		if(homeAirport.linesOccupied[i] == this)
		callStart();
	
	calculateDistance();
}
	
	
/// <summary>
/// Spawns the basic or advanced prefab at a saved pose and marks it restored so Start takes the
/// restore path.
/// </summary>
public static AirPlane loadPlane(bool advanced, Vector3 position, Vector3 rotation) {
	GameObject go = Instantiate(advanced ? GameManager.instance.plane2 : GameManager.instance.plane1, position, Quaternion.Euler(rotation));
	AirPlane script = go.GetComponent<AirPlane>();
	script.loaded = true;
	return script;
}
	
public void scrap() {
	// Refunds the scrap price, booked as a negative purchase.
	if(advancedPlane) {
		GUI_Tycoon.instance.earnMoney(GameManager.instance.priceOfScrapPlaneB);
		DataStorage.instance.addPayment(DataStorage.kindOfPayment.purchase, -GameManager.instance.priceOfScrapPlaneB, DataStorage.kindOfSource.other, 0);
	} else {
		GUI_Tycoon.instance.earnMoney(GameManager.instance.priceOfScrapPlaneA);
		DataStorage.instance.addPayment(DataStorage.kindOfPayment.purchase, -GameManager.instance.priceOfScrapPlaneA, DataStorage.kindOfSource.other, 0);
	}
		
	// Slots 0-4 of the airport's planes array have a second row at +5; scrapping a front slot
	// pulls the plane behind it forward, e.g. index 2 takes slot 7 and slot 7 is cleared.
	if(indexInAirport < 5) {
		homeAirport.planes[indexInAirport] = homeAirport.planes[indexInAirport + 5];
		homeAirport.planes[indexInAirport + 5] = null;
	} else {
		homeAirport.planes[indexInAirport] = null;
	}
	
	// The plane is dropped from every city it serves, including a pending new target, and each
	// recalculates its intermediate cities before the plane is destroyed.
	homeAirport.city.planesOverThisCity.Remove(this);
	homeAirport.city.recalculateIntermediateCities();
	
	if(targetAirport) {
		targetAirport.city.planesOverThisCity.Remove(this);
		targetAirport.city.recalculateIntermediateCities();
	}
	
	if(newTarget) {
		newTarget.city.planesOverThisCity.Remove(this);
		newTarget.city.recalculateIntermediateCities();
	}
	
	GameManager.instance.allPlanes.Remove(this);
	GameManager.instance.checkAllPlanes();
	Destroy(gameObject);
}
	
/// <summary>
/// Disabling the component stops Update, so a restored plane stays parked until re-enabled.
/// </summary>
public void deactivateFromLoad() {
	for(int i = 0; i < speedRotor.Length; i++)
		speedRotor[i].gameObject.SetActive(false);
	
	this.enabled = false;
}
	
	
/// <summary>
/// Restores the yaw turn factor for the checkpoint a plane was saved at; checkpoints not listed
/// keep the current value.
/// </summary>
public void loadRotationMultiply() {
	switch(checkPointsPassed) {
		case 1: rotationMultiply = 1f; break;
		case 2: rotationMultiply = 1f; break;
		case 3: rotationMultiply = 1f; break;
		case 4: rotationMultiply = 0.4f; break;
		case 5: rotationMultiply = 1f; break;
	}
}
	
/// <summary>
/// Replaces this plane with the advanced prefab at the same root pose and copies the flight state
/// so the new plane continues mid-route. The new plane's Awake adds it to allPlanes, and this one
/// removes itself before its root object is destroyed.
/// </summary>
public void upgrade() {
	GameObject go = Instantiate(GameManager.instance.plane2, transform.root.position, transform.root.rotation);
	AirPlane script = go.GetComponentInChildren<AirPlane>();
		
	//co se musí přenést - homeAir, targetAir, hasFShedule, startPoint, landingTrace, landingTrace2, landintTrace3, takeOftimeRem, landDTime, passOnBoasrd, killPropellers, fastPropActive, slowPActive, currSpeed, rotorsSpeed, newTarget, dist, oldRotation, targetIsHome, newRotation

	script.homeAirport = homeAirport;
	script.targetAirport = targetAirport;
	script.hasFlightShedule = hasFlightShedule;
	script.targetIsHome = targetIsHome; script.port = port;
	script.startPoint = startPoint;
	script.landingTrace = landingTrace; script.landingTrace2 = landingTrace2; script.landingTrace3 = landingTrace3;
	script.takeOfftimeRemains = takeOfftimeRemains;
	script.landDownTime = landDownTime;
	script.passangersOnBoard = passangersOnBoard;
	script.killPropellers = killPropellers;
	script.fastProppelersActive = fastProppelersActive;
	script.slowProppelersActive = slowProppelersActive;
		
	// The new prefab starts with all rotors shown, so rotor sets that are off here are hidden on
	// the copy.
	if(!script.fastProppelersActive)
	for(int i = 0; i < script.speedRotor.Length; i++)
		script.speedRotor[i].gameObject.SetActive(false);
	if(!slowProppelersActive)
	for(int i = 0; i < script.slowRotor.Length; i++)
		script.slowRotor[i].gameObject.SetActive(false);
			
	script.currentSpeed = currentSpeed; script.rotorsSpeed = rotorsSpeed;
	script.newTarget = newTarget;
	script.Distance = Distance;
	script.oldRotation = oldRotation; script.newRotation = newRotation;
	
	homeAirport.planes[indexInAirport] = script; script.indexInAirport = indexInAirport;
	
	// loadRotationMultiply must run after checkPointsPassed is copied, because it derives
	// rotationMultiply from it.
	script.progress = progress; script.checkPointsPassed = checkPointsPassed; script.loadRotationMultiply();
	script.startRot = startRot;
	
	GameManager.instance.allPlanes.Remove(this);
	Destroy(transform.root.gameObject);
}
	
public void calculateDistance() {
	Distance = Vector3.Distance(targetAirport.transform.position, homeAirport.transform.position) * priceMultiplier;
}
	
public void onLanded() {
	// Fare is truncated to int, e.g. Distance 20.7 with 10 passengers pays 207.
	int payed = (int) (Distance * passangersOnBoard);
	
	GUI_Tycoon.instance.earnMoney(payed);
	DataStorage.instance.addPayment(DataStorage.kindOfPayment.fare, payed, DataStorage.kindOfSource.plane, passangersOnBoard);
	
	if(TimeOnTheRoute > 0) {
		lastRouteTime = Time.time - TimeOnTheRoute;
	}
		
	if(targetIsHome) {
		if(homeAirport.level < 3) {
			takeOfftimeRemains = 3; landDownTime = 10;
			switchLanes = false;
		} else {
			switchLanes = true;
			takeOfftimeRemains = 3; landDownTime = 14;
			if(homeAirport.linesOccupied[0] == this)
				homeAirport.linesOccupied[0] = null;
			homeAirport.linesOccupied[1] = this;
		}
				
		homeAirport.city.addRating(payed);
		// Indirect passengers leave the plane here and rejoin the arrival city's queues by
		// destination type.
		if(hasIndirectPassangers) {
			for(int i = 0; i < passangersSorted.Length; i++) {
				if(passangersSorted[i] > 0) {
					int cnt = passangersSorted[i];
					homeAirport.city.passangers += cnt;
					homeAirport.city.passangersSorted[i] += cnt;
					homeAirport.city.nextPassangerSorting += cnt;
					passangersSorted[i] = 0;
				}
			}
			hasIndirectPassangers = false;
		}
	} else {
		if(targetAirport.level < 3) {
			takeOfftimeRemains = 3; landDownTime = 10;
			switchLanes = false;
		} else {
			takeOfftimeRemains = 3; landDownTime = 14;
			switchLanes = true;
			if(targetAirport.linesOccupied[0] == this)
				targetAirport.linesOccupied[0] = null;
			targetAirport.linesOccupied[1] = this;
		}
				
		targetAirport.city.addRating(payed);
		if(hasIndirectPassangers) {
			for(int i = 0; i < passangersSorted.Length; i++) {
				if(passangersSorted[i] > 0) {
					int cnt = passangersSorted[i];
					targetAirport.city.passangers += cnt;
					targetAirport.city.passangersSorted[i] += cnt;
					targetAirport.city.nextPassangerSorting += cnt;
					passangersSorted[i] = 0;
				}
			}
			hasIndirectPassangers = false;
		}
	}
	
	GameManager.instance.transportedPassangers += passangersOnBoard;
	GameManager.instance.checkPassengers();
	
	//volání city objevu
	if(GameManager.instance.transportedPassangersToReveal[GameManager.instance.numberOfrevealedCities - 2] < GameManager.instance.transportedPassangers) {
		GameManager.instance.revealCity();
		GameManager.instance.transportedPassangers = 0;
	}
	
	
	passangersOnBoard = 0;
	
	// Boarding for the next leg happens before targetIsHome flips, so the origin is the airport
	// just landed at; only direct passengers board here.
	if(targetIsHome) {
		passangersOnBoard = homeAirport.city.removePassangers(targetAirport.city.typeOfCity, passangerCapacity);
	} else {
		passangersOnBoard = targetAirport.city.removePassangers(homeAirport.city.typeOfCity, passangerCapacity);
	}
	

	// A pending retarget takes effect only on landing at home. The plane then flies out to the new
	// airport, and the fare distance is recomputed.
	if(newTarget != null && targetIsHome) {
		targetAirport = newTarget;
		newTarget = null;
		targetIsHome = false;
		Distance = Vector3.Distance(targetAirport.transform.position, homeAirport.transform.position) * priceMultiplier;
	} else {
		// Without a pending retarget the plane simply flies back the other way.
		targetIsHome = !targetIsHome;
	}
	
	port = targetIsHome ? homeAirport : targetAirport;
	GUI_Tycoon.instance.pay((int) flightCost);
	DataStorage.instance.addPayment(DataStorage.kindOfPayment.run, (int) flightCost, DataStorage.kindOfSource.plane, 0);
	
			
	oldRotation = transform.eulerAngles;
	// Turns the heading 180 degrees from the nearest multiple of 90, e.g. y = 87 gives
	// round(0.967) = 1, then (1 + 2) * 90 = 270.
	float tmp = (Mathf.Round(oldRotation.y / 90f) + 2) * 90f;
	newRotation = oldRotation;
	newRotation.y = tmp;
	
	// Rearms the one-shot reset in Update that runs after the next spool-up.
	killPropellers = true;
	
	for(int i = 0; i < slowRotor.Length; i++)
		slowRotor[i].gameObject.SetActive(true);
	slowProppelersActive = true;
					
	if(GUI_Tycoon.instance.planeCanvas.activated && GUI_Tycoon.instance.planeCanvas.activePlane == this) GUI_Tycoon.instance.planeCanvas.updatePassangerDetails();
}
	
public void callStart() {
	// Tilts the plane to -14 degrees roll, plays the start clip, then updateSound switches to the
	// looping flight clip once the start clip has played.
	transform.eulerAngles = new Vector3(0f, transform.eulerAngles.y, -14f);
	audioSource.clip = advancedPlane ? GameManager.instance.airplaneBStart : GameManager.instance.airplaneAStart;
	audioSource.Play();
	StartCoroutine(updateSound());
}
	
public void callStop() {
	// Plays the stop clip once; updateSoundTurnOff clears the clip after its length has passed.
	audioSource.clip = advancedPlane ? GameManager.instance.airplaneBStop : GameManager.instance.airplaneAStop;
	audioSource.loop = false;
	audioSource.Play();
			
	StartCoroutine(updateSoundTurnOff());
}
	
IEnumerator updateSound() {
	yield return new WaitForSeconds(audioSource.clip.length);
	audioSource.clip = advancedPlane ? GameManager.instance.airplaneBFly : GameManager.instance.airplaneAFly;
	audioSource.loop = true;
	audioSource.Play();
}
	
public void LoadSound() {		
	// Restarts the looping flight sound for a plane restored while moving.
	if(currentSpeed > 0) {
		audioSource.clip = advancedPlane ? GameManager.instance.airplaneBFly : GameManager.instance.airplaneAFly;
		audioSource.loop = true;
		audioSource.Play();
	}
}
		
IEnumerator updateSoundTurnOff() {
	yield return new WaitForSeconds(audioSource.clip.length);
	audioSource.clip = null;
}
	
	
private void Update () {
	// Planes without a schedule do nothing each frame.
	if(!hasFlightShedule) return;
	
	if(landDownTime > 0) { //čas s příznakem
		landDownTime -= Time.deltaTime;
		// Above 3 s the plane taxis and turns. rotorsSpeed falls from 1 to 0 over 11 s on a lane
		// switch (14 to 3) or 7 s otherwise (10 to 3).
		if(landDownTime > 3) { //plane landing
			if(switchLanes) {
				// E.g. landDownTime 8.5 gives (8.5 - 3) / 11 = 0.5, so the turn curve is sampled
				// at 0.5.
				rotorsSpeed = (landDownTime - 3) / 11f;
				positionVec = CurveManager.instance.PlaneTurn.getPointInterpolated(1f - rotorsSpeed, out roationOut);
				AirPort dst = targetIsHome ? targetAirport : homeAirport;
				// Runway 0 mirrors the curve: the x offset is negated and the angle reflected.
				if(dst.prelockedRunway == 0) {
					roationOut = 360 - roationOut;
					positionVec.x = -positionVec.x;
				}
						
				// The heading is set to cachedRotation - 90 first so TransformDirection maps the
				// curve offset into the landing spot's frame; the real heading is applied
				// afterwards.
				rotationVec.y = cachedRotation - 90;
				rotationVec.z = 0;
				transform.eulerAngles = rotationVec;
				transform.position = transform.TransformDirection(positionVec) + cachedStart;
					
				rotationVec.y = roationOut + cachedRotation;
				rotationVec.z = -14;
				transform.eulerAngles = rotationVec;
			} else {
				rotorsSpeed = (landDownTime - 3) / 7f;
				transform.eulerAngles = Vector3.Lerp(newRotation, oldRotation, rotorsSpeed);
			}
						
			// Rotor visuals update only while at least one visibility flag is set.
			if(visible[0] || visible[1]) {
				if(fastProppelersActive)
				if(rotorsSpeed < 0.8f) {
					fastProppelersActive = false;
					for(int i = 0; i < speedRotor.Length; i++)
						speedRotor[i].gameObject.SetActive(false);
				}
						
				for(int i = 0; i < speedRotor.Length; i++)
					slowRotor[i].speedUpMultiplier = rotorsSpeed;
				rotateRotors();
			}
						
		} else if(switchLanes) {
			// During its last 3 s the lane-switch countdown is lowered a second time each frame,
			// so that stretch passes in half the time.
			landDownTime -= Time.deltaTime;
		}
		// A plane with no target parks; otherwise the engine sound starts and the takeoff phase,
		// already set to 3 s in onLanded, begins.
		if(landDownTime <= 0) {
			if(targetAirport == null) {
				deactivatePlane();
			} else {
				callStart();
			}
		}
	} else if(takeOfftimeRemains > 0) { //plane take off
		takeOfftimeRemains -= Time.deltaTime;
		if(visible[0] || visible[1]) {
			// rotorsSpeed rises from 0 to 1 over 3 s, and fast rotors appear past 0.8, i.e. after
			// 2.4 s.
			rotorsSpeed = (3 - takeOfftimeRemains) / 3;
			if(!fastProppelersActive)
			if(rotorsSpeed > 0.8f) {
				fastProppelersActive = true;
				for(int i = 0; i < speedRotor.Length; i++)
					speedRotor[i].gameObject.SetActive(true);
			}
					
			for(int i = 0; i < slowRotor.Length; i++)
				slowRotor[i].speedUpMultiplier = rotorsSpeed;
			rotateRotors();
		}
	} else {
		// One-shot after spool-up: the route restarts at checkpoint 0 from the current position
		// with the slow departure turn factor.
		if(killPropellers) {
			for(int i = 0; i < slowRotor.Length; i++)
				slowRotor[i].gameObject.SetActive(false);
			killPropellers = false;
			slowProppelersActive = false;
			speedUp = true;
			checkPointsPassed = 0;
			progress = 0;
			startPoint = transform.position;
			rotationMultiply = 0.3f; //při odletu trochu pomaleji
		}
		if(visible[0] || visible[1]) rotateRotors();
		if(speedUp) {
			// Accelerates at 0.15 per second, e.g. from 0.75 to cruise 4 takes about 21.7 s.
			currentSpeed += Time.deltaTime * 0.15f;
			if(currentSpeed > cruiseSpeed) {
				currentSpeed = cruiseSpeed;
				speedUp = false;
			}
		}
		if(slowdown) {
			// Decelerates at 0.3 per second down to a floor of 0.75.
			currentSpeed -= Time.deltaTime * 0.3f;
			if(currentSpeed < 0.75f) {
				currentSpeed = 0.75f;
				slowdown = false;
			}
		}
				
		fly();
	}
				
}
	
private void fly() {
	switch(checkPointsPassed) {
		case 0: //take off od našeho aeroportu
			progress += Time.deltaTime * currentSpeed / TraceADistance;
			transform.position = Vector3.Lerp(startPoint, landingTrace, progress);
			if(progress > 0.3f)
			transform.eulerAngles = new Vector3(0, transform.eulerAngles.y, -Mathf.Max(1f - (progress - 0.3f) / 0.7f, 0) * 14);
			// On reaching the glide's end the plane releases its place at the airport it is
			// leaving.
			if(progress > 1) {
				progress = 0; //dosáhnuli jsme konce ukázané části
				if(targetIsHome) {
					targetAirport.logoutPlane(this);
				} else {
					homeAirport.logoutPlane(this);
				}
				checkPointsPassed++;
			}
			break;
		case 1: //cruise mode
			// Position is moved by heading, not by the progress lerp; progress only times when the
			// runway choice below is made.
			progress += Time.deltaTime * currentSpeed / TraceBDistance;
			rotateTowardsTarget();
			
			transform.position -= transform.right * currentSpeed * Time.deltaTime;
					
			if(progress > 1) {
				progress = 0;
				//vyber správnou dráhu
				if(port == null) {
					targetIsHome = true;
					checkPointsPassed = 2;
					rotationMultiply = 1f;
					prelockHome();
					return;
				}
				if(port.level == 3) {
					//hledej prázdnou, jinak kratší
					if(port.prelockedRunway != -1) {
						landingTrace2 = port.NavBalls[port.prelockedRunway].position;
					} else {
						if(Vector3.SqrMagnitude(transform.position - port.NavBalls[0].position) < Vector3.SqrMagnitude(transform.position - port.NavBalls[1].position)) {
							landingTrace2 = port.NavBalls[0].position;
							port.prelockedRunway = 0;
						} else {
							landingTrace2 = port.NavBalls[1].position;
							port.prelockedRunway = 1;
						}
					}
				} else {
					if(Vector3.SqrMagnitude(transform.position - port.NavBalls[0].position) < Vector3.SqrMagnitude(transform.position - port.NavBalls[1].position)) {
						landingTrace2 = port.NavBalls[0].position;
					} else {
						landingTrace2 = port.NavBalls[1].position;
					}
				}
						
				checkPointsPassed++;
				rotationMultiply = 1f;
			}
			break;
		case 2: //cruise mode4
			if(!targetIsHome && targetAirport == null) {
				targetIsHome = true;
				prelockHome();
				return;
			}
			
			rotateTowardsTarget();
			transform.position -= transform.right * currentSpeed * Time.deltaTime;
					
			float distancePow = Vector3.SqrMagnitude(transform.position - landingTrace2);
			// Distances are squared: slowing starts within 10 units and landing permission is
			// asked within 2.
			if(distancePow < 100) { //10^2
				if(!slowdown) {
					slowdown = true;
					speedUp = false;
				}
				if(distancePow < 4) { //2^2
					int landResult = port.getLandingPermission(this);
					// -1 is a refusal; 0 approaches from the fast side, and any other value uses
					// the B landing points. landingTrace2 becomes the next waypoint and
					// landingTrace3 the descent point.
					if(landResult != -1) {
						if(landResult == 0) { //směrem k letišti - fast
							if(landingTrace2 == port.NavBalls[0].position) {
								landingTrace = port.landingPoints[1].position;
								landingTrace3 = port.landingPoints[0].position;
								landingTrace2 = port.landingPoints_N[0].position;
							} else {
								landingTrace = port.landingPoints[0].position;
								landingTrace2 = port.landingPoints_N[1].position;
								landingTrace3 = port.landingPoints[1].position;
							}
						} else { //směrem od letiště - u2.lvl nefunkční, tak pro 1.lvl
							if(landingTrace2 == port.NavBalls[0].position) {
								landingTrace = port.landingPointsB[1].position;
								landingTrace2 = port.landingPointsB_N[0].position;
								landingTrace3 = port.landingPointsB[0].position;
							} else {
								landingTrace = port.landingPointsB[0].position;
								landingTrace2 = port.landingPointsB_N[1].position;
								landingTrace3 = port.landingPointsB[1].position;
							}
						}
						
						checkPointsPassed++;
					} else {
						if(port.level < 3) {
							// Below level 3 a refused plane retargets the other nav point and asks
							// again on arrival there.
							landingTrace2=port.NavBalls[0].position == landingTrace2 ? port.NavBalls[1].position : port.NavBalls[0].position;
						} else {
							//hledej jinou volnou runway
							specTrace = landingTrace2;
							// The plane moves along -transform.right, so this detour point lies 5
							// units ahead and 5 along transform.forward; checkpoint 6 returns to
							// the saved nav point afterwards.
							landingTrace2 = transform.position + transform.forward * 5 - transform.right * 5;
							checkPointsPassed = 6;
						}
					}
				}
			}
			break;
		case 3: //moves closer to end point of landing
			if(!targetIsHome && targetAirport == null) {
				targetIsHome = true;
				checkPointsPassed = 2;
				rotationMultiply = 1f;
				prelockHome();
				return;
			}
			
			rotateTowardsTarget();
			transform.position -= transform.right * currentSpeed * Time.deltaTime;
					
			distancePow = Vector3.Distance(transform.position, landingTrace2);
			// The arrival radius grows with time scale, since each frame's step grows with
			// deltaTime and could otherwise jump past the point.
			if(distancePow < 0.4f * Time.timeScale) {
				checkPointsPassed++;
				landingTrace2 = landingTrace3;
			}
			break;
		case 4: //moves closer to landing
			if(!targetIsHome && targetAirport == null) {
				targetIsHome = true;
				checkPointsPassed = 2;
				rotationMultiply = 1f;
				prelockHome();
				return;
			}
			
			rotateTowardsTarget();
			transform.position -= transform.right * currentSpeed * Time.deltaTime;
					
			// The descent ends on reaching the height of the descent point, which becomes
			// startPoint of the final glide.
			if(transform.position.y <= landingTrace2.y) {
				checkPointsPassed++;
				startPoint = landingTrace2;
				landingTrace2 = landingTrace;
				startRot = transform.eulerAngles.z;
				rotationMultiply = 0.4f;
				stopspeed = port.level == 3 ? 0.075f : 0.05f;
				callStop();
			}
			break;
		case 5: //final land part
			rotateTowardsTarget();
			progress += Time.deltaTime * currentSpeed / TraceADistance;
			transform.position = Vector3.Lerp(startPoint, landingTrace, progress);
			// Speed falls from 0.75 toward stopspeed as progress goes 0 to 1, e.g. progress 0.5
			// gives 0.375.
			currentSpeed = Mathf.Max((1 - progress) * 0.75f, stopspeed);
					
			// The first 30% eases roll from startRot to 0; after that roll goes to -14 by progress
			// 0.6.
			if(progress > 0.3f)
			transform.eulerAngles = new Vector3(0, transform.eulerAngles.y, -Mathf.Min((progress - 0.3f) * 3.3333f, 1f) * 14);
			else
			transform.eulerAngles = new Vector3(0, transform.eulerAngles.y, Mathf.Lerp(startRot, 0, progress * 3.3333f));
					
			if(progress > 1) {
				progress = 0;
				// The landing entry becomes the next takeoff glide's end point.
				landingTrace = startPoint;
				if(targetAirport == null) {
					deactivatePlane();
				} else {
					if(port.level == 3) {
						cachedStart = landingTrace2;
						cachedRotation = transform.eulerAngles.y;
					}
					
					// Both branches aim the next cruise leg at the farther nav point.
					if(port.level == 3) { //rozhoduj podle pravé strany / zřetelně menší vzdálenosti
						if(Vector3.SqrMagnitude(transform.position - port.NavBalls[0].position) > Vector3.SqrMagnitude(transform.position - port.NavBalls[1].position)) {
							landingTrace2 = port.NavBalls[0].position;
							landingTrace = port.landingPointsB[0].position;
						} else {
							landingTrace2 = port.NavBalls[1].position;
							landingTrace = port.landingPointsB[1].position;
						}
					} else {
						landingTrace2 = Vector3.SqrMagnitude(transform.position - port.NavBalls[0].position) < Vector3.SqrMagnitude(transform.position - port.NavBalls[1].position) ? port.NavBalls[1].position : port.NavBalls[0].position;
					}
							
					onLanded();
				}
			}
			break;
		case 6:
					
			if(!targetIsHome && targetAirport == null) {
				targetIsHome = true;
				prelockHome();
				return;
			}
			
			rotateTowardsTarget();
			transform.position -= transform.right * currentSpeed * Time.deltaTime;
					
			distancePow = Vector3.SqrMagnitude(transform.position - landingTrace2);
			if(distancePow < 2) { //1.4^2
				//vybrano novou trasu
				landingTrace2 = specTrace;
				checkPointsPassed = 2;
			}
			break;
	}
}
	
private void prelockHome() {
	// Same runway choice as cruise arrival, applied to the home airport when the destination is
	// lost.
	if(homeAirport.level == 3) {
		//hledej prázdnou, jinak kratší
		if(homeAirport.prelockedRunway != -1) {
			landingTrace2 = homeAirport.NavBalls[homeAirport.prelockedRunway].position;
		} else {
			if(Vector3.SqrMagnitude(transform.position - homeAirport.NavBalls[0].position) < Vector3.SqrMagnitude(transform.position - homeAirport.NavBalls[1].position)) {
				landingTrace2 = homeAirport.NavBalls[0].position;
				homeAirport.prelockedRunway = 0;
			} else {
				landingTrace2 = homeAirport.NavBalls[1].position;
				homeAirport.prelockedRunway = 1;
			}
		}
	} else {
		if(Vector3.SqrMagnitude(transform.position - homeAirport.NavBalls[0].position) < Vector3.SqrMagnitude(transform.position - homeAirport.NavBalls[1].position)) {
			landingTrace2 = homeAirport.NavBalls[0].position;
		} else {
			landingTrace2 = homeAirport.NavBalls[1].position;
		}
	}
}
	
public void rollOffWithDelay() {
	StartCoroutine(rolloffWaiter());
}
	
IEnumerator rolloffWaiter() {
	// The random delay staggers planes restored together.
	yield return new WaitForSeconds(Random.Range(0.3287f, 0.417f));
	hasFlightShedule = true;
	TakeOffFirst();
	prepareToFlight(true);
}
	
private void rotateTowardsTarget() {
	// Current angles are saved before LookAt, which is used only to read the wanted heading.
	Vector3 tmp = transform.localEulerAngles;
	
	transform.LookAt((landingTrace2));
	// Removes the model's -90 degree yaw offset, since the plane travels along -transform.right.
	transform.eulerAngles -= defaultRotation;
			
	float xAngle = transform.localEulerAngles.x;
	float yAngle = transform.localEulerAngles.y;
	
			
	// Angles are brought into (-180, 180] and then unwrapped so the turn takes the short way, e.g.
	// current 170 and target -170 become target 190, a 20 degree turn.
	if(xAngle > 180) xAngle -= 360;
	if(tmp.z > 180) tmp.z -= 360;
	
	if(yAngle > 180) yAngle -= 360;
	if(tmp.y > 180) tmp.y -= 360;
			
	if(Mathf.Abs(tmp.y - yAngle) > 180) {
		if(tmp.y > yAngle) {
			yAngle += 360;
		} else {
			tmp.y += 360;
		}
	}
	if(Mathf.Abs(tmp.z - xAngle) > 180) {
		if(tmp.z > xAngle) {
			xAngle += 360;
		} else {
			tmp.z += 360;
		}
	}

	float delta = Time.deltaTime * maxAngle;

	// Yaw moves at most 20 * rotationMultiply degrees per second; pitch, kept on the z axis, at
	// most 20 degrees per second, never overshooting the target.
	transform.localEulerAngles = new Vector3(0, tmp.y > yAngle ? (Mathf.Max(yAngle, tmp.y - delta * rotationMultiply)) : (Mathf.Min(yAngle, tmp.y + delta * rotationMultiply)), tmp.z > xAngle ? Mathf.Max(xAngle, tmp.z - delta) : Mathf.Min(xAngle, tmp.z + delta));
}
	
private void deactivatePlane() {
	// A plane that lost its target drops all passengers; indirect ones return to the home city's
	// queues.
	if(hasIndirectPassangers) {
		for(int i = 0; i < passangersSorted.Length; i++) {
			if(passangersSorted[i] > 0) {
				int cnt = passangersSorted[i];
				homeAirport.city.passangers += cnt;
				homeAirport.city.passangersSorted[i] += cnt;
				homeAirport.city.nextPassangerSorting += cnt;
				passangersSorted[i] = 0;
			}
		}
		hasIndirectPassangers = false;
	}
	passangersOnBoard = 0;
	
	hasFlightShedule = false;
	rotorsSpeed = 0;
	currentSpeed = 0;
	checkPointsPassed=0;
	homeAirport.logoutPlane(this);
	
	takeOfftimeRemains = 3;
	
	for(int i = 0; i < slowRotor.Length; i++)
		slowRotor[i].gameObject.SetActive(true);
	for(int i = 0; i < speedRotor.Length; i++)
		speedRotor[i].gameObject.SetActive(false);
	
	killPropellers = false;
	slowProppelersActive = true;
	fastProppelersActive = false;
	// The first three waiting planes park at the matching waiting position, e.g. a list of 2 puts
	// this plane at position 2; later ones are hidden entirely.
	if(homeAirport.waitingList.Count < 3) {
		transform.position = homeAirport.waitingPositions[homeAirport.waitingList.Count].position;
		transform.rotation = homeAirport.waitingPositions[homeAirport.waitingList.Count].rotation;
		homeAirport.waitingList.Add(this);
		this.enabled = false;
	} else {
		homeAirport.waitingList.Add(this);
		this.enabled = false;
		this.gameObject.SetActive(false);
	}
}
	
public void rotateRotors() {
	// Rotors are stepped here rather than in their own updates, only for the active set.
	if(fastProppelersActive)
	for(int i = 0; i < speedRotor.Length; i++)
		speedRotor[i].UpdateCall();
		
	if(slowProppelersActive)
	for(int i = 0; i < slowRotor.Length; i++)
		slowRotor[i].UpdateCall();
}
	
public void checkVisibility() {
	// At or below zero the plane is in fly(), where Update never sets rotorsSpeed or shows fast
	// rotors.
	if(landDownTime + takeOfftimeRemains <= 0) { // pokud se to nikde nespouští nastav to na 100% jinak se rotorky nezapnou!!!!
		rotorsSpeed = 1;
		if(!fastProppelersActive) {
			fastProppelersActive = true;
			for(int i = 0; i < speedRotor.Length; i++)
				speedRotor[i].gameObject.SetActive(true);
		}
	}
}
	
}
