/*
 * Builds the language picker in the main menu. CallStart wires every button once. The main button
 * toggles a panel, and each time the panel opens it checks for a language file for each language
 * in a fixed order. It packs the languages it finds into the leading option buttons, tags each
 * slot in availableLanguagesPrepared and sets its icon. Clicking a slot reads that tag back,
 * applies the language and closes the panel. Icons come from preparedLanguages and
 * preparedLanguagesIcons, which are matched by index.
 */
using UnityEngine;
using UnityEngine.UI;
using System.IO;

/// <summary>
/// Interface for changing languages
/// </summary>
public class LanguageChooser : MonoBehaviour
{

    /// <summary>
    /// Main (always visible) button
    /// </summary>
    public Button mainButton;

    /// <summary>
    /// Image whose sprite shows the current language; assignIcon sets it.
    /// </summary>
    public Image mainButtonImg;

    /// <summary>
    /// Parent of all other optiosn - will be hidden/showed
    /// </summary>
    public GameObject parent;

    /// <summary>
    /// Bttns that can be a selected language
    /// </summary>
    public Button[] availableLanguages;

    /// <summary>
    /// Images for buttons
    /// </summary>
    public Image[] availableLanguagesImg;

    /// <summary>
    /// Languages that are currently attached to the given buttons
    /// </summary>
    public TextHolder.Language[] availableLanguagesPrepared;

    /// <summary>
    /// All languages that are supported in the game
    /// </summary>
    public TextHolder.Language[] preparedLanguages;

    /// <summary>
    /// Sprites for langugaes
    /// </summary>
    public Sprite[] preparedLanguagesIcons;

    /// <summary>
    /// Reference to calling menu
    /// </summary>
    public Menu menu;

