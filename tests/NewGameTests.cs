/*
 * Starts new games from the menu and checks what the game scene builds and how its time runs. Made
 * counts the clones of a prefab by the names the dump gives them, and Cities reads every city's
 * position, so two games can be compared. NewGameOn picks a difficulty, plays, turns popups off
 * and closes the first announcement. GameTimeOver measures how much game time passes over a number
 * of host frames.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class NewGameTests : HostRun
{
    /// <summary>
    /// A clone's name starts with the prefab's name and ends in (Clone), and these names are what
    /// is counted.
    /// </summary>
    static int Made(string prefab) => Engine.SceneObjects().Count(g => g.name.StartsWith(prefab) && g.name.EndsWith("(Clone)"));

    static Vector3[] Cities() => GameManager.instance.cities.Select(c => c.transform.position).ToArray();

    [Fact]
    public void PlayGeneratesTheWorldThatTheMenuChose()
    {
        // Two clicks each move forests and mountains from Normal through Dense to Few.
        Start("click:Menu.NewGame", "type:Menu.inputFieldName=Springfield", "click:Menu.Forrest", "click:Menu.Forrest", "click:Menu.Mountain", "click:Menu.Mountain");
        int seed = GameManager.seed;
        string shown = Run("click:Menu.play", "frames:2", "dump");
        // 48 city clones plus the hometown make 49 distinct names, and all but the two revealed
        // cities, 47, stay inactive.
        Assert.Contains("GameManager.cityPrefab x48", shown);
        Assert.Contains("GUI_Tycoon.newCityName: Springfield", shown);
        Assert.Equal(49, GameManager.instance.cities.Select(c => c.name).Distinct().Count());
        Assert.Equal(47, GameManager.instance.cities.Count(c => !c.gameObject.activeSelf));
        Assert.Equal("Springfield", GameManager.instance.basicTownHall.name);
        Assert.Contains(GameManager.instance.basicTownHall, GameManager.instance.citiesRevealed);
        Assert.Contains(DataStorage.instance.moneyRewards, p => p.value == 1000);
        int fewMountains = Made("GameManager.mountainPrefabs"), fewForests = Made("GameManager.ForrestBase");
        Vector3[] cities = Cities();

        // One click each gives Dense; with the same seed the cities must land where they were,
        // while more mountains and forests appear.
        Start("click:Menu.NewGame", "click:Menu.Forrest", "click:Menu.Mountain");
        GameManager.seed = seed;
        Run("click:Menu.play");
        Assert.True(Made("GameManager.mountainPrefabs") > fewMountains);
        Assert.True(Made("GameManager.ForrestBase") > fewForests);
        Assert.Equal(cities, Cities());
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void ACustomMapStartsItsOwnScene()
    {
        // The map index is static, so it is set to 0 before and after; NextMap then picks the map
        // at 1, and the reset keeps that change from other tests.
        CustomMap.index = 0;
        Start("click:Menu.NewGame", "click:Menu.NextMap", "click:Menu.play", "frames:60");
        Assert.Equal(2, Engine.ActiveScene);
        Assert.Equal(7, GameManager.instance.cities.Count);
        Assert.Contains(GameManager.instance.basicTownHall, GameManager.instance.citiesRevealed);
        Assert.Empty(Engine.Exceptions);
        CustomMap.index = 0;
    }

    void NewGameOn(GameManager.Difficulty difficulty)
    {
        // Popups are switched off after the first frame, so later reveals don't pause the game.
        Start("click:Menu.NewGame");
        while (GameManager.difficulty != difficulty) Run("click:Menu.Difficulty");
        // The home town's first building brings its factory, announced at once.
        Run("click:Menu.play", "frames:1", "toggle:GUI_Tycoon.donotShowPopups=true", "click:GUI_Tycoon.newCityClose");
    }

    /// <summary>
    /// Time.time grows with the time scale: at 1 the host's 60 frames add one second, and at 0 they
    /// add nothing.
    /// </summary>
    static float GameTimeOver(int frames)
    {
        float start = Time.time;
        Host.Frames(frames);
        return Time.time - start;
    }

    [Fact]
    public void SpeedButtonsAndSpaceSetHowFastGameTimeRuns()
    {
        NewGameOn(GameManager.Difficulty.easy);
        Run("click:GUI_Tycoon.pauseButton");
        Assert.Equal(0f, GameTimeOver(60));
        Run("click:GUI_Tycoon.playButton");
        Assert.Equal(1f, GameTimeOver(60), 3);
        Run("click:GUI_Tycoon.play2Button");
        // The fast button triples game time, so 60 frames add 3 seconds.
        Assert.Equal(3f, GameTimeOver(60), 3);
        Run("key:Space");
        Assert.Equal(0f, Time.timeScale);
        // Space pauses, and a second press resumes at normal speed, not at the fast speed set
        // before.
        Run("key:Space");
        Assert.Equal(1f, Time.timeScale);
        // Resumed from a pause at fast speed, the sound runs at normal pitch again.
        GUI_Tycoon.instance.mixer.GetFloat("Pitch", out float pitch);
        Assert.Equal(1f, pitch);

        NewGameOn(GameManager.Difficulty.hard);
        // On hard the pause button is hidden and Space does not stop time.
        Assert.False(((UnityEngine.UI.Button)Host.Find("GUI_Tycoon.pauseButton")).gameObject.activeSelf);
        Run("key:Space");
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact]
    public void PauseMenuFreezesTimeUntilContinueAndLeadsBackToTheMenu()
    {
        NewGameOn(GameManager.Difficulty.easy);
        Assert.Contains("GUI_Tycoon.menuParents", Run("key:Escape", "dump"));
        // With the pause menu open, picking fast speed and pressing Space still leaves game time
        // frozen until Continue.
        Run("click:GUI_Tycoon.play2Button", "key:Space");
        Assert.Equal(0f, GameTimeOver(30));
        Run("click:GUI_Tycoon.Continue");
        Assert.Equal(1f, Time.timeScale);
        Run("click:GUI_Tycoon.menuButton", "click:GUI_Tycoon.toMainMenu", "click:GUI_Tycoon.toMainMenuConfirm", "frames:1");
        Assert.Equal(0, Engine.ActiveScene);
        // Going back to the menu skips the intro.
        Assert.DoesNotContain("introCode", Run("dump"));
    }

    [Fact]
    public void ANewCityIsAnnouncedUnlessPopupsAreOff()
    {
        NewGameOn(GameManager.Difficulty.easy);
        GameManager.instance.revealCity();
        Run("frames:2");
        // With popups off, a revealed city raises no announcement and time keeps running.
        Assert.False(((UnityEngine.UI.Image)Host.Find("GUI_Tycoon.newCityAnnouncement")).gameObject.activeSelf);
        Assert.Equal(1f, Time.timeScale);

        Run("toggle:GUI_Tycoon.donotShowPopups=false");
        GameManager.instance.revealCity();
        Assert.Contains("GUI_Tycoon.announcementText: New city contract", Run("frames:2", "dump"));
        Assert.Equal(0f, Time.timeScale);
    }
}
