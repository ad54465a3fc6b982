using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Wagon that follows its locomotive; it reuses the locomotive's or front wagon's path data when on
/// the same rail, otherwise derives it from the rail ends.
/// </summary>
public class VagoonScript : MonoBehaviour {
	public GameManager.Resource type; // typ resource, ktery je na vagonku
	public TrainScript locomotive; // odkaz na locomotivu vlaku kde je vagon
	public Transform referenceMaterialPoint; // odkaz, kam se zavesi dystajici model material
	private GameObject instantiatedMaterial; // material, ktery je na vagonku

	public railScript_Tycoon onThisRailCache; // on this rail z locomotivy
	public Vector3 CorrectPosition; // correct position vagonu
	public Vector3 Differential; // diferencial vagonu
	public TrainScript.type typ; // typ vagonu
	public Vector3 OriginalRotation; // rotace vagonu
	public Vector3 TargetPosition; // cilova pozice vagonu

	public bool defaultVagoon; // zdali je vagon default spawnuty vozem a tudiz muze automaticky zajet na fajfku
	public VagoonScript vagoonInFront; // vagon, ktery je pred timto vagonem
		
	public float timeBehindLocomotive; // jak jsem za predchozim frame pozadu

	public void Initiate(){ // po instantiaci nastavi vagonu parenta na null a pokud pred nim neni vagon, nastavi cilovou pozici na pozici lokomotivy
		transform.parent = null;
		// Only the first wagon targets the locomotive directly.
		if (vagoonInFront == null)
			TargetPosition = locomotive.CorrectPosition;
	}

	// pridani a sundani resource z vagonku
	public void AddMaterial(GameManager.Resource resource){
		instantiatedMaterial = RailMaster.instance.loadVagoon (referenceMaterialPoint, resource);
		type = resource;
	}

	public void StoreMaterial(GameManager.Resource resource){
		RailMaster.instance.storeVagoon (instantiatedMaterial, resource);
		instantiatedMaterial = null;
		type = GameManager.Resource.empty;
	}

	// interakce s GUI vagonu kliknutim na vagonek
	void OnMouseEnter () {
		GUI_Tycoon.instance.activateTrainCanvas (locomotive);
	}
	
	void OnMouseExit () {
		if (!GUI_Tycoon.instance.trainCanvas.hardActive) // pokud je aktivni hard reference, canvas se nedeaktivuje
			GUI_Tycoon.instance.trainCanvas.deactivate ();
		GUI_Tycoon.instance.tooltipGO.SetActive (false);
	}
	void OnMouseOver () {
		if (Input.GetMouseButtonDown (0))
			if (GUI_Tycoon.instance.trainCanvas.activated) {
				GUI_Tycoon.instance.trainCanvas.hardActive = true;
		}
	}

