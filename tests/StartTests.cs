/*
 * Drives the game from its menu through the scripted host: it checks the menu dump, names a new
 * town, presses play, then checks the generated world and that no exception was recorded.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class StartTests : HostRun
{
    [Fact]
    public void MenuShowsItsTextsAndPlayGeneratesTheWorld()
    {
        Start();
        string menu = Run("dump");
        Assert.Contains("scene: 0", menu);
        Assert.Contains("Menu.NewGameT: New game", menu);

        Run("click:Menu.NewGame", "type:Menu.inputFieldName=Hometown", "click:Menu.play");
        Assert.Equal(1, Engine.ActiveScene);
        Assert.Equal(49, GameManager.instance.cities.Count);
        Assert.Equal(1000, GameManager.money);
        // The named town is looked for only after these frames have run.
        Run("frames:120");
        Assert.Contains(GameManager.instance.citiesRevealed, c => c.name == "Hometown");
        Assert.Empty(Engine.Exceptions);
    }
}
