using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// Rails, train stations and trains. Rails and stations are the game's own prefab clones, placed as the builder places
// them; with no colliders here, the links that a new piece's rays would find are set as SaveGame's load sets them
// (FirstEnd/SecondEnd) before the piece's own Start runs, and its Start builds the junction graph from them.
public class RailTests : HostRun
{
    GameManager gm;
    CityScript home, other;
    StationScript stationA, stationB;
    readonly List<railScript_Tycoon> line = new List<railScript_Tycoon>();
    // The way from the home town to the other town: one of the four axes, and the line across it that both stations share.
    Vector3 along, across;
    float yaw;

    void Play()
    {
        Start("click:Menu.NewGame", "click:Menu.play", "frames:2", "click:GUI_Tycoon.newCityClose");
        gm = GameManager.instance;
        home = gm.basicTownHall;
        other = gm.citiesRevealed.First(c => c != home);
        Vector3 to = other.transform.position;
        along = Mathf.Abs(to.x) > Mathf.Abs(to.z) ? new Vector3(System.Math.Sign(to.x), 0, 0) : new Vector3(0, 0, System.Math.Sign(to.z));
        across = along.x != 0 ? Vector3.forward * Mathf.Round(to.z) : Vector3.right * Mathf.Round(to.x);
        yaw = along.x > 0 ? 90 : along.x < 0 ? 270 : along.z > 0 ? 0 : 180;
    }

    // A station placed in rail build mode, as the builder's click places the selected prefab.
    StationScript PlaceStation(Vector3 at)
    {
        Run("click:GUI_Tycoon.rails", "click:GUI_Tycoon.railStation");
        var station = Object.Instantiate(gm.selectedPrefab, at, Quaternion.Euler(0, yaw, 0)).GetComponent<StationScript>();
        Run("frames:2");
        return station;
    }

    // A straight piece placed as the builder places the selected rail, linked to the pieces its rays would meet.
    railScript_Tycoon PlaceRail(Vector3 at, float angle, railScript_Tycoon first, railScript_Tycoon second)
    {
        GameManager.rotation = (int)(angle / 45);
        gm.selectRail();
        var rail = Object.Instantiate(gm.selectedPrefab, at, Quaternion.Euler(0, angle, 0)).GetComponent<railScript_Tycoon>();
        rail.FirstEnd = first;
        rail.SecondEnd = second;
        return rail;
    }

    // Station A by the home town, station B by the other town, a straight line of rails between them.
    void Network()
    {
        Play();
        stationA = PlaceStation(across);
        int n = (int)Mathf.Round((other.transform.position.x * along.x + other.transform.position.z * along.z)) - 3;
        stationB = PlaceStation(across + along * (n + 3));
        railScript_Tycoon last = stationA.rail;
        for (int k = 1; k <= n; k++)
        {
            railScript_Tycoon rail = PlaceRail(across + along * k, yaw, null, last);
            last.FirstEnd = rail;
            line.Add(last = rail);
        }
        last.FirstEnd = stationB.rail;
        stationB.rail.SecondEnd = last;
        Run("frames:1");
    }

    [Fact]
    public void Explore()
    {
        Network();
        Run("point:" + Name(stationA) + ",0", "click:StationCanvasManager.addVehicleButton[0]", "click:StationCanvasManager.addVehicleA", "click:StationCanvasManager.addVagoonPeople_1", "point:",
            "click:StationCanvasManager.displayTrains_Loco[0]", "click:TrainCanvas.citiesColors[1]", "click:TrainCanvas.selectCityButtons[0]", "click:TrainCanvas.startTrain");
        TrainScript train = stationA.pendingTrains[0];
        string s = $"route {string.Join(",", train.runThisRoute.citiesOnRoute.Select(c => c.name))} running {train.running} money {GameManager.money} pass {train.passangersUnsorted}\n";
        for (int i = 0; i < 100; i++)
        {
            Go(30); if (i % 4 != 0 && !train.onThisRail.stationRail) continue;
            s += $"{i}: rail {line.IndexOf(train.onThisRail)} st {train.onThisRail.stationRail} t {train.evaluationTime:0.00} v {train.trainSpeed:0.000} pos {train.transform.position} pass {train.passangersUnsorted} money {GameManager.money} ts {Time.timeScale} run {train.running} brk {train.breaking}\n";
        }
        s += Run("dump").Split('\n').Where(l => l.StartsWith("GUI_Tycoon.announ") || l.StartsWith("shown")).Aggregate("", (a, b) => a + b + "\n");
        s += string.Join("\n", Engine.Exceptions.Select(e => e.ToString()).Take(3));
        Assert.Fail(s);
    }

    // Runs n frames; an announcement that pauses the game (a town's next level) is closed as the player closes it.
    void Go(int n)
    {
        for (int i = 0; i < n; i += 10)
        {
            Run("frames:10");
            if (Time.timeScale == 0) Run("click:GUI_Tycoon.newCityClose");
        }
    }

    // The name that point: gives the i-th clone of a prefab.
    static string Name(Component c) => c.name.Replace("(Clone)", "") + "[" + Engine.SceneObjects().Where(g => g.name == c.name).ToList().IndexOf(c.gameObject) + "]";
}