	// inicializuje data vagonu pri nacitani ze save podle lokomotivy a ulozeneho rotNumber
	public void loadStationFromSave(int rotNumber){
		if (onThisRailCache == null)
			onThisRailCache = locomotive.onThisRail;
		if (onThisRailCache.stationRail){ // pokud se jedna o stanicni rail, pak je potreba vagony zkopirovat ze zaznamu souvisejici locomotivy, protote jsou na rozdilnem miste spawnuite
			switch (locomotive.stationRailNumber){ // nastaveni typu vagonu podle popisu stationRailu
			case 0: typ = TrainScript.type.straight; break;
			case 1: typ = TrainScript.type.vyhybadlo; break;
			case 2: typ = TrainScript.type.nastupiste3;break;
			case 3: typ = TrainScript.type.nastupiste4;break;
			// -1 is handled like 0; any other number keeps the previous typ.
			case -1: typ = TrainScript.type.straight;break;
			}

			if (locomotive.onThisRail == onThisRailCache){ // pokud lokomotiva je na stejnem railu, pak source je pouzitelny pro tento typ vagonu
				CorrectPosition = locomotive.CorrectPosition;
				Differential = locomotive.Differential;
				TargetPosition = locomotive.TargetPosition;
				OriginalRotation = locomotive.OriginalRotation;

			} else  { // vypocet target a correct pozice v zavislosti na strane, na ktere se vagon nachazi
				TargetPosition = locomotive.CorrectPosition;
				// Manhattan distance on x and z; the start is the rail end farther from the
				// locomotive.
				if (Mathf.Abs(onThisRailCache.transform.position.x - TargetPosition.x) + Mathf.Abs(onThisRailCache.transform.position.z - TargetPosition.z) > Mathf.Abs(onThisRailCache.otherSide.position.x - TargetPosition.x) + Mathf.Abs(onThisRailCache.otherSide.position.z - TargetPosition.z))
					CorrectPosition = onThisRailCache.transform.position;
				else
					CorrectPosition = onThisRailCache.otherSide.position;
			}
		} else { // pokud se nejedna o stanicni rail, pak se source da pouzit, pokud se samozrejme vagon nachazi na stejnem railu
			if (onThisRailCache == locomotive.onThisRail){
				CorrectPosition = locomotive.CorrectPosition;
				Differential = locomotive.Differential;
				TargetPosition = locomotive.TargetPosition;
				OriginalRotation = locomotive.OriginalRotation;
				typ = locomotive.typ;
			} else {
				if (typ == TrainScript.type.CurveLeft || typ == TrainScript.type.CurveRight){ // docasne ukladani smiru mimo koleje
					// The sign of rotNumber carries curve direction.
					Differential.x = rotNumber < 0? -1 : 1; // zatim si spolu s ID ulozim jenom smer - jako rotNumber
					if (Differential.x < 0)
						typ = TrainScript.type.CurveLeft;
					else
						typ = TrainScript.type.CurveRight;
				}
				// rotNumber stores rotation shifted by one and packed as x*1000+y; e.g. -90091
				// gives x 90, y 90.
				if (rotNumber < 0)
					rotNumber = -rotNumber;
				rotNumber--;
				OriginalRotation = new Vector3((int)rotNumber/1000, (int)rotNumber%1000, 0);
			}
		}
	}

