/*
 * Decides whether a train station may be placed at the preview's current position and shows the
 * gray or the red marker to match. Update reruns the checks only when the transform has moved. The
 * spot needs a revealed city within station range, and it must not be locked by an existing
 * station at end1 or end2, or by trees, a town hall or a mountain near end3. The result goes into
 * the inherited available flag. OnEnable clears that flag and sets notInit so the next evaluation
 * always redraws.
 */
using UnityEngine;

public class TRainStationPreview : previewManager
{
    public GameObject gray;
    public GameObject red;
    public Transform end1;
    public Transform end2;
    public Transform end3;

    private Vector3 position;
    private bool locAvailable;
    /// <summary>
    /// Forces the first evaluation after enabling to set the markers, even when the outcome already
    /// matches locAvailable.
    /// </summary>
    private bool notInit = true;

    void OnEnable()
    {
        available = false;
        notInit = true;
    }

    // Update is called once per frame
    void Update()
    {
        if (transform.position != position)
        {
            position = transform.position;
            bool hasStation = false;
            for (var i = 0; i < GameManager.instance.cities.Count; i++)
            {
                // Only revealed cities count, and stationDistances is indexed by the city's level,
                // so a level 2 city uses stationDistances[2] as its radius.
                if(GameManager.instance.cities[i].revealed)
                    if(Vector3.Distance(transform.position, GameManager.instance.cities[i].gameObject.transform.position) <= GameManager.instance.stationDistances[GameManager.instance.cities[i].level])
                    {
                        hasStation = true;
                        break;
                    }
            }

            bool locked = false;
            // Only layer 0 is searched. The loop stops at the first collider whose root is tagged
            // Trees, whether or not that root carries a StationScript.
            Collider[] hitColliders = Physics.OverlapSphere(end1.position, 0.1f, 1 << 0);
            for (int i = 0; i < hitColliders.Length; i++)
            {
                if (hitColliders[i].transform.root.CompareTag("Trees"))
                {
                    if (hitColliders[i].transform.root.gameObject.GetComponent<StationScript>() != null)
                    {
                        locked = true;
                    }
                    break;
                }
            }

            if (!locked)
            {
                hitColliders = Physics.OverlapSphere(end2.position, 0.1f, 1 << 0);
                for (int i = 0; i < hitColliders.Length; i++)
                {
                    if (hitColliders[i].transform.root.CompareTag("Trees"))
                    {
                        if (hitColliders[i].transform.root.gameObject.GetComponent<StationScript>() != null)
                        {
                            locked = true;
                        }
                        break;
                    }
                }
            }

            if (!locked)
            {
                // Unlike the end checks, this wider sphere tests each collider's own tag, not its
                // root's.
                hitColliders = Physics.OverlapSphere(end3.position, 0.85f, 1 << 0);
                for (int i = 0; i < hitColliders.Length; i++)
                {
                    if (hitColliders[i].CompareTag("Trees"))
                    {
                        locked = true;
                        break;
                    }
                    if (hitColliders[i].CompareTag("TownHall"))
                    {
                        locked = true;
                        break;
                    }
                    if (hitColliders[i].CompareTag("Mountain"))
                    {
                        locked = true;
                        break;
                    }
                }
            }
            
            // Markers switch only when the outcome flips from locAvailable or on the first pass,
            // so a move that keeps the same result makes no SetActive calls.
            if(locAvailable || notInit)
                if (!hasStation || locked)
                {
                    notInit = false;
                    locAvailable = false;
                    available = false;
                    gray.SetActive(false);
                    red.SetActive(true);
                    return;
                }

            if (!locAvailable || notInit)
                if (hasStation && !locked)
                {
                    notInit = false;
                    locAvailable = true;
                    available = true;
                    gray.SetActive(true);
                    red.SetActive(false);
                    return;
                }
        }
    }
}
