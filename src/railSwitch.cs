/*
 * Drives the signalling of one rail junction. It places and colours the clickable way detectors
 * and the semaphores at both ends of the junction, and it keeps the shared static lists of
 * switches, detectors and semaphores free of duplicates. A way is matched to a slot when the
 * slot's reference point lies within a small XZ tolerance of either end of the main rail or one of
 * its two branch rails; the junction's per-way enabled and chain flags then set how the slot
 * looks. activateAllSwitches runs ActivateIt on every registered switch and merges detectors that
 * share a rail and position. createSemafors sets up the semaphores, moves them into place for the
 * rail shape, links them to path segments and schedules an end-of-frame pass that drops
 * overlapping ones. changeFirstPart and changeSecondPart step one way through enabled, chained and
 * blocked, updating the junction, the semaphores and every train's fixed segments.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class railSwitch : MonoBehaviour {
	/// <summary>
	/// Static list of every switch; activateAllSwitches and deactivateAllSwitches walk it and drop
	/// any entry whose junction is gone.
	/// </summary>
	public static List<railSwitch> allSwitches = new List<railSwitch>();
	/// <summary>
	/// The junction this switch serves. Every decision here reads its thisRail ends, its
	/// FE_/SE_vyhybka branches, its enabledDirection_* and chain_* flags and its connections list.
	/// </summary>
	public RailJunction junction;
	/// <summary>
	/// Detectors with the A prefix belong to the first end and those with B to the second. Slots 1,
	/// 2 and 3 are the candidate ways, each matched to a rail through its referencePoint. The
	/// _Single detectors are optional and are checked before use; they stand in when a non-station
	/// side has no branch slot or just one matched.
	/// </summary>
	public junctionWayDetector detectorA3;
	public junctionWayDetector detectorB3;
	public junctionWayDetector detectorA1;
	public junctionWayDetector detectorA2;
	public junctionWayDetector detectorB1;
	public junctionWayDetector detectorB2;
	public junctionWayDetector detectorA_Single;
	public junctionWayDetector detectorB_Single;

	/// <summary>
	/// Alternate detector poses that CheckPositionsControlsRight uses for slots 1 and 2 when the
	/// way's rail type is Sikanka; the A3 and B3 detectors borrow them for small curves.
	/// </summary>
	public Transform altA1Sikana;
	public Transform altA2Sikana;
	public Transform altB1Sikana;
	public Transform altB2Sikana;

	/// <summary>
	/// Default detector poses for the slots when the rail is not Sikanka; A1SipkaCache and
	/// B1SipkaCache also serve as the centre pose for the A3 and B3 detectors.
	/// </summary>
	public Transform A1SipkaCache;
	public Transform A2SipkaCache;
	public Transform B1SipkaCache;
	public Transform B2SipkaCache;

	/// <summary>
	/// Semaphores paired with the detectors above and activated by the same point tests. The single
	/// pair is crossed: semaforB_Single is driven by the first-end logic and points at FirstEnd,
	/// while semaforA_Single is driven by the second-end logic and points at SecondEnd.
	/// </summary>
	public SemaforController semaforA3;
	public SemaforController semaforB3;
	public SemaforController semaforA1;
	public SemaforController semaforA2;
	public SemaforController semaforB1;
	public SemaforController semaforB2;
	public SemaforController semaforA_Single;
	public SemaforController semaforB_Single;

	/// <summary>
	/// Alternate semaphore poses for Sikanka rails, the semaphore counterparts of the detector
	/// poses above.
	/// </summary>
	public Transform altSemA1Sikana;
	public Transform altSemA2Sikana;
	public Transform altSemB1Sikana;
	public Transform altSemB2Sikana;

	/// <summary>
	/// Left, right and centre poses for the A3 and B3 semaphores, chosen by the rail's
	/// diagonalType; a null C pose turns off repositioning of that slot.
	/// </summary>
	public Transform altSemA3L;
	public Transform altSemA3R;
	public Transform altSemA3C;
	public Transform altSemB3L;
	public Transform altSemB3R;
	public Transform altSemB3C;


	/// <summary>
	/// Default semaphore poses for slots 1 and 2; a null cache turns off repositioning of that slot
	/// entirely.
	/// </summary>
	public Transform A1Cache;
	public Transform A2Cache;
	public Transform B1Cache;
	public Transform B2Cache;
	/// <summary>
	/// Object shown again by activateAllSwitches and hidden by deactivateIt.
	/// </summary>
	public GameObject shutDownObject;

	/// <summary>
	/// Tolerance in world units for verifyPoint's XZ test. The end-of-frame semaphore cleanup uses
	/// ten times this value, 0.25, as a squared-distance limit, which is a radius of 0.5 units.
	/// </summary>
	const float precision = 0.025f;
	/// <summary>
	/// Static, so it is shared by all switches: set true by activateAllSwitches and false by
	/// deactivateAllSwitches.
	/// </summary>
	public static bool switchActivated = false;
	/// <summary>
	/// Scratch reference to the neighbouring junction that the SingleDeactivator checks inspect;
	/// each call overwrites it.
	/// </summary>
	private RailJunction testJunction;

	/// <summary>
	/// Value of railScript_Tycoon.lastCreationSeed at the last segment update. Starting at
	/// int.MaxValue lets the first upsateAllSemaforsSegments call proceed, unless the seed itself
	/// is int.MaxValue.
	/// </summary>
	private int lastSeed = int.MaxValue;


	/// <summary>
	/// Snaps every registered red semaphore straight into the StayClosed animation state. A
	/// CrossFade length of 0 switches without blending, and semaphores in any other state are left
	/// alone.
	/// </summary>
	public static void updateSemaforAnimation(){
		for (int i = 0; i < SemaforController.allActiveSemafors.Count; i++) {
			if(SemaforController.allActiveSemafors[i].semaforState == SemaforController.semaforStatus.red){
				SemaforController.allActiveSemafors[i].anim.CrossFade ("StayClosed",0);
			}
		}
	}

	/// <summary>
	/// Returns true when none of the semaphores facing the other way is green. The rail picks the
	/// side: the A slot semaphores and semaforB_Single all point at first-end rails, so a match on
	/// them checks the B slots plus semaforA_Single, and any other rail checks the A slots plus
	/// semaforB_Single. Example: rail equals semaforA1.referenceRail while semaforB2 is green, so
	/// the result is false. All eight semaphore fields must be assigned.
	/// </summary>
	public bool getOtherSemaforStatuses(railScript_Tycoon rail){
		if (rail == semaforA3.referenceRail || rail == semaforA2.referenceRail || rail == semaforA1.referenceRail || rail == semaforB_Single.referenceRail) {
			return 
					semaforB3.semaforState != SemaforController.semaforStatus.green && 
					semaforB2.semaforState != SemaforController.semaforStatus.green && 
					semaforB1.semaforState != SemaforController.semaforStatus.green && 
					semaforA_Single.semaforState != SemaforController.semaforStatus.green;
		} else {
			return 
					semaforA3.semaforState != SemaforController.semaforStatus.green && 
					semaforA2.semaforState != SemaforController.semaforStatus.green && 
					semaforA1.semaforState != SemaforController.semaforStatus.green && 
					semaforB_Single.semaforState != SemaforController.semaforStatus.green;
		}
	}

	/// <summary>
	/// Lays out the detectors for both ends and registers the active ones; activateAllSwitches runs
	/// it after clearing allActiveDetectors. Each side is handled the same way: test slots 1 and 2,
	/// test slot 3 only for a station or when a branch slot matched, then choose between the
	/// multi-way detectors and the single detector.
	/// </summary>
	public void ActivateIt(){
		// Counts how many A slots found a rail at the first end; activateFirstPart returns 1 or 0
		// so the calls can be summed.
		int firstCounter = 0;
		if (junction.thisRail.FirstEnd) {
			firstCounter += activateFirstPart (detectorA1);
			firstCounter += activateFirstPart (detectorA2);
			// When no branch slot matches on a non-station junction, the side is treated as plain
			// track: its direction is forced on, A3 is hidden, and detectorA_Single may be shown
			// in its place.
			if (junction.isStation || firstCounter > 0 || junction.isStation) {
				firstCounter += activateFirstPart (detectorA3);
			}else {
				junction.enabledDirection_FE = true;
				detectorA3.gameObject.SetActive (false);
				if (detectorA_Single) {
					// The single detector needs the opposite end to exist and the neighbour test
					// to pass. That test also sets junction.chain_FE when the neighbouring
					// junction has this rail as the only way on that side.
					if (junction.thisRail.SecondEnd && SingleDeactivatorInConnectedJunctionsFirstPart ()) {
						detectorA_Single.gameObject.SetActive (true);
						detectorA_Single.referenceRail = junction.thisRail.FirstEnd;
						if (junction.enabledDirection_FE) {
							detectorA_Single.status = junctionWayDetector.Status.uknown;
							detectorA_Single.render.sharedMaterial = GameManager.instance.whitematerial;
						} else {
							detectorA_Single.render.sharedMaterial = GameManager.instance.redmaterial;
							detectorA_Single.status = junctionWayDetector.Status.red;
						}
					} else {
						detectorA_Single.gameObject.SetActive (false);
					}
				
				}
			}



			// Exactly one matched way on a non-station junction also hides A1 and A2 and falls
			// back to the single detector, this time only when SecondEnd is not itself a junction;
			// two or more matched ways hide the single detector.
			if (!junction.isStation && firstCounter == 1) {
				detectorA1.gameObject.SetActive (false);
				detectorA2.gameObject.SetActive (false);
				if (detectorA_Single) {
					if (junction.thisRail.SecondEnd && !junction.thisRail.SecondEnd.isJunction && SingleDeactivatorInConnectedJunctionsFirstPart()) {
						detectorA_Single.gameObject.SetActive (true);
						detectorA_Single.referenceRail = junction.thisRail.FirstEnd;
						if (junction.enabledDirection_FE) {
							detectorA_Single.status = junctionWayDetector.Status.uknown;
							detectorA_Single.render.sharedMaterial = GameManager.instance.whitematerial;
						} else {
							detectorA_Single.render.sharedMaterial = GameManager.instance.redmaterial;
							detectorA_Single.status = junctionWayDetector.Status.red;
						}
					} else {
						detectorA_Single.gameObject.SetActive (false);
					}

				}
			} else if (firstCounter > 1) {
				if(detectorA_Single)detectorA_Single.gameObject.SetActive (false);
			} 
		}else {
			detectorA1.gameObject.SetActive (false);
			detectorA2.gameObject.SetActive (false);
			detectorA3.gameObject.SetActive (false);
		}

		// The second end mirrors the first, using the B detectors, SecondEnd, the SE_vyhybka
		// branches and the _SE flags.
		int secondCounter = 0;

		if (junction.thisRail.SecondEnd) {
			secondCounter += activateSecondPart (detectorB1);
			secondCounter += activateSecondPart (detectorB2);
			if (junction.isStation || secondCounter > 0  || junction.isStation) {
				secondCounter += activateSecondPart (detectorB3);
			}else {
				junction.enabledDirection_SE = true;
				detectorB3.gameObject.SetActive (false);
				if (detectorB_Single) {
					if (junction.thisRail.FirstEnd && SingleDeactivatorInConnectedJunctionsSecondPart()) {
						detectorB_Single.gameObject.SetActive (true);
						detectorB_Single.referenceRail = junction.thisRail.SecondEnd;
						if (junction.enabledDirection_SE) {
							detectorB_Single.status = junctionWayDetector.Status.uknown;
							detectorB_Single.render.sharedMaterial = GameManager.instance.whitematerial;
						} else {
							detectorB_Single.render.sharedMaterial = GameManager.instance.redmaterial;
							detectorB_Single.status = junctionWayDetector.Status.red;
						}
					} else {
						detectorB_Single.gameObject.SetActive (false);
					}

				}
			}

			if (!junction.isStation && secondCounter == 1) {
				detectorB1.gameObject.SetActive (false);
				detectorB2.gameObject.SetActive (false);
				if (detectorB_Single) {
					if (junction.thisRail.FirstEnd && !junction.thisRail.FirstEnd.isJunction && SingleDeactivatorInConnectedJunctionsSecondPart()) {
						detectorB_Single.gameObject.SetActive (true);
						detectorB_Single.referenceRail = junction.thisRail.SecondEnd;
						if (junction.enabledDirection_SE) {
							detectorB_Single.status = junctionWayDetector.Status.uknown;
							detectorB_Single.render.sharedMaterial = GameManager.instance.whitematerial;
						} else {
							detectorB_Single.render.sharedMaterial = GameManager.instance.redmaterial;
							detectorB_Single.status = junctionWayDetector.Status.red;
						}
					} else {
						detectorB_Single.gameObject.SetActive (false);
					}

				}
			} else if (secondCounter > 1) {
				if(detectorB_Single)detectorB_Single.gameObject.SetActive (false);
			} 
		}else {
			detectorB1.gameObject.SetActive (false);
			detectorB2.gameObject.SetActive (false);
			detectorB3.gameObject.SetActive (false);
		}


		// Only detectors that stayed active get a path segment looked up and join
		// allActiveDetectors.
		if (detectorA1.gameObject.activeSelf) {
			updateSegments (detectorA1);
		}
		if (detectorA2.gameObject.activeSelf) {
			updateSegments (detectorA2);
		}
		if (detectorA3.gameObject.activeSelf) {
			updateSegments (detectorA3);
		}


		if (detectorB1.gameObject.activeSelf) {
			updateSegments (detectorB1);
		}
		if (detectorB2.gameObject.activeSelf) {
			updateSegments (detectorB2);
		}
		if (detectorB3.gameObject.activeSelf) {
			updateSegments (detectorB3);
		}

		if (detectorA_Single && detectorA_Single.gameObject.activeSelf) {
			updateSegments (detectorA_Single);
		}
		if (detectorB_Single && detectorB_Single.gameObject.activeSelf) {
			updateSegments (detectorB_Single);
		}
	}

	/// <summary>
	/// Links a detector to the first junction connection whose wayToGo is the detector's
	/// referenceRail; if none matches, the old referenceSegment stays. Any detector with a rail is
	/// appended to allActiveDetectors, which activateAllSwitches then sorts out by rail and
	/// position.
	/// </summary>
	public void updateSegments(junctionWayDetector det){
		for (int i = 0; i < junction.connections.Count; i++) {
			if (junction.connections [i].wayToGo == det.referenceRail) {
				det.referenceSegment = junction.connections [i];
				break;
			}
		}
		if (det.referenceRail) {
			junctionWayDetector.allActiveDetectors.Add (det);
		}
	
	}

	/// <summary>
	/// Hides only this switch's shutDownObject; detector and semaphore state are not touched.
	/// </summary>
	public void deactivateIt(){
		shutDownObject.SetActive (false);
	}

	/// <summary>
	/// Decides whether detectorA_Single and semaforB_Single may be shown by looking at the junction
	/// at this rail's SecondEnd. If this rail sits on one side of that junction and is the only
	/// rail there, it sets chain_FE and returns true; if other rails share that side it returns
	/// false. It returns true when there is no junction at SecondEnd or this rail is on neither
	/// side. Example: the neighbour's FirstEnd is this rail and both FE_vyhybka are null, so res is
	/// 1 and the result is true.
	/// </summary>
	private bool SingleDeactivatorInConnectedJunctionsFirstPart(){
		if (junction.thisRail.SecondEnd && junction.thisRail.SecondEnd.isJunction) {
			testJunction = junction.thisRail.SecondEnd.junction;

			if (testJunction.thisRail.FirstEnd == junction.thisRail || testJunction.FE_vyhybka1==junction.thisRail||testJunction.FE_vyhybka2 == junction.thisRail) {
				// Counts the occupied slots on the neighbour's first side; a count of 1 means only
				// this rail is there.
				int res = (testJunction.thisRail.FirstEnd != null?1:0) + (testJunction.FE_vyhybka1 != null?1:0) +(testJunction.FE_vyhybka2 != null?1:0);
				if (res == 1) {
					junction.chain_FE = true;
					return true;
				} else {
					return false;
				}
					
			}
			if (testJunction.thisRail.SecondEnd == junction.thisRail || testJunction.SE_vyhybka1==junction.thisRail||testJunction.SE_vyhybka2 == junction.thisRail) {
				int res = (testJunction.thisRail.SecondEnd != null?1:0) + (testJunction.SE_vyhybka1 != null?1:0) +(testJunction.SE_vyhybka2 != null?1:0);
				if (res == 1) {
					junction.chain_FE = true;
					return true;
				} else {
					return false;
				}
			}
		}
		return true;
	}
	/// <summary>
	/// Same test applied to the junction at FirstEnd, setting chain_SE instead; it gates
	/// detectorB_Single and semaforA_Single.
	/// </summary>
	private bool SingleDeactivatorInConnectedJunctionsSecondPart()
	{
		if (junction.thisRail.FirstEnd && junction.thisRail.FirstEnd.isJunction) {
			testJunction = junction.thisRail.FirstEnd.junction;
			if (testJunction.thisRail.FirstEnd == junction.thisRail || testJunction.FE_vyhybka1==junction.thisRail||testJunction.FE_vyhybka2 == junction.thisRail) {
				int res = (testJunction.thisRail.FirstEnd != null?1:0) + (testJunction.FE_vyhybka1 != null?1:0) +(testJunction.FE_vyhybka2 != null?1:0);
				if (res == 1) {
					junction.chain_SE = true;
					return true;
				} else {
					return false;
				}

			}
			if (testJunction.thisRail.SecondEnd == junction.thisRail || testJunction.SE_vyhybka1==junction.thisRail||testJunction.SE_vyhybka2 == junction.thisRail) {
				int res = (testJunction.thisRail.SecondEnd != null?1:0) + (testJunction.SE_vyhybka1 != null?1:0) +(testJunction.SE_vyhybka2 != null?1:0);
				if (res == 1) {
					junction.chain_SE = true;
					return true;
				} else {
					return false;
				}
			}
		}
		return true;
	}

	/// <summary>
	/// Rebuilds the semaphores of the switches reached through this junction's first end and its
	/// two first-side branches by calling createSemafors(false); the false keeps those calls from
	/// spreading further. junction.thisRail.FirstEnd is read without a null check, so it must
	/// exist. The print writes the branch junction's position to the console.
	/// </summary>
	public void surroundCheck(){
		if (junction.thisRail.FirstEnd.isJunction && junction.thisRail.FirstEnd.junction.attachedSwitch) {
			junction.thisRail.FirstEnd.junction.attachedSwitch.createSemafors (false);
		}
		if (junction.FE_vyhybka1 && junction.FE_vyhybka1.isJunction && junction.FE_vyhybka1.junction.attachedSwitch) {
			print(junction.FE_vyhybka1.junction.transform.position);
			junction.FE_vyhybka1.junction.attachedSwitch.createSemafors (false);
		}
		if (junction.FE_vyhybka2 && junction.FE_vyhybka2.isJunction && junction.FE_vyhybka2.junction.attachedSwitch) {
			junction.FE_vyhybka2.junction.attachedSwitch.createSemafors (false);
		}
	}

	/// <summary>
	/// Sets up the eight semaphores the same way ActivateIt sets up detectors, using each paired
	/// detector's referencePoint to find the rail. It assigns states rather than colours: matched
	/// ways turn green, unneeded ones are hidden, and a plain side whose single semaphore is
	/// refused gets stopOnly. With surroundCheck true, the neighbouring switches on both sides are
	/// rebuilt once with surroundCheck false, which stops the recursion after one level.
	/// </summary>
	public void createSemafors(bool surroundCheck = true){
		int firstCounter = 0;
		if (junction.thisRail.FirstEnd) {
			firstCounter += activateSemaforFirstPart (detectorA1, semaforA1)?1:0;
			firstCounter += activateSemaforFirstPart (detectorA2, semaforA2)?1:0;
			if (junction.isStation || firstCounter > 0 || junction.isStation) {
				firstCounter += activateSemaforFirstPart (detectorA3, semaforA3)?1:0;
			}else {
				semaforA3.gameObject.SetActive (false);
				semaforA3.semaforState = SemaforController.semaforStatus.hidden;
				// For a plain first end the single semaphore is semaforB_Single, pointing at
				// FirstEnd; it uses the same neighbour test as detectorA_Single.
				if (junction.thisRail.SecondEnd && SingleDeactivatorInConnectedJunctionsFirstPart()) {
					semaforB_Single.gameObject.SetActive (true);
					semaforB_Single.referenceRail = junction.thisRail.FirstEnd;
					semaforB_Single.semaforState = SemaforController.semaforStatus.green;
				} else {
					semaforB_Single.gameObject.SetActive (false);
					// A refused single semaphore is hidden when there is no second end at all and
					// is stopOnly otherwise.
					semaforB_Single.semaforState = junction.thisRail.SecondEnd == null ? SemaforController.semaforStatus.hidden : SemaforController.semaforStatus.stopOnly;
				}
			}



			// One matched way on a non-station junction hides A1 and A2 and falls back to the
			// single semaphore, as ActivateIt does for detectors.
			if (!junction.isStation && firstCounter == 1) {
				semaforA2.gameObject.SetActive (false);
				semaforA1.gameObject.SetActive (false);
				semaforA2.semaforState = SemaforController.semaforStatus.hidden;
				semaforA1.semaforState = SemaforController.semaforStatus.hidden;
				if (junction.thisRail.SecondEnd && !junction.thisRail.SecondEnd.isJunction && SingleDeactivatorInConnectedJunctionsFirstPart()) {
					semaforB_Single.gameObject.SetActive (true);
					semaforB_Single.referenceRail = junction.thisRail.FirstEnd;
					semaforB_Single.semaforState = SemaforController.semaforStatus.green;
				} else {
					semaforB_Single.gameObject.SetActive (false);
					semaforB_Single.semaforState = SemaforController.semaforStatus.hidden;
				}

			} else if (firstCounter > 1) {
				semaforB_Single.gameObject.SetActive (false);
				semaforB_Single.semaforState = SemaforController.semaforStatus.hidden;
			} 
			// Rebuilds the first-side neighbours the same way the surroundCheck method does; the
			// second side does its own rebuild below.
			if(surroundCheck){
				if (junction.thisRail.FirstEnd.isJunction && junction.thisRail.FirstEnd.junction.attachedSwitch) {
					junction.thisRail.FirstEnd.junction.attachedSwitch.createSemafors (false);
				}
				if (junction.FE_vyhybka1 && junction.FE_vyhybka1.isJunction && junction.FE_vyhybka1.junction.attachedSwitch) {
					print(junction.FE_vyhybka1.junction.transform.position);
					junction.FE_vyhybka1.junction.attachedSwitch.createSemafors (false);
				}
				if (junction.FE_vyhybka2 && junction.FE_vyhybka2.isJunction && junction.FE_vyhybka2.junction.attachedSwitch) {
					junction.FE_vyhybka2.junction.attachedSwitch.createSemafors (false);
				}
			}




		}else {
			semaforA3.gameObject.SetActive (false);
			semaforA2.gameObject.SetActive (false);
			semaforA1.gameObject.SetActive (false);
			semaforB_Single.gameObject.SetActive (false);
			semaforA2.semaforState = SemaforController.semaforStatus.hidden;
			semaforA1.semaforState = SemaforController.semaforStatus.hidden;
			semaforA3.semaforState = SemaforController.semaforStatus.hidden;
			semaforB_Single.semaforState = SemaforController.semaforStatus.hidden;
		}

		// Second end: the B slots, with semaforA_Single as the single semaphore, mirroring the
		// first end.
		int secondCounter = 0;

		if (junction.thisRail.SecondEnd) {
			secondCounter += activateSemaforSecondPart(detectorB1, semaforB1)?1:0;
			secondCounter += activateSemaforSecondPart(detectorB2, semaforB2)?1:0;
			if (junction.isStation || secondCounter > 0  || junction.isStation) {
				secondCounter += activateSemaforSecondPart (detectorB3, semaforB3)?1:0;
			}else {
				semaforB3.gameObject.SetActive (false);
				semaforB3.semaforState = SemaforController.semaforStatus.hidden;
				if (junction.thisRail.FirstEnd && SingleDeactivatorInConnectedJunctionsSecondPart()) {
					semaforA_Single.gameObject.SetActive (true);
					semaforA_Single.referenceRail = junction.thisRail.SecondEnd;
					semaforA_Single.semaforState = SemaforController.semaforStatus.green;
				} else {
					semaforA_Single.gameObject.SetActive (false);
					semaforA_Single.semaforState = junction.thisRail.FirstEnd == null ? SemaforController.semaforStatus.hidden : SemaforController.semaforStatus.stopOnly;
				}
			}

			if (!junction.isStation && secondCounter == 1) {
				semaforB2.gameObject.SetActive (false);
				semaforB2.semaforState = SemaforController.semaforStatus.hidden;
				semaforB1.gameObject.SetActive (false);
				semaforB1.semaforState = SemaforController.semaforStatus.hidden;
				if (junction.thisRail.FirstEnd && !junction.thisRail.FirstEnd.isJunction && SingleDeactivatorInConnectedJunctionsSecondPart()) {
					semaforA_Single.gameObject.SetActive (true);
					semaforA_Single.referenceRail = junction.thisRail.SecondEnd;
					semaforA_Single.semaforState = SemaforController.semaforStatus.green;
				} else {
					semaforA_Single.gameObject.SetActive (false);
					semaforA_Single.semaforState = SemaforController.semaforStatus.hidden;
				}
			} else if (secondCounter > 1) {
				semaforA_Single.gameObject.SetActive (false);
				semaforA_Single.semaforState = SemaforController.semaforStatus.hidden;
			} 
			if (surroundCheck) {
				if (junction.thisRail.SecondEnd.isJunction && junction.thisRail.SecondEnd.junction.attachedSwitch) {
					junction.thisRail.SecondEnd.junction.attachedSwitch.createSemafors (false);
				}
				if (junction.SE_vyhybka1 && junction.SE_vyhybka1.isJunction && junction.SE_vyhybka1.junction.attachedSwitch) {
					junction.SE_vyhybka1.junction.attachedSwitch.createSemafors (false);
				}
				if (junction.SE_vyhybka2 && junction.SE_vyhybka2.isJunction && junction.SE_vyhybka2.junction.attachedSwitch) {
					junction.SE_vyhybka2.junction.attachedSwitch.createSemafors (false);
				}
			}
		}else {
			semaforB1.gameObject.SetActive (false);
			semaforB2.gameObject.SetActive (false);
			semaforB3.gameObject.SetActive (false);
			semaforA_Single.gameObject.SetActive (false);
			semaforB2.semaforState = SemaforController.semaforStatus.hidden;
			semaforB1.semaforState = SemaforController.semaforStatus.hidden;
			semaforB3.semaforState = SemaforController.semaforStatus.hidden;
			semaforA_Single.semaforState = SemaforController.semaforStatus.hidden;
		}
		// Poses are settled here because the deferred cleanup compares semaphore positions and
		// rotations.
		CheckPositionsControlsRight ();
		upsateAllSemaforsSegments ();
		// waitForCleanup is static, so only the first switch to get here in a frame starts the
		// coroutine. The coroutine sweeps the shared semaphore list, so it also covers switches
		// called later in that frame.
		if (!waitForCleanup) {
			waitForCleanup = true;
			StartCoroutine (waitForSemaphorCleanup());
		}
	}

	/// <summary>
	/// Moves each active semaphore and its detector to the pose that fits the rail shape. Slots 1
	/// and 2 switch between the default and Sikana poses by rail type; A3 and B3 choose a left,
	/// right or centre pose by diagonalType. A pose is written only when the semaphore is not
	/// already there, so repeated calls change nothing.
	/// </summary>
	public void CheckPositionsControlsRight(){
		// In this class the slot semaphores are switched on only by activateSemafor*Part, which
		// sets their referenceRail; its type is read below.
		if (A1Cache!=null && semaforA1.gameObject.activeSelf) {
			switch (semaforA1.referenceRail.type) {
			case railScript_Tycoon.animationType.Sikanka:
				if (semaforA1.transform.position != altSemA1Sikana.transform.position) {
					semaforA1.transform.position = altSemA1Sikana.transform.position;
					semaforA1.transform.rotation = altSemA1Sikana.transform.rotation;
					detectorA1.transform.position = altA1Sikana.transform.position;
					detectorA1.transform.rotation = altA1Sikana.transform.rotation;
				}
				break;
			default:
				if (semaforA1.transform.position != A1Cache.transform.position) {
					semaforA1.transform.position = A1Cache.transform.position;
					semaforA1.transform.rotation = A1Cache.transform.rotation;
					detectorA1.transform.position = A1SipkaCache.transform.position;
					detectorA1.transform.rotation = A1SipkaCache.transform.rotation;
				}
				break;
			}
		}

		if (A2Cache!=null && semaforA2.gameObject.activeSelf) {
			switch (semaforA2.referenceRail.type) {
			case railScript_Tycoon.animationType.Sikanka:
				if (semaforA2.transform.position != altSemA2Sikana.transform.position) {
					semaforA2.transform.position = altSemA2Sikana.transform.position;
					semaforA2.transform.rotation = altSemA2Sikana.transform.rotation;
					detectorA2.transform.position = altA2Sikana.transform.position;
					detectorA2.transform.rotation = altA2Sikana.transform.rotation;
				}
				break;
			default:
				if (semaforA2.transform.position != A2Cache.transform.position) {
					semaforA2.transform.position = A2Cache.transform.position;
					semaforA2.transform.rotation = A2Cache.transform.rotation;
					detectorA2.transform.position = A2SipkaCache.transform.position;
					detectorA2.transform.rotation = A2SipkaCache.transform.rotation;
				}
				break;
			}
		}

		if (B1Cache!=null && semaforB1.gameObject.activeSelf) {
			switch (semaforB1.referenceRail.type) {
			case railScript_Tycoon.animationType.Sikanka:
				if (semaforB1.transform.position != altSemB1Sikana.transform.position) {
					semaforB1.transform.position = altSemB1Sikana.transform.position;
					semaforB1.transform.rotation = altSemB1Sikana.transform.rotation;
					detectorB1.transform.position = altB1Sikana.transform.position;
					detectorB1.transform.rotation = altB1Sikana.transform.rotation;
				}
				break;
			default:
				if (semaforB1.transform.position != B1Cache.transform.position) {
					semaforB1.transform.position = B1Cache.transform.position;
					semaforB1.transform.rotation = B1Cache.transform.rotation;
					detectorB1.transform.position = B1SipkaCache.transform.position;
					detectorB1.transform.rotation = B1SipkaCache.transform.rotation;
				}
				break;
			}
		}


		if (B2Cache!=null && semaforB2.gameObject.activeSelf) {
			switch (semaforB2.referenceRail.type) {
			case railScript_Tycoon.animationType.Sikanka:
				if (semaforB2.transform.position != altSemB2Sikana.transform.position) {
					semaforB2.transform.position = altSemB2Sikana.transform.position;
					semaforB2.transform.rotation = altSemB2Sikana.transform.rotation;
					detectorB2.transform.position = altB2Sikana.transform.position;
					detectorB2.transform.rotation = altB2Sikana.transform.rotation;
				}
				break;
			default:
				if (semaforB2.transform.position != B2Cache.transform.position) {
					semaforB2.transform.position = B2Cache.transform.position;
					semaforB2.transform.rotation = B2Cache.transform.rotation;
					detectorB2.transform.position = B2SipkaCache.transform.position;
					detectorB2.transform.rotation = B2SipkaCache.transform.rotation;
				}
				break;
			}
		}

		// smallCurveI and smallCurveIRot take the L pose with the slot 1 Sikana detector pose,
		// smallCurve and smallCurveRot take the R pose with the slot 2 one, and every other type
		// takes the centre pose with A1SipkaCache.
		if (altSemA3C!=null && semaforA3.gameObject.activeSelf) {
			switch (semaforA3.referenceRail.usedType) {
			case railScript_Tycoon.diagonalType.smallCurveI:
				if (semaforA3.transform.position != altSemA3L.transform.position) {
					semaforA3.transform.position = altSemA3L.transform.position;
					semaforA3.transform.rotation = altSemA3L.transform.rotation;
					detectorA3.transform.position = altA1Sikana.transform.position;
					detectorA3.transform.rotation = altA1Sikana.transform.rotation;
				}
				break;
			case railScript_Tycoon.diagonalType.smallCurveIRot:
				if (semaforA3.transform.position != altSemA3L.transform.position) {
					semaforA3.transform.position = altSemA3L.transform.position;
					semaforA3.transform.rotation = altSemA3L.transform.rotation;
					detectorA3.transform.position = altA1Sikana.transform.position;
					detectorA3.transform.rotation = altA1Sikana.transform.rotation;
				}
				break;
			case railScript_Tycoon.diagonalType.smallCurve:
				if (semaforA3.transform.position != altSemA3R.transform.position) {
					semaforA3.transform.position = altSemA3R.transform.position;
					semaforA3.transform.rotation = altSemA3R.transform.rotation;
					detectorA3.transform.position = altA2Sikana.transform.position;
					detectorA3.transform.rotation = altA2Sikana.transform.rotation;
				}
				break;
			case railScript_Tycoon.diagonalType.smallCurveRot:
				if (semaforA3.transform.position != altSemA3R.transform.position) {
					semaforA3.transform.position = altSemA3R.transform.position;
					semaforA3.transform.rotation = altSemA3R.transform.rotation;
					detectorA3.transform.position = altA2Sikana.transform.position;
					detectorA3.transform.rotation = altA2Sikana.transform.rotation;
				}
				break;
			default:
				if (semaforA3.transform.position != altSemA3C.transform.position) {
					semaforA3.transform.position = altSemA3C.transform.position;
					semaforA3.transform.rotation = altSemA3C.transform.rotation;
					detectorA3.transform.position = A1SipkaCache.transform.position;
					detectorA3.transform.rotation = A1SipkaCache.transform.rotation;
				}
				break;
			}
		}

		// B3 uses the same curve-to-pose mapping as A3, with the B poses; only the order of the
		// cases differs.
		if ( altSemB3C!=null && semaforB3.gameObject.activeSelf) {
			switch (semaforB3.referenceRail.usedType) {
			case railScript_Tycoon.diagonalType.smallCurveIRot:
				if (semaforB3.transform.position != altSemB3L.transform.position) {
					semaforB3.transform.position = altSemB3L.transform.position;
					semaforB3.transform.rotation = altSemB3L.transform.rotation;
					detectorB3.transform.position = altB1Sikana.transform.position;
					detectorB3.transform.rotation = altB1Sikana.transform.rotation;
				}
				break;
			case railScript_Tycoon.diagonalType.smallCurveI:
				if (semaforB3.transform.position != altSemB3L.transform.position) {
					semaforB3.transform.position = altSemB3L.transform.position;
					semaforB3.transform.rotation = altSemB3L.transform.rotation;
					detectorB3.transform.position = altB1Sikana.transform.position;
					detectorB3.transform.rotation = altB1Sikana.transform.rotation;
				}
				break;
			case railScript_Tycoon.diagonalType.smallCurveRot:
				if (semaforB3.transform.position != altSemB3R.transform.position) {
					semaforB3.transform.position = altSemB3R.transform.position;
					semaforB3.transform.rotation = altSemB3R.transform.rotation;
					detectorB3.transform.position = altB2Sikana.transform.position;
					detectorB3.transform.rotation = altB2Sikana.transform.rotation;
				}
				break;
			case railScript_Tycoon.diagonalType.smallCurve:
				if (semaforB3.transform.position != altSemB3R.transform.position) {
					semaforB3.transform.position = altSemB3R.transform.position;
					semaforB3.transform.rotation = altSemB3R.transform.rotation;
					detectorB3.transform.position = altB2Sikana.transform.position;
					detectorB3.transform.rotation = altB2Sikana.transform.rotation;
				}
				break;
			default:
				if (semaforB3.transform.position != altSemB3C.transform.position) {
					semaforB3.transform.position = altSemB3C.transform.position;
					semaforB3.transform.rotation = altSemB3C.transform.rotation;
					detectorB3.transform.position = B1SipkaCache.transform.position;
					detectorB3.transform.rotation = B1SipkaCache.transform.rotation;
				}
				break;
			}
		}
	}

	/// <summary>
	/// Resolves path segments for all eight semaphores and registers them, but only once for each
	/// value of railScript_Tycoon.lastCreationSeed; a second call with the same seed returns at
	/// once.
	/// </summary>
	public void upsateAllSemaforsSegments(){
		if (lastSeed == railScript_Tycoon.lastCreationSeed) {
			return;
		}
		updateSegments (semaforA1);
		updateSegments (semaforA2);
		updateSegments (semaforA3);
		updateSegments (semaforB1);
		updateSegments (semaforB2);
		updateSegments (semaforB3);
		updateSegments (semaforB_Single);
		updateSegments (semaforA_Single);
		lastSeed = railScript_Tycoon.lastCreationSeed;
	}

	/// <summary>
	/// Applies the junction's stored chain flags to the semaphores, with chainSemaforFE or
	/// chainSemaforSE setting each chained way's semaphore to chain. An active single semaphore
	/// whose main end is chained also gets its paired single detector switched to the chain mesh
	/// and flag.
	/// </summary>
	public void updateSaveData(){

		if (junction.chain_FE) {
			chainSemaforFE(junction.thisRail.FirstEnd);
		}
		if (junction.chain_FE_1) {
			chainSemaforFE(junction.FE_vyhybka1);
		}
		if (junction.chain_FE_2) {
			chainSemaforFE(junction.FE_vyhybka2);
		}
		if (junction.chain_SE) {
			chainSemaforSE(junction.thisRail.SecondEnd);
		}
		if (junction.chain_SE_1) {
			chainSemaforSE(junction.SE_vyhybka1);
		}
		if (junction.chain_SE_2) {
			chainSemaforSE(junction.SE_vyhybka2);
		}


		if (semaforB_Single.isActiveAndEnabled && junction.chain_FE) {
			semaforB_Single.setChain ();
			detectorA_Single.GetComponent<MeshFilter> ().sharedMesh = GameManager.instance.chainSignal;
			detectorA_Single.chain = true;
		}
		if (semaforA_Single.isActiveAndEnabled && junction.chain_SE) {
			semaforA_Single.setChain ();
			detectorB_Single.GetComponent<MeshFilter> ().sharedMesh = GameManager.instance.chainSignal;
			detectorB_Single.chain = true;
		}
	}

	/// <summary>
	/// Semaphore overload. A semaphore that already has a segment, or has no rail, is only
	/// registered in allActiveSemafors. Otherwise, if it is active, it takes the first connection
	/// whose wayToGo is its rail and is then registered. The Contains checks keep each semaphore
	/// listed once, and this method never replaces an existing referenceSegment.
	/// </summary>
	public void updateSegments(SemaforController det) {
		if (det.referenceSegment!=null || det.referenceRail==null) {
			if (!SemaforController.allActiveSemafors.Contains (det)) {
				SemaforController.allActiveSemafors.Add (det);
			}	
			return;
		}
		if(det.gameObject.activeSelf){
			for (int i = 0; i < junction.connections.Count; i++) {
				if (junction.connections [i].wayToGo == det.referenceRail) {
					det.referenceSegment = junction.connections [i];
					break;
				}
			}
			if (!SemaforController.allActiveSemafors.Contains (det)) {
				SemaforController.allActiveSemafors.Add (det);
			}	
		}

	}
	/// <summary>
	/// Shared by all switches; true while a cleanup coroutine is waiting for the end of the current
	/// frame.
	/// </summary>
	public static bool waitForCleanup = false;
	/// <summary>
	/// At the end of the frame, removes semaphores that duplicate an earlier entry: same
	/// referenceRail, yaw within 30 degrees either way, and less than 0.5 units apart on XZ. The
	/// later entry is hidden, given the hidden state and removed, so the earliest registered one is
	/// kept. Null entries are dropped. Example: yaws 350 and 10 differ by 340, which is above 330,
	/// so they count as facing the same way.
	/// </summary>
	IEnumerator waitForSemaphorCleanup(){
		yield return new WaitForEndOfFrame ();
		// The flag is cleared before the sweep so the next createSemafors call can schedule a new
		// one.
		waitForCleanup = false;
		// Starts at 1 because each entry is compared only with the entries before it.
		for (int i = 1; i < SemaforController.allActiveSemafors.Count;i++) {
			if (SemaforController.allActiveSemafors [i] != null) {
				railScript_Tycoon rail = SemaforController.allActiveSemafors [i].referenceRail;
				float testRotF = SemaforController.allActiveSemafors [i].transform.eulerAngles.y; 
				if (rail != null) {
					for (int j = 0; j < i; j++) {
						if (SemaforController.allActiveSemafors [j] != null) {
							if (SemaforController.allActiveSemafors [j].referenceRail == rail) {
								float testRotR = Mathf.Abs(testRotF - SemaforController.allActiveSemafors [j].transform.eulerAngles.y); 

								if (testRotR < 30 || testRotR > 330) {	

									if (Vector2.SqrMagnitude(new Vector2(SemaforController.allActiveSemafors [i].transform.position.x-SemaforController.allActiveSemafors [j].transform.position.x,
										SemaforController.allActiveSemafors [i].transform.position.z-SemaforController.allActiveSemafors [j].transform.position.z))<precision*10) {
										print("HERE+"+testRotR+"  "+SemaforController.allActiveSemafors [i].transform.position+"  "+SemaforController.allActiveSemafors [j].transform.position);
										SemaforController.allActiveSemafors [i].semaforState = SemaforController.semaforStatus.hidden;
										SemaforController.allActiveSemafors [i].gameObject.SetActive (false);
										// RemoveAt shifts the rest of the list left, so i steps
										// back to check the element that moved into this index.
										SemaforController.allActiveSemafors.RemoveAt (i);
										i--;
										break;
									}
								}
							}
						}
					}
				}
			} else {
				SemaforController.allActiveSemafors.RemoveAt (i);
				i--;
			}
		}
	}

	/// <summary>
	/// Sets one first-end semaphore to block: A3 if it points at refRail, A2 if detectorA2 points
	/// at it, otherwise A1.
	/// </summary>
	public void unchainSemaforFE(railScript_Tycoon refRail){
		if (semaforA3.referenceRail == refRail) {
			semaforA3.setBlock ();
		} else if (detectorA2.referenceRail == refRail) {
			semaforA2.setBlock ();
		} else {
			semaforA1.setBlock ();
		}
	}
	public void unchainSemaforSE(railScript_Tycoon refRail){
		if (semaforB3.referenceRail == refRail) {
			semaforB3.setBlock ();
		} else if (detectorB2.referenceRail == refRail) {
			semaforB2.setBlock ();
		} else {
			semaforB1.setBlock ();
		}
	}

	/// <summary>
	/// Chain counterpart of unchainSemaforFE, testing the semaphores' own referenceRail; a rail
	/// that matches neither A3 nor A2 falls through to A1.
	/// </summary>
	public void chainSemaforFE(railScript_Tycoon refRail){
		if (semaforA3.referenceRail == refRail) {
			semaforA3.setChain ();
		} else if (semaforA2.referenceRail == refRail) {
			semaforA2.setChain ();
		} else {
			semaforA1.setChain ();
		}
	}
	public void chainSemaforSE(railScript_Tycoon refRail){
		if (semaforB3.referenceRail == refRail) {
			semaforB3.setChain ();
		} else if (semaforB2.referenceRail == refRail) {
			semaforB2.setChain ();
		} else {
			semaforB1.setChain ();
		}
	}

	/// <summary>
	/// Tells every train to remove seg from its fixed segments. Null or destroyed trains are pruned
	/// from GameManager.instance.allTrains along the way, and the i-- after RemoveAt keeps the next
	/// train from being skipped.
	/// </summary>
	public void unlogTrainsToBlock(RailJunction.pathSegment seg){
		for (int i = 0; i < GameManager.instance.allTrains.Count; i++) {
			if (GameManager.instance.allTrains [i] == null) {
				GameManager.instance.allTrains.RemoveAt (i);
				i--;
			} else {
				GameManager.instance.allTrains [i].removeFixTrainSegments (seg);
			}
		}
	}

	/// <summary>
	/// Tells every train to add seg to its fixed segments, with the same pruning of null trains.
	/// </summary>
	public void logTrainsToChain(RailJunction.pathSegment seg){
		for (int i = 0; i < GameManager.instance.allTrains.Count; i++) {
			if (GameManager.instance.allTrains [i] == null) {
				GameManager.instance.allTrains.RemoveAt (i);
				i--;
			} else {
				GameManager.instance.allTrains [i].fillFixTrainSegments (seg);
			}
		}
	}

	/// <summary>
	/// After removedRail is gone, registers every train with the remaining connections whose way
	/// has no chain flag set. The first side is walked only when chain_FE is false and the second
	/// only when chain_SE is false, so a chained main end also skips that side's branches.
	/// </summary>
	public void connectTrainsToChainAfterDestroy(railScript_Tycoon removedRail){
		if (!junction.chain_FE){
			for (int i = 0; i < junction.connections.Count; i++) {
				railScript_Tycoon s = junction.connections [i].wayToGo;
				if (s != removedRail) {
					if (s == junction.thisRail.FirstEnd && !junction.chain_FE) {
						logTrainsToChain(junction.connections [i]);
					}
					if (s == junction.FE_vyhybka1 && !junction.chain_FE_1) {
						logTrainsToChain(junction.connections [i]);
					}
					if (s == junction.FE_vyhybka2 && !junction.chain_FE_2) {
						logTrainsToChain(junction.connections [i]);
					}
				}
			}
		}
		if (!junction.chain_SE){
			 
			for (int i = 0; i < junction.connections.Count; i++) {
				railScript_Tycoon s = junction.connections [i].wayToGo;

				if (s != removedRail) {
					if (s == junction.thisRail.SecondEnd && !junction.chain_SE) {
						logTrainsToChain(junction.connections [i]);
					}
					if (s == junction.SE_vyhybka1 && !junction.chain_SE_1) {
						logTrainsToChain(junction.connections [i]);
					}
					if (s == junction.SE_vyhybka2 && !junction.chain_SE_2) {
						logTrainsToChain(junction.connections [i]);
					}
				}
			}
		}
	}


	/// <summary>
	/// Each call moves the first-end way served by the detector to its next state. An enabled,
	/// unchained way becomes chained. A chained way becomes blocked: direction off, red, block
	/// mesh, trains unlogged. A blocked way becomes enabled, with its segment refreshed and its
	/// colour recomputed. The way is found by comparing the rail with FirstEnd, then FE_vyhybka1,
	/// then FE_vyhybka2; a rail that matches none changes no flags. Example: a red detector on
	/// FE_vyhybka1 becomes enabled, then chained on the next call, then red again.
	/// </summary>
	public void changeFirstPart(junctionWayDetector detector){
		if (detector.referenceRail == junction.thisRail.FirstEnd) {
			if (junction.chain_FE) {
				junction.enabledDirection_FE = false;
				detector.render.sharedMaterial = GameManager.instance.redmaterial;
				junction.blockWay (detector.referenceRail);
				detector.status = junctionWayDetector.Status.red;
				junction.chain_FE = false;
				unchainSemaforFE (detector.referenceRail);
				detector.GetComponent<MeshFilter> ().sharedMesh = GameManager.instance.blockSignal;
				detector.chain = false;
				unlogTrainsToBlock (detector.referenceSegment);
			} else {
				// An enabled, unchained way becomes chained: the semaphore is set to chain, the
				// detector gets the chain mesh, and every train is given the segment.
				if (junction.enabledDirection_FE) {
					junction.chain_FE = true;
					chainSemaforFE (detector.referenceRail);
					detector.GetComponent<MeshFilter> ().sharedMesh = GameManager.instance.chainSignal;
					detector.chain = true;
					logTrainsToChain (detector.referenceSegment);
				} else {
					junction.enabledDirection_FE = true;
					junction.unblockWay (detector.referenceRail);
					// The detector is relinked to its connection before checkMaterial, which needs
					// referenceSegment to choose between white and yellow.
					updateSegments (detector);
					checkMaterial (detector);
				}
			}
		} else if (junction.FE_vyhybka1 && detector.referenceRail == junction.FE_vyhybka1) {
			if (junction.chain_FE_1) {
				junction.enabledDirection_FE_1 = false;
				detector.render.sharedMaterial = GameManager.instance.redmaterial;
				junction.blockWay (detector.referenceRail);
				detector.status = junctionWayDetector.Status.red;
				junction.chain_FE_1 = false;
				unchainSemaforFE (detector.referenceRail);
				detector.GetComponent<MeshFilter> ().sharedMesh = GameManager.instance.blockSignal;
				detector.chain = false;
				unlogTrainsToBlock (detector.referenceSegment);
			} else {
				if (junction.enabledDirection_FE_1) {
					junction.chain_FE_1 = true;
					chainSemaforFE (detector.referenceRail);
					detector.GetComponent<MeshFilter> ().sharedMesh = GameManager.instance.chainSignal;
					detector.chain = true;
					logTrainsToChain (detector.referenceSegment);
				} else {
					junction.enabledDirection_FE_1 = true;
					junction.unblockWay (detector.referenceRail);
					updateSegments (detector);
					checkMaterial (detector);
				}
			}
		}else if (junction.FE_vyhybka2 && detector.referenceRail == junction.FE_vyhybka2) {
			if (junction.chain_FE_2) {
				junction.enabledDirection_FE_2 = false;
				detector.render.sharedMaterial = GameManager.instance.redmaterial;
				junction.blockWay (detector.referenceRail);
				detector.status = junctionWayDetector.Status.red;
				junction.chain_FE_2 = false;
				unchainSemaforFE (detector.referenceRail);
				detector.GetComponent<MeshFilter> ().sharedMesh = GameManager.instance.blockSignal;
				detector.chain = false;
				unlogTrainsToBlock (detector.referenceSegment);
			} else {
				if (junction.enabledDirection_FE_2) {
					junction.chain_FE_2 = true;
					chainSemaforFE (detector.referenceRail);
					detector.GetComponent<MeshFilter> ().sharedMesh = GameManager.instance.chainSignal;
					detector.chain = true;
					logTrainsToChain (detector.referenceSegment);
				} else {
					junction.enabledDirection_FE_2 = true;
					junction.unblockWay (detector.referenceRail);
					updateSegments (detector);
					checkMaterial (detector);
				}
			}
		}

		// All A slot semaphores are hard-locked after any change, and an active semaforB_Single
		// follows chain_FE: chain when it is set, block otherwise.
		semaforA3.hardLock ();
		semaforA2.hardLock ();
		semaforA1.hardLock ();

		if (semaforB_Single.isActiveAndEnabled) {
			semaforB_Single.hardLock ();
			if (junction.chain_FE) {
				semaforB_Single.setChain ();
			} else {
				semaforB_Single.setBlock ();
			}
		}
	}
	/// <summary>
	/// Second-end mirror of changeFirstPart, using SecondEnd, SE_vyhybka1 and SE_vyhybka2, the _SE
	/// flags, the B semaphores and semaforA_Single.
	/// </summary>
	public void changeSecondPart(junctionWayDetector detector){
		if (detector.referenceRail == junction.thisRail.SecondEnd) {
			if (junction.chain_SE) {
				junction.enabledDirection_SE = false;
				detector.render.sharedMaterial = GameManager.instance.redmaterial;
				junction.blockWay (detector.referenceRail);
				detector.status = junctionWayDetector.Status.red;
				junction.chain_SE = false;
				unchainSemaforSE (detector.referenceRail);
				detector.GetComponent<MeshFilter> ().sharedMesh = GameManager.instance.blockSignal;
				detector.chain = false;
				unlogTrainsToBlock (detector.referenceSegment);
			} else {
				if (junction.enabledDirection_SE) {
					junction.chain_SE = true;
					chainSemaforSE (detector.referenceRail);
					detector.GetComponent<MeshFilter> ().sharedMesh = GameManager.instance.chainSignal;
					detector.chain = true;
					logTrainsToChain (detector.referenceSegment);
				} else {
					junction.enabledDirection_SE = true;
					junction.unblockWay (detector.referenceRail);
					updateSegments (detector);
					checkMaterial (detector);
				}
			}
		} else if (junction.SE_vyhybka1 && detector.referenceRail == junction.SE_vyhybka1) {
			if (junction.chain_SE_1) {
				junction.enabledDirection_SE_1 = false;
				detector.render.sharedMaterial = GameManager.instance.redmaterial;
				junction.blockWay (detector.referenceRail);
				detector.status = junctionWayDetector.Status.red;
				junction.chain_SE_1 = false;
				unchainSemaforSE (detector.referenceRail);
				detector.GetComponent<MeshFilter> ().sharedMesh = GameManager.instance.blockSignal;
				detector.chain = false;
				unlogTrainsToBlock (detector.referenceSegment);
			} else {
				if (junction.enabledDirection_SE_1) {
					junction.chain_SE_1 = true;
					chainSemaforSE (detector.referenceRail);
					detector.GetComponent<MeshFilter> ().sharedMesh = GameManager.instance.chainSignal;
					detector.chain = true;
					logTrainsToChain (detector.referenceSegment);
				} else {
					junction.enabledDirection_SE_1 = true;
					junction.unblockWay (detector.referenceRail);
					updateSegments (detector);
					checkMaterial (detector);
				}
			}
		} else if (junction.SE_vyhybka2 && detector.referenceRail == junction.SE_vyhybka2) {
			if (junction.chain_SE_2) {
				junction.enabledDirection_SE_2 = false;
				detector.render.sharedMaterial = GameManager.instance.redmaterial;
				junction.blockWay (detector.referenceRail);
				detector.status = junctionWayDetector.Status.red;
				junction.chain_SE_2 = false;
				unchainSemaforSE (detector.referenceRail);
				detector.GetComponent<MeshFilter> ().sharedMesh = GameManager.instance.blockSignal;
				detector.chain = false;
				unlogTrainsToBlock (detector.referenceSegment);
			} else {
				if (junction.enabledDirection_SE_2) {
					junction.chain_SE_2 = true;
					chainSemaforSE (detector.referenceRail);
					detector.GetComponent<MeshFilter> ().sharedMesh = GameManager.instance.chainSignal;
					detector.chain = true;
					logTrainsToChain (detector.referenceSegment);
				} else {
					junction.enabledDirection_SE_2 = true;
					junction.unblockWay (detector.referenceRail);
					updateSegments (detector);
					checkMaterial (detector);
				}
			}
		} 

		semaforB3.hardLock ();
		semaforB2.hardLock ();
		semaforB1.hardLock ();

		if (semaforA_Single.isActiveAndEnabled) {
			semaforA_Single.hardLock ();
			if (junction.chain_SE) {
				semaforA_Single.setChain ();
			} else {
				semaforA_Single.setBlock ();
			}
		}
	}


	/// <summary>
	/// Matches the detector to a first-end way by testing its referencePoint against both ends of
	/// FirstEnd, then FE_vyhybka1, then FE_vyhybka2; the first hit wins. On a hit the detector is
	/// shown with that rail: white with unknown status (plus the chain mesh if chained) when the
	/// way is enabled, red otherwise. It returns 1 on a hit and 0 on a miss, hiding the detector on
	/// a miss. FirstEnd must exist, and ActivateIt only calls this when it does.
	/// </summary>
	private int activateFirstPart(junctionWayDetector detector){
		bool res = false;
		if (verifyPoint(detector.referencePoint.position - junction.thisRail.FirstEnd.transform.position) ||
			verifyPoint(detector.referencePoint.position - junction.thisRail.FirstEnd.otherSide.position)) {
			res = true;
			detector.gameObject.SetActive (true);
			detector.referenceRail = junction.thisRail.FirstEnd;
			if (junction.enabledDirection_FE) {
				detector.status = junctionWayDetector.Status.uknown;
				detector.render.sharedMaterial = GameManager.instance.whitematerial;
				// The chain mesh is applied only here; an unchained detector keeps whatever mesh
				// it already has.
				if(junction.chain_FE){
					detector.GetComponent<MeshFilter> ().sharedMesh = GameManager.instance.chainSignal;
					detector.chain = true;
				}
			}else {
				detector.render.sharedMaterial = GameManager.instance.redmaterial;
				detector.status = junctionWayDetector.Status.red;
			}
		} else if (junction.FE_vyhybka1 && (verifyPoint(detector.referencePoint.position - junction.FE_vyhybka1.transform.position) ||
			    verifyPoint(detector.referencePoint.position - junction.FE_vyhybka1.otherSide.position))) {
			res = true;
			detector.gameObject.SetActive (true);
			detector.referenceRail = junction.FE_vyhybka1;
			if (junction.enabledDirection_FE_1) {
				detector.status = junctionWayDetector.Status.uknown;
				detector.render.sharedMaterial = GameManager.instance.whitematerial;
				if(junction.chain_FE_1){
					detector.GetComponent<MeshFilter> ().sharedMesh = GameManager.instance.chainSignal;
					detector.chain = true;
				}
			}else {
				detector.render.sharedMaterial = GameManager.instance.redmaterial;
				detector.status = junctionWayDetector.Status.red;
			}	
		} else if (junction.FE_vyhybka2 && (verifyPoint(detector.referencePoint.position - junction.FE_vyhybka2.transform.position) ||
			    verifyPoint(detector.referencePoint.position - junction.FE_vyhybka2.otherSide.position))) {
			res = true;
			detector.gameObject.SetActive (true);
			detector.referenceRail = junction.FE_vyhybka2;
			if (junction.enabledDirection_FE_2) {
				detector.status = junctionWayDetector.Status.uknown;
				detector.render.sharedMaterial = GameManager.instance.whitematerial;
				if(junction.chain_FE_2){
					detector.GetComponent<MeshFilter> ().sharedMesh = GameManager.instance.chainSignal;
					detector.chain = true;
				}
			}else {
				detector.render.sharedMaterial = GameManager.instance.redmaterial;
				detector.status = junctionWayDetector.Status.red;	
			}
		}

		if (!res) {
			detector.gameObject.SetActive (false);
		}
		return res?1:0;
	}

	/// <summary>
	/// Semaphore counterpart of activateFirstPart. A hit shows the semaphore green on that rail and
	/// sets fastSelector to 1, 2 or 3 for FirstEnd, FE_vyhybka1 or FE_vyhybka2; a miss hides it
	/// with the hidden state.
	/// </summary>
	private bool activateSemaforFirstPart(junctionWayDetector detector, SemaforController semafor){
		bool res = false;
		if (verifyPoint(detector.referencePoint.position - junction.thisRail.FirstEnd.transform.position) ||
			verifyPoint(detector.referencePoint.position - junction.thisRail.FirstEnd.otherSide.position)) {
			res = true;
			semafor.gameObject.SetActive (true);
			semafor.referenceRail = junction.thisRail.FirstEnd;
			semafor.semaforState = SemaforController.semaforStatus.green;
			semafor.fastSelector = 1;
		} else if (junction.FE_vyhybka1 && (verifyPoint(detector.referencePoint.position - junction.FE_vyhybka1.transform.position) ||
			    verifyPoint(detector.referencePoint.position - junction.FE_vyhybka1.otherSide.position))) {
			res = true;
			semafor.gameObject.SetActive (true);
			semafor.referenceRail = junction.FE_vyhybka1;
			semafor.semaforState = SemaforController.semaforStatus.green;
			semafor.fastSelector = 2;
		} else if (junction.FE_vyhybka2 && (verifyPoint(detector.referencePoint.position - junction.FE_vyhybka2.transform.position) ||
			    verifyPoint(detector.referencePoint.position - junction.FE_vyhybka2.otherSide.position))) {
			res = true;		
			semafor.gameObject.SetActive (true);
			semafor.referenceRail = junction.FE_vyhybka2;
			semafor.semaforState = SemaforController.semaforStatus.green;
			semafor.fastSelector = 3;
		}

		if (!res) {
			semafor.gameObject.SetActive (false);
			semafor.semaforState = SemaforController.semaforStatus.hidden;
		} 
		return res;
	}


	/// <summary>
	/// Second-end semaphore matching; fastSelector 4, 5 or 6 marks SecondEnd, SE_vyhybka1 or
	/// SE_vyhybka2.
	/// </summary>
	private bool activateSemaforSecondPart(junctionWayDetector detector, SemaforController semafor){
		bool res = false;
		if (verifyPoint(detector.referencePoint.position - junction.thisRail.SecondEnd.transform.position) ||
			verifyPoint(detector.referencePoint.position - junction.thisRail.SecondEnd.otherSide.position)) {
			res = true;
			semafor.gameObject.SetActive (true);
			semafor.referenceRail = junction.thisRail.SecondEnd;
			semafor.semaforState = SemaforController.semaforStatus.green;
			semafor.fastSelector = 4;
		} else if (junction.SE_vyhybka1 && (verifyPoint(detector.referencePoint.position - junction.SE_vyhybka1.transform.position) ||
			    verifyPoint(detector.referencePoint.position - junction.SE_vyhybka1.otherSide.position))) {
			res = true;
			semafor.gameObject.SetActive (true);
			semafor.referenceRail = junction.SE_vyhybka1;
			semafor.semaforState = SemaforController.semaforStatus.green;
			semafor.fastSelector = 5;
		} else if (junction.SE_vyhybka2 && (verifyPoint(detector.referencePoint.position - junction.SE_vyhybka2.transform.position) ||
			    verifyPoint(detector.referencePoint.position - junction.SE_vyhybka2.otherSide.position))) {
			res = true;			
			semafor.gameObject.SetActive (true);
			semafor.referenceRail = junction.SE_vyhybka2;
			semafor.semaforState = SemaforController.semaforStatus.green;
			semafor.fastSelector = 6;
		}

		// Like the first-part version, this also sets the state to hidden when nothing matches.
		if (!res) {
			semafor.gameObject.SetActive (false);
			semafor.semaforState = SemaforController.semaforStatus.hidden;
		}
		return res;
	}

	/// <summary>
	/// Second-end mirror of activateFirstPart, using SecondEnd, the SE_vyhybka branches and the
	/// enabledDirection_SE* and chain_SE* flags.
	/// </summary>
	private int activateSecondPart(junctionWayDetector detector){
		bool res = false;
		if (verifyPoint(detector.referencePoint.position - junction.thisRail.SecondEnd.transform.position) ||
			verifyPoint(detector.referencePoint.position - junction.thisRail.SecondEnd.otherSide.position)) {
			res = true;
			detector.gameObject.SetActive (true);
			detector.referenceRail = junction.thisRail.SecondEnd;
			if (junction.enabledDirection_SE) {
				detector.status = junctionWayDetector.Status.uknown;
				detector.render.sharedMaterial = GameManager.instance.whitematerial;
				if(junction.chain_SE){
					detector.GetComponent<MeshFilter> ().sharedMesh = GameManager.instance.chainSignal;
					detector.chain = true;
				}
			}else {
				detector.render.sharedMaterial = GameManager.instance.redmaterial;
				detector.status = junctionWayDetector.Status.red;
			}
		} else if (junction.SE_vyhybka1 && (verifyPoint(detector.referencePoint.position - junction.SE_vyhybka1.transform.position) ||
			    verifyPoint(detector.referencePoint.position - junction.SE_vyhybka1.otherSide.position))) {
			res = true;
			detector.gameObject.SetActive (true);
			detector.referenceRail = junction.SE_vyhybka1;
			if (junction.enabledDirection_SE_1) {
				detector.status = junctionWayDetector.Status.uknown;
				detector.render.sharedMaterial = GameManager.instance.whitematerial;
				if(junction.chain_SE_1){
					detector.GetComponent<MeshFilter> ().sharedMesh = GameManager.instance.chainSignal;
					detector.chain = true;
				}
			}else {
				detector.render.sharedMaterial = GameManager.instance.redmaterial;
				detector.status = junctionWayDetector.Status.red;
			}	
		} else if (junction.SE_vyhybka2 && (verifyPoint(detector.referencePoint.position - junction.SE_vyhybka2.transform.position) ||
			    verifyPoint(detector.referencePoint.position - junction.SE_vyhybka2.otherSide.position))) {
			res = true;
			detector.gameObject.SetActive (true);
			detector.referenceRail = junction.SE_vyhybka2;
			if (junction.enabledDirection_SE_2) {
				detector.status = junctionWayDetector.Status.uknown;
				detector.render.sharedMaterial = GameManager.instance.whitematerial;
				if(junction.chain_SE_2){
					detector.GetComponent<MeshFilter> ().sharedMesh = GameManager.instance.chainSignal;
					detector.chain = true;
				}
			}else {
				detector.render.sharedMaterial = GameManager.instance.redmaterial;
				detector.status = junctionWayDetector.Status.red;
			}
		}

		if (!res) {
			detector.gameObject.SetActive (false);
		}
		return res?1:0;
	}

	/// <summary>
	/// True when the point lies within precision of the origin on the XZ plane by Manhattan
	/// distance; height is ignored. Example: an offset of (0.01, 3, 0.01) sums to 0.02, below
	/// 0.025, so it matches; (0.02, 0, 0.01) sums to 0.03 and does not.
	/// </summary>
	private bool verifyPoint(Vector3 point){
		return Mathf.Abs(point.x) + Mathf.Abs(point.z) < precision;
	}

	/// <summary>
	/// Rebuilds every switch's detectors from scratch, then merges duplicates. allActiveDetectors
	/// is cleared first because ActivateIt only appends to it. Switches whose junction is null are
	/// destroyed and removed; the rest are shown and activated.
	/// </summary>
	public static void activateAllSwitches(){
		junctionWayDetector.allActiveDetectors.Clear ();
		for (int i = 0; i < allSwitches.Count; i++) {
			if (allSwitches [i].junction == null) {
				// Uses Unity's null check: if the switch itself is already destroyed, only its
				// list entry is removed.
				if (allSwitches [i] != null) {
					Destroy (allSwitches [i].gameObject);
				}
				allSwitches.RemoveAt (i);
				i--;
			} else {
				// shutDownObject is shown again before ActivateIt, undoing deactivateIt.
				allSwitches [i].shutDownObject.SetActive (true);
				allSwitches [i].ActivateIt ();
			}
		}

		// A later detector with the same referenceRail as an earlier one and less than 0.5 units
		// away on XZ (squared distance below 0.25) is merged: it is added to the earlier one's
		// mergedDetectors, hidden and removed. Example: detectors at x,z (0,0) and (0.3,0.3) give
		// 0.18, so they merge.
		for (int i = 1; i < junctionWayDetector.allActiveDetectors.Count;i++) {
			railScript_Tycoon rail = junctionWayDetector.allActiveDetectors [i].referenceRail;
			if (rail != null) {
				for (int j = 0; j < i; j++) {
					if (junctionWayDetector.allActiveDetectors [j].referenceRail == rail) {
						if (Vector2.SqrMagnitude (new Vector2 (junctionWayDetector.allActiveDetectors [i].transform.position.x - junctionWayDetector.allActiveDetectors [j].transform.position.x,
							    junctionWayDetector.allActiveDetectors [i].transform.position.z - junctionWayDetector.allActiveDetectors [j].transform.position.z)) < 0.25f) {
							if (junctionWayDetector.allActiveDetectors[j].mergedDetectors==null) {
								junctionWayDetector.allActiveDetectors[j].mergedDetectors = new List<junctionWayDetector>();
							}
							junctionWayDetector.allActiveDetectors[j].mergedDetectors.Add(junctionWayDetector.allActiveDetectors[i]);
							junctionWayDetector.allActiveDetectors [i].gameObject.SetActive (false);
							junctionWayDetector.allActiveDetectors.RemoveAt (i);
							i--;
							break;
						}
					}
				}
			}
		}

		switchActivated = true;
	}

	/// <summary>
	/// Hides every live switch's shutDownObject and clears switchActivated, pruning switches whose
	/// junction is null the same way activateAllSwitches does.
	/// </summary>
	public static void deactivateAllSwitches(){
		for (int i = 0; i < allSwitches.Count; i++) {
			if (allSwitches [i].junction == null) {
				if (allSwitches [i] != null) {
					Destroy (allSwitches [i].gameObject);
				}
				allSwitches.RemoveAt (i);
				i--;
			} else {
				allSwitches [i].deactivateIt ();
			}
		}
		switchActivated = false;
	}

	/// <summary>
	/// Sets a detector's status and material from whether getTrains reports trains on its segment.
	/// With no segment the way counts as free: green status, white material. Otherwise yellow turns
	/// green when empty, green turns yellow when occupied, and unknown or red become green or
	/// yellow at once. Green status is always drawn with the white material.
	/// </summary>
	public void checkMaterial(junctionWayDetector detector){
		if (detector.referenceSegment == null) {
			if (detector.status != junctionWayDetector.Status.green) {
				detector.status = junctionWayDetector.Status.green;
				detector.render.sharedMaterial = GameManager.instance.whitematerial;
			}
			return;
		}
		switch (detector.status) {
		case junctionWayDetector.Status.yellow:
			if (!detector.getTrains ()) {
				detector.status = junctionWayDetector.Status.green;
				detector.render.sharedMaterial = GameManager.instance.whitematerial;
			}
			break;
		case junctionWayDetector.Status.green:
			if (detector.getTrains ()) {
				detector.status = junctionWayDetector.Status.yellow;
				detector.render.sharedMaterial = GameManager.instance.yellowMaterial;
			}
			break;
		case junctionWayDetector.Status.uknown:
			if (!detector.getTrains ()) {
				detector.status = junctionWayDetector.Status.green;
				detector.render.sharedMaterial = GameManager.instance.whitematerial;
			}else{
				detector.status = junctionWayDetector.Status.yellow;
				detector.render.sharedMaterial = GameManager.instance.yellowMaterial;
			}
			break;
		case junctionWayDetector.Status.red:
			if (!detector.getTrains ()) {
				detector.status = junctionWayDetector.Status.green;
				detector.render.sharedMaterial = GameManager.instance.whitematerial;
			}else{
				detector.status = junctionWayDetector.Status.yellow;
				detector.render.sharedMaterial = GameManager.instance.yellowMaterial;
			}
			break;
		}
	}
} 
