/*
 * A station that keeps one pending train per lane in pendingTrains and refreshes the station
 * canvas when a lane changes. instantiateStation builds a station from saved data and registers it
 * with its city. The lane and stop-time queries here are defaults that derived stations can
 * override.
 */
using UnityEngine;

public class TrainStation : Station
{
    public railScript_Tycoon rail;
    public TrainScript[] pendingTrains;
    public Transform[] railPositionReplacements;

    /// <summary>
    /// Adds a wagon to the train logged in lane vehicleIndex, but only if that train reports room
    /// for one.
    /// </summary>
    public override void addVagoon(int vehicleIndex, bool resources)
    {
        if (pendingTrains[vehicleIndex].canAddVagoon())
        {
            pendingTrains[vehicleIndex].AddVagoon(resources);
        }
    }

    public virtual void rotateTrain(int lane, TrainScript train)
    {
    }

    public static StationScript instantiateStation(Vector3 position, Vector3 rotation, int level, int city, System.Collections.Generic.List<TesterScript> lockQuarters)
    {
        GameObject newStation = Instantiate(GameManager.instance.TrainStation, position, Quaternion.Euler(rotation));
        StationScript script = newStation.GetComponent<StationScript>();
        script.city = GameManager.instance.citiesRevealed[city];
        script.city.allTrainStations.Add((TrainStation)script);
        script.city.allStations.Add(script);
        script.loaded = true;
        script.lockedQuarters = lockQuarters;
        // Levels other than 1 go through SetLevelFromLoad. Level 1 allocates one pending slot per
        // lane here and adds the station's passenger capacity to the city bonus before
        // updateLimits recalculates.
        if (level != 1)
        {
            script.SetLevelFromLoad(level);
        }
        else
        {
            script.pendingTrains = new TrainScript[script.lanes];
            script.city.passangerCapacityBonusFromStations += script.passangerCapacity;
            script.city.updateLimits();
        }
        return script;
    }

    /// <summary>
    /// By default this always returns lane 0 with a stop time of 0.76.
    /// </summary>
    public virtual int getFreeLane(out float targetStopTime,TrainScript incomingTrain)
    {
        targetStopTime = 0.76f;
        return 0;
    }

    public virtual bool getFreeLaneCheck()
    {
        return true;
    }

    /// <summary>
    /// Clears only the first lane holding the train, then refreshes the station canvas if it is
    /// open on this station.
    /// </summary>
    public void unlogTrain(TrainScript train)
    {
        for (var i = 0; i < lanes; i++)
        {
            if(pendingTrains[i] == train)
            {
                pendingTrains[i] = null;
                if(GUI_Tycoon.instance.stationCanvas.activated && GUI_Tycoon.instance.stationCanvas.activeStation == this)
                {
                    GUI_Tycoon.instance.stationCanvas.updateTrainChanges();
                }
                return;
            }
        }
    }

    /// <summary>
    /// Searches the lanes the same way as unlogTrain, but puts newTrain into the matching lane
    /// instead of clearing it.
    /// </summary>
    public void replaceTrain(TrainScript train,TrainScript newTrain)
    {
        for (var i = 0; i < lanes; i++)
        {
            if (pendingTrains[i] == train)
            {
                pendingTrains[i] = newTrain;
                if (GUI_Tycoon.instance.stationCanvas.activated && GUI_Tycoon.instance.stationCanvas.activeStation == this)
                {
                    GUI_Tycoon.instance.stationCanvas.updateTrainChanges();
                }
                return;
            }
        }
    }
}
