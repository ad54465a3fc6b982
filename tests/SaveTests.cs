/*
 * Checks saving and loading through the game's own screens: each test runs a list of UI actions
 * from the main menu, then asserts on the files under the Saves folder of `data` and on the static
 * game state that a load should restore. Deliver changes money, payments and revealed cities
 * between a save and a later check, so a stale or unreplaced save would fail. Tests that load
 * compare against values captured right after saving, and check the time scale one frame after the
 * load.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class SaveTests : HostRun
{
    // From the menu into a new game, the first announcement closed, the game menu open on its Save panel.
    static readonly string[] ToSavePanel =
        { "click:Menu.NewGame", "click:Menu.play", "frames:120", "click:GUI_Tycoon.newCityClose", "click:GUI_Tycoon.menuButton", "click:GUI_Tycoon.Save" };

    /// <summary>
    /// Maps a save name onto its file, so "first" becomes Saves/first.gd under `data`.
    /// </summary>
    string SaveFile(string name) => Path.Combine(data, "Saves", name + ".gd");

    /// <summary>
    /// One string per revealed city, in list order, so Assert.Equal between two calls fails on any
    /// change of name, population, rating or order.
    /// </summary>
    static string[] Cities() =>
        GameManager.instance.citiesRevealed.Select(c => c.name + " " + c.population + " " + c.currentRatingBilancy).ToArray();

    // What a bus does on delivering passengers: the fare, and the next city once enough were carried.
    static void Deliver()
    {
        GUI_Tycoon.instance.earnMoney(300);
        DataStorage.instance.addPayment(DataStorage.kindOfPayment.fare, 300, DataStorage.kindOfSource.bus, 150);
        GameManager.instance.revealCity();
    }

    [Fact]
    public void SaveWritesTheTypedName()
    {
        Start(ToSavePanel);
        Run("type:GUI_Tycoon.newSaveName=first", "click:GUI_Tycoon.saveGameButton");
        Assert.True(File.Exists(SaveFile("first")));
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void NameAFileCantHoldIsRefusedAndNotWritten()
    {
        Start(ToSavePanel);
        Run("type:GUI_Tycoon.newSaveName=a/b");
        // Typing the slash already swaps the field's text for the refusal message, before any save
        // is clicked.
        Assert.Equal("Invalid name", GUI_Tycoon.instance.newSaveName.text);
        Run("click:GUI_Tycoon.saveGameButton");
        // Saving under "a/b" would have made a subfolder named "a"; the only file written carries
        // the replacement name instead.
        Assert.False(Directory.Exists(Path.Combine(data, "Saves", "a")));
        // The code saves under the name it put in place of the refused one.
        Assert.Equal(new[] { "Choose usable name next time.gd" }, Directory.GetFiles(Path.Combine(data, "Saves")).Select(Path.GetFileName));
    }

    [Fact]
    public void SavingOntoASlotReplacesItsFile()
    {
        Start(ToSavePanel);
        Run("type:GUI_Tycoon.newSaveName=first", "click:GUI_Tycoon.saveGameButton");
        byte[] before = File.ReadAllBytes(SaveFile("first"));
        // Money after this differs from the first save, so equal bytes below would mean the slot
        // was not rewritten.
        Deliver();
        // Selecting slot 0, the only save, and saving again must leave one file, showing the slot
        // was replaced rather than a second file added.
        Run("click:GUI_Tycoon.Save", "click:GUI_Tycoon.savePositions[0]", "click:GUI_Tycoon.saveGameButton");
        Assert.Single(Directory.GetFiles(Path.Combine(data, "Saves")));
        Assert.NotEqual(before, File.ReadAllBytes(SaveFile("first")));
    }

    [Fact]
    public void LoadFromTheMenuBringsTheSavedGameBackPaused()
    {
        Start(ToSavePanel);
        Deliver();
        // The tooltip toggle is false at the save and true when leaving, so hideToolTips being
        // true after the load can only come from the save.
        Run("frames:1", "toggle:GUI_Tycoon.hideTooltips=false", "type:GUI_Tycoon.newSaveName=first", "click:GUI_Tycoon.saveGameButton");
        int money = GameManager.money, seed = GameManager.seed;
        string[] cities = Cities();
        // A fresh game, left for the menu, before loading the save.
        Run("toggle:GUI_Tycoon.hideTooltips=true", "click:GUI_Tycoon.toMainMenu", "click:GUI_Tycoon.toMainMenuConfirm", "frames:1",
            "click:Menu.NewGame", "click:Menu.play", "frames:2", "click:GUI_Tycoon.menuButton", "click:GUI_Tycoon.toMainMenu",
            "click:GUI_Tycoon.toMainMenuConfirm", "frames:1", "click:Menu.LoadGame");
        // The fresh game never got Deliver's 300, so its money differs and the later equality
        // shows the load restored it.
        Assert.NotEqual(money, GameManager.money);
        Assert.Equal("first", ((UnityEngine.UI.Text)Host.Find("Menu.loadButtonsNames[0]")).text);

        Run("click:Menu.loadButtons[0]", "click:Menu.PlayLoadedGame");
        Assert.Equal(1, Engine.ActiveScene);
        Assert.Equal(money, GameManager.money);
        Assert.Equal(seed, GameManager.seed);
        Assert.Equal(cities, Cities());
        // Three cities, as the save held after its one delivery.
        Assert.Equal(3, GameManager.instance.numberOfrevealedCities);
        Assert.True(toolTipScript.hideToolTips);
        Run("frames:1");
        // One frame after the load the game runs at time scale 0, that is paused.
        Assert.Equal(0f, Time.timeScale);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void LoadWhilePlayingReloadsTheSave()
    {
        Start(ToSavePanel);
        Run("type:GUI_Tycoon.newSaveName=first", "click:GUI_Tycoon.saveGameButton");
        int money = GameManager.money;
        string[] cities = Cities();
        Deliver();
        // Deliver ran after the save, so the restored money and cities must be the pre-delivery
        // ones captured above.
        Run("frames:1", "click:GUI_Tycoon.Load", "click:GUI_Tycoon.savePositions[0]", "click:GUI_Tycoon.LoadSelectedObject");
        Assert.Equal(1, Engine.ActiveScene);
        Assert.Equal(money, GameManager.money);
        Assert.Equal(cities, Cities());
        Run("frames:1");
        Assert.Equal(0f, Time.timeScale);
        Assert.Empty(Engine.Exceptions);
    }

    // New game at triple speed with popups off, so game time runs on.
    static readonly string[] FastGame =
        { "click:Menu.NewGame", "click:Menu.play", "frames:60", "click:GUI_Tycoon.newCityClose", "toggle:GUI_Tycoon.donotShowPopups=true", "click:GUI_Tycoon.play2Button" };

    [Fact]
    public void AutosaveWarnsThenWritesThenHidesTheWarning()
    {
        Start(FastGame);
        // The loop below steps one frame at a time until the warning appears, with 400 seconds of
        // game time as a bound should it never come.
        var warning = GUI_Tycoon.instance.autosaveWarning;
        while (!warning.activeSelf && Time.time < 400f) Run("frames:1");
        // The warning appears at the 300-second mark, and the file is not written in that same
        // frame but in the next.
        Assert.InRange(Time.time, 300f, 300.2f);
        Assert.False(File.Exists(SaveFile("Autosave")));
        Run("frames:1");
        Assert.True(File.Exists(SaveFile("Autosave")));
        // This marks the write; the loop below steps until the warning hides, bounded at ten
        // seconds, and it must hide about two seconds after.
        float saved = Time.time;
        while (warning.activeSelf && Time.time < saved + 10f) Run("frames:1");
        Assert.InRange(Time.time - saved, 2f, 2.2f);
    }

    [Fact]
    public void AutosaveOffWritesNothing()
    {
        // Two clicks on the menu's autosave button leave autosave off, as the assertions below
        // require.
        Start("click:Menu.autosaveButton", "click:Menu.autosaveButton");
        Run(FastGame);
        while (Time.time < 310f) Run("frames:1");
        Assert.False(GUI_Tycoon.instance.autosaveWarning.activeSelf);
        // Past the 300-second mark where the warning would appear, neither it nor even the Saves
        // folder exists.
        Assert.False(Directory.Exists(Path.Combine(data, "Saves")));
    }

    [Fact]
    public void TheSaveNotTheMenusMapChoosesTheScene()
    {
        Start(ToSavePanel);
        // The menu's map is moved to the next one before loading, yet the load must come up in
        // scene 1 with map index 0, the ones of the save.
        Run("type:GUI_Tycoon.newSaveName=first", "click:GUI_Tycoon.saveGameButton", "click:GUI_Tycoon.toMainMenu", "click:GUI_Tycoon.toMainMenuConfirm", "frames:1",
            "click:Menu.NewGame", "click:Menu.NextMap", "click:Menu.backToMainMenu2", "click:Menu.LoadGame", "click:Menu.loadButtons[0]", "click:Menu.PlayLoadedGame");
        Assert.Equal(1, Engine.ActiveScene);
        Assert.Equal(0, CustomMap.index);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void AFileThatIsNoSaveShowsTheErrorAndStartsAFreshGame()
    {
        Start("click:Menu.NewGame", "click:Menu.play", "frames:120", "click:GUI_Tycoon.newCityClose", "click:GUI_Tycoon.menuButton");
        // Nothing has been saved yet, so the folder is made here before a text file that is no
        // save is placed in it as the only slot.
        Directory.CreateDirectory(Path.Combine(data, "Saves"));
        File.WriteAllText(SaveFile("broken"), "not a save");
        GameObject error = GUI_Tycoon.instance.errorLoad;
        Run("click:GUI_Tycoon.Load", "click:GUI_Tycoon.savePositions[0]", "click:GUI_Tycoon.LoadSelectedObject");
        Assert.True(error.activeSelf);
        Assert.Equal(1, Engine.ActiveScene);
        // Start money shows the game restarted fresh rather than keeping the running one.
        Assert.Equal(GameManager.startMoney, GameManager.money);
        Assert.Empty(Engine.Exceptions);
    }
}
