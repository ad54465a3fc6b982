/*
 * Drives one UI row that shows a train's movement status, wagon makeup, passenger and resource
 * load, and the stops on its route. Init sets the locomotive sprite, fills the row once, and wires
 * click handlers for the route tooltips and the camera jump. UpdateStat compares the train against
 * cached values and rewrites texts only when they change. It then calls updateTrackChanges, which
 * ends by calling updateTargetStationData.
 */
using UnityEngine;
using UnityEngine.UI;

public class RowTrain : MonoBehaviour
{
    public Image icon;
    public Image[] iconVagon;
    public Text[] iconVagont;
    public Button[] routeIcons;
    public Text[] routeTexts;

    public Image resourceIcon;
    public Text[] routetexts;
    public Text passengersCap;
    public Text resourcesText;
    public Transform currentStation;
    /// <summary>
    /// The last target station drawn; the marker is repositioned only when train.targetStation
    /// differs from this.
    /// </summary>
    TrainStation targetStationCache;

    public Text statusText;
    enum state {running, stopped, inStation, unknown}; 
    /// <summary>
    /// Starts as unknown so the first UpdateStat always writes a status text.
    /// </summary>
    state busState = state.unknown;

    public TrainScript train;

    public Button iconBtn;

    int lastPop = -1;
    /// <summary>
    /// These start at -1, so the first UpdateStat sees a changed wagon count (Count is never
    /// negative) and builds the icons.
    /// </summary>
    int lastPasVagons = -1;
    int lastResVagons = -1;
    int lastPassengers = -1;

    public void UpdateStat()
    {

        // Being on a station rail takes priority over speed, so a train moving through a station
        // still shows as in station.
        if (train.onThisRail.stationRail) //na stacji
        {
            if (busState != state.inStation)
            {
                busState = state.inStation;
                statusText.text = TextHolder.instance.inStation;
            }
        }
        else if (train.trainSpeed > 0) //w ruchu
        {
            if (busState != state.running)
            {
                busState = state.running;
                statusText.text = TextHolder.instance.running;
            }
        }
        else //stoi
        {
            if (busState != state.stopped)
            {
                busState = state.stopped;
                statusText.text = TextHolder.instance.stopped;
            }
        }

        // A capacity or wagon count change rebuilds wagon icons and the passenger text; otherwise
        // only the passenger count is refreshed.
        if (train.passangersCapacity != lastPasVagons || train.vagons.Count != lastResVagons)
        {
            lastPasVagons = train.passangersCapacity;
            lastResVagons = train.vagons.Count;

            if (lastPasVagons == 0) { passengersCap.text = "-"; }
            else { passengersCap.text = train.passangersUnsorted + " / " + lastPasVagons; }


            // Index of the next free wagon-icon slot: passenger wagons take the first slot, goods
            // the next.
            int typeOfIcon = 0;

            int goodsInVagons = 0;
            int peopleInVagons = 0;
            // Index 0 of vagons is skipped, and every other non-passenger type counts as goods;
            // for [A, passanger, B, passanger] this gives 2 people and 1 goods.
            for (int i = 1; i < train.vagons.Count; i++)
            {
                if (train.vagons[i].type == GameManager.Resource.passanger) { peopleInVagons++; }
                else { goodsInVagons++; }
            }
            if (peopleInVagons > 0)
            {
                iconVagon[typeOfIcon].gameObject.SetActive(true);
                iconVagon[typeOfIcon].sprite = GUI_Tycoon.instance.humanVagon;
                iconVagont[typeOfIcon].text = peopleInVagons.ToString();
                typeOfIcon++;
            }


            if (goodsInVagons > 0)
            {
                iconVagon[typeOfIcon].gameObject.SetActive(true);
                iconVagon[typeOfIcon].sprite = GUI_Tycoon.instance.resourcesVagon;
                iconVagont[typeOfIcon].text = goodsInVagons.ToString();
                typeOfIcon++;
            }


            // Hides the unused slots up to two, e.g. with only goods wagons slot 0 shows goods and
            // slot 1 is hidden; iconVagon needs at least two entries.
            for (; typeOfIcon < 2; typeOfIcon++)
            {
                iconVagon[typeOfIcon].gameObject.SetActive(false);
            }
        }
        else if (lastPassengers != train.passangersUnsorted)
        {
            lastPassengers = train.passangersUnsorted;

            if (lastPasVagons == 0) { passengersCap.text = "-"; }
            else { passengersCap.text = lastPassengers + " / " + lastPasVagons; }
        }

        if (train.ResourcesCapacity == 0) { resourceIcon.gameObject.SetActive(false); }
        else
        {
            // The shown maximum is ResourcesCapacity times the level, but never less than twice
            // the capacity: capacity 10 gives 20 at level 1 and 30 at level 3.
            resourcesText.text = train.materialsUnsorted + " / " + (train.ResourcesCapacity * Mathf.Max(train.level, 2));

            int maxRes = 0;
            int maxResId = 0;

            // Picks the largest of the first five entries; the strict comparison keeps the lowest
            // index on ties, and all zeros leave the icon hidden.
            for (int i = 0; i < 5; i++)
            {
                if (train.materialsSorted[i] > maxRes)
                {
                    maxRes = train.materialsSorted[i];
                    maxResId = i;
                }
            }
            if (maxRes == 0) { resourceIcon.gameObject.SetActive(false); }
            else
            {
                resourceIcon.gameObject.SetActive(true);
                resourceIcon.sprite = GameManager.instance.getProduction((GameManager.Resource)maxResId);
            }
        }

        updateTrackChanges();

    }

