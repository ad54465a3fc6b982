/*
 * Toggles a train's smoke emitter each time a trigger collider on layer 18 enters, but not while a
 * save is loading. During loading, Start instead turns the smoke off if a layer 16 collider lies
 * within 0.25 units.
 */
using UnityEngine;

public class TrainSmokeTurnerOff : MonoBehaviour
{
    public TrainScript train;

    public void OnTriggerEnter(Collider col)
    {
        if (col.transform.gameObject.layer == 18 && col.isTrigger && !SaveGame.loading)
        {
            if (train.smokeIsOff)
            {
                train.smokeIsOff = false;
                train.emiter.enabled = true;
            }
            else
            {
                train.smokeIsOff = true;
                train.emiter.enabled = false;
            }
        }
    }

    void Start()
    {
        if (!SaveGame.loading)
            return;

        Collider[] hitColliders = Physics.OverlapSphere
          (transform.position, 0.25f, 1 << 16);

        if (hitColliders.Length > 0)
        {
            train.smokeIsOff = true;
            train.emiter.enabled = false;
        }
    }
}
