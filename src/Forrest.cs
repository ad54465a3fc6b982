/*
 * Manages forest tiles. Each tile spawns a 3×3 cluster of randomized tree models at Start. Remove
 * and the static plantTree charge costs, update the minimap and track tiles in GameManager's
 * spawned and removed lists. A removed tile that was not created by plantTree is only deactivated,
 * so a later plantTree at the same position reactivates it instead of creating a new one. While a
 * save loads, both skip the money check and the payment.
 */
using System.Collections.Generic;
using UnityEngine;

public class Forrest : MonoBehaviour {

    public const float offset = 0.35f;

    public const float random = 0.1f;

    public static List<Vector3> removedTreesPosition = new List<Vector3>();

    public static Forrest evaluated;

    public TesterScript hiddenQuarter;

    public GameObject pod;

    public LODGroup groupLOD;

    private void Start() {
        pod.transform.eulerAngles = new Vector3(0, Random.value * 360, 0);
        var lods = groupLOD.GetLODs();
        var renderList = new List<Renderer>();
        renderList.AddRange(lods[0].renderers);
        // Grid offsets are -0.35, 0 and 0.35, plus up to 0.1 of jitter on each axis, so
        // neighbouring trees sit about 0.15 to 0.55 apart along an axis.
        for(int i = 0; i < 3; i++) {
            for(int j = 0; j < 3; j++) {
                var pos = new Vector3((i - 1) * offset + Random.Range(-random, random), 0, (j - 1) * offset + Random.Range(-random, random)) + transform.position;
                GameObject spawnedObject = Instantiate(GameManager.instance.Trees[Random.Range(0, GameManager.instance.Trees.Length)], pos, Quaternion.Euler(new Vector3(0, Random.value * 360, 0)), transform);
                var size = Random.Range(0.75f, 1.1f);
                spawnedObject.transform.localScale = new Vector3(size, size, size);
                // Each tree's renderer joins LOD 0, so the LOD group switches the trees together
                // with the base; this relies on each tree prefab having a Renderer on its root.
                renderList.Add(spawnedObject.GetComponent<Renderer>());
            }
        }
        lods[0].renderers = renderList.ToArray();
        groupLOD.SetLODs(lods);
    }

    public void Remove() {
        // Money must be strictly greater than the cost; loading skips both the check and the
        // payment.
        if(SaveGame.loading || GameManager.money > GameManager.instance.removeForestCost) {
            if(!SaveGame.loading) {
                GUI_Tycoon.instance.pay(GameManager.instance.removeForestCost);
            }
            minimapScript.instance.unpaintTree(transform.position);
            if(hiddenQuarter != null) {
                hiddenQuarter.unlockZones();
            }
            // Tiles created by plantTree are in allSpawnedForrests and get destroyed; any other
            // tile is deactivated and kept so plantTree can reuse it.
            for(int i = 0; i < GameManager.instance.allSpawnedForrests.Count; i++) {
                if(GameManager.instance.allSpawnedForrests[i] == this) {
                    GameManager.instance.allSpawnedForrests.RemoveAt(i);

                    Destroy(gameObject);
                    return;
                }
            }
            GameManager.instance.allRemovedForrests.Add(this);
            gameObject.SetActive(false);
        }
    }

    public static void removeTree(Vector3 position) {
        removedTreesPosition.Add(position);
    }

    /// <summary>
    /// Returns false when a removed position matches on x and z exactly; height is ignored.
    /// </summary>
    public static bool verifyForrest(Vector3 position) {
        foreach(Vector3 pos in removedTreesPosition) {
            if(position.x == pos.x && position.z == pos.z) {
                return false;
            }
        }
        return true;
    }

    public static void plantTree(Vector3 position) {
        // While a save is loading, planting skips both the money check and the payment. Otherwise
        // money must exceed the cost.
        if(SaveGame.loading || GameManager.money > GameManager.instance.plantForestCost) {
            for(int i = 0; i < GameManager.instance.allRemovedForrests.Count; i++) {
                // Unity's Vector3 equality is approximate, so a removed tile at nearly the same
                // position is reused.
                if(GameManager.instance.allRemovedForrests[i].transform.position == position) {
                    evaluated = GameManager.instance.allRemovedForrests[i];
                    evaluated.gameObject.SetActive(true);
                    GameManager.instance.allRemovedForrests.RemoveAt(i);
                    if(!SaveGame.loading) {
                        GUI_Tycoon.instance.pay(GameManager.instance.plantForestCost);
                    }
                    GameManager.instance.minimap.paintTree(position);
                    return;
                }
            }
            var forrestgo = Instantiate(GameManager.instance.ForrestBase, position, Quaternion.identity);

            if(!SaveGame.loading) {
                GUI_Tycoon.instance.pay(GameManager.instance.plantForestCost);
            }
            GameManager.instance.minimap.paintTree(position);

            // evaluated ends up pointing at the tile just planted or reactivated.
            evaluated = forrestgo.GetComponent<Forrest>();

            GameManager.instance.allSpawnedForrests.Add(evaluated);
        }
    }
} //End of Class
