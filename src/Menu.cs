/*
 * Drives the main menu scene. Start reads saved preferences from PlayerPrefs, applies them to
 * audio, terrain colour, mouse inversion, autosave and quality, and attaches listeners to the
 * buttons, sliders and toggles. Most choices land in static fields here or on GameManager,
 * GUI_Tycoon, CustomMap, MyMovementTycoon and terrainColorisator, so they persist into the game
 * scene loaded later. Panels are GameObjects toggled active, with MainMenu hidden while another is
 * open and Escape returning to it. Labels come from TextHolder.instance, so the language must be
 * loaded before any text is written. The load panel pages through files in the Saves folder, and
 * both Play buttons choose between scene 1 and scene 2.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Audio;
using System.IO;
using UnityEngine.SceneManagement;
public class Menu : MonoBehaviour
{
    public Button NextMap;
    public Button PrevMap;
    public Image imageMap;

    /// <summary>
    /// Preview sprite for each custom map, indexed by CustomMap.index; the Next and Prev listeners
    /// wrap the index within this array's length.
    /// </summary>
    public Sprite[] mapSprites;


    public LanguageChooser langCh;

    public Button showMoreSaves;
    public Button showLessSaves;

    /// <summary>
    /// Position of the first save file shown on the current page of the load panel; it moves in
    /// steps of the page size, which is loadButtonsVisibility.Length.
    /// </summary>
    int startingIndexOfSave;


    public Button play;
    public Button exit;
    public Button settings;

    public Camera cam;

    public GameObject MainMenu;
    public GameObject Settings;
    public Text NoSavesFound;
    public Button backToMainMenu;
    public Button backToMainMenu2;
    public Text NewGameT;
    public Text NewGameT2;
    public Text LoadGameT;
    public Text CreditsGameT;
    public Text SettingsGameT;
    public Text howToPlayGameT;
    public Text exitGameT;

    public Text difficultyT;
    public Text townNameT;
    public Text forrestsT;
    public Text mountainsTextT;
    public Text playT;
    public Text backT;

    public Text backgroundT;

    public Text soundsVolT;
    public Text musicVolT;
    public Text AppearanceT;
    public Text AutosaveT;

    public Text coderT;
    public Text translateT;
    public Text artistT;
    public Text musicT;

    public Text settingsH;
    public Text playH;
    public Text creditsH;

    public Text invertMouseT;
    public Text loadGame;
    public Text backT2;
    public Text backT3;
    public Text backT4;
    public Text playT2;
    public Button Appearance;
    public Button Difficulty;
    public Text DifficultyText;

    public Button LoadGame;
    public Button NewGame;

    public Button backGroundColorChanger;
    public Text backGroundColorChangerText;


    public Button Forrest;
    public Button Mountain;


    public Text ForrestT;
    public Text MountainT;

    public Text hometown;

    /// <summary>
    /// Density choice 0, 1 or 2, shown as few, normal or dense; being static, it keeps its value
    /// across scene loads, as mountainDensity does.
    /// </summary>
    public static int forrestDensity = 1;
    public static int mountainDensity = 1;


    /// <summary>
    /// Menu copy of the QualitySettings level, 0 to 3; Load overwrites it with the current level
    /// and the Appearance button cycles it.
    /// </summary>
    public static int quality = 3;
    public GameObject creditsParent;
    public Button backFromCredits;
    public Button Credits;

    public Text loadingT;

    public Button PlayLoadedGame;
    public Button BackLoadedGame;
    public GameObject loadParent;

    public Text AppearanceText;
    public GameObject newGameParent;

    public InputField inputFieldName;
    /// <summary>
    /// Highlight image for each save slot; its length is the page size, and loadButtons and
    /// loadButtonsNames are indexed in parallel with it.
    /// </summary>
    public Image[] loadButtonsVisibility;

    public Text[] loadButtonsNames;
    public Button[] loadButtons;
    public GameObject noSaves;
    public Image HowToPlayScreens;
    public Sprite[] HtPScrs;
    public Button backFromHtP;
    public Button toHtP;
    public GameObject htpParent;
    public Button nextHtp;
    /// <summary>
    /// Current How to Play screen, kept between 0 and HtPScrs.Length - 1 by the next and previous
    /// listeners.
    /// </summary>
    public int indexOfHTP;
    public Button prevHtp;
    bool activeHTP = false;

    public Slider musicVolumeSlider;
    public Slider soundsVolumeSlider;
    /// <summary>
    /// Linear volume from 0 to 1 as set by the slider; setMusic and setSounds convert it to
    /// decibels for the mixer.
    /// </summary>
    public static float musicVol = 0.75f;
    public static float soundsVol = 0.75f;
    public AudioMixer mixer;

    public Toggle invertMouseToggle;

    public Button autosaveButton;
    public Text autosaveText;
    public GameObject gameIsLoading;

    public Material playerMat;

    public Image colorSelector;
    public Image colorSelector2;

    /// <summary>
    /// Save slot currently highlighted, or -1 until one is clicked; PlayLoadedGame does nothing
    /// while it is negative.
    /// </summary>
    int lastIndex = -1;
    public TextHolder.Language language;
    public static bool colorBlind;
    /// <summary>
    /// Converts the linear volume to decibels with 20 * log10 and writes it to the mixer's MusicVol
    /// parameter; 1 gives 0 dB, 0.75 about -2.5 dB and 0.1 gives -20 dB.
    /// </summary>
    void setMusic()
    {
        mixer.SetFloat("MusicVol", Mathf.Log10(musicVol) * 20);
    }

    /// <summary>
    /// Same conversion as setMusic, applied to the SoundsVol parameter.
    /// </summary>
    void setSounds()
    {
        mixer.SetFloat("SoundsVol", Mathf.Log10(soundsVol) * 20);
    }

    /// <summary>
    /// Rewrites the menu's labels from TextHolder.instance, including the option labels whose text
    /// depends on current state (quality, difficulty, densities, terrain colour), so those switch
    /// language too.
    /// </summary>
    public void reassignTexts()
    {
        NoSavesFound.text = TextHolder.instance.noSavesFound;
        NewGameT.text = TextHolder.instance.newGame;
        NewGameT2.text = TextHolder.instance.newGame;
        loadingT.text = TextHolder.instance.loading;


        LoadGameT.text = TextHolder.instance.loadGame;
        CreditsGameT.text = TextHolder.instance.credits;
        SettingsGameT.text = TextHolder.instance.settings;
        howToPlayGameT.text = TextHolder.instance.howToPlay;
        exitGameT.text = TextHolder.instance.exitPlay;

        difficultyT.text = TextHolder.instance.difficulty + ":";
        townNameT.text = TextHolder.instance.townName + ":";
        forrestsT.text = TextHolder.instance.forests + ":";
        mountainsTextT.text = TextHolder.instance.mountains + ":";
        playT.text = TextHolder.instance.play;
        backT.text = TextHolder.instance.back;

        backgroundT.text = TextHolder.instance.background + ":";
        soundsVolT.text = TextHolder.instance.soundsVol + ":";
        musicVolT.text = TextHolder.instance.musicVol + ":";
        AppearanceT.text = TextHolder.instance.appearance + ":";
        AutosaveT.text = TextHolder.instance.autosave + ":";

        coderT.text = TextHolder.instance.coder + ":";
        artistT.text = TextHolder.instance.artist + ":";
        musicT.text = TextHolder.instance.music + ":";
        settingsH.text = TextHolder.instance.settings;
        playH.text = TextHolder.instance.play;
        creditsH.text = TextHolder.instance.credits;
        invertMouseT.text = TextHolder.instance.invertMouse + ":";
        backT2.text = TextHolder.instance.back;

        loadGame.text = TextHolder.instance.loadGame;
        backT2.text = TextHolder.instance.back;
        backT3.text = TextHolder.instance.back;
        backT4.text = TextHolder.instance.back;
        playT2.text = TextHolder.instance.play;

        // Uses the same numbering as the Appearance listener: 0 potato, 1 low, 2 normal, 3
        // fantastic.
        switch (quality)
        {
            case 1:
                AppearanceText.text = TextHolder.instance.lowQuality;
                break;
            case 2:
                AppearanceText.text = TextHolder.instance.normal;
                break;
            case 3:
                AppearanceText.text = TextHolder.instance.fantastic;
                break;
            case 0:
                AppearanceText.text = TextHolder.instance.potatoQuality;
                break;

        }

        switch (GameManager.difficulty)
        {
            case GameManager.Difficulty.hard:
                DifficultyText.text = TextHolder.instance.hard;
                break;
            case GameManager.Difficulty.easy:
                DifficultyText.text = TextHolder.instance.easy;
                break;
            case GameManager.Difficulty.medium:
                DifficultyText.text = TextHolder.instance.medium;
                break;
        }

        updateForrest();
        updateMountain();


        // useGreenTerrain holds 0 for white, 1 for green, 2 for colorblind and 3 for green plus
        // colorblind.
        switch (terrainColorisator.useGreenTerrain)
        {
            case 1:
                backGroundColorChangerText.text = TextHolder.instance.green;

                break;
            case 0:
                backGroundColorChangerText.text = TextHolder.instance.white;
                break;
            case 2:
                backGroundColorChangerText.text = TextHolder.instance.colorblind;
                break;
            case 3:
                backGroundColorChangerText.text = TextHolder.instance.green + " + " + TextHolder.instance.colorblind;
                break;
        }
    }

    private void Start()
    {
        // The saved language index, defaulting to 0, is read first because LoadIt fills
        // TextHolder.instance, which reassignTexts and every label below read from.
        language = (TextHolder.Language)PlayerPrefs.GetInt("Language", 0);

        langCh.CallStart();//so it reloads text
        TextHolder.instance.LoadIt(language);
        reassignTexts();
        // The preview follows CustomMap.index, which must already lie within mapSprites here.
        imageMap.sprite = mapSprites[CustomMap.index];

        // Next wraps from the last map to 0, and Prev wraps from 0 to the last; with 3 sprites,
        // Prev at index 0 gives 2.
        NextMap.onClick.AddListener(() =>
        {
            CustomMap.index++;
            if (CustomMap.index == mapSprites.Length)
            {
                CustomMap.index = 0;
            }
            imageMap.sprite = mapSprites[CustomMap.index];
        });
        PrevMap.onClick.AddListener(() =>
        {
            CustomMap.index--;
            if (CustomMap.index < 0)
            {
                CustomMap.index = mapSprites.Length - 1;
            }
            imageMap.sprite = mapSprites[CustomMap.index];
        });

        // Paging moves by a whole page; updateSaveButtonsData then shows or hides the paging
        // buttons for the new start.
        showMoreSaves.onClick.AddListener(() =>
        {
            startingIndexOfSave += loadButtonsVisibility.Length;
            updateSaveButtonsData();
        });
        showLessSaves.onClick.AddListener(() =>
        {
            startingIndexOfSave -= loadButtonsVisibility.Length;
            updateSaveButtonsData();
        });

        // Each slider change is stored in PlayerPrefs and pushed to the mixer at once.
        musicVolumeSlider.onValueChanged.AddListener((float a) =>
        {
            musicVol = musicVolumeSlider.value;
            PlayerPrefs.SetFloat("MusicVolume", musicVol);
            setMusic();
        });
        soundsVolumeSlider.onValueChanged.AddListener((float a) =>
        {
            soundsVol = soundsVolumeSlider.value;
            PlayerPrefs.SetFloat("SoundsVolume", soundsVol);
            setSounds();
        });
        // Cycles the autosave interval in seconds: 300 (5 min) goes to 900 (15 min), 600 or 900
        // goes to off, stored as float.MaxValue, and any other value, including off, goes back to
        // 300. The new value is saved under Autosave.
        autosaveButton.onClick.AddListener(() =>
    {
        switch ((int)GUI_Tycoon.autosaveTimer)
        {
            default:
                GUI_Tycoon.autosaveTimer = 300;
                autosaveText.text = TextHolder.instance.min5;
                break;
            case 300:
                GUI_Tycoon.autosaveTimer = 900;
                autosaveText.text = TextHolder.instance.min15;
                break;
            case 600:
            case 900:
                GUI_Tycoon.autosaveTimer = float.MaxValue;
                autosaveText.text = TextHolder.instance.off;
                break;
        }
        PlayerPrefs.SetFloat("Autosave", GUI_Tycoon.autosaveTimer);
    });
        // The sliders are restored after their listeners are attached, so a changed value runs the
        // listener; setMusic and setSounds are also called below, so the mixer is set even when
        // the value matches and no event fires.
        musicVolumeSlider.value = PlayerPrefs.GetFloat("MusicVolume", 0.75f);
        soundsVolumeSlider.value = PlayerPrefs.GetFloat("SoundsVolume", 0.75f);

        // Restores the saved terrain colour mode and its label before the button listener can
        // change it.
        terrainColorisator.useGreenTerrain = PlayerPrefs.GetInt("TerrainColor", 0);
        switch (terrainColorisator.useGreenTerrain)
        {
            case 1:
                backGroundColorChangerText.text = TextHolder.instance.green;

                break;
            case 0:
                backGroundColorChangerText.text = TextHolder.instance.white;
                break;
            case 2:
                backGroundColorChangerText.text = TextHolder.instance.colorblind;
                break;
            case 3:
                backGroundColorChangerText.text = TextHolder.instance.green + " + " + TextHolder.instance.colorblind;
                break;
        }
        // Each click advances white (0) to green (1) to colorblind (2) to green plus colorblind
        // (3) and back to white, then saves the mode under TerrainColor.
        backGroundColorChanger.onClick.AddListener(() =>
        {
            switch (terrainColorisator.useGreenTerrain)
            {
                case 2:
                    backGroundColorChangerText.text = TextHolder.instance.green + " + " + TextHolder.instance.colorblind;
                    terrainColorisator.useGreenTerrain = 3;
                    break;
                case 3:
                    backGroundColorChangerText.text = TextHolder.instance.white;
                    terrainColorisator.useGreenTerrain = 0;
                    break;
                case 1:
                    backGroundColorChangerText.text = TextHolder.instance.colorblind;
                    terrainColorisator.useGreenTerrain = 2;

                    break;
                case 0:
                    backGroundColorChangerText.text = TextHolder.instance.green;
                    terrainColorisator.useGreenTerrain = 1;

                    break;
            }

            PlayerPrefs.SetInt("TerrainColor", terrainColorisator.useGreenTerrain);

        });

        // InvertMouse is stored as 1 for on and 0 for off; the toggle is set before its listener
        // is attached, so restoring it writes nothing back.
        int invert = PlayerPrefs.GetInt("InvertMouse", 0);
        MyMovementTycoon.invertMouse = invert == 1 ? true : false;
        invertMouseToggle.isOn = MyMovementTycoon.invertMouse;
        invertMouseToggle.onValueChanged.AddListener((bool a) =>
        {
            MyMovementTycoon.invertMouse = invertMouseToggle.isOn;
            PlayerPrefs.SetInt("InvertMouse", MyMovementTycoon.invertMouse ? 1 : 0);
        });

        // Reads the saved interval, defaulting to 300 seconds; 600 and 900 both show the 15 minute
        // label, and any unlisted value shows off.
        GUI_Tycoon.autosaveTimer = PlayerPrefs.GetFloat("Autosave", 300);
        switch ((int)GUI_Tycoon.autosaveTimer)
        {
            default:
                autosaveText.text = TextHolder.instance.off;
                break;
            case 300:
                autosaveText.text = TextHolder.instance.min5;
                break;
            case 900:
                autosaveText.text = TextHolder.instance.min15;
                break;
            case 600:
                autosaveText.text = TextHolder.instance.min15;
                break;

        }
        setMusic();
        setSounds();


        exit.onClick.AddListener(() =>
        {
            Application.Quit();
        });
        // Each panel button hides MainMenu and shows one panel; the matching back button reverses
        // it.
        settings.onClick.AddListener(() =>
        {
            MainMenu.SetActive(false);
            Settings.SetActive(true);
        });
        backToMainMenu.onClick.AddListener(() =>
        {
            MainMenu.SetActive(true);
            Settings.SetActive(false);
        });
        backFromCredits.onClick.AddListener(() =>
        {
            MainMenu.SetActive(true);
            creditsParent.SetActive(false);
        });
        Credits.onClick.AddListener(() =>
        {
            MainMenu.SetActive(false);
            creditsParent.SetActive(true);
        });
        backToMainMenu2.onClick.AddListener(() =>
        {
            MainMenu.SetActive(true);
            newGameParent.SetActive(false);
        });
        toHtP.onClick.AddListener(() =>
        {
            MainMenu.SetActive(false);
            htpParent.SetActive(true);
        });
        backFromHtP.onClick.AddListener(() =>
        {
            MainMenu.SetActive(true);
            htpParent.SetActive(false);
        });

        // Next and previous clamp rather than wrap, so the first and last screens stay put at the
        // ends.
        nextHtp.onClick.AddListener(() =>
        {
            indexOfHTP = Mathf.Min(HtPScrs.Length - 1, indexOfHTP + 1);
            HowToPlayScreens.sprite = HtPScrs[indexOfHTP];
        });
        prevHtp.onClick.AddListener(() =>
        {
            indexOfHTP = Mathf.Max(0, indexOfHTP - 1);

            HowToPlayScreens.sprite = HtPScrs[indexOfHTP];
        });

        // A new random seed is drawn each time the new game panel opens, so each visit sets a
        // different GameManager.seed.
        NewGame.onClick.AddListener(() =>
        {
            MainMenu.SetActive(false);
            newGameParent.SetActive(true);
            GameManager.seed = Random.Range(0, int.MaxValue);
        });
        // Density cycles 0, 1, 2 and back to 0; updateForrest then refreshes the label and the
        // GameManager seed count.
        Forrest.onClick.AddListener(() =>
        {

            if (forrestDensity == 2)
            {
                forrestDensity = 0;

            }
            else
            {
                forrestDensity++;
            }

            updateForrest();


        });
        Mountain.onClick.AddListener(() =>
        {
            if (mountainDensity == 2)
            {
                mountainDensity = 0;

            }
            else
            {
                mountainDensity++;
            }
            updateMountain();

        });


        // Starts a new game: a custom map (index above 0) loads scene 2, and index 0 loads scene
        // 1. The loading overlay is shown before the asynchronous load begins.
        play.onClick.AddListener(() =>
        {
            GameManager.loadGame = false;
            newGameParent.SetActive(false);

            gameIsLoading.SetActive(true);
            if (CustomMap.index > 0)
            {
                SceneManager.LoadSceneAsync(2);
            }
            else
            {
                SceneManager.LoadSceneAsync(1);

            }


        });
        // Loads the highlighted save, whose name the slot listener put in GameManager.saveName; a
        // true result from SaveGame.getMapIndex selects scene 2, as a custom map does in Play, and
        // false selects scene 1.
        PlayLoadedGame.onClick.AddListener(() =>
    {
        if (lastIndex >= 0)
        {
            GameManager.loadGame = true;
            loadParent.SetActive(false);

            gameIsLoading.SetActive(true);

            bool isMap = SaveGame.getMapIndex(GameManager.saveName);
            if (isMap == true)
            {
                SceneManager.LoadSceneAsync(2);

            }
            else
            {
                SceneManager.LoadSceneAsync(1);
            }
        }

      
    });

        // Opening the load panel refreshes the slots from disk for the current page.
        LoadGame.onClick.AddListener(() =>
        {
            MainMenu.SetActive(false);
            loadParent.SetActive(true);
            updateSaveButtonsData();
        });
        BackLoadedGame.onClick.AddListener(() =>
        {
            MainMenu.SetActive(true);
            loadParent.SetActive(false);
        });

        inputFieldName.text = GameManager.homeTownname;
        inputFieldName.onEndEdit.AddListener((string a) =>
        {

            // Names shorter than two characters are ignored and the previous name stays; otherwise
            // the shortcut is the first two characters, so Springfield gives Sp.
            if (inputFieldName.text.Length >= 2)
            {
                GameManager.homeTownname = inputFieldName.text;
                GameManager.homeTownnameShortcut = GameManager.homeTownname.Substring(0, 2);

                hometown.text = GameManager.homeTownname;
            }

        });

        // Cycles quality 0 to 3 and back to 0. Each step raises the QualitySettings level by one,
        // and after 3 it jumps to level 0. The label shown is the new level's, so a click at
        // quality 0 shows low.
        Appearance.onClick.AddListener(() =>
        {

            switch (quality)
            {
                case 0:
                    AppearanceText.text = TextHolder.instance.lowQuality;
                    QualitySettings.IncreaseLevel();
                    quality = 1;
                    break;
                case 1:
                    AppearanceText.text = TextHolder.instance.normal;
                    QualitySettings.IncreaseLevel();
                    quality = 2;
                    break;
                case 2:
                    AppearanceText.text = TextHolder.instance.fantastic;
                    QualitySettings.IncreaseLevel();
                    quality = 3;
                    break;
                case 3:
                    AppearanceText.text = TextHolder.instance.potatoQuality;
                    QualitySettings.SetQualityLevel(0);
                    quality = 0;
                    break;
            }

        });
        // Cycles hard to easy to medium and back to hard, showing the new setting.
        Difficulty.onClick.AddListener(() =>
        {
            switch (GameManager.difficulty)
            {
                case GameManager.Difficulty.hard:
                    DifficultyText.text = TextHolder.instance.easy;
                    GameManager.difficulty = GameManager.Difficulty.easy;
                    break;
                case GameManager.Difficulty.easy:
                    DifficultyText.text = TextHolder.instance.medium;
                    GameManager.difficulty = GameManager.Difficulty.medium;
                    break;
                case GameManager.Difficulty.medium:
                    DifficultyText.text = TextHolder.instance.hard;
                    GameManager.difficulty = GameManager.Difficulty.hard;
                    break;

            }
        });

        switch (GameManager.difficulty)
        {
            case GameManager.Difficulty.hard:
                DifficultyText.text = TextHolder.instance.hard;
                break;
            case GameManager.Difficulty.easy:
                DifficultyText.text = TextHolder.instance.easy;
                break;
            case GameManager.Difficulty.medium:
                DifficultyText.text = TextHolder.instance.medium;
                break;
        }

        // index copies i so each listener captures its own slot number; the loop variable is
        // shared by all iterations of a for loop.
        for (int i = 0; i < loadButtons.Length; i++)
        {
            int index = i;
            // Clicking a slot turns the previous highlight black, selects this slot's save by its
            // displayed name and turns this slot white.
            loadButtons[i].onClick.AddListener(() =>
            {
                if (lastIndex >= 0)
                {
                    loadButtonsVisibility[lastIndex].color = Color.black;
                }

                GameManager.saveName = loadButtonsNames[index].text;
                loadButtonsVisibility[index].color = Color.white;
                lastIndex = index;
            });
        }
        Cursor.visible = true;

        // Load reads the actual quality level; the densities and town name are shown again last.
        Load();
        updateForrest();
        updateMountain();
        hometown.text = GameManager.homeTownname;
    }

    /// <summary>
    /// Fills the slots for the page starting at startingIndexOfSave from the files in
    /// Application.dataPath/Saves, in the order GetFiles returns them. With 7 files and 5 slots,
    /// start 0 shows files 0 to 4 in slots 0 to 4 and shows more, since 7 - 0 &gt; 5. Start 5 shows
    /// files 5 and 6 in slots 0 and 1, hides slots 2 to 4 and hides more.
    /// </summary>
    void updateSaveButtonsData()
    {
        showLessSaves.gameObject.SetActive(startingIndexOfSave != 0);
        if (Directory.Exists(Application.dataPath + "/Saves"))
        {

            DirectoryInfo dir = new DirectoryInfo(Application.dataPath + "/Saves");
            FileInfo[] info = dir.GetFiles();

            noSaves.SetActive(info.Length == 0);
            showMoreSaves.gameObject.SetActive(info.Length - startingIndexOfSave > loadButtonsVisibility.Length);

            for (int i = 0; i < loadButtonsVisibility.Length; i++)
            {
                if (i >= info.Length - startingIndexOfSave)
                {
                    loadButtonsVisibility[i].gameObject.SetActive(false);
                    loadButtons[i].gameObject.SetActive(false);
                }
                else
                {
                    loadButtonsVisibility[i].gameObject.SetActive(true);
                    loadButtonsVisibility[i].color = Color.black;
                    // The slot label is the file name minus its last three characters, and a click
                    // stores that label as GameManager.saveName.
                    loadButtonsNames[i].text = info[i + startingIndexOfSave].Name.Substring(0, info[i + startingIndexOfSave].Name.Length - 3);
                    loadButtons[i].gameObject.SetActive(true);
                }
            }
            loadButtonsVisibility[0].color = Color.black;

        }
        else
        {
            // Without a Saves folder, the panel shows the no saves message and hides every slot.
            noSaves.SetActive(true);
            for (int i = 0; i < loadButtonsVisibility.Length; i++)
            {
                loadButtonsVisibility[i].gameObject.SetActive(false);
                loadButtons[i].gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Maps forest density 0, 1 and 2 to few, normal and dense, and copies the matching GameManager
    /// preset into numberOfSeedsForForrests.
    /// </summary>
    void updateForrest()
    {
        switch (forrestDensity)
        {
            case 0:
                ForrestT.text = TextHolder.instance.few;
                GameManager.numberOfSeedsForForrests = GameManager.forrestSeedsLow;
                break;
            case 1:
                ForrestT.text = TextHolder.instance.normal;
                GameManager.numberOfSeedsForForrests = GameManager.forrestSeedsNormal;

                break;
            case 2:
                ForrestT.text = TextHolder.instance.dense;
                GameManager.numberOfSeedsForForrests = GameManager.forrestSeedsDense;

                break;
        }
    }
    /// <summary>
    /// Same mapping for mountains, copying the matching preset into GameManager.rangesOnMap.
    /// </summary>
    void updateMountain()
    {
        switch (mountainDensity)
        {
            case 0:
                MountainT.text = TextHolder.instance.few;
                GameManager.rangesOnMap = GameManager.MountainsLow;

                break;
            case 1:
                MountainT.text = TextHolder.instance.normal;
                GameManager.rangesOnMap = GameManager.MountainsNormal;

                break;
            case 2:
                MountainT.text = TextHolder.instance.dense;
                GameManager.rangesOnMap = GameManager.MountainsDense;

                break;
        }
    }

    /// <summary>
    /// Takes quality from the current QualitySettings level, not from a stored preference, then
    /// labels it with the same numbering as reassignTexts.
    /// </summary>
    void Load()
    {

        quality = QualitySettings.GetQualityLevel();
        switch (quality)
        {
            case 1:
                AppearanceText.text = TextHolder.instance.lowQuality;
                break;
            case 2:
                AppearanceText.text = TextHolder.instance.normal;
                break;
            case 3:
                AppearanceText.text = TextHolder.instance.fantastic;
                break;
            case 0:
                AppearanceText.text = TextHolder.instance.potatoQuality;
                break;

        }


    }

    /// <summary>
    /// Escape shows the main menu and hides every other panel, whichever was open.
    /// </summary>
    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            MainMenu.SetActive(true);
            htpParent.SetActive(false);
            newGameParent.SetActive(false);
            Settings.SetActive(false);
            creditsParent.SetActive(false);
            loadParent.SetActive(false);

        }
    }
}
