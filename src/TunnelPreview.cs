using UnityEngine;

/// <summary>
/// Preview of a tunnel between two banks; sizes the rail or moved road end from two raycasts and
/// toggles grey/red parts by legality and price.
/// </summary>
public class TunnelPreview : MonoBehaviour
{
	public Transform[] ends; // pocatek druheho konce nastaven(y) nuly ticku z tunelu
	public Transform railRoadDisplay; // v preview dystlace zachycena delka a posle se do atributu tunelu
	public Transform referenceTransform;
	public Transform referenceTransform2;
	public Transform[] greyTransform;
	public Transform[] redTransform;
	public Transform roadOtherSide;

	public const int layerMask = 1 << 16; // layer pres ktery se raycastuje delka
	public const int checkMask = 1 << 17; // layery pres ktere sikana nesmi
	public static bool activeAvaible = true; // zda je preview rozbarvena cervene nebo sede

	/// <summary>
	/// Sentinel values no real placement matches, so the first Calc after enabling always
	/// recomputes.
	/// </summary>
	Vector3 lastTestPos = new Vector3(100000, 10000, 10000);
	float rot = 18000;

	public void OnEnable(){ // pokud je objekt aktivovan tak se resetuji pomocne promenne a provede se vypocet
		lastTestPos = new Vector3(100000, 10000, 10000);
		rot = 18000;
		Calc ();
	}

	void Update () // v kazdem updatu se znovu provede vypocet pokud se zmenilo misto a nebo se mira pootocila
	{
		Calc ();
	}

	void Calc () //vypocet tunelu pri preview
	{
		// Skips recomputation only when both position and yaw are unchanged since the last run.
		if (transform.position == lastTestPos)
		if (rot == transform.eulerAngles.y)
			return;

		lastTestPos = transform.position;
		rot = transform.eulerAngles.y;
		RaycastHit hit = new RaycastHit();
		// Casts backwards up to 17 units on layer 16 to find the near bank; a miss falls through
		// to the red state below.
		if (Physics.Raycast (transform.position, -transform.forward, out hit, 17, layerMask)){
			Collider ktery = hit.collider;
			// Yaw is truncated to int, so only exact 0/90/180/270 snap; any other angle leaves
			// referenceTransform where it was.
			switch((int)transform.eulerAngles.y)
			{
			case 0:
				// v podstate znova prichytne tunel na mrizku kdyby se raycast trefil na soucet dvou mrizek
				referenceTransform.position = new Vector3 (transform.position.x, 0.02f, Mathf.Ceil (hit.point.z));
				break;
			case 90:
				referenceTransform.position = new Vector3 (Mathf.Ceil (hit.point.x), 0.02f, transform.position.z);
				break;
			case 180:
				referenceTransform.position = new Vector3 (transform.position.x, 0.02f, Mathf.Floor (hit.point.z));
				break;
			case 270:
				referenceTransform.position = new Vector3 (Mathf.Floor (hit.point.x), 0.02f, transform.position.z);
				break;
			}
			ends[0].position = hit.point;
			
			int max = 16;
			// Any collider of layer 17 within 0.5 of the snapped start blocks the second cast,
			// leaving the preview red.
			Collider[] inRadius = Physics.OverlapSphere (referenceTransform.position, 0.5f, checkMask);
			if (inRadius.Length == 0)
			if (Physics.Raycast (referenceTransform2.position, transform.forward, out hit, 17, layerMask)){
				switch((int)transform.eulerAngles.y)
				{
				case 0:
					// Length from the snapped start to the far bank, floored or ceiled by
					// direction so both ends land on grid lines.
					max = (int) (referenceTransform.position.z - Mathf.Floor (hit.point.z));
					break;
				case 90:
					max = (int) (referenceTransform.position.x - Mathf.Floor (hit.point.x));
					break;
				case 180:
					max = (int) (Mathf.Ceil (hit.point.z) - referenceTransform.position.z);
					break;
				case 270:
					max = (int) (Mathf.Ceil (hit.point.x) - referenceTransform.position.x);
					break;
				}
				// The two extra tiles make up the same 2-tile shortfall TunnelScript adds back;
				// e.g. a span of 9 gives max 11.
				max += 2;
				if (railRoadDisplay){// pokud se jedna o preview kolejove dystlace, prodlouzi se rail
					railRoadDisplay.localScale = new Vector3 (1, 1, max);
				} else {// pokud se jedna liny o preview silnicni tak se posune silnice na druhe strane vody
					switch((int)transform.eulerAngles.y) {
					case 0:
						roadOtherSide.position = new Vector3 (roadOtherSide.position.x, roadOtherSide.position.y, Mathf.Floor (hit.point.z) - 1);
						break;
					case 90:
						roadOtherSide.position = new Vector3 (Mathf.Floor (hit.point.x) - 1, roadOtherSide.position.y, roadOtherSide.position.z);
						break;
					case 180:
						roadOtherSide.position = new Vector3 (roadOtherSide.position.x, roadOtherSide.position.y, Mathf.Ceil (hit.point.z) + 1);
						break;
					case 270:
						roadOtherSide.position = new Vector3 (Mathf.Ceil (hit.point.x) + 1, roadOtherSide.position.y, roadOtherSide.position.z);
						break;
					}
				}
				ends[1].position = hit.point;
				// Legal lengths are 7 to 15 inclusive, and the far hit must be the same collider
				// as the near one.
				if (max >= 7 && max < 16 && ktery == hit.collider){// pokud je delka tunelu legalni a raycast se trefil na strane, kde uz je tunel, tak je povolena koncova pozice
					Collider[] urceny = Physics.OverlapSphere (ends[1].position, 0.25f, checkMask);
					// At most one layer 17 collider is allowed at the far end.
					if (urceny.Length <= 1){
						// Price is length times the rail tunnel price, or the road tunnel price for the
						// road preview (no rail display); e.g. 11 * 100 = 1100.
						GameManager.instance.currentPrice = max * (railRoadDisplay ? GameManager.instance.priceOfRailTunnel : GameManager.instance.priceOfRoadTunnel);
						if (GameManager.instance.currentPrice > GameManager.money){// Pokud nejsou na tunel penize, zbarvi se na cervena
							makeItRed();
						} else {// Pokud jsou tak je sede
							// Parts are swapped only on a state change; activeAvaible is static,
							// so all previews share it.
							if (!activeAvaible){
								for (int i = 0; i < redTransform.Length; i++){
									redTransform[i].gameObject.SetActive(false);
									greyTransform[i].gameObject.SetActive(true);
								}
								activeAvaible = true;
								previewManager.available = true;
							}
						}
					} else {
						makeItRed();
					}
				} else {
					makeItRed();
				}
				return;
			}
		}
		// pokud neni tunel legalni, zbarvi se na cervena
		if (activeAvaible){
			for (int i = 0; i < redTransform.Length; i++){
				// Only the first red part is switched on while every grey part is hidden.
				if (i == 0){
					redTransform[i].gameObject.SetActive(true);
				}
				greyTransform[i].gameObject.SetActive(false);
			}

			activeAvaible = false;
			previewManager.available = false;
		}
		// Zeroed price marks an illegal placement for the rest of the game.
		GameManager.instance.currentPrice = 0;
	}

	public void makeItRed(){ // Zbarvi se do cervena
		if (activeAvaible){
			for (int i = 0; i < redTransform.Length; i++){
				if (i == 0){
					redTransform[i].gameObject.SetActive(true);
				}
				greyTransform[i].gameObject.SetActive(false);
			}

			activeAvaible = false;
			previewManager.available = false;
		}
	}
}
