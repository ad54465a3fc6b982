/*
 * Manages one straight road piece on a grid: on placement it checks the spot, charges for it,
 * paints the minimap, then probes test points at both ends to link with neighbouring pieces and
 * picks body and junction meshes. End A sits at the piece's own position and end B at OtherPoint,
 * and each end holds up to three neighbours in roadA1..A3 or roadB1..B3, with every link written
 * on both pieces. The body shape follows whether each end has a side link, and the junction mesh
 * (curve, T or X) follows the count of neighbours at that end. Meshes are borrowed from and
 * returned to RoadMaster pools, picked by the current result values. RemoveRoad undoes the links,
 * refreshes the neighbours' junctions, returns the meshes and destroys the object.
 */
using UnityEngine;

public class RoadScript : MonoBehaviour {

	void Start(){
		// While a save is loading, only pieces owned by a station or depot rebuild their links
		// here; other pieces keep the body given by instantiateRoad and can have their ends
		// restored through updateEndsFromLoad.
		if(SaveGame.loading){
			if(station!=null || depot!=null){
				//set endA/endB from adjacent roads
				endARes = retestA();
				endBRes = retestB();
				updateBody();
				retestEnds();
			}
			// The minimap index is 0 when the y rotation is a multiple of 180 (for example 0 or
			// 180) and 2 otherwise; bridge pieces paint at midPoint because their own position is
			// displaced.
			minimapScript.instance.paintRoad(transform.eulerAngles.y%180==0? 0 : 2, attachedBridge!=null? midPoint.position : transform.position);
			if(attachedBridge!=null && attachedBridge.pylon1==null){
				minimapScript.instance.paintRoad(transform.eulerAngles.y%180==0? 0 : 2, transform.position);
			}
			return;
		}

		// On custom maps a ground piece is removed at once if either of its two ends fails
		// verifyWaterSoft.
		if (!attachedBridge && GameManager.instance.customMap){
			if (!GameManager.instance.customMap.verifyWaterSoft(transform.position) || !GameManager.instance.customMap.verifyWaterSoft(OtherPoint.position)){
				DestroyImmediate(gameObject);
				return;
			}
		}
		if (attachedBridge && GameManager.instance.customMap){
			// A bridge piece with neither pylon is only checked at its own position.
			if (attachedBridge.pylon1 == null && attachedBridge.pylon2 == null && !GameManager.instance.customMap.verifyWaterSoft(transform.position)){
				DestroyImmediate(gameObject);
				return;
			}
		}
		// Only plain ground roads (not city, tunnel or bridge) get the overlap check, the drag
		// chaining rule and the charge below.
		bool convertible = !cityRoad && !attachedTunel && !attachedBridge;

		if(convertible){
			// Anything found at the midpoint blocks placement if its root is not this object and
			// it is on a non-default layer or tagged Trees, Mountain or Rail.
			Collider[] cols = Physics.OverlapSphere(midPoint.position, 0.15f, layerMixed);
			for (int i = 0; i < cols.Length; i++){
				if(cols[i].transform.root.gameObject!=gameObject){
					if(cols[i].gameObject.layer != 0 || cols[i].CompareTag("Trees") || cols[i].CompareTag("Mountain") || cols[i].CompareTag("Rail")){
						DestroyImmediate(gameObject);
						return;
					}
				}
			}
		}
		if(convertible){
			// While keys are held, each new piece must share an end point with the last accepted
			// one: a previous piece from (0,0,0) to (1,0,0) accepts a new piece whose position is
			// (1,0,0), because that equals the previous OtherPoint.
			if(MyMovementTycoon.builderInstance.holdingKeys){
				if(lastPlacedRoad==null || lastPlacedRoad.transform.position==transform.position || lastPlacedRoad.OtherPoint.position==transform.position || lastPlacedRoad.transform.position==OtherPoint.position || lastPlacedRoad.OtherPoint.position==OtherPoint.position){
					lastPlacedRoad = this;
				}else{
					Destroy(gameObject);
					return;
				}
			}else if(lastPlacedRoad){
				lastPlacedRoad=null;
			}
		}
		minimapScript.instance.paintRoad(transform.eulerAngles.y%180==0? 0 : 2, attachedBridge!=null? midPoint.position : transform.position);
		if(attachedBridge!=null && attachedBridge.pylon1==null){
			minimapScript.instance.paintRoad(transform.eulerAngles.y%180==0? 0 : 2, transform.position);
		}
		// Station and depot pieces are not charged; other plain pieces cost 1 and are logged as a
		// purchase.
		if(convertible && !station && !depot){
			GUI_Tycoon.instance.pay(1);
			DataStorage.instance.addPayment(DataStorage.kindOfPayment.purchase,1,DataStorage.kindOfSource.other,0);
		}
		//set endA/endB from adjacent roads
		endARes = retestA();
		endBRes = retestB();
		// A ramp created as 103 by instantiateRoad skips this and keeps its short mesh; a 102 ramp
		// becomes 103 when end A has a link, or stays 102 otherwise.
		if(attachedBridge == null || bodyResult == 102){//ramp in the middle of a bridge, do not set the body normally since the position is displaced
			updateBody();
		}
		retestEnds();
	}

