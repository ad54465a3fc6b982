using UnityEngine;

/// <summary>
/// Placed tunnel; on enable it snaps to the grid, measures its length, then either stretches the
/// attached rail or spawns one road per tile, and charges the preview price.
/// </summary>
public class TunnelScript : MonoBehaviour
{
	public Transform[] ends; // pocatek druheho konce nastaven(y) nuly ticku z tunelu
	public Transform railRoadDisplay; // v preview dystlace zachycena delka a posle se do atributu tunelu
	public railScript_Tycoon railS; // trat ke ktere je prirazen tunel

	public const int layerMask = 1 << 16; // layer pres ktery se raycastuje delka
	public BoxCollider boxC; //collider tunelu
	public RoadScript[] roads; // atributy na tunel

	void OnEnable ()
	{
		// Fallback length, used only if the second raycast misses.
		int j = 14; // vychozi urcna delka - raycast ji urci na skutecnou pozici
		RaycastHit hit = new RaycastHit();
		// Without a near bank hit the tunnel destroys itself and nothing is paid.
		if (Physics.Raycast (transform.position, -transform.forward, out hit, 17, layerMask)){
			switch((int)transform.eulerAngles.y)
			{
			case 0:
				// oficialni nastaveni pozice tunelu
				transform.position = new Vector3 (transform.position.x, 0, Mathf.Ceil (hit.point.z));
				break;
			case 90:
				transform.position = new Vector3 (Mathf.Ceil (hit.point.x), 0, transform.position.z);
				break;
			case 180:
				transform.position = new Vector3 (transform.position.x, 0, Mathf.Floor (hit.point.z));
				break;
			case 270:
				transform.position = new Vector3 (Mathf.Floor (hit.point.x), 0, transform.position.z);
				break;
			}
			ends[0].position = hit.point;// prvni konec tunelu je urcen-ten co hitnul raycast, ten je v preview poslan dystajici

			// ends[1] must already sit on the far side, as the second cast starts from it.
			if (Physics.Raycast (ends[1].position, transform.forward, out hit, 17, layerMask)){
				switch((int)transform.eulerAngles.y)
				{
				case 0:
					j = (int) (transform.position.z - Mathf.Floor (hit.point.z));
					break;
				case 90:
					j = (int) (transform.position.x - Mathf.Floor (hit.point.x));
					break;
				case 180:
					j = (int) (Mathf.Ceil (hit.point.z) - transform.position.z);
					break;
				case 270:
					j = (int) (Mathf.Ceil (hit.point.x) - transform.position.x);
					break;
				}
				j += 2; //  sikana je kratsi o 2 policka proto se k ni musi pricist
				ends[1].position = hit.point; // druhy objekt nastaven na bod na ktery se zasekl raycast

				if (railS) { // pokud byl povolen model tratove dystlace
					railRoadDisplay.localScale = new Vector3 (1, 1, j);
					// Rail speed is scaled by the inverse of length, e.g. j = 10 gives 0.1.
					railS.tunnelMultiplier = 1f / j;
					// Detached so the rail keeps its world position independent of the tunnel.
					railS.transform.parent = null;
					railS.tunnel = gameObject; // v lajne je zapsan odkaz na tunel


					switch ((int)transform.eulerAngles.y) {
					case 0:
						railS.otherSide.position = new Vector3 (railS.otherSide.position.x, railS.otherSide.position.y, Mathf.Floor (hit.point.z) - 1);
						break;
					case 90:
						railS.otherSide.position = new Vector3 (Mathf.Floor (hit.point.x) - 1, railS.otherSide.position.y, railS.otherSide.position.z);
						break;
					case 180:
						railS.otherSide.position = new Vector3 (railS.otherSide.position.x, railS.otherSide.position.y, Mathf.Ceil (hit.point.z) + 1);
						break;
					case 270:
						railS.otherSide.position = new Vector3 (Mathf.Ceil (hit.point.x) + 1, railS.otherSide.position.y, railS.otherSide.position.z);
						break;
					}

					// Collider spans the full length behind the tunnel; 0.05 is trimmed so it does
					// not touch the neighbouring tiles.
					boxC.center = new Vector3 (boxC.center.x, boxC.center.y, -j * 0.5f); // novy collider v tunelu
					boxC.size = new Vector3 (boxC.size.x, boxC.size.y, j - 0.05f);
				} else if (!SaveGame.loading){ // pokud se jedna o sikanu silnici, instancuji se potrebne silnice

					// One road per tile, starting at the far bank hit and stepping back toward the
					// tunnel.
					roads = new RoadScript[j];
					switch((int)transform.eulerAngles.y)
					{
					case 0:
						for (int i = 0; i < j; i++){
							GameObject zatin = (GameObject)(Instantiate (GameManager.instance.roadPrefab, new Vector3(transform.position.x, 0, Mathf.Floor (hit.point.z) + i), transform.rotation));
							roads[i] = zatin.GetComponent<RoadScript>();
							roads[i].attachedTunel = this; // silnice se pripise tunelu a nastavi se pointer
						}
						break;
					case 90:
						for (int i = 0; i < j; i++){
							GameObject zatin = (GameObject)(Instantiate (GameManager.instance.roadPrefab, new Vector3(Mathf.Floor (hit.point.x) + i, 0, transform.position.z), transform.rotation));
							roads[i] = zatin.GetComponent<RoadScript>();
							roads[i].attachedTunel = this;
						}
						break;
					case 180:
						for (int i = 0; i < j; i++){
							GameObject zatin = (GameObject)(Instantiate (GameManager.instance.roadPrefab, new Vector3(transform.position.x, 0, Mathf.Ceil (hit.point.z) - i), transform.rotation));
							roads[i] = zatin.GetComponent<RoadScript>();
							roads[i].attachedTunel = this;
						}
						break;
					case 270:
						for (int i = 0; i < j; i++){
							GameObject zatin = (GameObject)(Instantiate (GameManager.instance.roadPrefab, new Vector3(Mathf.Ceil (hit.point.x) - i, 0, transform.position.z), transform.rotation));
							roads[i] = zatin.GetComponent<RoadScript>();
							roads[i].attachedTunel = this;
						}
						break;
					}
				}
			}
		} else {
			// pokud se raycast nezasekl, znici se objekt
			Destroy (gameObject);
			return;
		}
		// When loading from a save the payment and preview shutdown are skipped; roads are also
		// not spawned above.
		if (SaveGame.loading) // pokud se nahrava ze save, nemusi se vytahovat penize a hlasit do payment DB - je totiz vsechno prepsano automaticky pri nahravani
			return;

		// Charges currentPrice as left by the preview, not a price recomputed from j.
		GUI_Tycoon.instance.pay (GameManager.instance.currentPrice);

		DataStorage.instance.addPayment (DataStorage.kindOfPayment.purchase, GameManager.instance.currentPrice, DataStorage.kindOfSource.other, 0);
		MyMovementTycoon.builderInstance.deactivatePreview ();
	}

