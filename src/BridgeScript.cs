/*
 * Settles a newly built bridge on Start. Layer 12 objects under its pylons are removed through
 * RoadScript.RemoveRoad. A pylon that meets another object's layer 19 collider is hidden, and the
 * whole bridge destroys itself if a Rail-tagged collider sits under pylon1 or pylon2. A surviving
 * bridge that is not being loaded is paid for, and the builder is returned to build mode. Static
 * helpers spawn rail pieces from a saved position and rotation.
 */
using UnityEngine;

public class BridgeScript : MonoBehaviour
{
    public GameObject pylon1;
    public GameObject pylon2;
    public GameObject pylon3;

    void Start()
    {
        // pylon2 is probed only inside this block, so it must be assigned whenever pylon1 is.
        if (pylon1)
        {
            Collider[] colliders = Physics.OverlapSphere(pylon1.transform.position, 0.1f);

            //remove
            for (int i = 0; i < colliders.Length; i++)
            {
                if (colliders[i].gameObject.layer == 12)
                {
                    colliders[i].gameObject.GetComponent<RoadScript>().RemoveRoad();
                    continue;
                }
                // Colliders under the bridge's own root are ignored, so only another object's
                // layer 19 collider hides the pylon.
                if ((colliders[i].transform.root != transform) && colliders[i].gameObject.layer == 19)
                {
                    pylon1.SetActive(false);
                    continue;
                }
                if (colliders[i].gameObject.CompareTag("Rail"))
                {
                    // Returning here skips the pay call and the builder reset below.
                    DestroyImmediate(gameObject);
                    return;
                }
            }

            colliders = Physics.OverlapSphere(pylon2.transform.position, 0.1f);

            for (int i = 0; i < colliders.Length; i++)
            {
                if (colliders[i].gameObject.layer == 12)
                {
                    colliders[i].gameObject.GetComponent<RoadScript>().RemoveRoad();
                    continue;
                }
                if ((colliders[i].transform.root != transform) && colliders[i].gameObject.layer == 19)
                {
                    pylon2.SetActive(false);
                    continue;
                }
                if (colliders[i].gameObject.CompareTag("Rail"))
                {
                    DestroyImmediate(gameObject);
                    return;
                }
            }
        }
        if (pylon3)
        {
            // Mask 1 << 12 returns only layer 12 colliders, and each one is expected to carry a
            // RoadScript.
            Collider[] colliders = Physics.OverlapSphere(pylon3.transform.position, 0.1f, 1 << 12);
            for (int i = 0; i < colliders.Length; i++)
            {
                colliders[i].gameObject.GetComponent<RoadScript>().RemoveRoad();
            }
        }
        // Skipped while SaveGame.loading is set, so a loaded bridge neither calls pay nor changes
        // build mode.
        if (!SaveGame.loading)
        {
            GUI_Tycoon.instance.pay(25);

            MyMovementTycoon.builderInstance.deactivatePreview();
            MyMovementTycoon.builderInstance.setBuildMode();
        }

    }




    static Vector3 forwardHalf = new Vector3(0, 0, -0.5f);
    /// <summary>
    /// After spawning, each piece is shifted along its own back axis by half a unit here. For
    /// example, with euler (0, 90, 0) the offset (0, 0, -0.5) becomes (-0.5, 0, 0) in world space.
    /// </summary>
    public static railScript_Tycoon instantiateSteelSave(Vector3 pos, Vector3 euler)
    {
        GameObject rail = Instantiate(GameManager.instance.railSteelPrefab, pos, Quaternion.Euler(euler)) as GameObject;
        rail.transform.position += rail.transform.TransformDirection(forwardHalf);
        return rail.GetComponentInChildren<railScript_Tycoon>();
    }
    public static railScript_Tycoon instantiateStoneSave(Vector3 pos, Vector3 euler)
    {
        GameObject rail = Instantiate(GameManager.instance.railStonePrefab, pos, Quaternion.Euler(euler)) as GameObject;
        rail.transform.position += rail.transform.TransformDirection(forwardHalf);
        return rail.GetComponentInChildren<railScript_Tycoon>();
    }
    public static railScript_Tycoon instantiateRampSave(Vector3 pos, Vector3 euler)
    {
        GameObject rail = Instantiate(GameManager.instance.railRampPrefab, pos, Quaternion.Euler(euler)) as GameObject;
        // The ramp is shifted a full unit back instead of half a unit.
        rail.transform.position += rail.transform.TransformDirection(Vector3.back);
        return rail.GetComponentInChildren<railScript_Tycoon>();
    }
}
