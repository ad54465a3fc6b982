/*
 * Checks what the running game shows: the statistics window, the warnings bar, the city labels,
 * tooltips, the minimap and the camera. NewGame fixes the seed and steps through difficulties
 * before Play starts the game and closes the first announcement, so every test begins in the same
 * world whatever ran earlier. Tests then act through action strings or by setting game fields
 * directly, read shown text from the "dump" output as "Type.field: text" lines, and compare it
 * with the game's state. Camera jumps are checked as a city's position plus (5, 3, 0) from the
 * city list or (-5, 3, 0) from warnings and minimap.
 */
using System.Linq;
using UnityEngine;
using Xunit;

// Information on screen: statistics window, warnings bar, city labels, tooltips, minimap, camera.
public class ScreenTests : HostRun
{
    /// <summary>
    /// The camera's transform is the builder's, so positions and angles below are read from it.
    /// </summary>
    static Transform Camera => MyMovementTycoon.builderInstance.transform;
    static dataDisplay Window => (dataDisplay)Host.Script("dataDisplay");

    void NewGame(GameManager.Difficulty difficulty, params string[] actions)
    {
        // After this, the seed is fixed and the difficulty button is clicked until the wanted
        // difficulty is selected.
        Start("click:Menu.NewGame");
        // The same world on every run, whichever tests ran before.
        GameManager.seed = 1;
        while (GameManager.difficulty != difficulty) Run("click:Menu.Difficulty");
        Play(actions);
    }

    // The home town's factory is announced at once; the player closes the announcement.
    void Play(params string[] actions)
    {
        // One frame lets the announcement appear before it is closed; the sixty frames after let
        // the game run on before the test's own actions.
        Run("click:Menu.play", "frames:1", "click:GUI_Tycoon.newCityClose", "frames:60");
        Run(actions);
    }

