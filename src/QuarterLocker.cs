/*
 * While enabled, each lock position passes its colliders within 0.2 on layer mask 512 to lockZone
 * of a TesterScript. Disabling calls unlockZones and then forgets that script.
 */
using UnityEngine;

public class QuarterLocker : MonoBehaviour
{
    public Transform[] lockPositions;
    private TesterScript lockedQuarter;
    private void OnEnable()
    {
        for (int i = 0; i < lockPositions.Length; i++)
        {
            Collider[] hits = Physics.OverlapSphere(lockPositions[i].position, 0.2f, 512);
            for (int j = 0; j < hits.Length; j++)
            {
                if(lockedQuarter == null)
                {
                    // The script is taken from the first hit's root only, and every later hit
                    // locks on that same script.
                    lockedQuarter = hits[j].transform.root.gameObject.GetComponent<TesterScript>();
                }
                lockedQuarter.lockZone(hits[j].gameObject);
            }
        }
    }
    private void OnDisable()
    {
        if(lockedQuarter == null)
        {
            return;
        }
        lockedQuarter.unlockZones();
        lockedQuarter = null;
    }


}