	// posune vagon; pri najeti na novy rail se prepocitaji pozice, rotace a typ pohybu
	public void moveImpulse(float evaluationTime, railScript_Tycoon onThisRail, railScript_Tycoon dirRail){
		// Path data is only recomputed when the wagon enters a different rail.
		if (onThisRailCache != onThisRail){
			if (onThisRailCache != null){
				if (onThisRail == locomotive.onThisRail){ // vagon je na stejnem railu jako lokomotiva, prevezme jeji data
					CorrectPosition = locomotive.CorrectPosition;
					Differential = locomotive.Differential;
					TargetPosition = locomotive.TargetPosition;
					OriginalRotation = locomotive.OriginalRotation;
					typ = locomotive.typ;
					onThisRailCache = onThisRail;
					moveVagoon (evaluationTime);
					return;
				}
				// Copying from the front wagon assumes it already took this rail.
				if (vagoonInFront){ // jinak prevezme data vagonu pred nim
					CorrectPosition = vagoonInFront.CorrectPosition;
					Differential = vagoonInFront.Differential;
					TargetPosition = vagoonInFront.TargetPosition;
					OriginalRotation = vagoonInFront.OriginalRotation;
					typ = vagoonInFront.typ;
					onThisRailCache = onThisRail;
					moveVagoon (evaluationTime);
					return;
				}
			}
			onThisRailCache = onThisRail;

			bool fromStart; // zda vagon jede od pocatku railu k jeho druhe strane
			// With a direction rail the wagon starts from the end farther from it; without one,
			// from the end within 0.5 of its target.
			if (dirRail)
				fromStart = Mathf.Abs(onThisRail.transform.position.x - dirRail.transform.position.x) + Mathf.Abs(onThisRail.transform.position.z - dirRail.transform.position.z) > Mathf.Abs(onThisRail.otherSide.position.x - dirRail.transform.position.x) + Mathf.Abs(onThisRail.otherSide.position.z - dirRail.transform.position.z);
			else
				fromStart = Mathf.Abs(onThisRail.transform.position.x - TargetPosition.x) + Mathf.Abs(onThisRail.transform.position.z - TargetPosition.z) < 0.5f;

			if (fromStart){
				CorrectPosition = onThisRail.transform.position;
				Differential = onThisRail.otherSide.position - CorrectPosition;
				TargetPosition = onThisRail.otherSide.position;
			} else {
				CorrectPosition = onThisRail.otherSide.position;
				Differential = onThisRail.transform.position - CorrectPosition;
				TargetPosition = onThisRail.transform.position;
			}
			OriginalRotation = Vector3.zero;

			if (!onThisRail.isDiagonal){
				if (onThisRail.type == railScript_Tycoon.animationType.narrowCurve){ // uzka zatacka - v x se uklada cilova rotace
					// Yaw within 10 degrees of a right angle picks one turn sense from
					// dirRail.rotation, otherwise the opposite; dirRail must not be null here.
					float v = transform.eulerAngles.y % 90;
					OriginalRotation = new Vector3(0, Mathf.Round(transform.localEulerAngles.y / 45) * 45, 0);
					float y;
					if (v <= 10 || v >= 80)
						y = dirRail.rotation == 1 ? OriginalRotation.y + 45 : OriginalRotation.y - 45;
					else
						y = dirRail.rotation == 0 ? OriginalRotation.y + 45 : OriginalRotation.y - 45;
					// Target is wrapped into [0, 360), e.g. 405 becomes 45.
					if (y >= 360)
						y -= 360;
					else if (y < 0)
						y += 360;
					OriginalRotation.x = y;
					typ = TrainScript.type.CurveExtraSmall;
				} else {
					if (onThisRail.stationRail){ // typ vagonu podle popisu stationRailu
						switch (locomotive.stationRailNumber){
						case 0: typ = TrainScript.type.straight; break;
						case 1: typ = TrainScript.type.vyhybadlo; break;
						case 2: typ = TrainScript.type.nastupiste3; break;
						case 3: typ = TrainScript.type.nastupiste4; break;
						case -1: typ = TrainScript.type.straight; break;
						}
					} else {
						switch (onThisRail.type){
						case railScript_Tycoon.animationType.ramp: typ = TrainScript.type.ramp; break;
						case railScript_Tycoon.animationType.bridgeSteel: typ = TrainScript.type.straightInAir; break;
						case railScript_Tycoon.animationType.bridgeStone: typ = TrainScript.type.straightInAir; break;
						default: typ = TrainScript.type.straight; break;
						}
					}
					// rotace podle smeru jizdy
					if (Differential.x > 0.5f)
						OriginalRotation = new Vector3(0, 90, 0);
					else if (Differential.x < -0.5f)
						OriginalRotation = new Vector3(0, -90, 0);
					else if (Differential.z < -0.5f)
						OriginalRotation = new Vector3(0, 180, 0);
					// Differential of about zero on x and positive z keeps rotation 0.
					transform.localEulerAngles = OriginalRotation;
				}
			} else {
				calcDiag (dirRail);
			}
		}
		moveVagoon (evaluationTime);
	}

