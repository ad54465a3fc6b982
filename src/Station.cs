/*
 * Base station component whose virtual members default to no-ops or permissive answers: no train
 * on any lane, room on every lane and level-up always succeeding. The station panel drives these
 * members.
 */
using System.Collections.Generic;
using UnityEngine;

public class Station : MonoBehaviour
{
    public CityScript city;
    public int passangerCapacity;
    public float Cost;
    public List<TesterScript> lockedQuarters = new List<TesterScript>();
    public const int mask = 1 << 12 | 1 << 9 | 1;
    public int lanes = 2;
    public int level = 1;

    public virtual TrainScript getTrainAtLane(int lane)
    {
        return null;
    }

    public virtual void addVehicle(int prefabIndex, int laneIndex)
    {

    }

    public virtual void addVagoon(int vehicleIndex, bool resources)
    {

    }

    public virtual bool hasFreeSpaceForVehicle(int lane)
    {
        return true;
    }

    public virtual void RemoveStation()
    {

    }

    public virtual bool levelUp()
    {
        return true;
    }
}
