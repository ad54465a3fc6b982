/*
 * Tests world objects after a new game has started: pointing at the home town's warehouse and
 * factory, and placing roads in build mode. Each test opens the game through the same command
 * chain, then drives input and reads state or dumps.
 */
using System.Linq;
using UnityEngine;
using Xunit;

// The world's objects: the pointer over a town's warehouse and factory, and a piece placed in build mode.
public class WorldTests : HostRun
{
    /// <summary>
    /// The menu is left after two frames and the new-town panel is closed, so later clicks reach
    /// the world.
    /// </summary>
    void Play() => Start("click:Menu.NewGame", "click:Menu.play", "frames:2", "click:GUI_Tycoon.newCityClose");

    [Fact]
    public void PointingAtTheWarehouseAndFactoryShowsTheirPanelUntilThePointerLeavesUnlessPinned()
    {
        Play();
        string home = GameManager.instance.basicTownHall.name;
        string shown = Run("point:GameManager.warehouse[0]", "dump");
        Assert.Contains("WarehousePreview.nameOfObject: Warehouse " + home, shown);
        Assert.Contains("WarehousePreview.nextConsumptionTimer: ", shown);

        Factory factory = GameManager.instance.basicTownHall.fac;
        // The factory object is addressed by its name with "(Clone)" removed.
        shown = Run("point:" + factory.name.Replace("(Clone)", ""), "dump");
        Assert.Contains("WarehousePreview.nameOfObject: Factory " + home, shown);
        // An empty point target clears the pointer, and the panel leaves the dump with it.
        Assert.DoesNotContain("WarehousePreview.nameOfObject", Run("point:", "dump"));

        // The comma form keeps the panel: after the pointer is cleared, the dump still names the
        // warehouse.
        Run("point:GameManager.warehouse,0", "point:");
        Assert.Contains("WarehousePreview.nameOfObject: Warehouse " + home, Run("dump"));
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void AClickInRoadBuildModePlacesARoadWhereThePointerMeetsTheGroundAndPaysForIt()
    {
        Play();
        int before = GameManager.money;
        Run("click:GUI_Tycoon.roads", "click:GUI_Tycoon.placeRoads", "mouse:960,700,0", "frames:1");
        // Single needs exactly one road that is not a city road.
        RoadScript road = Object.FindObjectsOfType<RoadScript>().Single(r => !r.cityRoad);
        Assert.Equal("GameManager.roadPrefab(Clone)", road.name);
        Assert.Equal(before - 1, GameManager.money);
        Physics.Raycast(MyMovementTycoon.builderInstance.cam.ScreenPointToRay(new Vector3(960, 700, 0)), out RaycastHit ground, 100, 1 << 8);
        // Only layer 8 within 100 units is hit; a hit at (3.6, 0.2, -1.4) expects (4, 0, -1).
        Assert.Equal(new Vector3(Mathf.Round(ground.point.x), 0f, Mathf.Round(ground.point.z)), road.transform.position);
        // The button is released after each click: a click on the next cell and one far off each place their piece and pay.
        Run("mouse:960,660,0", "frames:1", "mouse:500,300,0", "frames:1");
        // Three roads at one each cost three.
        Assert.Equal(before - 3, GameManager.money);
        Assert.Empty(Engine.Exceptions);
    }
}