    public void Init() 
    {
        icon.sprite = train.lokoSprite;
        UpdateStat();

        for (int i = 0; i < routeIcons.Length; i++)
        {
            // A per-iteration copy is needed because the for variable is shared, so every lambda
            // would otherwise see the final value of i.
            var saveIndex = i;
            routeIcons[i].onClick.AddListener(() =>
            {
                dataDisplay.instance.tooltipGOColor.SetActive(true);
                // The route is read at click time, so the tooltip follows later route changes.
                dataDisplay.instance.toolTipsColor.text = train.runThisRoute.citiesOnRoute[saveIndex].name;
                dataDisplay.instance.toolTipsImgColor.color = GameManager.instance.getColour(train.runThisRoute.citiesOnRoute[saveIndex].typeOfCity);
                // When useGreenTerrain is 2 or more, the city-type material is also applied,
                // matching updateTrackChanges.
                if (terrainColorisator.useGreenTerrain >= 2)
                {
                    dataDisplay.instance.toolTipsImgColor.material = GUI_Tycoon.instance.backgroundBlindPass[(int)train.runThisRoute.citiesOnRoute[saveIndex].typeOfCity];
                }
                dataDisplay.instance.tooltipGOColor.transform.position = routeIcons[saveIndex].transform.position;

            });
        }

        iconBtn.onClick.AddListener(() =>
        {
            // Places the builder camera one unit to the side and 1.25 up from the train, turns it
            // toward the train and closes the data panel.
            MyMovementTycoon.builderInstance.transform.position = train.transform.position + new Vector3(1, 1.25f ,0);
            MyMovementTycoon.builderInstance.transform.LookAt(train.transform);
            dataDisplay.instance.gameObject.SetActive(false);
        });
    }
    public void updateTargetStationData()
    {
        if (targetStationCache != train.targetStation)
        {
            // A null target hides the marker; its x is aligned with the icon at train.routeIndex,
            // which must lie within routeIcons.
            currentStation.gameObject.SetActive(train.targetStation != null);
            currentStation.position = new Vector3(routeIcons[train.routeIndex].transform.position.x, currentStation.position.y, currentStation.position.z);
            targetStationCache = train.targetStation;
        }
    }

    void updateTrackChanges()
    {
        // Shows one icon per route city and hides the rest, e.g. 3 cities with 5 icons shows 0 to
        // 2; cities beyond the icon count are not shown.
        for(int i = 0; i < routeIcons.Length; i++)
        {
            if(i < train.runThisRoute.citiesOnRoute.Count)
            {
                routeIcons[i].gameObject.SetActive(true);
                routeIcons[i].image.color = GameManager.instance.ColorsOfCities[(int)train.runThisRoute.citiesOnRoute[i].typeOfCity];
                if (terrainColorisator.useGreenTerrain >= 2)
                {
                    routeIcons[i].image.material = GUI_Tycoon.instance.backgroundBlindPass[(int)train.runThisRoute.citiesOnRoute[i].typeOfCity];
                }
                routeTexts[i].text =  train.runThisRoute.citiesOnRoute[i].shortcut;
            }
            else
            {
                routeIcons[i].gameObject.SetActive(false);
            }
        }
        // Runs after the icons are laid out, so the marker takes the position of the current icon.
        updateTargetStationData();
    }
}
