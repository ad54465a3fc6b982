/*
 * Decides whether a bridge preview may be placed each time it moves or turns, by probing small
 * spheres at its end and cross-check points. It shows the verdict by switching between a gray and
 * a red model, and writes it to the static previewManager.available flag. The probes run in a
 * fixed order: ground at end1 (or water through the custom map), then crosscheck1, then end2 and
 * end3 when assigned. Once one probe finds a blocker, the later probes are skipped.
 */
using UnityEngine;

public class BridgePreview : previewManager
{
    public GameObject gray;
    public GameObject red;

    public Transform end1;
    public Transform end2;
    public Transform end3;

    public Transform crosscheck1;
    public Transform crosscheck2;

    Vector3 position;
    /// <summary>
    /// Mask for layers 16 and 0: 1 &lt;&lt; 16 | 1 is 65537, so OverlapSphere reports only
    /// colliders on those two layers.
    /// </summary>
    public static int testLayer = 1 << 16 | 1;

    bool locAvailable;
    /// <summary>
    /// Starts at -1, a value eulerAngles.y never takes because Unity keeps it within 0 to 360, so
    /// the first Update always runs the checks.
    /// </summary>
    float lastRot = -1;
    /// <summary>
    /// Forces the first verdict after enabling onto the models, even when it equals the current
    /// locAvailable value.
    /// </summary>
    bool notInit = true;

    void OnEnable()
    {
        previewManager.available = false;
        notInit = true;
    }

    void Update()
    {

        if (transform.position != position || lastRot != transform.eulerAngles.y)
        {
            lastRot = transform.eulerAngles.y;
            position = transform.position;
            bool collide = false;
            Collider[] colliders;
            //ground check
            if (end2 == null && GameManager.instance.customMap && !GameManager.instance.customMap.verifyWater(crosscheck2.position))
            {
                collide = true;
            }
            else
            {
                colliders = Physics.OverlapSphere(end1.transform.position, 0.1f, testLayer);
                for (int i = 0; i < colliders.Length; i++)
                {
                    if (colliders[i].gameObject.layer == 16)
                    {
                        collide = true;
                        break;
                    }
                    if (colliders[i].transform.root.CompareTag("Trees"))
                    {
                        collide = true;
                        // Trees mark a block, but the scan carries on through the remaining
                        // colliders instead of stopping.
                        continue;
                    }
                    if (colliders[i].transform.root.CompareTag("Rail") || colliders[i].transform.CompareTag("Rail"))
                    {
                        collide = true;
                        break;
                    }
                }
            }
            //road check
            if (!collide)
            {
                // Mask of layers 12 and 0; any layer 12 collider or Rail-tagged object at
                // crosscheck1 blocks placement.
                colliders = Physics.OverlapSphere(crosscheck1.transform.position, 0.1f, 1 << 12 | 1);
                for (int i = 0; i < colliders.Length; i++)
                {
                    if (colliders[i].gameObject.layer == 12)
                    {
                        collide = true;
                        break;
                    }
                    if (colliders[i].transform.CompareTag("Rail"))
                    {
                        collide = true;
                        break;
                    }
                }
            }
            if (!collide && end2 != null)
            {
                colliders = Physics.OverlapSphere(end2.transform.position, 0.1f, testLayer);
                for (int i = 0; i < colliders.Length; i++)
                {
                    if (colliders[i].gameObject.layer == 16)
                    {
                        collide = true;
                        break;
                    }
                    if (colliders[i].transform.root.CompareTag("Trees"))
                    {
                        collide = true;
                        continue;
                    }
                    if (colliders[i].transform.root.CompareTag("Rail") || colliders[i].transform.CompareTag("Rail"))
                    {
                        collide = true;
                        break;
                    }
                }
            }
            if (!collide && end3 != null)
            {
                // Only layers 16 and 20 are queried here, and any hit at all blocks placement.
                colliders = Physics.OverlapSphere(end3.transform.position, 0.1f, 1 << 16 | 1 << 20);
                if (colliders.Length > 0)
                {
                    collide = true;
                }
            }

            // The models and the shared flag change only when the verdict flips or on the first
            // check, so SetActive is not repeated on every move.
            if ((locAvailable || notInit) && collide)
            {
                notInit = false;
                locAvailable = false;
                previewManager.available = false;
                gray.SetActive(false);
                red.SetActive(true);
            }
            else if ((!locAvailable || notInit) && !collide)
            {
                notInit = false;
                locAvailable = true;
                previewManager.available = true;
                gray.SetActive(true);
                red.SetActive(false);
            }
        }
    }
}
