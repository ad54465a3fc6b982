using System.Linq;
using UnityEngine;
using Xunit;

// Information on screen: statistics window, warnings bar, city labels, tooltips, minimap, camera.
public class ScreenTests : HostRun
{
    static Transform Camera => MyMovementTycoon.builderInstance.transform;
    static dataDisplay Window => (dataDisplay)Host.Script("dataDisplay");

    void NewGame(GameManager.Difficulty difficulty, params string[] actions)
    {
        Start();
        while (GameManager.difficulty != difficulty) Run("click:Menu.Difficulty");
        Run("click:Menu.NewGame", "click:Menu.play", "frames:60");
        Run(actions);
    }

    [Fact]
    public void StatisticsWindowOpensOnTabAndListsRevealedCities()
    {
        NewGame(GameManager.Difficulty.easy, "key:Tab", "frames:1");
        Assert.True(Window.isActiveAndEnabled);
        Assert.Contains("dataDisplay.feesCurrent: -", Run("dump"));

        Run("click:dataDisplay.citiesBtn");
        CityScript city = GameManager.instance.citiesRevealed[1];
        Assert.Equal(GameManager.instance.citiesRevealed, Window.cities.Select(row => row.city));
        Assert.Contains("cityRow.cityName: " + city.name, Run("dump"));

        Run("click:dataDisplay.cities[1].btn");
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
        DataStorage.instance.addPayment(DataStorage.kindOfPayment.fare, 50, DataStorage.kindOfSource.bus, 4);
        DataStorage.instance.addPayment(DataStorage.kindOfPayment.fee, 30);
        DataStorage.instance.addPayment(DataStorage.kindOfPayment.run, 20, DataStorage.kindOfSource.train);
        var money = new DataStorage.outputData();

        string shown = Run("click:dataDisplay.moneyBtn", "dump");
        Assert.Contains("dataDisplay.faresCurrent: 50", shown);
        Assert.Contains("dataDisplay.feesCurrent: -30", shown);
        Assert.Contains("dataDisplay.runCurrent: -20", shown);
        Assert.Contains("dataDisplay.rewardsCurrent: " + money.rewardsCurrent, shown);
        Assert.Contains("dataDisplay.bilanceCurrent: " + (money.faresCurrent + money.feesCurrent + money.runsCurrent + money.rewardsCurrent + money.purchasesCurrent), shown);

        shown = Run("click:dataDisplay.chartsBtn", "dump");
        Assert.Contains("dataDisplay.busesIncome: 50", shown);
        Assert.Contains("dataDisplay.busesPassengers: 4", shown);
        Assert.Contains("dataDisplay.trainsCost: -20", shown);
        Assert.Contains("dataDisplay.totalProfit: 30", shown);

        foreach (string tab in new[] { "trainsBtn", "busesBtn", "airBtn" }) Run("click:dataDisplay." + tab);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void WarningsBarLogsEventsAndClicksMoveTheCameraToThem()
    {
        NewGame(GameManager.Difficulty.easy);
        WarningMaker bar = WarningMaker.instance;
        string Click(WarningMaker.warnings kind) => Run("click:WarningMaker.buttons[" + System.Array.IndexOf(bar.remapedIndexes, kind, 0, bar.lastactiveInedex) + "]");
        Assert.Equal(new[] { WarningMaker.warnings.factory }, bar.remapedIndexes.Take(bar.lastactiveInedex));

        // A delivery reveals a city; two cities fill with passengers over their capacity.
        GameManager.instance.revealCity();
        Run("frames:1");
        var cities = GameManager.instance.citiesRevealed;
        foreach (CityScript c in cities.Skip(1)) c.passangers = c.passangersapacity + 1;
        Run("frames:1");
        bar.displayNewBigCity(cities[0]);
        Assert.Equal(new[] { WarningMaker.warnings.factory, WarningMaker.warnings.newCity, WarningMaker.warnings.riot, WarningMaker.warnings.bigCity },
            bar.remapedIndexes.Take(bar.lastactiveInedex));
        Assert.Equal("2x", bar.texts[2].text);
        Assert.Contains(cities[2].name, bar.hints[1].showText);

        Click(WarningMaker.warnings.newCity);
        Assert.Equal(cities[2].transform.position + new Vector3(-5, 3, 0), Camera.position);
        Assert.Equal(new[] { WarningMaker.warnings.factory, WarningMaker.warnings.riot, WarningMaker.warnings.bigCity }, bar.remapedIndexes.Take(bar.lastactiveInedex));
        Click(WarningMaker.warnings.riot);
        Assert.Equal(bar.riotingCities[0].transform.position + new Vector3(-5, 3, 0), Camera.position);
        Click(WarningMaker.warnings.riot);
        Assert.Equal(bar.riotingCities[1].transform.position + new Vector3(-5, 3, 0), Camera.position);
        Click(WarningMaker.warnings.riot);
        Assert.Equal(bar.riotingCities[0].transform.position + new Vector3(-5, 3, 0), Camera.position);
        Assert.Empty(Engine.Exceptions);
    }
}