	/// <summary>
	/// Recounts the neighbours at each linked end into endAResult or endBResult (0 to 3) and then
	/// builds this piece's junction mesh there. Each neighbour's own junction mesh at the shared
	/// point goes back to the pool first, so the mesh built here is left at that point. The
	/// neighbour's side is found by position: if its position equals this end's position, its end A
	/// meets here, otherwise its end B. Example: roadA1 and roadA3 set gives endAResult 2, a
	/// T-cross.
	/// </summary>
	private void retestEnds(){
		if(endARes){
			endAResult = 0;
			if(roadA1){
				if(roadA1.transform.position == transform.position){
					roadA1.unlogEndA();
				}else{
					roadA1.unlogEndB();
				}
				endAResult++;
			}
			if(roadA2){
				if(roadA2.transform.position == transform.position){
					roadA2.unlogEndA();
				}else{
					roadA2.unlogEndB();
				}
				endAResult++;
			}
			if(roadA3){
				if(roadA3.transform.position == transform.position){
					roadA3.unlogEndA();
				}else{
					roadA3.unlogEndB();
				}
				endAResult++;
			}
			if(attachedBridge == null || bodyResult >= 102){
				updateEndA();
			}
		}
		if(endBRes){
			endBResult = 0;
			if(roadB1){
				if(roadB1.transform.position == OtherPoint.position){
					roadB1.unlogEndA();
				}else{
					roadB1.unlogEndB();
				}
				endBResult++;
			}
			if(roadB2){
				if(roadB2.transform.position == OtherPoint.position){
					roadB2.unlogEndA();
				}else{
					roadB2.unlogEndB();
				}
				endBResult++;
			}
			if(roadB3){
				if(roadB3.transform.position == OtherPoint.position){
					roadB3.unlogEndA();
				}else{
					roadB3.unlogEndB();
				}
				endBResult++;
			}
			if(attachedBridge == null){
				updateEndB();
			}
		}
	}

	/// <summary>
	/// Shared by all pieces: the last piece accepted during a held-key drag, or null when no chain
	/// is active.
	/// </summary>
	public static RoadScript lastPlacedRoad = null;
	/// <summary>
	/// Probe points near end A; hits at A1 and A2 count as side links that set endARes, while an A3
	/// hit is only linked and counted for the junction.
	/// </summary>
	public Transform testA1;
	public Transform testA2;
	public Transform testA3;
	public Transform testB1;
	public Transform testB2;
	public Transform testB3;

	/// <summary>
	/// The body mesh is placed at midPoint; OtherPoint is the position of end B.
	/// </summary>
	public Transform midPoint;
	public Transform OtherPoint;

	public RoadScript roadA1;
	public RoadScript roadA2;
	public RoadScript roadA3;
	public RoadScript roadB1;
	public RoadScript roadB2;
	public RoadScript roadB3;
	/// <summary>
	/// Pooled meshes borrowed from RoadMaster; each must be returned to the pool that matches its
	/// current result value.
	/// </summary>
	public GameObject activeObjectBody;
	public GameObject activeObjectEndA;
	public GameObject activeObjectEndB;

	/// <summary>
	/// Layer bitmasks passed to Physics.OverlapSphere: the first for road probes, the second for
	/// placement checks.
	/// </summary>
	private const int layer = 4096;
	private const int layerMixed = 1576961;

	public BusStation station;
	public TruckDepot depot;

	public Transform animPointA;
	public Transform animPointB;

	public TunnelScript attachedTunel;
	public BridgeScript attachedBridge;