    /// <summary>
    /// Called in start of mainMenu
    /// </summary>
    public void CallStart()
    {
        // Shows the current language's icon right away, before any button is clicked.
        assignIcon();
        for (int i = 0; i < availableLanguages.Length; i++)
        {
            // Copies the loop variable so each listener keeps its own slot index. The language is
            // read from availableLanguagesPrepared[k] at click time, so it is whatever the most
            // recent panel opening put in that slot.
            int k = i;
            availableLanguages[k].onClick.AddListener(() =>
            {
                menu.language = availableLanguagesPrepared[k];
                // Stores the enum's integer value, so changing the enum's order changes which
                // language a saved value means.
                PlayerPrefs.SetInt("Language", (int)menu.language);
                TextHolder.instance.LoadIt(menu.language);
                menu.reassignTexts();
                // Must run after the language is set, because assignIcon looks up the icon for the
                // current language.
                assignIcon();
                parent.SetActive(false);
            });
        }

        mainButton.onClick.AddListener(() =>
        {
            // The list is rebuilt only when this click makes the panel visible; a click that
            // closes it does nothing more.
            parent.SetActive(!parent.activeSelf);

            // index is the next free button slot, so found languages are packed from slot 0 in the
            // order below. For example, if only the English and French files exist, English goes
            // in slot 0, French in slot 1, and the remaining slots are hidden.
            int index = 0;
            if (parent.activeSelf)
            {
                // The file check runs on every opening, so files added or removed while the game
                // runs show up the next time the panel opens.
                if (langExist(TextHolder.Language.English))
                {
                    availableLanguagesPrepared[index] = TextHolder.Language.English;
                    // getIcon returns null for a language that is not in preparedLanguages, which
                    // leaves this button without a sprite.
                    availableLanguagesImg[index].sprite = getIcon(TextHolder.Language.English);
                    availableLanguages[index].gameObject.SetActive(true);
                    index++;
                }
                if (langExist(TextHolder.Language.Spanish))
                {
                    availableLanguagesPrepared[index] = TextHolder.Language.Spanish;
                    availableLanguagesImg[index].sprite = getIcon(TextHolder.Language.Spanish);
                    availableLanguages[index].gameObject.SetActive(true);
                    index++;
                }
                if (langExist(TextHolder.Language.French))
                {
                    availableLanguagesPrepared[index] = TextHolder.Language.French;
                    availableLanguagesImg[index].sprite = getIcon(TextHolder.Language.French);
                    availableLanguages[index].gameObject.SetActive(true);
                    index++;
                }
                if (langExist(TextHolder.Language.German))
                {
                    availableLanguagesPrepared[index] = TextHolder.Language.German;
                    availableLanguagesImg[index].sprite = getIcon(TextHolder.Language.German);
                    availableLanguages[index].gameObject.SetActive(true);
                    index++;
                }
                if (langExist(TextHolder.Language.Czech))
                {
                    availableLanguagesPrepared[index] = TextHolder.Language.Czech;
                    availableLanguagesImg[index].sprite = getIcon(TextHolder.Language.Czech);
                    availableLanguages[index].gameObject.SetActive(true);
                    index++;
                }
                if (langExist(TextHolder.Language.Polish))
                {
                    availableLanguagesPrepared[index] = TextHolder.Language.Polish;
                    availableLanguagesImg[index].sprite = getIcon(TextHolder.Language.Polish);
                    availableLanguages[index].gameObject.SetActive(true);
                    index++;
                }
                if (langExist(TextHolder.Language.Russian))
                {
                    availableLanguagesPrepared[index] = TextHolder.Language.Russian;
                    availableLanguagesImg[index].sprite = getIcon(TextHolder.Language.Russian);
                    availableLanguages[index].gameObject.SetActive(true);
                    index++;
                }
                if (langExist(TextHolder.Language.Hungarian))
                {
                    availableLanguagesPrepared[index] = TextHolder.Language.Hungarian;
                    availableLanguagesImg[index].sprite = getIcon(TextHolder.Language.Hungarian);
                    availableLanguages[index].gameObject.SetActive(true);
                    index++;
                }
                if (langExist(TextHolder.Language.Portugese))
                {
                    availableLanguagesPrepared[index] = TextHolder.Language.Portugese;
                    availableLanguagesImg[index].sprite = getIcon(TextHolder.Language.Portugese);
                    availableLanguages[index].gameObject.SetActive(true);
                    index++;
                }
                if (langExist(TextHolder.Language.Turkish))
                {
                    availableLanguagesPrepared[index] = TextHolder.Language.Turkish;
                    availableLanguagesImg[index].sprite = getIcon(TextHolder.Language.Turkish);
                    availableLanguages[index].gameObject.SetActive(true);
                    index++;
                }
                if (langExist(TextHolder.Language.Custom))
                {
                    availableLanguagesPrepared[index] = TextHolder.Language.Custom;
                    availableLanguagesImg[index].sprite = getIcon(TextHolder.Language.Custom);
                    availableLanguages[index].gameObject.SetActive(true);
                    index++;
                }

                // Hides the slots left over after the found languages, including ones that were
                // shown on an earlier opening with more languages.
                for (; index < availableLanguagesImg.Length; index++)
                {
                    availableLanguages[index].gameObject.SetActive(false);
                }
            }
        });
    }

    /// <summary>
    /// Check if there is any file for the given language
    /// </summary>
    /// <param name="ending">Language to check</param>
    /// <returns>If there is a file for it</returns>
    private bool langExist(TextHolder.Language ending)
    {
        // For a name N returned by TextHolder.getLanguageText, this checks for the file at
        // Application.dataPath/Languages/N.json.
        return File.Exists(Application.dataPath + "/Languages/" + TextHolder.getLanguageText(ending) + ".json");
    }

    /// <summary>
    /// Assign correct icon acording tgo language
    /// </summary>
    private void assignIcon()
    {
        // Linear search over the matched arrays, where the first match wins. If the current
        // language is not listed, the main sprite stays unchanged.
        for (int i = 0; i < preparedLanguages.Length; i++)
        {
            if (preparedLanguages[i] == menu.language)
            {
                mainButtonImg.sprite = preparedLanguagesIcons[i];
                break;
            }
        }
    }

    /// <summary>
    /// Get correct icon
    /// </summary>
    /// <param name="lang">for this language</param>
    /// <returns>Sprite if found</returns>
    private Sprite getIcon(TextHolder.Language lang)
    {
        // Same lookup as assignIcon, but it returns the sprite and gives null when nothing
        // matches.
        for (int i = 0; i < preparedLanguages.Length; i++)
        {
            if (preparedLanguages[i] == lang)
            {
                return preparedLanguagesIcons[i];
            }
        }

        return null;
    }
}