    [Fact]
    public void StatisticsWindowOpensOnTabAndListsRevealedCities()
    {
        NewGame(GameManager.Difficulty.easy, "key:Tab", "frames:1");
        Assert.True(Window.isActiveAndEnabled);
        // Fees are shown with a leading minus, as costs.
        Assert.Contains("dataDisplay.feesCurrent: -", Run("dump"));

        Run("click:dataDisplay.citiesBtn");
        CityScript city = GameManager.instance.citiesRevealed[1];
        // The list has one row per revealed city, in the same order.
        Assert.Equal(GameManager.instance.citiesRevealed, Window.cities.Select(row => row.city));
        Assert.Contains("cityRow.cityName: " + city.name, Run("dump"));

        Run("click:dataDisplay.cities[1].btn");
        // Clicking a row moves the camera to that city plus (5, 3, 0) and closes the window; the
        // charts button reopens it and Tab closes it again.
        Assert.Equal(city.transform.position + new Vector3(5, 3, 0), Camera.position);
        Assert.False(Window.isActiveAndEnabled);
        Run("click:GUI_Tycoon.chartsData");
        Assert.True(Window.isActiveAndEnabled);
        Run("key:Tab");
        Assert.False(Window.isActiveAndEnabled);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void StatisticsTabsShowThePaymentsOfTheRunningGame()
    {
        NewGame(GameManager.Difficulty.medium, "key:Tab", "frames:1");
        // A fare of 50 with 4 bus passengers, a fee of 30 and a train running cost of 20; costs
        // show as negatives below.
        DataStorage.instance.addPayment(DataStorage.kindOfPayment.fare, 50, DataStorage.kindOfSource.bus, 4);
        DataStorage.instance.addPayment(DataStorage.kindOfPayment.fee, 30);
        DataStorage.instance.addPayment(DataStorage.kindOfPayment.run, 20, DataStorage.kindOfSource.train);
        // Expected rewards and balance come from a newly made outputData rather than from
        // written-out numbers.
        var money = new DataStorage.outputData();

        string shown = Run("click:dataDisplay.moneyBtn", "dump");
        Assert.Contains("dataDisplay.faresCurrent: 50", shown);
        Assert.Contains("dataDisplay.feesCurrent: -30", shown);
        Assert.Contains("dataDisplay.runCurrent: -20", shown);
        Assert.Contains("dataDisplay.rewardsCurrent: " + money.rewardsCurrent, shown);
        // The balance is the sum of the five current parts: fares, fees, runs, rewards and
        // purchases.
        Assert.Contains("dataDisplay.bilanceCurrent: " + (money.faresCurrent + money.feesCurrent + money.runsCurrent + money.rewardsCurrent + money.purchasesCurrent), shown);

        shown = Run("click:dataDisplay.chartsBtn", "dump");
        Assert.Contains("dataDisplay.busesIncome: 50", shown);
        Assert.Contains("dataDisplay.busesPassengers: 4", shown);
        Assert.Contains("dataDisplay.trainsCost: -20", shown);
        // Total profit is bus income 50 minus train cost 20, giving 30; the fee of 30 is not part
        // of it.
        Assert.Contains("dataDisplay.totalProfit: 30", shown);

        // The other tabs are only opened, to check that none throws.
        foreach (string tab in new[] { "trainsBtn", "busesBtn", "airBtn" }) Run("click:dataDisplay." + tab);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void WarningsBarLogsEventsAndClicksMoveTheCameraToThem()
    {
        NewGame(GameManager.Difficulty.easy);
        WarningMaker bar = WarningMaker.instance;
        // Finds the first active slot holding that kind of warning and clicks its button; were the
        // kind absent, IndexOf would give -1.
        string Click(WarningMaker.warnings kind) => Run("click:WarningMaker.buttons[" + System.Array.IndexOf(bar.remapedIndexes, kind, 0, bar.lastactiveInedex) + "]");
        // At the start only the factory announcement occupies a slot.
        Assert.Equal(new[] { WarningMaker.warnings.factory }, bar.remapedIndexes.Take(bar.lastactiveInedex));

        // A delivery reveals a city; two cities fill with passengers over their capacity.
        GameManager.instance.revealCity();
        Run("frames:1");
        var cities = GameManager.instance.citiesRevealed;
        // Every city but the home town gets one passenger over capacity, so both start rioting.
        foreach (CityScript c in cities.Skip(1)) c.passangers = c.passangersapacity + 1;
        Run("frames:1");
        bar.displayNewBigCity(cities[0]);
        // Slots fill in the order the events happened, one per kind.
        Assert.Equal(new[] { WarningMaker.warnings.factory, WarningMaker.warnings.newCity, WarningMaker.warnings.riot, WarningMaker.warnings.bigCity },
            bar.remapedIndexes.Take(bar.lastactiveInedex));
        // The riot slot counts its two rioting cities.
        Assert.Equal("2x", bar.texts[2].text);
        // The new-city hint names the city just revealed.
        Assert.Contains(cities[2].name, bar.hints[1].showText);

        Click(WarningMaker.warnings.newCity);
        // Visiting the new city frees its slot, and the later ones move down.
        Assert.Equal(cities[2].transform.position + new Vector3(-5, 3, 0), Camera.position);
        Assert.Equal(new[] { WarningMaker.warnings.factory, WarningMaker.warnings.riot, WarningMaker.warnings.bigCity }, bar.remapedIndexes.Take(bar.lastactiveInedex));
        // Riot clicks cycle through riotingCities, 0, 1 and back to 0, and the slot stays while
        // cities still riot.
        Click(WarningMaker.warnings.riot);
        Assert.Equal(bar.riotingCities[0].transform.position + new Vector3(-5, 3, 0), Camera.position);
        Click(WarningMaker.warnings.riot);
        Assert.Equal(bar.riotingCities[1].transform.position + new Vector3(-5, 3, 0), Camera.position);
        Click(WarningMaker.warnings.riot);
        Assert.Equal(bar.riotingCities[0].transform.position + new Vector3(-5, 3, 0), Camera.position);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void CityLabelsShowTheirCitiesAndShowMoreRevealsThePassengers()
    {
        // Paused, so that the city doesn't grow between the label's update and the dump.
        NewGame(GameManager.Difficulty.easy, "key:Space", "frames:1");
        var labels = GUI_Tycoon.instance.allcitiesData;
        // One label per revealed city, in the same order.
        Assert.Equal(GameManager.instance.citiesRevealed, labels.Select(l => l.cityData));
        DisplayCityData home = labels[0];
        Assert.True(home.isActiveAndEnabled);
        string shown = Run("dump");
        Assert.Contains("DisplayCityData.nameText: " + GameManager.homeTownname, shown);
        Assert.Contains("DisplayCityData.populationText: " + home.cityData.population, shown);
        // The passenger count shown is nextPassangerSorting minus one.
        Assert.Contains("DisplayCityData.passangersText: " + (home.cityData.nextPassangerSorting - 1), shown);

        Run("click:GUI_Tycoon.allcitiesData[0].showMore");
        Assert.True(home.rollup.activeSelf);
        // Waiting groups with passengers, largest first, must match the rolled-up texts in order,
        // and as many of the first six type icons must be active.
        int[] waiting = home.cityData.passangersSorted.Where(n => n > 0).OrderByDescending(n => n).ToArray();
        Assert.Equal(waiting.Select(n => n.ToString()), home.rolledUpPassangerTexts.Take(waiting.Length).Select(t => t.text));
        Assert.Equal(waiting.Length, home.rolledUpPassangerTypes.Take(6).Count(i => i.gameObject.activeSelf));
        Run("click:GUI_Tycoon.allcitiesData[0].showMore");
        Assert.False(home.rollup.activeSelf);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void TooltipShowsAfterASecondUnlessTooltipsAreHidden()
    {
        // The toggle set to true lets tooltips show; 30 frames over the charts hint are not yet
        // enough, 61 in all are.
        NewGame(GameManager.Difficulty.easy, "toggle:GUI_Tycoon.hideTooltips=true", "enter:GameTextSync.chartsTT", "frames:30");
        GameObject tooltip = GUI_Tycoon.instance.tooltipGO;
        Assert.False(tooltip.activeSelf);
        string shown = Run("frames:31", "dump");
        Assert.True(tooltip.activeSelf);
        Assert.Contains("GUI_Tycoon.toolTips: " + TextHolder.instance.openDataOverview, shown);
        Run("exit:GameTextSync.chartsTT");
        Assert.False(tooltip.activeSelf);

        // With the toggle false the tooltip stays hidden after the same 61 frames.
        Run("toggle:GUI_Tycoon.hideTooltips=false", "enter:GameTextSync.chartsTT", "frames:61");
        Assert.False(tooltip.activeSelf);
    }

    [Fact]
    public void MinimapPaintsTreesShowsCityIconsAndZoomsWithinItsLimits()
    {
        NewGame(GameManager.Difficulty.easy);
        minimapScript map = minimapScript.instance;
        Vector3 tree = Engine.SceneObjects().First(g => g.name == "GameManager.ForrestBase(Clone)").transform.position;
        // The minimap's pixel for a world point is ((floor z + 256) * 2, 1023 - (floor x + 256) *
        // 2): a tree at x 0, z 0 falls on pixel (512, 511).
        Assert.Equal(map.colorsOfTrees[0], map.mapWorkspace.GetPixel((Mathf.FloorToInt(tree.z) + 256) * 2, 1023 - (Mathf.FloorToInt(tree.x) + 256) * 2));

        MinimapCityScript[] icons = Object.FindObjectsOfType<MinimapCityScript>();
        // Sorted by name on both sides, since FindObjectsOfType gives no fixed order.
        Assert.Equal(GameManager.instance.citiesRevealed.OrderBy(c => c.name), icons.Select(i => i.refCity).OrderBy(c => c.name));
        MinimapCityScript icon = icons.First(i => i.refCity != GameManager.instance.citiesRevealed[0]);
        // The icon's background is the color listed for its city's type, and its label is the
        // city's shortcut.
        Assert.Equal(GameManager.instance.ColorsOfCities[(int)icon.refCity.typeOfCity], icon.backGround.color);
        Assert.Equal(icon.refCity.shortcut, icon.cityName.text);
        icon.OnPointerClick(new UnityEngine.EventSystems.PointerEventData());
        Assert.Equal(icon.refCity.transform.position + new Vector3(-5, 3, 0), Camera.position);

        Run("key:PageUp");
        // One frame of PageUp raises the zoom from 1 by the frame time.
        Assert.Equal(1f + Engine.FrameTime, map.ZoomLevel, 4);
        // Holding on, zoom stops at MaxZoom, and PageDown stops it at MinZoom.
        for (int i = 0; i < 40; i++) Run("key:PageUp");
        Assert.Equal(map.MaxZoom, map.ZoomLevel);
        for (int i = 0; i < 80; i++) Run("key:PageDown");
        Assert.Equal(map.MinZoom, map.ZoomLevel);

        // The minimap button hides the minimap canvas and shows it again.
        Run("click:GUI_Tycoon.miniMap");
        Assert.False(GUI_Tycoon.instance.minimapCanvas.activeSelf);
        Run("click:GUI_Tycoon.miniMap");
        Assert.True(GUI_Tycoon.instance.minimapCanvas.activeSelf);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void CameraMovesRotatesFasterWithShiftAndStaysInItsLimits()
    {
        NewGame(GameManager.Difficulty.easy);
        Vector3 start = Camera.position;
        Run("key:W");
        // W from the start view moves along +z only.
        float step = Camera.position.z - start.z;
        Assert.True(step > 0f);
        Assert.Equal(start.x, Camera.position.x, 4);
        start = Camera.position;
        Run("key:W+LeftShift");
        // Shift makes the same move five times as long.
        Assert.Equal(5 * step, Camera.position.z - start.z, 4);
        start = Camera.position;
        Run("key:LeftArrow");
        Assert.True(Camera.position.x < start.x);

        float yaw = Camera.eulerAngles.y;
        // E turns by one degree per frame; Q with Shift then turns back two, ending one degree
        // below the start, wrapped into 0 to 360.
        Run("key:E");
        Assert.Equal(yaw + 1f, Camera.eulerAngles.y, 3);
        Run("key:Q+LeftShift");
        Assert.Equal((yaw + 359f) % 360f, Camera.eulerAngles.y, 3);

        // Placed just inside the limits, moves that push past them leave the camera exactly on
        // 200, 35 and -200.
        Camera.position = new Vector3(199.9f, 34.99f, -199.9f);
        Run("key:D+LeftShift+LeftAlt", "key:S+LeftShift");
        Assert.Equal(new Vector3(200f, 35f, -200f), Camera.position);
        Camera.position = new Vector3(0f, 0.65f, 0f);
        Run("key:LeftControl");
        // Near the ground, one frame of LeftControl ends at a height of 0.605.
        Assert.Equal(0.605f, Camera.position.y, 4);
    }

    [Fact]
    public void InvertMouseFromTheMenuReversesTheMouseRotation()
    {
        Start("toggle:Menu.invertMouseToggle=true", "click:Menu.NewGame");
        Play();
        Vector3 angles = Camera.eulerAngles;
        // From (960, 540) to (1000, 600) the mouse moves 40 across and 60 down; with inversion on
        // this lowers pitch by 6 and raises yaw by 10 degrees.
        Run("mouse:960,540,1", "mouse:1000,600,1");
        Assert.Equal(angles.x - 6f, Camera.eulerAngles.x, 3);
        Assert.Equal(angles.y + 10f, Camera.eulerAngles.y, 3);

        // A new game starts with the same angles, so the values above serve again; without
        // inversion both turns reverse, yaw wrapping below 0 into 360.
        Start("toggle:Menu.invertMouseToggle=false", "click:Menu.NewGame");
        Play("mouse:960,540,1", "mouse:1000,600,1");
        Assert.Equal(angles.x + 6f, Camera.eulerAngles.x, 3);
        Assert.Equal(angles.y - 10f + 360f, Camera.eulerAngles.y, 3);
        // The pitch stays between 15 and 75 degrees.
        Run("mouse:1000,1000,1");
        // Moving far down stops the pitch at 75, far up at 15.
        Assert.Equal(75f, Camera.eulerAngles.x, 3);
        Run("mouse:1000,0,1");
        Assert.Equal(15f, Camera.eulerAngles.x, 3);
    }

    [Fact]
    public void WarningSlotsStayPackedAndRiotsCycleOverTheCitiesStillRioting()
    {
        NewGame(GameManager.Difficulty.easy);
        WarningMaker bar = WarningMaker.instance;
        var cities = GameManager.instance.citiesRevealed;
        bar.displayNewCity(cities[1]);
        // The second new city takes the same slot, whose hint then names the later one.
        bar.displayNewCity(cities[0]);
        // Both towns crowded well past their capacity, which a house finished meanwhile raises.
        foreach (CityScript c in cities) c.passangers = 2 * c.passangersapacity;
        Run("frames:1");
        // Two rioting cities still share one riot slot.
        Assert.Equal(new[] { WarningMaker.warnings.factory, WarningMaker.warnings.newCity, WarningMaker.warnings.riot }, bar.remapedIndexes.Take(bar.lastactiveInedex));
        Assert.Contains(cities[0].name, bar.hints[1].showText);

        // The factory's slot is visited and freed: the later slots move down with their hints.
        string riotHint = bar.hints[2].showText;
        Run("click:WarningMaker.buttons[0]");
        Assert.Equal(new[] { WarningMaker.warnings.newCity, WarningMaker.warnings.riot }, bar.remapedIndexes.Take(bar.lastactiveInedex));
        Assert.Equal(riotHint, bar.hints[1].showText);
        // With two slots left, the third slot's image is hidden.
        Assert.False(bar.images[2].gameObject.activeSelf);

        // The second rioting city calms down while it is the next one to visit.
        Run("click:WarningMaker.buttons[1]");
        CityScript calm = bar.riotingCities[1], still = bar.riotingCities[0];
        calm.passangers = 0;
        Run("frames:1");
        // A city that calms drops out of riotingCities, and the riot hint names only the one left.
        Assert.Equal(new[] { still }, bar.riotingCities);
        Assert.Contains(still.name, bar.hints[1].showText);
        Run("click:WarningMaker.buttons[1]");
        // The next click goes to the city still rioting.
        Assert.Equal(still.transform.position + new Vector3(-5, 3, 0), Camera.position);
        still.passangers = 0;
        Run("frames:1");
        // Once no city riots, the riot slot is freed too.
        Assert.Equal(new[] { WarningMaker.warnings.newCity }, bar.remapedIndexes.Take(bar.lastactiveInedex));
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void CityListScrollsOnceItHoldsMoreThanAPageOfRows()
    {
        NewGame(GameManager.Difficulty.easy, "toggle:GUI_Tycoon.donotShowPopups=true");
        // With popups off, eleven cities are revealed one per frame; with the two from the start
        // the list holds 13 rows.
        for (int i = 0; i < 11; i++)
        {
            GameManager.instance.revealCity();
            Run("frames:1");
        }
        Run("key:Tab", "frames:1", "click:dataDisplay.citiesBtn");
        Assert.Equal(13, Window.cities.Count);
        // A page holds 12 rows, so the scrollbar's size is 12/13 and shrinks to 12/14 for one row
        // more.
        Assert.Equal(12f / 13f, Window.scrollbarCities.size, 4);
        GameManager.instance.revealCity();
        // The window is open meanwhile; seventy frames let its list take in the new city.
        Run("frames:70");
        Assert.Equal(14, Window.cities.Count);
        Assert.Equal(12f / 14f, Window.scrollbarCities.size, 4);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void TooltipShowsAtOnceWhenPausedAndNotOverTheMenu()
    {
        // While paused the tooltip shows at once, without the wait seen in the test above.
        NewGame(GameManager.Difficulty.easy, "toggle:GUI_Tycoon.hideTooltips=true", "key:Space", "enter:GameTextSync.moneyTT");
        Assert.True(GUI_Tycoon.instance.tooltipGO.activeSelf);
        Assert.Equal(TextHolder.instance.moneyHint, GUI_Tycoon.instance.toolTips.text);
        // With the game menu open, the tooltip stays hidden even after 61 frames.
        Run("exit:GameTextSync.moneyTT", "click:GUI_Tycoon.menuButton", "enter:GameTextSync.moneyTT", "frames:61");
        Assert.False(GUI_Tycoon.instance.tooltipGO.activeSelf);
    }
}
