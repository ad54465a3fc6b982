/*
 * Keeps a packed bar of clickable warning slots for new cities, factories, big cities, stuck
 * trains, stuck buses and riots. Each display call asks logEvent for the slot of its kind,
 * claiming the next free one if needed, then sets that slot's sprite, tooltip text and count
 * label. remapedIndexes records which kind sits in each slot and lastactiveInedex how many slots
 * are in use; the images, buttons, hints and texts arrays are read by the same slot index.
 * Removing a kind through unlogEvent shifts the later slots left. Clicking a slot moves the
 * builder's transform to the related city or vehicle, cycling through lists when several are stuck
 * or rioting.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class WarningMaker : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake; whichever instance woke last is the one reached through this field.
    /// </summary>
    public static WarningMaker instance;
    public enum warnings
    {
        newCity, factory, bigCity, stuckedTrain, stuckedBus, riot
    }
    /// <summary>
    /// Slot arrays read by the same index as remapedIndexes; with one slot per kind, six entries
    /// are enough to show every kind at once.
    /// </summary>
    public Image[] images;
    public Button[] buttons;
    public toolTipScript[] hints;
    public Text[] texts;
    /// <summary>
    /// Kind shown in each slot; only entries below lastactiveInedex are meaningful.
    /// </summary>
    public warnings[] remapedIndexes;
    /// <summary>
    /// Count of occupied slots, which is also the index of the next free slot.
    /// </summary>
    public int lastactiveInedex;
    /// <summary>
    /// Anchors that moveMinimapUp and moveMinimapDown snap this object to.
    /// </summary>
    public Transform posA, posB;

    public Sprite newCitySprite, newFacSprite, newBigCitySprite, riot, stuckedTrain, stuckedBus;


    /// <summary>
    /// Jump targets for the newCity, factory and bigCity slots; only the latest city of each kind
    /// is kept.
    /// </summary>
    public CityScript lastRevealedCity;
    public CityScript lastRevealedCityFac;
    public CityScript lastRevealedCityBig;

    /// <summary>
    /// Cursors into riotingCities, stuckedTrains and stuckedCars picking the entry the next click
    /// visits; each wraps to 0 after the last entry.
    /// </summary>
    public int riotingDisplay;
    public int trainStuckedDisplay;
    public int carStuckedDisplay;

    public List<TrainScript> stuckedTrains = new List<TrainScript>();
    public List<CarScript> stuckedCars = new List<CarScript>();
    public List<CityScript> riotingCities = new List<CityScript>();
    private void Awake()
    {
        instance = this;

        for (int j = 0; j < buttons.Length; j++)
        {
            // C# for loops share one variable across iterations, so without this copy every
            // listener would see j's final value.
            int i = j;
            buttons[j].onClick.AddListener(delegate
            {
                // The kind is looked up when clicked, so after unlogEvent shifts slots a button
                // acts on whatever kind now sits in its slot.
                switch (remapedIndexes[i])
                {
                    case warnings.newCity:
                        // Places the builder up and to the side, then faces the city; a city at
                        // (10, 0, 20) puts it at (5, 3, 20).
                        MyMovementTycoon.builderInstance.transform.position = lastRevealedCity.transform.position + new Vector3(-5, 3, 0);
                        MyMovementTycoon.builderInstance.transform.LookAt(lastRevealedCity.transform.position);
                        // One-off notices leave the bar once visited; riot and stuck slots stay
                        // until their hide method empties the list.
                        unlogEvent(warnings.newCity);
                        break;
                    case warnings.factory:
                        MyMovementTycoon.builderInstance.transform.position = lastRevealedCityFac.transform.position + new Vector3(-5, 3, 0);
                        MyMovementTycoon.builderInstance.transform.LookAt(lastRevealedCityFac.transform.position);
                        unlogEvent(warnings.factory);
                        break;
                    case warnings.bigCity:
                        MyMovementTycoon.builderInstance.transform.position = lastRevealedCityBig.transform.position + new Vector3(-5, 3, 0);
                        MyMovementTycoon.builderInstance.transform.LookAt(lastRevealedCityBig.transform.position);
                        unlogEvent(warnings.bigCity);
                        break;
                    case warnings.riot:
                        // Visits the city at the cursor, then advances; with three rioting cities,
                        // clicks go 0, 1, 2, 0 and so on.
                        CityScript cs = riotingCities[riotingDisplay];
                        MyMovementTycoon.builderInstance.transform.position = cs.transform.position + new Vector3(-5, 3, 0);
                        MyMovementTycoon.builderInstance.transform.LookAt(cs.transform.position);
                        riotingDisplay++;
                        if(riotingDisplay == riotingCities.Count)
                        {
                            riotingDisplay = 0;
                        }
                        break;
                    case warnings.stuckedTrain:
                        TrainScript ts = stuckedTrains[trainStuckedDisplay];
                        // Vehicles get a closer, lower offset than cities.
                        MyMovementTycoon.builderInstance.transform.position = ts.transform.position + new Vector3(-3f, 1.7f, 0);
                        MyMovementTycoon.builderInstance.transform.LookAt(ts.transform.position);
                        trainStuckedDisplay++;
                        if (trainStuckedDisplay == stuckedTrains.Count)
                        {
                            trainStuckedDisplay = 0;
                        }
                        break;
                    case warnings.stuckedBus:
                        CarScript cs2 = stuckedCars[carStuckedDisplay];
                        MyMovementTycoon.builderInstance.transform.position = cs2.transform.position + new Vector3(-3f, 1.7f, 0);
                        MyMovementTycoon.builderInstance.transform.LookAt(cs2.transform.position);
                        carStuckedDisplay++;
                        if (carStuckedDisplay == stuckedCars.Count)
                        {
                            carStuckedDisplay = 0;
                        }
                        break;
                }
            });
        }
    }

    public void moveMinimapDown()
    {
        transform.position = posB.position;
    }
    public void moveMinimapUp()
    {
        transform.position = posA.position;
    }

    /// <summary>
    /// Repeated calls reuse the same slot and replace the target, so the count label stays hidden.
    /// </summary>
    public void displayNewCity(CityScript city)
    {
        int index = logEvent(warnings.newCity);
        images[index].sprite = newCitySprite;
        texts[index].gameObject.SetActive(false);
        lastRevealedCity = city;
        hints[index].showText = TextHolder.instance.clickToSeeCity + " " + city.name;
    }
    public void displayNewFactory(CityScript city)
    {
        int index = logEvent(warnings.factory);
        images[index].sprite = newFacSprite;
        texts[index].gameObject.SetActive(false);
        lastRevealedCityFac = city;
        hints[index].showText = TextHolder.instance.clickToSeeFactory + " " + city.name;
    }
    public void displayNewBigCity(CityScript city)
    {
        int index = logEvent(warnings.bigCity);
        images[index].sprite = newBigCitySprite;
        texts[index].gameObject.SetActive(false);
        lastRevealedCityBig = city;
        hints[index].showText = TextHolder.instance.clickToSeeCityBig + " " + city.name;
    }
    
    /// <summary>
    /// Every call adds the train, so the same train reported twice is counted twice; a third train
    /// shows "3x" on the label.
    /// </summary>
    public void displayStuckedTrain(TrainScript train)
    {
        int index = logEvent(warnings.stuckedTrain);
        images[index].sprite = stuckedTrain;
        texts[index].gameObject.SetActive(false);
        stuckedTrains.Add(train);
        if (stuckedTrains.Count > 1)
        {
            texts[index].text = stuckedTrains.Count + "x";
            texts[index].gameObject.SetActive(true);
        }
        else
        {
            texts[index].gameObject.SetActive(false);
        }
        hints[index].showText = TextHolder.instance.immobileTrain;
    }

    /// <summary>
    /// Same scheme as displayStuckedTrain, for buses held in stuckedCars.
    /// </summary>
    public void displayStuckedBus(CarScript car)
    {
        int index = logEvent(warnings.stuckedBus);
        images[index].sprite = stuckedBus;
        texts[index].gameObject.SetActive(false);
        stuckedCars.Add(car);
        if (stuckedCars.Count > 1)
        {
            texts[index].text = stuckedCars.Count + "x";
            texts[index].gameObject.SetActive(true);
        }
        else
        {
            texts[index].gameObject.SetActive(false);
        }
        hints[index].showText = TextHolder.instance.immobileCar;
    }

    /// <summary>
    /// List.Remove drops the first matching entry; when the list empties the slot leaves the bar,
    /// otherwise the slot's label is refreshed.
    /// </summary>
    public void hideBus(CarScript car)
    {
        stuckedCars.Remove(car);
        if (stuckedCars.Count == 0)
        {
            unlogEvent(warnings.stuckedBus);
        }
        else
        {
            // Scans the occupied slots for the one holding this kind, since its position changes
            // as others are removed.
            for (int i = 0; i < lastactiveInedex; i++)
            {
                if (remapedIndexes[i] == warnings.stuckedBus)
                {
                    if (stuckedCars.Count > 1)
                    {
                        texts[i].text = stuckedCars.Count + "x";
                        texts[i].gameObject.SetActive(true);
                    }
                    else
                    {
                        texts[i].gameObject.SetActive(false);
                    }
                    // Keeps the cursor in range after shrinking: with three buses and the cursor
                    // at 2, one removal leaves two buses and the cursor steps back to 1.
                    if (carStuckedDisplay == stuckedCars.Count)
                    {
                        carStuckedDisplay--;
                    }
                    break;
                }
            }
        }
    }
    /// <summary>
    /// Mirrors hideBus for trains: empty list removes the slot, otherwise the label and cursor are
    /// adjusted.
    /// </summary>
    public void hideTrain(TrainScript train)
    {
        stuckedTrains.Remove(train);
        if (stuckedTrains.Count == 0)
        {
            unlogEvent(warnings.stuckedTrain);
        }
        else
        {
            for (int i = 0; i < lastactiveInedex; i++)
            {
                if (remapedIndexes[i] == warnings.stuckedTrain)
                {
                    if (stuckedTrains.Count > 1)
                    {
                        texts[i].text = stuckedTrains.Count + "x";
                        texts[i].gameObject.SetActive(true);
                    }
                    else
                    {
                        texts[i].gameObject.SetActive(false);
                    }
                    // A cursor equal to the new count would point past the end on the next click,
                    // so it steps back one.
                    if(trainStuckedDisplay == stuckedTrains.Count)
                    {
                        trainStuckedDisplay--;
                    }
                    break;
                }
            }
        }
    }
    /// <summary>
    /// Tooltip names the newest rioting city; the label shows the total count once more than one
    /// city riots.
    /// </summary>
    public void displayRiot(CityScript city)
    {
        int index = logEvent(warnings.riot);
        images[index].sprite = riot;
        riotingCities.Add(city);
        if (riotingCities.Count > 1)
        {
            texts[index].text = riotingCities.Count + "x";
            texts[index].gameObject.SetActive(true);
        }
        else
        {
            texts[index].gameObject.SetActive(false);
        }
        hints[index].showText = TextHolder.instance.overcrowdedPlatforms + " " + city.name;
    }
    /// <summary>
    /// Same shape as hideBus, and it also rewrites the tooltip to name the city the next click will
    /// visit.
    /// </summary>
    public void hideRiot(CityScript city)
    {
        riotingCities.Remove(city);
        if (riotingCities.Count == 0)
        {
            unlogEvent(warnings.riot);
        }
        else
        {
            for (int i = 0; i < lastactiveInedex; i++)
            {
                if (remapedIndexes[i] == warnings.riot)
                {
                    if (riotingCities.Count > 1)
                    {
                        texts[i].text = riotingCities.Count + "x";
                        texts[i].gameObject.SetActive(true);
                    }
                    else
                    {
                        texts[i].gameObject.SetActive(false);
                    }
                    // Must run before the tooltip line below, which indexes riotingCities with
                    // this cursor and would otherwise read one past the end.
                    if(riotingDisplay == riotingCities.Count)
                    {
                        riotingDisplay--;
                    }
                    hints[i].showText = TextHolder.instance.overcrowdedPlatforms + " " + riotingCities[riotingDisplay].name;
                    break;
                }
            }
        }
    }

    //for finding the correct event index and fit it in both arrays (moving indexes)
    public int logEvent(warnings whatReturn)
    {
        // Returns the existing slot when the kind is already shown, so each kind holds at most one
        // slot.
        for (int i = 0; i < lastactiveInedex; i++)
        {
            if(remapedIndexes[i] == whatReturn)
            {
                return i;
            }
        }
        // Claims the next free slot: with two slots used, a new kind goes to slot 2, the count
        // becomes 3, and 2 is returned. Sprite, label and tooltip are left for the caller to set.
        remapedIndexes[lastactiveInedex] = whatReturn;
        images[lastactiveInedex].gameObject.SetActive(true);
        lastactiveInedex++;
        return lastactiveInedex - 1;
    }
    /// <summary>
    /// Removes the slot of this kind and shifts later slots down one place so the bar stays packed.
    /// The count labels in texts are shifted along with them.
    /// </summary>
    public void unlogEvent(warnings whatReturn)
    {
        // Becomes true at the matching slot; from the next slot on, each entry is copied one place
        // left.
        bool mod = false;
        for (int i = 0; i < lastactiveInedex; i++)
        {
            // The copy is tested before the match check, so the matched slot itself is overwritten
            // by its neighbour rather than copied.
            if (mod)
            {
                remapedIndexes[i - 1] = remapedIndexes[i];
                images[i - 1].sprite = images[i].sprite;
                hints[i - 1].showText = hints[i].showText;
                texts[i - 1].text = texts[i].text;
                texts[i - 1].gameObject.SetActive(texts[i].gameObject.activeSelf);
            }
            if (remapedIndexes[i] == whatReturn)
            {
                mod = true;
                // A match in the last occupied slot needs no shifting; that slot is hidden and the
                // count drops by one.
                if(i == lastactiveInedex - 1)
                {
                    images[i].gameObject.SetActive(false);
                    lastactiveInedex--;
                    // The slot's tooltip is only closed when tooltips are turned on.
                    if (!toolTipScript.hideToolTips)
                    {
                        hints[i].manualExit();
                    }
                    return;
                }
            }
        }
        // After a shift, e.g. slots [newCity, riot, factory] with riot removed: factory moves to
        // slot 1, the count goes from 3 to 2, and slot 2 is hidden below.
        if(lastactiveInedex == 0)
        {
            return;
        }
        lastactiveInedex--;
        // The old last slot now repeats the one before it, so it is hidden.
        images[lastactiveInedex].gameObject.SetActive(false);
        if (!toolTipScript.hideToolTips)
        {
            hints[lastactiveInedex].manualExit();
        }
    }
}
