/*
 * Checks whether a locomotive preview sits on rails. On any frame where its position or rotation
 * has changed, it tests small spheres (radius 0.1) at two probe points for colliders tagged
 * "Rail". The spot counts as valid only if both probes touch a rail. Only a change in validity
 * updates the inherited available flag and switches between the gray (valid) and red (invalid)
 * objects.
 */
using UnityEngine;

public class LokoPreview : previewManager
{
    public GameObject gray;
    public GameObject red;

    public static int layerMask = 1;

    private Vector3 position;
    private bool locAvailable;
    /// <summary>
    /// Last tested pose; physics queries are skipped while the pose stays the same.
    /// </summary>
    private Quaternion cachedRotation;

    public Transform testA;
    public Transform testB;

    private void OnEnable()
    {
        // Copies the last computed result back into the inherited flag, so a re-enabled preview
        // reports it without waiting for movement.
        available = locAvailable;
    }

    private void Update()
    {
        if (this.transform.position != position || cachedRotation != this.transform.rotation)
        {
            position = this.transform.position;
            cachedRotation = this.transform.rotation;

            bool on_rail = false;

            var colliders = Physics.OverlapSphere(testA.position, 0.1f);

            for (int i = 0; i < colliders.Length; i++)
            {
                if (colliders[i].CompareTag("Rail"))
                {
                    on_rail = true;
                    break;
                }
            }

            if (on_rail)
            {
                // testB is probed only when testA already touches a rail.
                colliders = Physics.OverlapSphere(testB.position, 0.1f);
                on_rail = false;

                for (int i = 0; i < colliders.Length; i++)
                {
                    if (colliders[i].CompareTag("Rail"))
                    {
                        on_rail = true;
                        break;
                    }
                }
            }

            // locAvailable starts false, so an off-rail start changes no visuals until the preview
            // first reaches a rail.
            if (locAvailable && on_rail == false)
            {
                locAvailable = false;
                available = false;
                gray.SetActive(false);
                red.SetActive(true);
            }
            else if(locAvailable == false && on_rail)
            {
                locAvailable = true;
                available = true;
                gray.SetActive(true);
                red.SetActive(false);
            }
        }
    }
}