	/// <summary>
	/// True when the end has a side link (slot 1 or 2); these drive the body shape in updateBody.
	/// </summary>
	bool endARes=false, endBRes=false;
	/// <summary>
	/// 0 full body, 1 short, 2 double short, 102 long ramp, 103 short ramp.
	/// </summary>
	public int bodyResult;
	/// <summary>
	/// Neighbour count at each end, which also selects the junction: 1 curve, 2 T-cross, 3 X-cross,
	/// 0 none.
	/// </summary>
	int endAResult, endBResult;

	public bool cityRoad;
	public int distanceFromSearchPoint;
	public int calcSeed;

	/// <summary>
	/// Offsets of half a unit used by hasFreeSpace, one for each of the four right-angle rotations.
	/// </summary>
	private static Vector3 rot0 = new Vector3(0f,0f,-0.5f);
	private static Vector3 rot90 = new Vector3(-0.5f,0f,0f);
	private static Vector3 rot180 = new Vector3(0f,0f,0.5f);
	private static Vector3 rot270 = new Vector3(0.5f,0f,0f);

	/// <summary>
	/// Shifts the position half a unit by rotation (rotation 90 moves it by -0.5 on x) and reports
	/// false if the 0.15 sphere finds a non-default layer or a Trees or Mountain tag; other
	/// rotation values leave the position unchanged. Unlike Start it does not skip the caller's own
	/// object or check Rail.
	/// </summary>
	public static bool hasFreeSpace(Vector3 position, int rotation){
		switch(rotation){
		case 0:
			position += rot0;
			break;
		case 90:
			position += rot90;
			break;
		case 180:
			position += rot180;
			break;
		case 270:
			position += rot270;
			break;
		}
		Collider[] cols = Physics.OverlapSphere(position, 0.15f, layerMixed);
		for (int i = 0; i < cols.Length; i++){
			if(cols[i].gameObject.layer != 0 || cols[i].CompareTag("Trees") || cols[i].CompareTag("Mountain")){
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Static scratch shared by every piece; each OverlapSphere call overwrites cols, so a hit must
	/// be read before the next probe.
	/// </summary>
	private static GameObject go;
	private static Collider[] cols;

	/// <summary>
	/// Offsets applied in the spawned object's local frame through TransformDirection.
	/// </summary>
	private static Vector3 rampMove = new Vector3(-0.5f,0f,-1.5f);
	private static Vector3 brifgeMove = new Vector3(-0.5f,0f,-1f);

	/// <summary>
	/// Spawns a piece with a given body: 100 steel and 101 stone bridge sections, 102 ramp, 103
	/// ramp with the short mesh and end A marked linked. Bridge prefabs hold the RoadScript on a
	/// child, hence GetComponentInChildren; 100 to 102 leave bodyResult as the prefab has it.
	/// Values other than 0, 1, 2 and 4 below give no body mesh.
	/// </summary>
	public static RoadScript instantiateRoad(Vector3 pos, Vector3 rot, int bodyIndex){
		if(bodyIndex>99){
			switch(bodyIndex){
			case 100:
				go = (GameObject)Instantiate(GameManager.instance.roadSteelPrefab,pos, Quaternion.Euler(rot));
				go.transform.position += go.transform.TransformDirection(brifgeMove);
				break;
			case 101:
				go = (GameObject)Instantiate(GameManager.instance.roadStonePrefab,pos, Quaternion.Euler(rot));
				go.transform.position += go.transform.TransformDirection(brifgeMove);
				break;
			case 102:
				go = (GameObject)Instantiate(GameManager.instance.roadRampPrefab,pos, Quaternion.Euler(rot));
				go.transform.position += go.transform.TransformDirection(rampMove);
				break;
			case 103:
				go = (GameObject)Instantiate(GameManager.instance.roadRampPrefab,pos, Quaternion.Euler(rot));
				go.transform.position += go.transform.TransformDirection(rampMove);
				go.GetComponentInChildren<MeshFilter>().sharedMesh = GameManager.instance.shortRamp;
				RoadScript road3 = go.GetComponentInChildren<RoadScript>();
				road3.bodyResult = bodyIndex;
				road3.endARes=true;
				return road3;
			}
			return go.GetComponentInChildren<RoadScript>();
		}

		go = (GameObject)Instantiate(GameManager.instance.roadPrefab,pos, Quaternion.Euler(rot));
		RoadScript road = go.GetComponent<RoadScript>();
		switch(bodyIndex){
		case 2:
			road.activeObjectBody = RoadMaster.instance.getDoubleShort();
			road.activeObjectBody.transform.position = road.midPoint.position;
			road.activeObjectBody.transform.rotation = road.transform.rotation;
			road.bodyResult = 2;
			road.endARes=true;
			road.endBRes=true;
			break;
		// 4 is the saved form of a short body facing the other way: bodyResult 1 with the body
		// turned 180 degrees and end A linked, matching what updateBody builds when only end A has
		// a link.
		case 4:
			road.activeObjectBody = RoadMaster.instance.getShort();
			road.activeObjectBody.transform.position = road.midPoint.position;
			road.activeObjectBody.transform.eulerAngles = road.transform.eulerAngles + new Vector3(0,180,0);
			road.bodyResult = 1;
			road.endARes=true;
			break;
		case 1:
			road.activeObjectBody = RoadMaster.instance.getShort();
			road.activeObjectBody.transform.position = road.midPoint.position;
			road.activeObjectBody.transform.eulerAngles = road.transform.eulerAngles;
			road.bodyResult = 1;
			road.endBRes=true;
			break;
		case 0:
			road.activeObjectBody = RoadMaster.instance.getFull();
			road.activeObjectBody.transform.position = road.midPoint.position;
			road.activeObjectBody.transform.rotation = road.transform.rotation;
			road.bodyResult = 0;
			break;
		}
		return road;
	}

	/// <summary>
	/// Restores the junction meshes from saved counts; -1 means the end had no junction mesh, and a
	/// piece without OtherPoint is skipped.
	/// </summary>
	public void updateEndsFromLoad(int endAIndex, int endBIndex){
		if(OtherPoint==null){
			return;
		}
		if(endAIndex!=-1){
			endAResult = endAIndex;
			updateEndA();
		}
		if(endBIndex!=-1){
			endBResult = endBIndex;
			updateEndB();
		}
	}

	/// <summary>
	/// Produces the values that instantiateRoad and updateEndsFromLoad take back. A short body
	/// whose rotation differs from the piece is saved as 4, so the round trip turns it the right
	/// way.
	/// </summary>
	public void getSaveData (out int body, out int endA, out int endB) {
		body = bodyResult;
		if(body ==1 && activeObjectBody.transform.eulerAngles != transform.eulerAngles){
			body = 4;
		}
		if(activeObjectEndA != null){
			endA = endAResult;
		}else
			endA = -1; 
		if(activeObjectEndB != null){
			endB = endBResult;
		}else
			endB = -1;
	}

	/// <summary>
	/// Takes the junction mesh for endAResult from the pool, placed at this piece's position. The
	/// curve turns 180 degrees when roadA1 is set and 270 otherwise; the T-cross turns by which
	/// slot is empty; the X-cross keeps its pooled rotation. The shared static posVector carries
	/// only the y angle; a count of 0 leaves no mesh.
	/// </summary>
	public void updateEndA(){
		if(activeObjectEndA!=null){
			unlogEndA();
		}
		switch (endAResult){
		case 1:
			activeObjectEndA=RoadMaster.instance.getCurve();
			activeObjectEndA.transform.position=transform.position;
			if(roadA1){
				posVector.y=transform.eulerAngles.y+180;
			}else{
				posVector.y=transform.eulerAngles.y+270;
			}
			activeObjectEndA.transform.eulerAngles=posVector;
			break;
		case 2:
			activeObjectEndA = RoadMaster.instance.getTCross();
			activeObjectEndA.transform.position=transform.position;
			if(roadA1==null){
				posVector.y=transform.eulerAngles.y;
			}else if(roadA2==null){
				posVector.y=transform.eulerAngles.y+180;
			}else{
				posVector.y=transform.eulerAngles.y+270;
			}
			activeObjectEndA.transform.eulerAngles=posVector;
			break;
		case 3:
			activeObjectEndA = RoadMaster.instance.getXCross();
			activeObjectEndA.transform.position=transform.position;
			break;
		}
	}
	/// <summary>
	/// Mirror of updateEndA at OtherPoint, with curve angles 90 or 0 and the T-cross at 90 when
	/// both B1 and B2 are set.
	/// </summary>
	public void updateEndB(){
		if(activeObjectEndB!=null){
			unlogEndB();
		}
		switch (endBResult){
		case 1:
			activeObjectEndB = RoadMaster.instance.getCurve();
			activeObjectEndB.transform.position=OtherPoint.position;
			if(roadB1){
				posVector.y=transform.eulerAngles.y+90;
			}else{
				posVector.y=transform.eulerAngles.y;
			}
			activeObjectEndB.transform.eulerAngles=posVector;
			break;
		case 2:
			activeObjectEndB = RoadMaster.instance.getTCross();
			activeObjectEndB.transform.position=OtherPoint.position;
			if(roadB1==null){
				posVector.y=transform.eulerAngles.y;
			}else if(roadB2==null){
				posVector.y=transform.eulerAngles.y+180;
			}else{
				posVector.y=transform.eulerAngles.y+90;
			}
			activeObjectEndB.transform.eulerAngles=posVector;
			break;
		case 3:
			activeObjectEndB = RoadMaster.instance.getXCross();
			activeObjectEndB.transform.position=OtherPoint.position;
			break;
		}
	}

	/// <summary>
	/// Returns the held end-A mesh to the pool that endAResult picks, then clears the reference;
	/// with a count outside 1 to 3 the mesh is kept.
	/// </summary>
	public void unlogEndA(){
		if(activeObjectEndA){
			switch (endAResult){
			case 1:
				RoadMaster.instance.storeCurve(activeObjectEndA);
				activeObjectEndA=null;
				break;
			case 2:
				RoadMaster.instance.storeTcross(activeObjectEndA);
				activeObjectEndA=null;
				break;
			case 3:
				RoadMaster.instance.storeXcross(activeObjectEndA);
				activeObjectEndA=null;
				break;
			}
		}
	}
	public void unlogEndB(){
		if(activeObjectEndB){
			switch (endBResult){
			case 1:
				RoadMaster.instance.storeCurve(activeObjectEndB);
				activeObjectEndB=null;
				break;
			case 2:
				RoadMaster.instance.storeTcross(activeObjectEndB);
				activeObjectEndB=null;
				break;
			case 3:
				RoadMaster.instance.storeXcross(activeObjectEndB);
				activeObjectEndB=null;
				break;
			}
		}
	}

	public static Vector3 posVector = Vector3.zero;

	//connections
	public void removeConnectionWithRoad(RoadScript roadToRemove){
		if(roadA1==roadToRemove){
			if(roadA2==null){
				endARes = false;
				updateBody();
			}
			roadA1 = null;
		}else if(roadA2==roadToRemove){
			if(roadA1==null){
				endARes = false;
				updateBody();
			}
			roadA2 = null;
		}else if(roadA3==roadToRemove){
			roadA3 = null;
		}else if(roadB1==roadToRemove){
			if(roadB2==null){
				endBRes = false;
				updateBody();
			}
			roadB1 = null;
		}else if(roadB2==roadToRemove){
			if(roadB1==null){
				endBRes = false;
				updateBody();
			}
			roadB2 = null;
		}else if(roadB3==roadToRemove){
			roadB3 = null;
		}
	}

	/// <summary>
	/// Bridge pieces swap the parent mesh between short and long ramps. Other pieces return the
	/// current body to the pool picked by bodyResult and take a new one: both ends linked gives the
	/// double short (2), one end the short (1), turned 180 degrees when end A is the linked end,
	/// and no links the full body (0).
	/// </summary>
	public void updateBody(){
		if(attachedBridge!=null){
			if(endARes){//with endA
				transform.parent.gameObject.GetComponent<MeshFilter>().sharedMesh=GameManager.instance.shortRamp;
				bodyResult = 103;
			}else{
				transform.parent.gameObject.GetComponent<MeshFilter>().sharedMesh=GameManager.instance.longRamp;
				bodyResult = 102;
			}
		}else{//no bridge, normal behaviour
			if(activeObjectBody){
				switch (bodyResult)
				{ 
				case 0:
					RoadMaster.instance.storeFullBody(activeObjectBody);
					break;
				case 1:
					RoadMaster.instance.storeShort(activeObjectBody);
					break;
				case 2:
					RoadMaster.instance.storeDoubleShort(activeObjectBody);
					break;
				}
			}
			if(endARes){
				if(endBRes){
					activeObjectBody = RoadMaster.instance.getDoubleShort();
					activeObjectBody.transform.position = midPoint.position;
					activeObjectBody.transform.rotation = transform.rotation;
					bodyResult = 2;
				}else{
					activeObjectBody = RoadMaster.instance.getShort();
					activeObjectBody.transform.position = midPoint.position;
					activeObjectBody.transform.eulerAngles = transform.eulerAngles + new Vector3(0,180,0);
					bodyResult = 1;
				}
			}else{
				if(endBRes){
					activeObjectBody = RoadMaster.instance.getShort();
					activeObjectBody.transform.position = midPoint.position;
					activeObjectBody.transform.eulerAngles = transform.eulerAngles;
					bodyResult = 1;
				}else{
					activeObjectBody = RoadMaster.instance.getFull();
					activeObjectBody.transform.position = midPoint.position;
					activeObjectBody.transform.rotation = transform.rotation;
					bodyResult = 0;
				}
			}
		}
	}

	/// <summary>
	/// Each probe takes the first road hit within 0.05. The reverse link goes onto the neighbour's
	/// end A or B by position match, and into its slot 1 or 2 by which of its two probes lies
	/// nearer this midPoint. A neighbour whose end gets its first side link has its body rebuilt.
	/// On bridge pieces only ramps run the A1 and A2 probes.
	/// </summary>
	public bool retestA(){//returns if there is a connection at A
		if(attachedBridge==null || bodyResult >= 102){//not bridge or ramp
			// When a probe finds nothing, the slot keeps its previous value.
			cols = Physics.OverlapSphere(testA1.position, 0.05f, layer);
			if(cols.Length>0){
				roadA1 = cols[0].gameObject.GetComponent<RoadScript>();
				if(roadA1.transform.position == transform.position){
					if(roadA1.endARes==false){
						roadA1.endARes=true;
						roadA1.updateBody();
					}
					if(Vector3.Distance(roadA1.testA1.position, midPoint.position)<Vector3.Distance(roadA1.testA2.position, midPoint.position)){
						roadA1.roadA1 = this;
					}else{
						roadA1.roadA2 = this;
					}
				}else{
					if(roadA1.endBRes==false){
						roadA1.endBRes=true;
						roadA1.updateBody();
					}
					if(Vector3.Distance(roadA1.testB1.position, midPoint.position)<Vector3.Distance(roadA1.testB2.position, midPoint.position)){
						roadA1.roadB1 = this;
					}else{
						roadA1.roadB2 = this;
					}
				}
			}
			cols = Physics.OverlapSphere(testA2.position, 0.05f, layer);
			if(cols.Length>0){
				roadA2 = cols[0].gameObject.GetComponent<RoadScript>();
				if(roadA2.transform.position == transform.position){
					if(roadA2.endARes==false){
						roadA2.endARes=true;
						roadA2.updateBody();
					}
					if(Vector3.Distance(roadA2.testA1.position, midPoint.position)<Vector3.Distance(roadA2.testA2.position, midPoint.position)){
						roadA2.roadA1 = this;
					}else{
						roadA2.roadA2 = this;
					}
				}else{
					if(roadA2.endBRes==false){
						roadA2.endBRes=true;
						roadA2.updateBody();
					}
					if(Vector3.Distance(roadA2.testB1.position, midPoint.position)<Vector3.Distance(roadA2.testB2.position, midPoint.position)){
						roadA2.roadB1 = this;
					}else{
						roadA2.roadB2 = this;
					}
				}
			}
		}
		cols = Physics.OverlapSphere(testA3.position, 0.05f, layer);
		if(cols.Length>0){
			roadA3 = cols[0].gameObject.GetComponent<RoadScript>();
			if(roadA3.transform.position == transform.position){
				roadA3.roadA3 = this;
			}else{
				roadA3.roadB3 = this;
			}
		}
		// Only the side slots count: a link at A3 alone returns false.
		return roadA1!=null || roadA2 !=null;
	}

	/// <summary>
	/// Mirror of retestA at OtherPoint; on any bridge piece, ramps included, only the B3 probe
	/// runs.
	/// </summary>
	public bool retestB(){
		if(attachedBridge==null){
			cols = Physics.OverlapSphere(testB1.position, 0.05f, layer);
			if(cols.Length>0){
				roadB1 = cols[0].gameObject.GetComponent<RoadScript>();
				if(roadB1.transform.position == OtherPoint.position){
					if(roadB1.endARes==false){
						roadB1.endARes=true;
						roadB1.updateBody();
					}
					if(Vector3.Distance(roadB1.testA1.position, midPoint.position)<Vector3.Distance(roadB1.testA2.position, midPoint.position)){
						roadB1.roadA1 = this;
					}else{
						roadB1.roadA2 = this;
					}
				}else{
					if(roadB1.endBRes==false){
						roadB1.endBRes=true;
						roadB1.updateBody();
					}
					if(Vector3.Distance(roadB1.testB1.position, midPoint.position)<Vector3.Distance(roadB1.testB2.position, midPoint.position)){
						roadB1.roadB1 = this;
					}else{
						roadB1.roadB2 = this;
					}
				}
			}
			cols = Physics.OverlapSphere(testB2.position, 0.05f, layer);
			if(cols.Length>0){
				roadB2 = cols[0].gameObject.GetComponent<RoadScript>();
				if(roadB2.transform.position == OtherPoint.position){
					if(roadB2.endARes==false){
						roadB2.endARes=true;
						roadB2.updateBody();
					}
					if(Vector3.Distance(roadB2.testA1.position, midPoint.position)<Vector3.Distance(roadB2.testA2.position, midPoint.position)){
						roadB2.roadA1 = this;
					}else{
						roadB2.roadA2 = this;
					}
				}else{
					if(roadB2.endBRes==false){
						roadB2.endBRes=true;
						roadB2.updateBody();
					}
					if(Vector3.Distance(roadB2.testB1.position, midPoint.position)<Vector3.Distance(roadB2.testB2.position, midPoint.position)){
						roadB2.roadB1 = this;
					}else{
						roadB2.roadB2 = this;
					}
				}
			}
		}
		cols = Physics.OverlapSphere(testB3.position, 0.05f, layer);
		if(cols.Length>0){
			roadB3 = cols[0].gameObject.GetComponent<RoadScript>();
			if(roadB3.transform.position == OtherPoint.position){
				roadB3.roadA3 = this;
			}else{
				roadB3.roadB3 = this;
			}
		}
		return roadB1!=null || roadB2 !=null;
	}

	/// <summary>
	/// Station and depot pieces are not removed here, and tunnel pieces hand removal to their
	/// tunnel.
	/// </summary>
	public void RemoveRoad(){
		if(station || depot){
			return;
		}
		if(attachedTunel){
			attachedTunel.removeRoads();
			return;
		}
		minimapScript.instance.unpaintRail(transform.eulerAngles.y%180==0? 0 : 2, attachedBridge!=null? midPoint.position : transform.position, false);
		if(attachedBridge!=null && attachedBridge.pylon1==null){
			minimapScript.instance.unpaintRail(transform.eulerAngles.y%180==0? 0 : 2, transform.position, false);
		}
		// At each end the first neighbour to get its junction recounted sets this flag, so later
		// neighbours at the same end only give back their mesh and drop the link. Example: an
		// X-cross with A1, A2 and A3 recounts only roadA1, which ends with 2 and gets a T-cross.
		bool pendingEndFix=false;
		if(roadA1){
			if(roadA1.transform.position == transform.position){
				roadA1.unlogEndA();
			}else{
				roadA1.unlogEndB();
			}
			roadA1.removeConnectionWithRoad(this);
			if(roadA1.transform.position == transform.position){
				if(roadA1.endARes){
					// Counts the neighbour's remaining links at that end once this piece has been
					// dropped from its slots.
					roadA1.endAResult = (roadA1.roadA1?1:0) + (roadA1.roadA2?1:0) + (roadA1.roadA3?1:0);
					roadA1.updateEndA();
				}
			}else{
				if(roadA1.endBRes){
					roadA1.endBResult = (roadA1.roadB1?1:0) + (roadA1.roadB2?1:0) + (roadA1.roadB3?1:0);
					roadA1.updateEndB();
				}
			}
			pendingEndFix=true;
		}
		if(roadA2){
			if(roadA2.transform.position == transform.position){
				roadA2.unlogEndA();
			}else{
				roadA2.unlogEndB();
			}
			roadA2.removeConnectionWithRoad(this);
			if(!pendingEndFix){
				if(roadA2.transform.position == transform.position){
					if(roadA2.endARes){
						roadA2.endAResult = (roadA2.roadA1?1:0) + (roadA2.roadA2?1:0) + (roadA2.roadA3?1:0);
						roadA2.updateEndA();
					}
					pendingEndFix=true;
				}else{
					if(roadA2.endBRes){
						roadA2.endBResult = (roadA2.roadB1?1:0) + (roadA2.roadB2?1:0) + (roadA2.roadB3?1:0);
						roadA2.updateEndB();
					}
					pendingEndFix=true;
				}
			}
		}
		if(roadA3){
			if(roadA3.transform.position == transform.position){
				roadA3.unlogEndA();
			}else{
				roadA3.unlogEndB();
			}
			roadA3.removeConnectionWithRoad(this);
			if(!pendingEndFix){
				if(roadA3.transform.position == transform.position){
					if(roadA3.endARes){
						roadA3.endAResult = (roadA3.roadA1?1:0) + (roadA3.roadA2?1:0) + (roadA3.roadA3?1:0);
						roadA3.updateEndA();
					}
				}else{
					if(roadA3.endBRes){
						roadA3.endBResult = (roadA3.roadB1?1:0) + (roadA3.roadB2?1:0) + (roadA3.roadB3?1:0);
						roadA3.updateEndB();
					}
				}
			}
		}
		//start at endB
		pendingEndFix = false;
		if(roadB1){
			if(roadB1.transform.position == OtherPoint.position){
				roadB1.unlogEndA();
			}else{
				roadB1.unlogEndB();
			}
			roadB1.removeConnectionWithRoad(this);
			pendingEndFix=true;
			if(roadB1.transform.position == OtherPoint.position){
				if(roadB1.endARes){
					roadB1.endAResult = (roadB1.roadA1?1:0) + (roadB1.roadA2?1:0) + (roadB1.roadA3?1:0);
					roadB1.updateEndA();
				}
			}else{
				if(roadB1.endBRes){
					roadB1.endBResult = (roadB1.roadB1?1:0) + (roadB1.roadB2?1:0) + (roadB1.roadB3?1:0);
					roadB1.updateEndB();
				}
			}
		}
		if(roadB2){
			if(roadB2.transform.position == OtherPoint.position){
				roadB2.unlogEndA();
			}else{
				roadB2.unlogEndB();
			}
			roadB2.removeConnectionWithRoad(this);
			if(!pendingEndFix){
				if(roadB2.transform.position == OtherPoint.position){
					if(roadB2.endARes){
						roadB2.endAResult = (roadB2.roadA1?1:0) + (roadB2.roadA2?1:0) + (roadB2.roadA3?1:0);
						roadB2.updateEndA();
					}
					pendingEndFix=true;
				}else{
					if(roadB2.endBRes){
						roadB2.endBResult = (roadB2.roadB1?1:0) + (roadB2.roadB2?1:0) + (roadB2.roadB3?1:0);
						roadB2.updateEndB();
					}
					pendingEndFix=true;
				}
			}
		}
		if(roadB3){
			if(roadB3.transform.position == OtherPoint.position){
				roadB3.unlogEndA();
			}else{
				roadB3.unlogEndB();
			}
			roadB3.removeConnectionWithRoad(this);
			if(!pendingEndFix){
				if(roadB3.transform.position == OtherPoint.position){
					if(roadB3.endARes){
						roadB3.endAResult = (roadB3.roadA1?1:0) + (roadB3.roadA2?1:0) + (roadB3.roadA3?1:0);
						roadB3.updateEndA();
					}
				}else{
					if(roadB3.endBRes){
						roadB3.endBResult = (roadB3.roadB1?1:0) + (roadB3.roadB2?1:0) + (roadB3.roadB3?1:0);
						roadB3.updateEndB();
					}
				}
			}
		}
		//now eliminate the body
		if(activeObjectBody){
			switch (bodyResult)
			{ 
			case 0:
				RoadMaster.instance.storeFullBody(activeObjectBody);
				break;
			case 1:
				RoadMaster.instance.storeShort(activeObjectBody);
				break;
			case 2:
				RoadMaster.instance.storeDoubleShort(activeObjectBody);
				break;
			}
		}
		unlogEndA();
		unlogEndB();
		// Navigation drops this piece before the object is destroyed.
		vehicleNavigation.cleanRoad(this);
		// Removing any bridge piece destroys its whole root, turns back on the facing pylons of
		// neighbouring bridges, gives 15 back and logs it as a purchase of -15.
		if(attachedBridge!=null){//delete the entire bridge
			if(roadA3!=null && roadA3.attachedBridge && roadA3.attachedBridge.pylon2!=null){
				roadA3.attachedBridge.pylon2.SetActive(true);
			}
			if(roadB3!=null && roadB3.attachedBridge && roadB3.attachedBridge.pylon1!=null){
				roadB3.attachedBridge.pylon1.SetActive(true);
			}
			GUI_Tycoon.instance.earnMoney(15);
			DataStorage.instance.addPayment(DataStorage.kindOfPayment.purchase, -15, DataStorage.kindOfSource.other,0);
			DestroyImmediate(transform.root.gameObject);
		}else{
			DestroyImmediate(gameObject);
		}
	}
}
