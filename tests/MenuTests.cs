/*
 * Works the main menu through the host's actions (click, slide, toggle, type, key, frames) and
 * reads its parts back, either from the dump text or as objects fetched by path with Get. Several
 * tests call Start twice, and the second start reuses the same data folder. Stored settings, saves
 * and the language choice therefore carry over as they would between two runs of the game. Static
 * values such as introCode.played and CustomMap.index are set by hand first, so each test begins
 * from a known value.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MenuTests : HostRun
{
    /// <summary>
    /// Casts whatever Host.Find returns for the path; a path that names an object of another type
    /// fails with a cast exception.
    /// </summary>
    static T Get<T>(string path) => (T)Host.Find(path);

    [Fact]
    public void IntroEndsOnAnyKeyOrAfterItsClipAndThenTheMenuMusicPlays()
    {
        // Clearing played makes the intro show on this start.
        introCode.played = false;
        Start();
        Assert.Contains("introCode.background", Run("dump"));
        // The menu music stays off while the intro runs and comes on once it ends.
        Assert.False(Get<AudioSource>("introCode.mainScreenAudio").enabled);
        Run("key:Space");
        Assert.DoesNotContain("introCode.background", Run("dump"));
        Assert.True(Get<AudioSource>("introCode.mainScreenAudio").enabled);

        introCode.played = false;
        // After 3900 frames the intro is still up and 60 more end it, so its clip runs out between
        // the two.
        Start("frames:3900");
        Assert.True(Get<GameObject>("introCode.background").activeSelf);
        Run("frames:60");
        Assert.False(Get<GameObject>("introCode.background").activeSelf);
    }

    [Fact]
    public void SettingsAreStoredAndTheNextStartShowsThem()
    {
        Start("click:Menu.settings", "slide:Menu.musicVolumeSlider=0.5", "slide:Menu.soundsVolumeSlider=0.1", "toggle:Menu.invertMouseToggle=true");
        Get<UnityEngine.Audio.AudioMixer>("Menu.mixer").GetFloat("MusicVol", out float music);
        Get<UnityEngine.Audio.AudioMixer>("Menu.mixer").GetFloat("SoundsVol", out float sounds);
        // The mixer takes decibels, 20·log10 of the slider value: 0.5 gives about -6.02 and 0.1
        // gives -20.
        Assert.Equal(20 * MathF.Log10(0.5f), music, 3);
        Assert.Equal(-20f, sounds, 3);
        // Autosave cycles from 5 minutes to 15 minutes, then Off, then back to 5; Off is stored
        // under Autosave as float.MaxValue.
        Assert.Contains("Menu.autosaveText: 5 Minutes", Run("dump"));
        Assert.Contains("Menu.autosaveText: 15 Minutes", Run("click:Menu.autosaveButton", "dump"));
        Assert.Contains("Menu.autosaveText: Off", Run("click:Menu.autosaveButton", "dump"));
        Assert.Equal(float.MaxValue, PlayerPrefs.GetFloat("Autosave", 0));
        Assert.Contains("Menu.autosaveText: 5 Minutes", Run("click:Menu.autosaveButton", "dump"));
        // The four colour modes and the four quality levels each wrap back to their first after a
        // full cycle, so the stored values match the start's.
        foreach (string colour in new[] { "Green", "Colorblind", "Green + Colorblind", "White", "Green" })
            Assert.Contains("Menu.backGroundColorChangerText: " + colour, Run("click:Menu.backGroundColorChanger", "dump"));
        foreach (string quality in new[] { "Potato", "Low", "Normal", "Fantastic", "Potato" })
            Assert.Contains("Menu.AppearanceText: " + quality, Run("click:Menu.Appearance", "dump"));

        // Restarting reads back what the clicks stored: the slider and toggle values, and the
        // cycled options back at their first.
        Start();
        string shown = Run("dump");
        Assert.Contains("Menu.musicVolumeSlider: 0.5", shown);
        Assert.Contains("Menu.soundsVolumeSlider: 0.1", shown);
        Assert.Contains("Menu.invertMouseToggle: True", shown);
        Assert.Contains("Menu.autosaveText: 5 Minutes", shown);
        Assert.Contains("Menu.backGroundColorChangerText: Green", shown);
        Assert.Contains("Menu.AppearanceText: Potato", shown);
    }

    [Fact]
    public void ChooserOffersTheLanguagesWithAFileAndTheChoiceIsRemembered()
    {
        Start();
        TextHolder.instance.newGame = "Start a town";
        // Only German gets a file here, so the chooser shows one language button and hides the
        // next.
        TextHolder.instance.SaveIt(TextHolder.Language.German);
        TextHolder.instance.newGame = "New game";
        Run("click:LanguageChooser.mainButton");
        Assert.True(Get<Button>("LanguageChooser.availableLanguages[0]").gameObject.activeSelf);
        Assert.False(Get<Button>("LanguageChooser.availableLanguages[1]").gameObject.activeSelf);
        // Picking it loads the saved German text into the menu at once.
        Assert.Contains("Menu.NewGameT: Start a town", Run("click:LanguageChooser.availableLanguages[0]", "dump"));

        // The English text is put back before restarting, so the restart can show the saved text
        // only by loading the remembered choice.
        TextHolder.instance.newGame = "New game";
        Start();
        Assert.Contains("Menu.NewGameT: Start a town", Run("dump"));
    }

    [Fact]
    public void NewGameOptionsCycleAndAOneLetterNameIsIgnored()
    {
        Start("click:Menu.NewGame");
        Assert.Contains("Menu.newGameParent", Run("dump"));
        // Forest density starts at Normal and cycles through Dense, Few and Normal, setting 1600,
        // 500 and 1000 seeds; mountains follow the same order with 200, 50 and 125 ranges.
        foreach (var (label, seeds) in new[] { ("Dense", 1600), ("Few", 500), ("Normal", 1000) })
        {
            Assert.Contains("Menu.ForrestT: " + label, Run("click:Menu.Forrest", "dump"));
            Assert.Equal(seeds, GameManager.numberOfSeedsForForrests);
        }
        foreach (var (label, ranges) in new[] { ("Dense", 200), ("Few", 50), ("Normal", 125) })
        {
            Assert.Contains("Menu.MountainT: " + label, Run("click:Menu.Mountain", "dump"));
            Assert.Equal(ranges, GameManager.rangesOnMap);
        }
        GameManager.Difficulty first = GameManager.difficulty;
        Run("click:Menu.Difficulty");
        // Difficulty steps by one and wraps after three, so three clicks bring it back.
        Assert.Equal((GameManager.Difficulty)(((int)first + 1) % 3), GameManager.difficulty);
        Run("click:Menu.Difficulty", "click:Menu.Difficulty");
        Assert.Equal(first, GameManager.difficulty);

        CustomMap.index = 0;
        // From 0, PrevMap wraps to 1 and NextMap brings it back to 0.
        Run("click:Menu.PrevMap");
        Assert.Equal(1, CustomMap.index);
        Run("click:Menu.NextMap");
        Assert.Equal(0, CustomMap.index);

        Assert.Contains("Menu.hometown: Springfield", Run("type:Menu.inputFieldName=Springfield", "dump"));
        // A one-letter name leaves the earlier name in place, and the shortcut is its first two
        // letters, Sp.
        Assert.Contains("Menu.hometown: Springfield", Run("type:Menu.inputFieldName=X", "dump"));
        Assert.Equal("Sp", GameManager.homeTownnameShortcut);
    }

    [Fact]
    public void LoadListPagesThroughTheSavesAndPlayWaitsForAPick()
    {
        Start("click:Menu.LoadGame");
        // With no Saves folder yet, the list shows its empty notice.
        Assert.Contains("Menu.noSaves", Run("dump"));
        Directory.CreateDirectory(Path.Combine(data, "Saves"));
        for (int i = 0; i < 10; i++) File.WriteAllText(Path.Combine(data, "Saves", "game" + i + ".gd"), "");
        // Escape and reopening reread the folder, which now holds ten empty .gd files.
        Assert.DoesNotContain("Menu.noSaves", Run("key:Escape", "click:Menu.LoadGame", "dump"));
        Assert.True(Get<Button>("Menu.showMoreSaves").gameObject.activeSelf);
        var names = new System.Collections.Generic.HashSet<string>();
        // A page holds eight saves. The second page shows the last two and hides the third button.
        // Ten distinct names mean no save is listed twice.
        for (int i = 0; i < 8; i++) names.Add(Get<Text>("Menu.loadButtonsNames[" + i + "]").text);
        Run("click:Menu.showMoreSaves");
        for (int i = 0; i < 2; i++) names.Add(Get<Text>("Menu.loadButtonsNames[" + i + "]").text);
        Assert.Equal(10, names.Count);
        Assert.Contains("game9", names);
        Assert.False(Get<Button>("Menu.loadButtons[2]").gameObject.activeSelf);
        Assert.True(Get<Button>("Menu.showLessSaves").gameObject.activeSelf);

        // Play with no save picked stays in scene 0 and leaves loadGame off.
        Run("click:Menu.PlayLoadedGame", "frames:2");
        Assert.Equal(0, Engine.ActiveScene);
        Assert.False(GameManager.loadGame);
    }

    [Fact]
    public void PanelsOpenAndCloseAndExitQuits()
    {
        Start("click:Menu.Credits");
        Assert.Contains("Menu.creditsParent", Run("dump"));
        Assert.Contains("Menu.MainMenu", Run("click:Menu.backFromCredits", "dump"));
        Run("click:Menu.toHtP", "click:Menu.prevHtp");
        // Previous on the first screen stays at 0, and nine clicks on next stop at 7, the last
        // screen, whose sprite is then shown.
        Assert.Equal(0, Get<Menu>("Menu").indexOfHTP);
        for (int i = 0; i < 9; i++) Run("click:Menu.nextHtp");
        Assert.Equal(7, Get<Menu>("Menu").indexOfHTP);
        Assert.Same(Get<Sprite>("Menu.HtPScrs[7]"), Get<Image>("Menu.HowToPlayScreens").sprite);
        string back = Run("key:Escape", "dump");
        Assert.Contains("Menu.MainMenu", back);
        Assert.DoesNotContain("Menu.htpParent", back);
        Run("click:Menu.exit");
        // Exit only asks the engine to quit, and the flag records that request.
        Assert.True(Engine.QuitRequested);
    }
}