	public static TunnelScript InstantiateFromSave(Vector3 position, Vector3 eulerAngles){
		return( (GameObject)(Instantiate (GameManager.instance.roadTunelPrefab, position, Quaternion.Euler(eulerAngles)))).GetComponent<TunnelScript>();
	}

	/// <summary>
	/// Requires roads to be set; a tunnel loaded from a save without assigned roads would fail
	/// here.
	/// </summary>
	public void removeRoads(){
		for (int i = 0; i < roads.Length; i++) {
			if (roads[i] != null)
			{
				// The link is cleared first so RemoveRoad is not held by this tunnel.
				roads[i].attachedTunel = null; // v pripojene silnici se nastavi pointer na null aby se mohla znicit
				roads[i].RemoveRoad(); // silnice se znici
			}
		}
		// Refund is 60% of the road tunnel price per tile, truncated; e.g. 100 * 10 * 0.6 = 600.
		int vrat = (int)(GameManager.instance.priceOfRoadTunnel * roads.Length * 0.6f);
		GUI_Tycoon.instance.earnMoney (vrat); // pri downgradu tunelu se vrati 60% penez
		DataStorage.instance.addPayment (DataStorage.kindOfPayment.purchase, -vrat, DataStorage.kindOfSource.other, 0); // zaloguje se to v payment db
		// Immediate destroy so a save taken in the same frame no longer sees the tunnel.
		DestroyImmediate (gameObject); // destroy immediate - kvuli save datum
	}
}