	// vypocet rotace a typu pohybu na zatackach, diagonalach a sikankach
	void calcDiag(railScript_Tycoon dirRail){
		switch (onThisRailCache.type){
		case railScript_Tycoon.animationType.Curve:
			// Converted to local space so the sign of x tells a left from a right curve.
			Differential = transform.InverseTransformVector(Differential);
			OriginalRotation = new Vector3(0, Mathf.Round(transform.localEulerAngles.y / 90) * 90, 0);
			if (OriginalRotation.y < 0)
				OriginalRotation.y += 360;
			else if (OriginalRotation.y >= 360)
				OriginalRotation.y -= 360;
			if (Differential.x < 0)
				typ = TrainScript.type.CurveLeft;
			else
				typ = TrainScript.type.CurveRight;
			break;
		case railScript_Tycoon.animationType.Diagonal:
			typ = TrainScript.type.straight;
			if (Differential.x < 0){
				if (Differential.z < 0)
					OriginalRotation = new Vector3(0, 225, 0);
				else
					OriginalRotation = new Vector3(0, 315, 0);
			} else if (Differential.z < 0){
				OriginalRotation = new Vector3(0, 135, 0);
			} else {
				OriginalRotation = new Vector3(0, 45, 0);
			}
			transform.localEulerAngles = OriginalRotation;
			break;
		case railScript_Tycoon.animationType.SmallCurve:
			float target;
			float v = transform.eulerAngles.y % 90;
			OriginalRotation = new Vector3(0, Mathf.Round(transform.localEulerAngles.y / 45) * 45, 0);
			if (OriginalRotation.y < 0)
				OriginalRotation.y += 360;
			else if (OriginalRotation.y >= 360)
				OriginalRotation.y -= 360;
			if (v <= 10 || v >= 80)
				target = dirRail.rotation == 1 ? OriginalRotation.y + 45 : OriginalRotation.y - 45;
			else
				target = dirRail.rotation == 0 ? OriginalRotation.y + 45 : OriginalRotation.y - 45;
			if (target >= 360)
				target -= 360;
			else if (target < 0)
				target += 360;
			OriginalRotation.x = target;
			typ = TrainScript.type.CurveSmall;
			break;
		case railScript_Tycoon.animationType.Sikanka:
			Differential = transform.InverseTransformVector(Differential);
			OriginalRotation = new Vector3(0, Mathf.Round(transform.localEulerAngles.y / 90) * 90, 0);
			if (OriginalRotation.y < 0)
				OriginalRotation.y += 360;
			else if (OriginalRotation.y >= 360)
				OriginalRotation.y -= 360;
			if (Differential.x < 0)
				typ = TrainScript.type.SikankaLeft;
			else
				typ = TrainScript.type.SikankaRight;
			break;
		}
	}

	// posun vagonu podle typu pohybu
	void moveVagoon(float evaluationTime){
		switch (typ){
		// A typ with no case leaves the wagon unmoved this impulse.
		case TrainScript.type.straight:
			TrainScript.moveTrainForward(transform, CorrectPosition, TargetPosition, evaluationTime);
			break;
		case TrainScript.type.CurveLeft:
			TrainScript.moveTrainLeft(transform, OriginalRotation, evaluationTime, CorrectPosition);
			break;
		case TrainScript.type.CurveRight:
			TrainScript.moveTrainRight(transform, OriginalRotation, evaluationTime, CorrectPosition);
			break;
		case TrainScript.type.SikankaRight:
			TrainScript.moveTrainRightSikanka(transform, OriginalRotation, evaluationTime, CorrectPosition);
			break;
		case TrainScript.type.SikankaLeft:
			TrainScript.moveTrainLeftSikanka(transform, OriginalRotation, evaluationTime, CorrectPosition);
			break;
		case TrainScript.type.CurveSmall:
			TrainScript.moveTrainSmall(transform, OriginalRotation.y, OriginalRotation.x, evaluationTime, CorrectPosition);
			break;
		case TrainScript.type.CurveExtraSmall:
			TrainScript.moveTrainExtraSmall(transform, OriginalRotation.y, OriginalRotation.x, evaluationTime, CorrectPosition);
			break;
		case TrainScript.type.vyhybadlo:
			TrainScript.moveVyhybadlo(transform, OriginalRotation.y, evaluationTime, CorrectPosition, onThisRailCache.transform.root.eulerAngles.y);
			break;
		case TrainScript.type.nastupiste3:
			TrainScript.moveNastupiste3(transform, OriginalRotation.y, evaluationTime, CorrectPosition, onThisRailCache.transform.root.eulerAngles.y);
			break;
		case TrainScript.type.nastupiste4:
			TrainScript.moveNastupiste4(transform, OriginalRotation.y, evaluationTime, CorrectPosition, onThisRailCache.transform.root.eulerAngles.y);
			break;
		case TrainScript.type.straightInAir:
			TrainScript.moveUp(transform, CorrectPosition, TargetPosition, evaluationTime);
			break;
		case TrainScript.type.ramp:
			TrainScript.moveRamp(transform, evaluationTime, CorrectPosition, Differential);
			break;
		}
	}
}
