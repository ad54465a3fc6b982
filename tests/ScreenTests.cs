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
}
