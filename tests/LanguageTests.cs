/*
 * Saves a changed text as the Czech file in the test's data folder, puts the English text back,
 * and loads the file to restore it.
 */
using System.IO;
using Xunit;

public class LanguageTests : HostRun
{
    [Fact]
    public void SavedLanguageFileLoadsBackAChangedText()
    {
        Start();
        TextHolder texts = TextHolder.instance;
        texts.newGame = "Nova hra";
        texts.SaveIt(TextHolder.Language.Czech);
        texts.newGame = "New game";
        texts.LoadIt(TextHolder.Language.Czech);
        Assert.True(File.Exists(Path.Combine(data, "Languages", "Czech.json")));
        Assert.Equal("Nova hra", texts.newGame);
    }
}
