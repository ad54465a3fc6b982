/*
 * Runs the in-game HUD for the tycoon scene as a singleton: Awake publishes the instance, Start
 * wires every button, toggle and input field, and Update runs each frame to poll keys, drive
 * autosave and keep world-anchored labels over their objects. Build buttons go through setupFor
 * helpers that reset the shared builder (MyMovementTycoon.builderInstance), assign a preview and
 * price, then choose build, destroy or overview mode, while currentMode records which build menu
 * is open. Pausing is shared by the time buttons, the Q menu, announcements and autosave, which
 * save Time.timeScale in referenceTimeSpeed and later restore it. Each activate…Canvas method
 * opens one object info canvas and hides the others, and the matching update…Data method follows
 * it on screen or closes it once its target is gone.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Audio;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Scene-wide HUD controller; other scripts reach it through the static instance and call its
/// activate, pay, earnMoney and announcement methods.
/// </summary>
public class GUI_Tycoon : MonoBehaviour
{
    public GameObject dataDisplay;

    public GameObject overviewMenu;

    /// <summary>
    /// Assigned in Awake, so it is only valid for callers that run after this component has awoken.
    /// </summary>
    public static GUI_Tycoon instance;
    /// <summary>
    /// Sprites indexed by passenger type (the index stored in passangerData), swapped in by
    /// updatePassangerDetails when terrainColorisator.useGreenTerrain is 2 or more.
    /// </summary>
    public Sprite[] colorBlindPass;
    /// <summary>
    /// Materials indexed by (int)city.typeOfCity, applied to the announcement panel and to city
    /// label backgrounds under the same useGreenTerrain &gt;= 2 setting.
    /// </summary>
    public Material[] backgroundBlindPass;

    public Text announcementText;

    public Button miniMap;
    public Sprite activeMinimap;
    public Sprite deactiveMinimap;
    /// <summary>
    /// Starts true; flipped only by the minimap button. getMinimapBypass reads it, and
    /// deactivateMenu uses it to decide whether to show the minimap canvas again after the menu hid
    /// it.
    /// </summary>
    public bool minimapActive = true;
    public GameObject errorLoad;
    public Button errorBtn;


    public Button chartsData;

    /// <summary>
    /// Inverse of the donotShowPopups toggle. When false, announcement types 0 to 2 are skipped,
    /// but type 3 (crisis) is still shown.
    /// </summary>
    bool showPopups = true;

    //************************* for the new rail toll ***************************
    // road:
    public Button BridgeRoad;
    public Button BridgeRoadRamp;
    public Button BridgeRoadSteel;
    public Button BridgeRoadStone;
    public Button BridgeRoadBack;
    // train:
    public Button BridgeTrain;
    public Button BridgeTrainRamp;
    public Button BridgeTrainSteel;
    public Button BridgeTrainStone;
    public Button BridgeTrainBack;
    // both:
    public Transform roadMain;
    public Transform roadBridge;
    public Transform trainMain;
    public Transform trainBridge;
    /// <summary>
    /// True while a road or train bridge submenu is open; the Escape handler uses it to put both
    /// main build menus back and close both bridge submenus.
    /// </summary>
    bool bridgeActive;
    //***************************************************************************

    // new for defforestation:
    public Button defforestRoad;
    public Button defforestRail;
    public Button defforestAir;

    public Button plantTrees;

    public GameObject minimapCanvas;

    public Button roads;
    public Button rails;
    public Button planes;
    public Button airships;

    public Button airfields;

    public Button airback;

    public GameObject aircanvas;


    public Button back;

    // rails menu:
    public GameObject railMenu;
    public Button tracks;
    public Button tracksDouble;
    public Button railStation;
    public Button railTunnel;
    public Button roadTunnel;
    public Toggle donotShowPopups;

    public Button RemoveRails;

    public Text Money;

    //*****************NEW FOR CITY DATA**********************************
    public Camera cam;
    public Transform cityDataHolder;
    public Transform distlayer;
    public Transform medlayer;
    public Transform closelayer;
    public Text totalPopulationText;
    /// <summary>
    /// Set in Start to 10% of the screen height and used as the base vertical offset for every
    /// floating label, e.g. 108 pixels on a 1080-pixel-high screen.
    /// </summary>
    float halfSymbolHeight;

    /// <summary>
    /// Flips the Y scale; applied to a city label's showMore button while its details are expanded,
    /// and Vector3.one puts it back.
    /// </summary>
    public static Vector3 negativeOne = new Vector3(1f, -1f, 1f);
    /// <summary>
    /// Off-screen point that Update writes into lastCenter each frame before the canvas updates, so
    /// with no visible info canvas the hit box lies left of and below the screen.
    /// </summary>
    public static Vector2 defaultPos = new Vector2(-200f, -200f);

    /// <summary>
    /// Resolution-scaled copies of sizeDefault, sizeDefaultY and sizeDefault2; Start recomputes
    /// them from Screen.height, and verifyPointOnScreen reads them.
    /// </summary>
    private static float sizeDefaultRes = 175f;
    private static float sizeDefaultYRes = 275f;
    private static float sizeDefault2Res = 350f;

    // Revealed city stuff:
    public Text revealedCities;
    //****************NEW FOR TRAIN CANVAS****************************
    public TrainCanvas trainCanvas;


    public PriceDisplayHolder priceDisplay;
    public StationCanvasManager stationCanvas;
    public AirFieldCanvas airfieldCanvas;
    public Sprite humanVagon;
    public Sprite resourcesVagon;

    public DistantCityGUINavigation distantCityIcon;

    public GameObject roadCanvas;

    public Button placeRoads;
    public Button placeBusStop;
    public Button placeStorage;
    public Button roadBack;
    public Button RemoveRoads;

    public BusStationPreview busStationCanvas;

    //*****************************************SWITCH MODE stuff:
    public Button switches;

    //*************************************GLOBAL NAVIGATION********************************
    const float halfWidthTopIcon = 60f;
    //***********************Q MENU:
    public Button menuButton;
    /// <summary>
    /// Static flag that widens the right-hand side of the verifyPointOnScreen box from
    /// sizeDefaultRes to sizeDefault2Res.
    /// </summary>
    public static bool openedCitySelection = false;
    public GameObject menuParents;
    public Button Continue;
    public Button Save;
    public Button Load;
    public Button toMainMenu;
    /// <summary>
    /// True while the Q menu is open; most buttons, the minimap toggle, Tab, Space and every
    /// activate…Canvas call do nothing while it is set.
    /// </summary>
    public bool activeMenu;
    public GameObject background;
    public GameObject menuMainButtons;
    public GameObject menuConfirmButtons;
    public GameObject menuSaveButtons;
    public Button toMainMenuConfirm;
    public Button toMainMenuNo;

    /// <summary>
    /// Which toolbar is shown. switchesMode is entered only through activateSwitches and left
    /// through backFromSwitches, which drops back to railBuild.
    /// </summary>
    public enum mode { railBuild, roadBuild, planeBuild, overview, switchesMode };
    public mode currentMode = mode.overview;
    public GameObject savePart;
    public Button backFromSave;
    public Button saveGameButton;
    public Button[] savePositions;
    public InputField newSaveName;
    public Text[] savePositionTexts;
    public Image[] savePositionHeadlight;
    public Image newSaveHeadlight;
    public GameObject SavePartOnly;
    public GameObject LoadPartOnly;
    public Button LoadSelectedObject;

    public Color inactiveColor;

    // new city announcement:
    public Image newCityAnnouncement;
    public Text newCityName;
    public Button newCityClose;
    public Sprite[] announcementBackgrounds;

    /// <summary>
    /// One label per city, filled by createCityDetails; Update walks the list every frame through
    /// UpdateCity.
    /// </summary>
    public List<DisplayCityData> allcitiesData = new List<DisplayCityData>();

    /// <summary>
    /// One row of the expanded passenger breakdown: the colour and type index of a passenger type
    /// and its count. The resource constructor keeps the default index 0 and uses black.
    /// </summary>
    public class passangerData
    {
        public Color color;
        public int value;
        public int index;
        public GameManager.Resource resources = GameManager.Resource.passanger;

        /// <summary>
        /// Passenger-type row; resources stays at its default of passanger.
        /// </summary>
        public passangerData(Color c, int v, int i)
        {
            value = v;
            color = c;
            index = i;
        }

        /// <summary>
        /// Row for another resource type; index is not set, so it stays 0.
        /// </summary>
        public passangerData(GameManager.Resource r, int v)
        {
            value = v;
            color = Color.black;
            resources = r;
        }
    }

    /// <summary>
    /// Shows the modal city announcement and freezes the game until closeAnnouncement.
    /// announcementType picks both the background sprite and the text: 0 new city, 1 factory, 2
    /// megacity, 3 crisis. It must be a valid index into announcementBackgrounds, and a value above
    /// 3 leaves the previous text in place.
    /// </summary>
    public void activateNewCityAnnouncement(CityScript city, int announcementType)
    {
        // Only crisis announcements (type 3) get past a disabled popup setting.
        if (!showPopups && announcementType < 3)
            return;

        newCityAnnouncement.gameObject.SetActive(true);

        // The panel takes the city-type colour from ColorsOfCities, indexed by the same enum value
        // used for backgroundBlindPass.
        newCityAnnouncement.sprite = announcementBackgrounds[announcementType];
        newCityName.text = city.name;
        newCityAnnouncement.color = GameManager.instance.ColorsOfCities[(int)city.typeOfCity];
        if (terrainColorisator.useGreenTerrain >= 2)
        {
            newCityAnnouncement.material = backgroundBlindPass[(int)city.typeOfCity];
        }

        // The speed before the freeze is kept so closeAnnouncement can go back to it; if the game
        // was already paused this stores 0 and it stays paused afterwards.
        referenceTimeSpeed = Time.timeScale;

        switch (announcementType)
        {
            case 0: announcementText.text = TextHolder.instance.newCityContract; break; // new city
            case 1: announcementText.text = TextHolder.instance.FactoryContract; break;// new factory
            case 2: announcementText.text = TextHolder.instance.megaCityContract; break;// megacity
            case 3: announcementText.text = TextHolder.instance.crisis; break;// crisis
        }

        // freeze world:
        Time.timeScale = 0;
        // The shared background blocker is shown, and the builder is disabled so clicks on the
        // world are ignored while the dialog is open.
        background.SetActive(true);
        activeAnouncement = true;
        MyMovementTycoon.builderInstance.enabled = false;
        pauseButton.image.sprite = pauseActive;
        playButton.image.sprite = playDeactive;
        play2Button.image.sprite = play2Deactive;
        // Pauses every registered audio source, matching the timeScale of 0 set above.
        pauseTime();
    }

    /// <summary>
    /// Closes the announcement and restores the saved speed. playTime runs while timeScale is still
    /// 0, so the mixer pitch is reset to 1 first, and the switch then raises it to 3 again if the
    /// saved speed was fast.
    /// </summary>
    public void closeAnnouncement()
    {
        newCityAnnouncement.gameObject.SetActive(false);
        playTime();
        Time.timeScale = referenceTimeSpeed;
        // Cast to int: 0 keeps the pause sprites set on opening, 1 shows normal play, and any
        // other value (3 from the fast button) shows fast play and sets pitch 3.
        switch ((int)referenceTimeSpeed)
        {
            case 0: break;
            case 1:
                pauseButton.image.sprite = pauseDeactive;
                playButton.image.sprite = playActive;
                break;
            default:
                pauseButton.image.sprite = pauseDeactive;
                play2Button.image.sprite = play2Active;
                playFastTime();
                break;
        }
        background.SetActive(false);
        activeAnouncement = false;
        MyMovementTycoon.builderInstance.enabled = true;
    }

    /// <summary>
    /// Pauses all registered audio sources. Entries whose objects have been destroyed compare equal
    /// to null and are removed in place; the i-- stops the next element, which moves into slot i,
    /// from being skipped.
    /// </summary>
    public void pauseTime()
    {
        for (int i = 0; i < allAudioSources.Count; i++)
        {
            if (allAudioSources[i] == null)
            {
                allAudioSources.RemoveAt(i);
                i--;
                continue;
            }
            allAudioSources[i].Pause();
        }
    }
    /// <summary>
    /// Unpauses audio and resets pitch. The check runs before callers change timeScale, so going
    /// from 3x to 1x through the play button (which calls this first) resets pitch to 1, while at
    /// 1x the pitch is left alone.
    /// </summary>
    public void playTime()
    {
        // Pitch is only reset when coming out of pause (0) or fast speed (3); at speed 1 it is
        // already 1.
        if (Time.timeScale == 3 || Time.timeScale == 0)
        {
            mixer.SetFloat("Pitch", 1);
        }
        for (int i = 0; i < allAudioSources.Count; i++)
        {
            if (allAudioSources[i] == null)
            {
                allAudioSources.RemoveAt(i);
                i--;
                continue;
            }
            allAudioSources[i].UnPause();
        }
    }
    /// <summary>
    /// Sets the mixer's exposed "Pitch" parameter to 3 to match a timeScale of 3.
    /// </summary>
    public void playFastTime()
    {
        mixer.SetFloat("Pitch", 3);
    }
    public void playSlowTime()
    {
        mixer.SetFloat("Pitch", 1);
    }

    /// <summary>
    /// Which save entry is highlighted: -1 none yet, 0 or above a listed save slot, -2 the new-name
    /// field. Loading needs a value of 0 or above.
    /// </summary>
    int lastIndex = -1;

    /// <summary>
    /// Set in Awake to 45% of the screen height and 80% of its width. Mouse positions to the right
    /// of the width mark and below the height mark count as over the minimap, because the mouse Y
    /// origin is at the bottom.
    /// </summary>
    static float screenMinimapHeight;
    static float screenMinimapWidth;
    /// <summary>
    /// Characters the platform forbids in file names, collected once in Awake and used to check
    /// typed save names.
    /// </summary>
    static char[] cchars;
    /// <summary>
    /// Autosave interval in seconds. It is measured against Time.time, which is scaled, so the
    /// countdown does not advance while the game is paused.
    /// </summary>
    public static float autosaveTimer = 300; // 5 min

    public bool activeAnouncement;
    /// <summary>
    /// Audio sources registered from outside this file so that pause and play can reach them;
    /// destroyed ones are pruned lazily by pauseTime and playTime.
    /// </summary>
    public List<AudioSource> allAudioSources = new List<AudioSource>(256);
    public WarehousePreview warehouseCanvas;
    public DistantCityGUINavigation latestCityIcon;
    /// <summary>
    /// The city currently shown on latestCityIcon, so its text and colour are rebuilt only when
    /// GameManager's lastRevealedCity changes.
    /// </summary>
    CityScript lastDisplayedCity;
    /// <summary>
    /// Alpha of about 0.59 used for the latest-city icon tint.
    /// </summary>
    const float alphaColor = 150f / 255f;
    public BusCanvas busCanvas;
    public TruckDepotCanvas depotCanvas;
    public TruckCanvas truckCanvas;
    /// <summary>
    /// Screen centre of the info canvas drawn this frame, written by the update…Data methods and
    /// read by verifyPointOnScreen.
    /// </summary>
    public Vector2 lastCenter;
    /// <summary>
    /// Base half-extents of the info canvas hit box at a screen height of 915 pixels: left, right
    /// and top use 175, the bottom uses 275, and the right side uses 350 when openedCitySelection
    /// is set.
    /// </summary>
    private const float sizeDefault = 175f;
    private const float sizeDefaultY = 275f;
    private const float sizeDefault2 = 350f;
    public Color emptyPositionColor;
    public Color fullPositionColor;

    public PlaneCanvas planeCanvas;


    //****************************TIME SPEED**************************************
    public Button pauseButton;
    public Button playButton;
    public Button play2Button;
    public Sprite pauseActive;
    public Sprite pauseDeactive;
    public Sprite playActive;
    public Sprite playDeactive;
    public Sprite play2Active;
    public Sprite play2Deactive;


    //****************************************TOOLTIPS************************
    public Text toolTips;
    public GameObject tooltipGO;
    public toolTipScript referenceTrForToolTip;
    public Toggle hideTooltips;

    public AudioMixer mixer;

    public Button showMoreSaves;
    public Button showLessSaves;
    /// <summary>
    /// First save file shown on the current page; it moves in steps of
    /// savePositionHeadlight.Length.
    /// </summary>
    int startingIndexOfSave = 0;

    /// <summary>
    /// Scaled-time moment when the next autosave starts; Start sets it and each autosave moves it
    /// forward.
    /// </summary>
    public float nextSaveTime;
    public GameObject autosaveWarning;
    /// <summary>
    /// Speed to return to, shared by the announcement, the Q menu and autosave. Whichever of them
    /// runs last overwrites it.
    /// </summary>
    float referenceTimeSpeed;

    public airdocksCanvas airdockC;
    public airshipCanvas airshipC;
    /// <summary>
    /// Runs before Start, so instance and the minimap bounds are ready when other components begin.
    /// </summary>
    void Awake()
    {

        instance = this;
        // Screen size is read once here; a later resolution change does not update these bounds.
        screenMinimapHeight = Screen.height * .45f;
        screenMinimapWidth = Screen.width * .8f;

        cchars = System.IO.Path.GetInvalidFileNameChars();

    }

    // Use this for initialization
    void Start()
    {
        // Wires every HUD control. resolutionMultiplier scales the hit box to the screen; for
        // example at 1080 pixels high it is about 1.18, making sizeDefaultRes about 206.6 and
        // sizeDefaultYRes about 324.6.
        float resolutionMultiplier = Screen.height / 915f;
        sizeDefaultRes = sizeDefault * resolutionMultiplier;
        sizeDefaultYRes = sizeDefaultY * resolutionMultiplier;
        sizeDefault2Res = sizeDefault2 * resolutionMultiplier;
        // First autosave is one interval of game time after the scene starts.
        nextSaveTime = Time.time + autosaveTimer;
        // Keeps showPopups the inverse of the "do not show" toggle.
        donotShowPopups.onValueChanged.AddListener((bool a) =>
        {
            showPopups = !donotShowPopups.isOn;
        });

        // Pause is ignored while the Q menu is open, because the menu restores the speed itself
        // when it closes.
        pauseButton.onClick.AddListener(() =>
        {
            if (!activeMenu)
            {
                Time.timeScale = 0;
                pauseButton.image.sprite = pauseActive;
                playButton.image.sprite = playDeactive;
                play2Button.image.sprite = play2Deactive;
                pauseTime();
            }
        });

        // Closes the road bridge submenu and shows the main road buttons again.
        BridgeRoadBack.onClick.AddListener(() =>
        {
            roadMain.gameObject.SetActive(true);
            roadBridge.gameObject.SetActive(false);
            bridgeActive = false;
        });
        // Opening the bridge submenu drops the builder to overview mode, so no earlier build
        // preview stays active until a bridge type is picked.
        BridgeRoad.onClick.AddListener(() =>
        {
            roadMain.gameObject.SetActive(false);
            roadBridge.gameObject.SetActive(true);
            bridgeActive = true;
            MyMovementTycoon.builderInstance.setOverviewMode();
        });
        BridgeTrainBack.onClick.AddListener(() =>
        {
            trainMain.gameObject.SetActive(true);
            trainBridge.gameObject.SetActive(false);
            bridgeActive = false;
        });
        BridgeTrain.onClick.AddListener(() =>
        {
            trainMain.gameObject.SetActive(false);
            trainBridge.gameObject.SetActive(true);
            bridgeActive = true;
            MyMovementTycoon.builderInstance.setOverviewMode();
        });
        errorBtn.onClick.AddListener(() =>
        {
            errorLoad.SetActive(false);
        });

        BridgeTrainRamp.onClick.AddListener(() =>
        {
            setupForStoneRamp();
        });
        BridgeTrainSteel.onClick.AddListener(() =>
        {
            setupForSteelBridge();
        });
        BridgeRoadSteel.onClick.AddListener(() =>
        {
            setupForSteelBridgeR();
        });
        BridgeTrainStone.onClick.AddListener(() =>
        {
            setupForStoneBridge();
        });
        BridgeRoadStone.onClick.AddListener(() =>
        {
            setupForStoneBridgeR();
        });
        BridgeRoadRamp.onClick.AddListener(() =>
        {
            setupForStoneRampR();
        });


        // Toggles the minimap canvas and tells WarningMaker to move its warnings. The button
        // sprite names the state that a click would switch to.
        miniMap.onClick.AddListener(() =>
        {
            if (!activeMenu)
            {
                if (minimapActive)
                {
                    minimapActive = false;
                    minimapCanvas.SetActive(false);
                    miniMap.image.sprite = activeMinimap;
                    WarningMaker.instance.moveMinimapDown();
                }
                else
                {
                    minimapCanvas.SetActive(true);
                    minimapActive = true;
                    miniMap.image.sprite = deactiveMinimap;
                    WarningMaker.instance.moveMinimapUp();
                }
            }
        });

        // Moves one page forward; the new-name field is shown only on the first page.
        showMoreSaves.onClick.AddListener(() =>
        {
            startingIndexOfSave += savePositionHeadlight.Length;
            newSaveName.gameObject.SetActive(false);
            updateSaveButtonsData();
        });

        // Moves one page back; the field comes back only when the first page is reached again.
        showLessSaves.onClick.AddListener(() =>
        {
            startingIndexOfSave -= savePositionHeadlight.Length;
            if (startingIndexOfSave == 0)
                newSaveName.gameObject.SetActive(true);
            updateSaveButtonsData();
        });


        // Normal speed. playTime runs before timeScale changes so that coming from 3x resets the
        // pitch. On hard difficulty the pause button is hidden rather than restyled.
        playButton.onClick.AddListener(() =>
        {
            if (!activeMenu)
            {
                playTime();
                Time.timeScale = 1;
                playButton.image.sprite = playActive;
                play2Button.image.sprite = play2Deactive;

                // On hard difficulty, once play is pressed the pause button is gone, and Space
                // only ever resumes at 1x, so the game cannot be paused again from this HUD.
                if (GameManager.difficulty == GameManager.Difficulty.hard)
                {
                    pauseButton.gameObject.SetActive(false);
                }
                else
                {
                    pauseButton.image.sprite = pauseDeactive;
                }
            }
        });
        // Fast speed (3x). Audio is unpaused only when coming from pause, then the pitch is raised
        // to 3 to match.
        play2Button.onClick.AddListener(() =>
        {
            if (!activeMenu)
            {
                // At speed 1 the sources are already playing, so playTime is not needed.
                if (Time.timeScale == 0)
                {
                    playTime();
                }
                playFastTime();
                Time.timeScale = 3;
                playButton.image.sprite = playDeactive;
                play2Button.image.sprite = play2Active;

                if (GameManager.difficulty == GameManager.Difficulty.hard)
                {
                    pauseButton.gameObject.SetActive(false);
                }
                else
                {
                    pauseButton.image.sprite = pauseDeactive;
                }
            }
        });
        // Label of the icon that marks the world origin, which Update keeps over the origin's
        // screen X.
        distantCityIcon.txt.text = GameManager.homeTownnameShortcut;

        // Opens the rail toolbar. An active tree-planting preview is cleared first, since that
        // tool can be left on from another menu.
        rails.onClick.AddListener(() =>
        {
            if (!activeMenu)
            {
                // The same tree-preview reset is repeated before the roads, charts, planes and Tab
                // actions.
                if (MyMovementTycoon.builderInstance.Preview == GameManager.instance.treesPreview)
                {
                    MyMovementTycoon.builderInstance.deactivatePreview();
                    MyMovementTycoon.builderInstance.Preview = null;
                    MyMovementTycoon.builderInstance.setOverviewMode();
                }

                MyMovementTycoon.builderInstance.tType = MyMovementTycoon.transportType.trains;
                currentMode = mode.railBuild;
                railMenu.SetActive(true);
                overviewMenu.SetActive(false);
            }
        });

        // Opens the road toolbar and sets the builder to lorries.
        roads.onClick.AddListener(() =>
        {
            if (!activeMenu)
            {
                if (MyMovementTycoon.builderInstance.Preview == GameManager.instance.treesPreview)
                {
                    MyMovementTycoon.builderInstance.deactivatePreview();
                    MyMovementTycoon.builderInstance.Preview = null;
                    MyMovementTycoon.builderInstance.setOverviewMode();
                }

                MyMovementTycoon.builderInstance.tType = MyMovementTycoon.transportType.lorries;
                // Forces the shared rotation to an even value before building roads, e.g. 3
                // becomes 2 while 0 and 2 stay as they are.
                if (GameManager.rotation % 2 != 0)
                {
                    GameManager.rotation--;
                }
                currentMode = mode.roadBuild;
                roadCanvas.SetActive(true);
                overviewMenu.SetActive(false);
            }
        });
        // The close button and the Escape key both end up in closeAnnouncement.
        newCityClose.onClick.AddListener(() =>
        {
            closeAnnouncement();
        });
        back.onClick.AddListener(() =>
        {
            backToMain();
        });
        roadBack.onClick.AddListener(() =>
        {
            backToMainRoads();

        });airback.onClick.AddListener(() =>
        {
            backToMainAir();

        });

        tracks.onClick.AddListener(() =>
        {
            setupForBuildTracks();
        });
        railTunnel.onClick.AddListener(() =>
        {
            setupForBuildTrainTunnel();
        });

        placeRoads.onClick.AddListener(() =>
        {
            setupForBuildRoad();
        });

        // Toggles the charts panel; Tab in Update does the same.
        chartsData.onClick.AddListener(() =>
        {
            if (!activeMenu)
            {
                if (MyMovementTycoon.builderInstance.Preview == GameManager.instance.treesPreview)
                {
                    MyMovementTycoon.builderInstance.deactivatePreview();
                    MyMovementTycoon.builderInstance.Preview = null;
                    MyMovementTycoon.builderInstance.setOverviewMode();
                }
                dataDisplay.SetActive(!dataDisplay.activeSelf);
            }
        });

        RemoveRails.onClick.AddListener(() =>
        {
            setupForRemove();
        });
        // The three deforestation buttons, one per toolbar, all start the same tree-removal mode.
        defforestRoad.onClick.AddListener(() =>
        {
            setupForRemoveForest();
        });
        defforestRail.onClick.AddListener(() =>
        {
            setupForRemoveForest();
        });
        defforestAir.onClick.AddListener(() =>
        {
            setupForRemoveForest();
        });
        roadTunnel.onClick.AddListener(() =>
        {
            setupForBuildRoadTunnel();
        });
        // The same button switches tree planting on and off; see setupForBuildTrees.
        plantTrees.onClick.AddListener(() =>
        {
            if (!activeMenu)
            {
                setupForBuildTrees();
            }
        });
        RemoveRoads.onClick.AddListener(() =>
        {
            setupForRemove();
        });
        railStation.onClick.AddListener(() =>
        {
            setupForBuildStation();
        });
        planes.onClick.AddListener(() =>
        {
            if (!activeMenu)
            {
                if (MyMovementTycoon.builderInstance.Preview == GameManager.instance.treesPreview)
                {
                    MyMovementTycoon.builderInstance.deactivatePreview();
                    MyMovementTycoon.builderInstance.Preview = null;
                    MyMovementTycoon.builderInstance.setOverviewMode();
                }

                currentMode = mode.planeBuild;
                aircanvas.SetActive(true);
                overviewMenu.SetActive(false);
            }
        });
        airfields.onClick.AddListener(() =>
        {
            setupForBuildAirfield();
        });
        airships.onClick.AddListener(() =>
        {
            setupForBuildAirshipDockyard();
        });
        roads.onClick.AddListener(() =>
        {
            currentMode = mode.roadBuild;
        });
        placeBusStop.onClick.AddListener(() =>
        {
            setupForBuildStation();
        });
        placeStorage.onClick.AddListener(() =>
        {
            setupForTrucks();
        });
        // Toggles switch editing. Entering it clears any preview and puts the builder in overview
        // first, so the builder does not keep placing while switches are shown.
        switches.onClick.AddListener(() =>
        {
            if (currentMode == mode.switchesMode)
                backFromSwitches();
            else
            {
                MyMovementTycoon.builderInstance.deactivatePreview();
                MyMovementTycoon.builderInstance.setOverviewMode();
                activateSwitches();
            }
        });
        // The tooltip toggle is read inverted: when it is on, toolTipScript.hideToolTips is false.
        hideTooltips.onValueChanged.AddListener((bool a) =>
        {
            toolTipScript.hideToolTips = !hideTooltips.isOn;
        });

        UpdateCost();
        // Computed once here, so it does not follow later resolution changes.
        halfSymbolHeight = Screen.height * .1f;
        // The menu button opens or closes the Q menu; Escape in Update can do the same.
        menuButton.onClick.AddListener(() =>
        {
            if (activeMenu)
                deactivateMenu();
            else
                activateMenu();
        });

        // Resumes from the menu at normal speed 1, whatever speed referenceTimeSpeed saved, and
        // sets the pause and play sprites to match.
        Continue.onClick.AddListener(() =>
        {
            playTime();
            menuParents.SetActive(false);
            MyMovementTycoon.builderInstance.enabled = true;
            Time.timeScale = 1;
            background.SetActive(false);
            activeMenu = false;
            pauseButton.image.sprite = pauseDeactive;
            playButton.image.sprite = playActive;
        });
        // Leaving to the main menu needs a second confirmation; these two handlers swap between
        // the main and confirm button groups.
        toMainMenu.onClick.AddListener(() =>
        {
            menuMainButtons.SetActive(false);
            menuConfirmButtons.SetActive(true);
        });
        // Loads build index 0 asynchronously and disables this component, so Update stops handling
        // keys and autosave while the scene loads.
        toMainMenuConfirm.onClick.AddListener(() =>
        {
            SceneManager.LoadSceneAsync(0);
            enabled = false;
        });
        toMainMenuNo.onClick.AddListener(() =>
        {
            menuMainButtons.SetActive(true);
            menuConfirmButtons.SetActive(false);
        });
        // Opens the save page at its first page with the new-name field visible.
        Save.onClick.AddListener(() =>
        {
            menuMainButtons.SetActive(false);
            savePart.SetActive(true);
            SavePartOnly.SetActive(true);
            LoadPartOnly.SetActive(false);
            startingIndexOfSave = 0;
            newSaveName.gameObject.SetActive(true);
            updateSaveButtonsData();
        });
        // Opens the same list in load mode, also starting at the first page.
        Load.onClick.AddListener(() =>
        {
            menuMainButtons.SetActive(false);
            savePart.SetActive(true);
            SavePartOnly.SetActive(false);
            LoadPartOnly.SetActive(true);
            startingIndexOfSave = 0;
            updateSaveButtonsData();
        });
        backFromSave.onClick.AddListener(() =>
        {
            menuMainButtons.SetActive(true);
            savePart.SetActive(false);
        });
        // Saves under GameManager.saveName, which a slot click or the name field set. The three
        // seed counters are then wrapped back to int.MinValue once they exceed 100,000,000, as
        // autosave also does.
        saveGameButton.onClick.AddListener(() =>
        {
            SaveGame.Save(GameManager.saveName);
            newSaveName.text = "New save";
            if (RoadStar.seedSource > 100000000)
            {
                RoadStar.seedSource = System.Int32.MinValue;
            }
            if (RailStar.seedSource > 100000000)
            {
                RailStar.seedSource = System.Int32.MinValue;
            }
            if (railScript_Tycoon.seedSource > 100000000)
            {
                railScript_Tycoon.seedSource = System.Int32.MinValue;
            }
            menuMainButtons.SetActive(true);
            savePart.SetActive(false);
        });
        // Loads only when a listed save is highlighted (lastIndex 0 or above). getMapIndex decides
        // whether build index 2 or 1 is loaded, and GameManager.loadGame tells the new scene to
        // restore the save.
        LoadSelectedObject.onClick.AddListener(() =>
        {
            if (lastIndex >= 0)
            {
                GameManager.loadGame = true;
                SceneManager.LoadSceneAsync(SaveGame.getMapIndex(GameManager.saveName) ? 2 : 1);
                enabled = false;
            }
        });
        // One click handler per save slot button.
        for (int i = 0; i < savePositions.Length; i++)
        {
            // Copies the loop variable so each handler keeps its own slot number rather than the
            // final value of i.
            int index = i;
            savePositions[i].onClick.AddListener(() =>
            {
                // Dims whichever entry was highlighted before: a slot, or for -1 and -2 the
                // new-name field.
                if (lastIndex >= 0)
                {
                    savePositionHeadlight[lastIndex].color = inactiveColor;
                }
                else
                {
                    newSaveHeadlight.color = inactiveColor;
                }

                GameManager.saveName = savePositionTexts[index].text;
                savePositionHeadlight[index].color = Color.white;
                lastIndex = index;
            });
        }

        // When editing ends, the typed name becomes saveName and is checked against every invalid
        // file-name character. On the first hit the field shows "Invalid name" and saveName
        // becomes the fixed fallback text. In both cases lastIndex becomes -2, which marks the
        // name field and blocks loading.
        newSaveName.onEndEdit.AddListener((string a) =>
        {
            newSaveHeadlight.color = Color.white;
            if (lastIndex >= 0)
                savePositionHeadlight[lastIndex].color = inactiveColor;
            GameManager.saveName = newSaveName.text;
            // Each character is compared with the platform's invalid set; for example a name
            // containing a path separator takes the invalid branch.
            char[] inner = GameManager.saveName.ToCharArray();
            for (int i = 0; i < cchars.Length; i++)
            {
                for (int j = 0; j < inner.Length; j++)
                {
                    if (inner[j] == cchars[i])
                    { // name is not usable!
                        newSaveName.text = "Invalid name";
                        GameManager.saveName = "Choose usable name next time";
                        lastIndex = -2;
                        return;
                    }
                }
            }
            lastIndex = -2;
        });
        // A loaded game starts paused with audio paused; the player chooses the speed.
        if (GameManager.loadGame)
        {
            pauseButton.image.sprite = pauseActive;
            playButton.image.sprite = playDeactive;
            play2Button.image.sprite = play2Deactive;
            Time.timeScale = 0;
            pauseTime();
        }
        else if (GameManager.difficulty == GameManager.Difficulty.hard)
        {
            pauseButton.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Refreshes the save list from the Saves folder under Application.dataPath, using
    /// startingIndexOfSave as the page offset. Slots past the last file are hidden. If the folder
    /// does not exist, every slot and the more button are hidden.
    /// </summary>
    void updateSaveButtonsData()
    {
        showLessSaves.gameObject.SetActive(!(startingIndexOfSave == 0));
        // Files are listed in the order GetFiles returns them; nothing here sorts them.
        if (System.IO.Directory.Exists(Application.dataPath + "/Saves"))
        {
            System.IO.DirectoryInfo dir = new System.IO.DirectoryInfo(Application.dataPath + "/Saves");
            System.IO.FileInfo[] Files = dir.GetFiles();
            // More button rule: with 12 files and 5 slots, offset 5 leaves 7 files, more than 5,
            // so it shows; offset 10 leaves 2, so it hides.
            showMoreSaves.gameObject.SetActive((Files.Length - startingIndexOfSave > savePositionHeadlight.Length));
            for (int i = 0; i < savePositionHeadlight.Length; i++)
            {
                // Slot i shows file number i plus the offset only if that file exists.
                if (i >= Files.Length - startingIndexOfSave)
                {
                    savePositionHeadlight[i].gameObject.SetActive(false);
                    savePositions[i].gameObject.SetActive(false);
                }
                else
                {
                    savePositionHeadlight[i].gameObject.SetActive(true);
                    savePositionHeadlight[i].color = inactiveColor;
                    // The label drops the last three characters of the file name, e.g. a
                    // 10-character name shows its first 7. Every file name must be at least three
                    // characters long for Substring to succeed.
                    savePositionTexts[i].text = Files[i + startingIndexOfSave].Name.Substring(0, Files[i + startingIndexOfSave].Name.Length - 3);
                    savePositions[i].gameObject.SetActive(true);
                }
            }
            savePositionHeadlight[0].color = inactiveColor;
        }
        else
        {
            for (int i = 0; i < savePositionHeadlight.Length; i++)
            {
                savePositionHeadlight[i].gameObject.SetActive(false);
                savePositions[i].gameObject.SetActive(false);
            }
            showMoreSaves.gameObject.SetActive(false);
        }

    }

    /// <summary>
    /// Opens the Q menu: saves the current speed, freezes time and audio, disables the builder,
    /// hides the tooltip and minimap, and closes every info canvas through deactivateAll.
    /// </summary>
    void activateMenu()
    {
        hideTooltips.isOn = !toolTipScript.hideToolTips;
        menuParents.SetActive(true);
        MyMovementTycoon.builderInstance.enabled = false;
        background.SetActive(true);

        // The saved speed is read again by deactivateMenu when the menu closes.
        referenceTimeSpeed = Time.timeScale;
        Time.timeScale = 0;
        activeMenu = true;
        menuMainButtons.SetActive(true);
        menuConfirmButtons.SetActive(false);
        menuSaveButtons.SetActive(false);
        pauseButton.image.sprite = pauseActive;
        playButton.image.sprite = playDeactive;
        play2Button.image.sprite = play2Deactive;
        tooltipGO.SetActive(false);
        pauseTime();
        minimapCanvas.SetActive(false);
        // Also stops camera follow, because deactivateAll calls unsetFollow.
        deactivateAll();
    }

    /// <summary>
    /// Closes the Q menu and goes back to the speed saved when it opened, setting the sprites and
    /// pitch as closeAnnouncement does.
    /// </summary>
    void deactivateMenu()
    {
        playTime();
        menuParents.SetActive(false);
        MyMovementTycoon.builderInstance.enabled = true;
        background.SetActive(false);
        activeMenu = false;
        // playTime runs before this line while timeScale is still 0, so the pitch is reset before
        // a saved 3x raises it again.
        Time.timeScale = referenceTimeSpeed;
        // The minimap comes back only if the player had it on.
        minimapCanvas.SetActive(minimapActive);
        switch ((int)referenceTimeSpeed)
        {
            case 0: break;
            case 1:
                pauseButton.image.sprite = pauseDeactive;
                playButton.image.sprite = playActive;
                break;
            default:
                pauseButton.image.sprite = pauseDeactive;
                play2Button.image.sprite = play2Active;
                playFastTime();
                break;
        }

    }

    // update Money interface!
    public void UpdateCost()
    {
        // Redraws the money label from GameManager.money; pay and earnMoney write the same format
        // directly.
        Money.text =
            "$ " + GameManager.money.ToString();
    }
    // Use that value only for buildings etc, as it returns void to activate the update money text too
    public void pay(int price)
    {
        // Subtracts the price with no balance check and refreshes the label.
        GameManager.money -= price;
        Money.text = "$ " + GameManager.money.ToString();
    }
    // earn money!
    // use that value for city contracts or deliveries etc. All income comes trough here.
    public void earnMoney(int amount)
    {
        // Adds income and refreshes the label.
        GameManager.money += amount;
        Money.text = "$ " + GameManager.money.ToString();
    }

    // activate the switch Mode, you can use the builder for this too, but have to be carefull to still maintain the Mode value.
    public void activateSwitches()
    {
        // Enters switch editing and shows every rail switch; backFromSwitches reverses both steps.
        currentMode = mode.switchesMode;
        railSwitch.activateAllSwitches();
    }
    // false only while the mouse is over the minimap
    public bool getMinimapBypass()
    {
        // Returns false only while the minimap is shown and the mouse is in its corner. For
        // example, on a 1920×1080 screen that means x ≥ 1536 and y ≤ 486.
        return !(minimapActive && Input.mousePosition.x >= screenMinimapWidth && Input.mousePosition.y <= screenMinimapHeight);
    }

    // deactivate Switch Mode
    public void backFromSwitches()
    {
        // Hides the switches; the mode goes back to railBuild because switches are reached only
        // from the rail toolbar.
        railSwitch.deactivateAllSwitches();
        currentMode = mode.railBuild; // Only switches in rail mode, so here is resetting to railBuild.
    }

    // back to main menu for rails if switches are not activated
    public void backToMain()
    {

        // Leaves the rail toolbar. Switch mode is closed first so the switches are hidden before
        // the mode becomes overview.
        if (currentMode == mode.switchesMode)
            backFromSwitches();
        // reset rail menu, deactivate the Preview and set the mode to overview mode.
        MyMovementTycoon.builderInstance.deactivatePreview();
        MyMovementTycoon.builderInstance.setOverviewMode();
        currentMode = mode.overview;
        railMenu.SetActive(false);
        overviewMenu.SetActive(true);
    }

    // back to main menu from any build menu
    public void backToMainUNI()
    {
        // Returns from any toolbar to overview by closing the rail, road and air canvases
        // together. Escape and the city label expand button use it.
        if (currentMode == mode.switchesMode)
            backFromSwitches();
        MyMovementTycoon.builderInstance.deactivatePreview();
        MyMovementTycoon.builderInstance.setOverviewMode();
        currentMode = mode.overview;
        railMenu.SetActive(false);
        roadCanvas.SetActive(false);
        aircanvas.SetActive(false);
        overviewMenu.SetActive(true);

    }

    // back to main menu for roads
    public void backToMainRoads()
    {
        // Road toolbar version of backToMain; it does not check switch mode.
        MyMovementTycoon.builderInstance.deactivatePreview();
        MyMovementTycoon.builderInstance.setOverviewMode();
        currentMode = mode.overview;
        roadCanvas.SetActive(false);
        overviewMenu.SetActive(true);
        

    }
    // back to main menu for ships and airplanes
    public void backToMainAir()
    {
        // Air toolbar version with the same steps.
        MyMovementTycoon.builderInstance.deactivatePreview();
        MyMovementTycoon.builderInstance.setOverviewMode();
        currentMode = mode.overview;
        aircanvas.SetActive(false);
        overviewMenu.SetActive(true);


    }

    /// <summary>
    /// Refreshes the revealed-cities counter from GameManager.
    /// </summary>
    public void updateRevealedCitiesText()
    {
        revealedCities.text = GameManager.instance.numberOfrevealedCities.ToString();
    }


    // setup all preview objects, do this from UI!
    // Setup for train Tunnel builder -- sets builder on buildmode and sets building path
    void setupForBuildTrainTunnel()
    {
        // Each setupFor helper follows the same order: leave switch mode if needed, hide the old
        // preview, assign the new one, then set the builder mode and type. The old preview is
        // hidden before the builder's Preview is replaced.
        if (currentMode == mode.switchesMode)
            backFromSwitches();
        MyMovementTycoon.builderInstance.deactivatePreview();
        MyMovementTycoon.builderInstance.Preview = GameManager.instance.selectTunnelR(); // depends on mode
        MyMovementTycoon.builderInstance.setBuildMode();
        MyMovementTycoon.builderInstance.setStationType();

    }
    /// <summary>
    /// Rail track setup; selectRail supplies the preview for the current state, and setPathType
    /// puts the builder in path placement.
    /// </summary>
    void setupForBuildTracks()
    {
        if (currentMode == mode.switchesMode)
            backFromSwitches();
        MyMovementTycoon.builderInstance.deactivatePreview();
        MyMovementTycoon.builderInstance.Preview = GameManager.instance.selectRail(); // depends on mode
        MyMovementTycoon.builderInstance.setBuildMode();
        MyMovementTycoon.builderInstance.setPathType();

    }
    /// <summary>
    /// Rail steel bridge: a fixed price of 25 and an explicit prefab, placed with station-style
    /// single placement.
    /// </summary>
    void setupForSteelBridge()
    {
        if (currentMode == mode.switchesMode)
            backFromSwitches();
        MyMovementTycoon.builderInstance.deactivatePreview();
        MyMovementTycoon.builderInstance.Preview = GameManager.instance.railSteelPrev; // depends on mode
        // The price tag reads currentPrice; see updatePriceTag.
        GameManager.instance.currentPrice = 25;
        GameManager.instance.selectedPrefab = GameManager.instance.railSteelPrefab;
        MyMovementTycoon.builderInstance.setBuildMode();
        MyMovementTycoon.builderInstance.setStationType(); // no unintended ramp generation here!

    }
    void setupForSteelBridgeR()
    {
        if (currentMode == mode.switchesMode)
            backFromSwitches();
        MyMovementTycoon.builderInstance.deactivatePreview();
        MyMovementTycoon.builderInstance.Preview = GameManager.instance.roadSteelPrev; // depends on mode
        GameManager.instance.currentPrice = 25;
        GameManager.instance.selectedPrefab = GameManager.instance.roadSteelPrefab;
        MyMovementTycoon.builderInstance.setBuildMode();
        MyMovementTycoon.builderInstance.setStationType(); // no unintended ramp generation here!

    }
    /// <summary>
    /// Stone bridge, stone ramp and their road versions follow the steel pattern, each with price
    /// 25 and its own preview and prefab pair.
    /// </summary>
    void setupForStoneBridge()
    {
        MyMovementTycoon.builderInstance.deactivatePreview();
        MyMovementTycoon.builderInstance.Preview = GameManager.instance.railStonePrev; // depends on mode
        GameManager.instance.currentPrice = 25;
        GameManager.instance.selectedPrefab = GameManager.instance.railStonePrefab;
        MyMovementTycoon.builderInstance.setBuildMode();
        MyMovementTycoon.builderInstance.setStationType(); // no unintended ramp generation here!

    }
    void setupForStoneBridgeR()
    {
        MyMovementTycoon.builderInstance.deactivatePreview();
        MyMovementTycoon.builderInstance.Preview = GameManager.instance.roadStonePrev; // depends on mode
        GameManager.instance.currentPrice = 25;
        GameManager.instance.selectedPrefab = GameManager.instance.roadStonePrefab;
        MyMovementTycoon.builderInstance.setBuildMode();
        MyMovementTycoon.builderInstance.setStationType(); // no unintended ramp generation here!

    }
    void setupForStoneRamp()
    {
        MyMovementTycoon.builderInstance.deactivatePreview();
        MyMovementTycoon.builderInstance.Preview = GameManager.instance.railRampPrev; // depends on mode
        GameManager.instance.currentPrice = 25;
        GameManager.instance.selectedPrefab = GameManager.instance.railRampPrefab;
        MyMovementTycoon.builderInstance.setBuildMode();
        MyMovementTycoon.builderInstance.setStationType(); // no unintended ramp generation here!

    }
    void setupForStoneRampR()
    {
        MyMovementTycoon.builderInstance.deactivatePreview();
        MyMovementTycoon.builderInstance.Preview = GameManager.instance.roadRampPrev; // depends on mode
        GameManager.instance.currentPrice = 25;
        GameManager.instance.selectedPrefab = GameManager.instance.roadRampPrefab;
        MyMovementTycoon.builderInstance.setBuildMode();
        MyMovementTycoon.builderInstance.setStationType(); // no unintended ramp generation here!

    }
    /// <summary>
    /// Road placement uses road path mode; setupForBuildRoadTunnel uses the road tunnel type.
    /// </summary>
    void setupForBuildRoad()
    {
        MyMovementTycoon.builderInstance.deactivatePreview();
        MyMovementTycoon.builderInstance.Preview = GameManager.instance.selectRoad(); // depends on mode
        MyMovementTycoon.builderInstance.setBuildMode();
        MyMovementTycoon.builderInstance.setRoadType();
    }

    void setupForBuildRoadTunnel()
    {
        MyMovementTycoon.builderInstance.deactivatePreview();
        MyMovementTycoon.builderInstance.Preview = GameManager.instance.selectTunnelRoad(); // depends on mode
        MyMovementTycoon.builderInstance.setBuildMode();
        MyMovementTycoon.builderInstance.setRoadTunelType();
    }
    /// <summary>
    /// Toggle: if the tree preview is already active, this turns planting off and returns the
    /// builder to overview; otherwise it starts planting.
    /// </summary>
    void setupForBuildTrees()
    {
        if (MyMovementTycoon.builderInstance.Preview == GameManager.instance.treesPreview)
        {
            MyMovementTycoon.builderInstance.deactivatePreview();
            MyMovementTycoon.builderInstance.Preview = null;
            MyMovementTycoon.builderInstance.setOverviewMode();
            return;
        }
        MyMovementTycoon.builderInstance.deactivatePreview();
        MyMovementTycoon.builderInstance.Preview = GameManager.instance.treesPreview;
        // Planting is charged at GameManager's plantForestCost and has no prefab; setTreeType
        // selects the mode.
        GameManager.instance.currentPrice = GameManager.instance.plantForestCost;
        MyMovementTycoon.builderInstance.setBuildMode();
        GameManager.instance.selectedPrefab = null;
        MyMovementTycoon.builderInstance.setTreeType();
    }
    /// <summary>
    /// Station placement for the current transport type, as chosen by selectStation; the road
    /// toolbar's bus stop button also uses it.
    /// </summary>
    void setupForBuildStation()
    {
        if (currentMode == mode.switchesMode)
            backFromSwitches();
        MyMovementTycoon.builderInstance.deactivatePreview();
        MyMovementTycoon.builderInstance.Preview = GameManager.instance.selectStation(); // depends on mode
        MyMovementTycoon.builderInstance.setBuildMode();
        MyMovementTycoon.builderInstance.setStationType();
    }
    /// <summary>
    /// Storage or depot placement for the road toolbar.
    /// </summary>
    void setupForTrucks()
    {
        if (currentMode == mode.switchesMode)
            backFromSwitches();
        MyMovementTycoon.builderInstance.deactivatePreview();
        MyMovementTycoon.builderInstance.Preview = GameManager.instance.selectTrucks(); // depends on mode
        MyMovementTycoon.builderInstance.setBuildMode();
        MyMovementTycoon.builderInstance.setStationType();
    }
    /// <summary>
    /// Airfield placement. tType is set to planes, and the preview is chosen only after
    /// setBuildMode and setStationType ran with Preview null, then shown explicitly with
    /// activatePreview.
    /// </summary>
    void setupForBuildAirfield()
    {
        MyMovementTycoon.builderInstance.deactivatePreview();
        MyMovementTycoon.builderInstance.Preview = null;
        MyMovementTycoon.builderInstance.tType = MyMovementTycoon.transportType.planes;
        MyMovementTycoon.builderInstance.setBuildMode();
        MyMovementTycoon.builderInstance.setStationType();
        // selectStation is called after tType changed to planes, so it sees the plane transport
        // type.
        MyMovementTycoon.builderInstance.Preview = GameManager.instance.selectStation();
        MyMovementTycoon.builderInstance.activatePreview();
    }
    void setupForBuildAirshipDockyard()
    {
        MyMovementTycoon.builderInstance.deactivatePreview();
        MyMovementTycoon.builderInstance.Preview = null;
        MyMovementTycoon.builderInstance.tType = MyMovementTycoon.transportType.planes;
        MyMovementTycoon.builderInstance.setBuildMode();
        MyMovementTycoon.builderInstance.setStationType();
        MyMovementTycoon.builderInstance.Preview = GameManager.instance.selectAirshipField();
        MyMovementTycoon.builderInstance.activatePreview();
    }
    /// <summary>
    /// Demolition mode using the cross preview; removeTrees false means the demolition tool is not
    /// in forest-clearing mode.
    /// </summary>
    void setupForRemove()
    {
        if (currentMode == mode.switchesMode)
            backFromSwitches();
        MyMovementTycoon.builderInstance.deactivatePreview();
        MyMovementTycoon.builderInstance.Preview = GameManager.instance.CrossPreview;
        MyMovementTycoon.builderInstance.setDestroyMode();
        // The flag must be reset here because setupForRemoveForest leaves it set to true.
        MyMovementTycoon.builderInstance.removeTrees = false;
    }
    /// <summary>
    /// Demolition mode for forests: same cross preview, removeTrees true, and the price tag shows
    /// removeForestCost.
    /// </summary>
    void setupForRemoveForest()
    {
        if (currentMode == mode.switchesMode)
            backFromSwitches();
        MyMovementTycoon.builderInstance.deactivatePreview();
        MyMovementTycoon.builderInstance.Preview = GameManager.instance.CrossPreview;
        MyMovementTycoon.builderInstance.setDestroyMode();
        MyMovementTycoon.builderInstance.removeTrees = true;
        GameManager.instance.currentPrice = GameManager.instance.removeForestCost;
    }
    /// <summary>
    /// Refreshes the total population label from GameManager.
    /// </summary>
    public void UpdatePopText()
    {
        totalPopulationText.text = GameManager.instance.totalPopulation.ToString();
    }

    /// <summary>
    /// Hides all ten info canvases and clears their activated flags, so the update…Data methods
    /// skip them, and stops camera follow.
    /// </summary>
    void deactivateAll()
    {
        airfieldCanvas.gameObject.SetActive(false);
        trainCanvas.gameObject.SetActive(false);
        stationCanvas.gameObject.SetActive(false);
        busStationCanvas.gameObject.SetActive(false);
        warehouseCanvas.gameObject.SetActive(false);
        busCanvas.gameObject.SetActive(false);
        depotCanvas.gameObject.SetActive(false);
        truckCanvas.gameObject.SetActive(false);
        planeCanvas.gameObject.SetActive(false);
        airshipC.gameObject.SetActive(false);
        airshipC.activated = false;
        stationCanvas.activated = false;
        airfieldCanvas.activated = false;
        busStationCanvas.activated = false;
        warehouseCanvas.activated = false;
        busCanvas.activated = false;
        planeCanvas.activated = false;
        trainCanvas.activated = false;
        depotCanvas.activated = false;
        airdockC.gameObject.SetActive(false);
        airdockC.activated = false;
        truckCanvas.activated = false;
        // unsetFollow cancels any follow started with the F key.
        MyMovementTycoon.builderInstance.unsetFollow();
    }
    /// <summary>
    /// Opens the airship info canvas. Every activate…Canvas method first rejects clicks that land
    /// inside the canvas shown last frame (verifyPointOnScreen false) and any click while the Q
    /// menu is open, then hides the other canvases and hands the target to the chosen one.
    /// </summary>
    public void activateAirshipCanvas(airship airsh)
    {
        if (!verifyPointOnScreen() || activeMenu)
            return;
        airshipC.gameObject.SetActive(true);
        airdockC.gameObject.SetActive(false);
        trainCanvas.gameObject.SetActive(false);
        stationCanvas.gameObject.SetActive(false);
        busStationCanvas.gameObject.SetActive(false);
        warehouseCanvas.gameObject.SetActive(false);
        airfieldCanvas.gameObject.SetActive(false);
        depotCanvas.gameObject.SetActive(false);
        truckCanvas.gameObject.SetActive(false);
        planeCanvas.gameObject.SetActive(false);
        busCanvas.gameObject.SetActive(false);
        airdockC.activated = false;
        busCanvas.activated = false;
        stationCanvas.activated = false;
        airfieldCanvas.activated = false;
        busStationCanvas.activated = false;
        warehouseCanvas.activated = false;
        planeCanvas.activated = false;
        trainCanvas.activated = false;
        depotCanvas.activated = false;
        truckCanvas.activated = false;
        // The target is set before activateIt so the canvas fills in from it.
        airshipC.activePlane = airsh;
        airshipC.activateIt();
    }
    public void activateAirdocksCanvas(AirshipDockyard dockYard)
    {
        if (!verifyPointOnScreen() || activeMenu)
            return;
        airdockC.gameObject.SetActive(true);
        trainCanvas.gameObject.SetActive(false);
        stationCanvas.gameObject.SetActive(false);
        busStationCanvas.gameObject.SetActive(false);
        warehouseCanvas.gameObject.SetActive(false);
        airfieldCanvas.gameObject.SetActive(false);
        depotCanvas.gameObject.SetActive(false);
        truckCanvas.gameObject.SetActive(false);
        planeCanvas.gameObject.SetActive(false);
        busCanvas.gameObject.SetActive(false);
        airshipC.gameObject.SetActive(false);
        airshipC.activated = false;
        busCanvas.activated = false;
        stationCanvas.activated = false;
        airfieldCanvas.activated = false;
        busStationCanvas.activated = false;
        warehouseCanvas.activated = false;
        planeCanvas.activated = false;
        trainCanvas.activated = false;
        depotCanvas.activated = false;
        truckCanvas.activated = false;
        // The dockyard reference goes into the canvas field named airPort, which
        // updateAirDocksData follows.
        airdockC.airPort = dockYard;
        airdockC.activateIt();
        
    }
    /// <summary>
    /// Airfield info canvas, chosen by overload from the AirPort argument; the AirPlane overload
    /// below opens the plane canvas.
    /// </summary>
    public void activatePlaneCanvas(AirPort airPort)
    {
        Vector3 mousePos = Input.mousePosition;

        if (!verifyPointOnScreen() || activeMenu)
            return;
        airfieldCanvas.gameObject.SetActive(true);
        trainCanvas.gameObject.SetActive(false);
        stationCanvas.gameObject.SetActive(false);
        busStationCanvas.gameObject.SetActive(false);
        warehouseCanvas.gameObject.SetActive(false);
        busCanvas.gameObject.SetActive(false);
        depotCanvas.gameObject.SetActive(false);
        truckCanvas.gameObject.SetActive(false);
        planeCanvas.gameObject.SetActive(false);
        airdockC.gameObject.SetActive(false);
        airdockC.activated = false;
        stationCanvas.activated = false;
        airshipC.gameObject.SetActive(false);
        airshipC.activated = false;
        busStationCanvas.activated = false;
        warehouseCanvas.activated = false;
        busCanvas.activated = false;
        planeCanvas.activated = false;
        trainCanvas.activated = false;
        depotCanvas.activated = false;
        truckCanvas.activated = false;
        airfieldCanvas.airPort = airPort;
        airfieldCanvas.activateIt();
    }

    /// <summary>
    /// Returns true when the mouse is outside the box around lastCenter: 175 scaled units left,
    /// right and up, and 275 down, with 350 to the right when openedCitySelection is set. For
    /// example, at 915 pixels high with lastCenter (800, 600), a click at (900, 500) is inside and
    /// returns false.
    /// </summary>
    public bool verifyPointOnScreen()
    {
        // check if the mouse is outside the last shown canvas!
        Vector3 mousePos = Input.mousePosition;

        // lastCenter is defaultPos unless an info canvas was drawn on screen this frame, so with
        // no canvas shown the box lies off screen and the test passes.
        return mousePos.x < lastCenter.x - sizeDefaultRes
        || mousePos.x > lastCenter.x + (openedCitySelection ? sizeDefault2Res : sizeDefaultRes)
        || mousePos.y < lastCenter.y - sizeDefaultYRes
        || mousePos.y > lastCenter.y + sizeDefaultRes;
    }
    /// <summary>
    /// Uses the same bounds test as verifyPointOnScreen.
    /// </summary>
    public bool verifyPointOnScreenSpec()
    {
        // check if the mouse is outside the last shown canvas!
        Vector3 mousePos = Input.mousePosition;

        return mousePos.x < lastCenter.x - sizeDefaultRes
        || mousePos.x > lastCenter.x + (openedCitySelection ? sizeDefault2Res : sizeDefaultRes)
        || mousePos.y < lastCenter.y - sizeDefaultYRes
        || mousePos.y > lastCenter.y + sizeDefaultRes;
    }
    /// <summary>
    /// Truck info canvas; the follow target for the F key comes from truckCanvas.activeTruck.
    /// </summary>
    public void activateTruckCanvas(TruckScript truck)
    {
        if (!verifyPointOnScreen() || activeMenu)
            return;
        airfieldCanvas.gameObject.SetActive(false);
        trainCanvas.gameObject.SetActive(false);
        stationCanvas.gameObject.SetActive(false);
        busStationCanvas.gameObject.SetActive(false);
        warehouseCanvas.gameObject.SetActive(false);
        busCanvas.gameObject.SetActive(false);
        depotCanvas.gameObject.SetActive(false);
        truckCanvas.gameObject.SetActive(true);
        planeCanvas.gameObject.SetActive(false);
        airshipC.gameObject.SetActive(false);
        airshipC.activated = false;
        stationCanvas.activated = false;
        airfieldCanvas.activated = false;
        busStationCanvas.activated = false;
        warehouseCanvas.activated = false;
        busCanvas.activated = false;
        planeCanvas.activated = false;
        trainCanvas.activated = false;
        depotCanvas.activated = false;
        airdockC.gameObject.SetActive(false);
        airdockC.activated = false;
        truckCanvas.activeTruck = truck;
        truckCanvas.activateIt();
    }
    /// <summary>
    /// Bus info canvas, following the same open-and-hide pattern.
    /// </summary>
    public void activateBusCanvas(BusScript bus)
    {
        if (!verifyPointOnScreen() || activeMenu)
            return;
        busCanvas.gameObject.SetActive(true);
        trainCanvas.gameObject.SetActive(false);
        stationCanvas.gameObject.SetActive(false);
        busStationCanvas.gameObject.SetActive(false);
        warehouseCanvas.gameObject.SetActive(false);
        airfieldCanvas.gameObject.SetActive(false);
        depotCanvas.gameObject.SetActive(false);
        truckCanvas.gameObject.SetActive(false);
        planeCanvas.gameObject.SetActive(false);
        airdockC.gameObject.SetActive(false);
        airshipC.gameObject.SetActive(false);
        airdockC.activated = false;
        stationCanvas.activated = false;
        airfieldCanvas.activated = false;
        busStationCanvas.activated = false;
        warehouseCanvas.activated = false;
        planeCanvas.activated = false;
        trainCanvas.activated = false;
        depotCanvas.activated = false;
        truckCanvas.activated = false;
        airshipC.activated = false;
        busCanvas.activeBus = bus;
        busCanvas.activateIt();
    }
    /// <summary>
    /// Bus stop info canvas; its screen anchor is the stop's referenceTransformForGUI.
    /// </summary>
    public void activateBusStationCanvas(BusStation bus)
    {
        if (!verifyPointOnScreen() || activeMenu)
            return;
        busStationCanvas.gameObject.SetActive(true);
        trainCanvas.gameObject.SetActive(false);
        stationCanvas.gameObject.SetActive(false);
        airfieldCanvas.gameObject.SetActive(false);
        warehouseCanvas.gameObject.SetActive(false);
        busCanvas.gameObject.SetActive(false);
        depotCanvas.gameObject.SetActive(false);
        truckCanvas.gameObject.SetActive(false);
        planeCanvas.gameObject.SetActive(false);
        stationCanvas.activated = false;
        airfieldCanvas.activated = false;
        airdockC.gameObject.SetActive(false);
        airdockC.activated = false;
        airshipC.gameObject.SetActive(false);
        airshipC.activated = false;
        warehouseCanvas.activated = false;
        busCanvas.activated = false;
        planeCanvas.activated = false;
        trainCanvas.activated = false;
        depotCanvas.activated = false;
        truckCanvas.activated = false;
        busStationCanvas.busStation = bus;
        busStationCanvas.activateIt();
    }

    /// <summary>
    /// Station info canvas. It is also refused when the open train canvas's train is on a rail
    /// whose StopStation is this station, so clicking that station leaves the train panel up.
    /// </summary>
    public void activateStationCanvas(Station station)
    {
        if (!verifyPointOnScreen() || activeMenu)
            return;
        // trainCanvas.activated is checked first, so activeTrain is only read while a train panel
        // is open.
        if (trainCanvas.activated && trainCanvas.activeTrain.onThisRail.StopStation == station)
            return;
        stationCanvas.gameObject.SetActive(true);
        trainCanvas.gameObject.SetActive(false);
        busCanvas.gameObject.SetActive(false);
        airfieldCanvas.gameObject.SetActive(false);
        busStationCanvas.gameObject.SetActive(false);
        warehouseCanvas.gameObject.SetActive(false);
        depotCanvas.gameObject.SetActive(false);
        truckCanvas.gameObject.SetActive(false);
        planeCanvas.gameObject.SetActive(false);
        airdockC.gameObject.SetActive(false);
        airshipC.gameObject.SetActive(false);
        airshipC.activated = false;
        airdockC.activated = false;
        airfieldCanvas.activated = false;
        busStationCanvas.activated = false;
        warehouseCanvas.activated = false;
        busCanvas.activated = false;
        planeCanvas.activated = false;
        trainCanvas.activated = false;
        depotCanvas.activated = false;
        truckCanvas.activated = false;
        trainCanvas.activated = false;
        stationCanvas.activeStation = station;
        stationCanvas.activateIt();
    }
    /// <summary>
    /// Warehouse info canvas; updateWarehouseData positions it from the canvas's activeTransform.
    /// </summary>
    public void activateWarehouseCanvas(WareHouse warehouse)
    {
        if (!verifyPointOnScreen() || activeMenu)
            return;
        warehouseCanvas.gameObject.SetActive(true);
        stationCanvas.gameObject.SetActive(false);
        trainCanvas.gameObject.SetActive(false);
        airfieldCanvas.gameObject.SetActive(false);
        busStationCanvas.gameObject.SetActive(false);
        busCanvas.gameObject.SetActive(false);
        depotCanvas.gameObject.SetActive(false);
        truckCanvas.gameObject.SetActive(false);
        planeCanvas.gameObject.SetActive(false);
        stationCanvas.activated = false;
        airfieldCanvas.activated = false;
        busStationCanvas.activated = false;
        airdockC.gameObject.SetActive(false);
        airshipC.gameObject.SetActive(false);
        airshipC.activated = false;
        airdockC.activated = false;
        busCanvas.activated = false;
        planeCanvas.activated = false;
        trainCanvas.activated = false;
        depotCanvas.activated = false;
        truckCanvas.activated = false;
        warehouseCanvas.activeWarehouse = warehouse;
        warehouseCanvas.activateIt();
    }
    /// <summary>
    /// Truck depot info canvas.
    /// </summary>
    public void activateDepotCanvas(TruckDepot depot)
    {
        if (!verifyPointOnScreen() || activeMenu)
            return;
        depotCanvas.gameObject.SetActive(true);
        truckCanvas.gameObject.SetActive(false);
        busCanvas.gameObject.SetActive(false);
        trainCanvas.gameObject.SetActive(false);
        stationCanvas.gameObject.SetActive(false);
        busStationCanvas.gameObject.SetActive(false);
        warehouseCanvas.gameObject.SetActive(false);
        airfieldCanvas.gameObject.SetActive(false);
        planeCanvas.gameObject.SetActive(false);
        airshipC.gameObject.SetActive(false);
        airshipC.activated = false;
        stationCanvas.activated = false;
        airfieldCanvas.activated = false;
        busStationCanvas.activated = false;
        warehouseCanvas.activated = false;
        busCanvas.activated = false;
        planeCanvas.activated = false;
        trainCanvas.activated = false;
        airdockC.gameObject.SetActive(false);
        airdockC.activated = false;
        truckCanvas.activated = false;
        depotCanvas.activeDepot = depot;
        depotCanvas.activateIt();
    }
    /// <summary>
    /// Train info canvas. trainCanvas's activated flag is not cleared here; activateIt is called
    /// right after the train is assigned.
    /// </summary>
    public void activateTrainCanvas(TrainScript train)
    {
        if (!verifyPointOnScreen() || activeMenu)
            return;
        airfieldCanvas.gameObject.SetActive(false);
        busStationCanvas.gameObject.SetActive(false);
        warehouseCanvas.gameObject.SetActive(false);
        busCanvas.gameObject.SetActive(false);
        planeCanvas.gameObject.SetActive(false);
        depotCanvas.gameObject.SetActive(false);
        truckCanvas.gameObject.SetActive(false);
        stationCanvas.gameObject.SetActive(false);
        trainCanvas.gameObject.SetActive(true);
        stationCanvas.activated = false;
        airfieldCanvas.activated = false;
        busStationCanvas.activated = false;
        warehouseCanvas.activated = false;
        airdockC.gameObject.SetActive(false);
        airshipC.gameObject.SetActive(false);
        airshipC.activated = false;
        airdockC.activated = false;
        busCanvas.activated = false;
        planeCanvas.activated = false;
        depotCanvas.activated = false;
        truckCanvas.activated = false;

        // The chosen train is also what verifyTrainData checks in Update.
        trainCanvas.activeTrain = train;
        trainCanvas.activateIt();
    }
    /// <summary>
    /// Aeroplane info canvas; this overload takes an AirPlane rather than an AirPort.
    /// </summary>
    public void activatePlaneCanvas(AirPlane plane)
    {
        if (!verifyPointOnScreen() || activeMenu)
            return;
        warehouseCanvas.gameObject.SetActive(false);
        stationCanvas.gameObject.SetActive(false);
        trainCanvas.gameObject.SetActive(false);
        airfieldCanvas.gameObject.SetActive(false);
        busStationCanvas.gameObject.SetActive(false);
        busCanvas.gameObject.SetActive(false);
        depotCanvas.gameObject.SetActive(false);
        truckCanvas.gameObject.SetActive(false);
        planeCanvas.gameObject.SetActive(true);
        stationCanvas.activated = false;
        airfieldCanvas.activated = false;
        busStationCanvas.activated = false;
        warehouseCanvas.activated = false;
        busCanvas.activated = false;
        airdockC.gameObject.SetActive(false);
        airshipC.gameObject.SetActive(false);
        airshipC.activated = false;
        airdockC.activated = false;
        trainCanvas.activated = false;
        depotCanvas.activated = false;
        truckCanvas.activated = false;
        planeCanvas.activePlane = plane;
        planeCanvas.activateIt();
    }

    /// <summary>
    /// Invoked by name two seconds after an autosave. Invoke counts scaled time, so if the restored
    /// speed is 0 the warning stays until the game runs again.
    /// </summary>
    void delayedTurnOffWarning()
    {  
        autosaveWarning.SetActive(false);
    }
    /// <summary>
    /// Restores the saved speed one frame after the autosave. yield return null resumes on the next
    /// frame even while timeScale is 0.
    /// </summary>
    IEnumerator waitFrame()
    {
        yield return null;
        Time.timeScale = referenceTimeSpeed;
    }
    // Update is called once per frame
    void Update()
    {
        // Tab toggles the charts panel (outside the Q menu), clearing the tree tool first like the
        // charts button.
        if (Input.GetKeyDown(KeyCode.Tab) && !activeMenu)
        {
            if (MyMovementTycoon.builderInstance.Preview == GameManager.instance.treesPreview)
            {
                MyMovementTycoon.builderInstance.deactivatePreview();
                MyMovementTycoon.builderInstance.Preview = null;
                MyMovementTycoon.builderInstance.setOverviewMode();
            }
            dataDisplay.SetActive(!dataDisplay.activeSelf);
        }
        // Autosave takes two frames. In the first frame the warning is shown and time freezes;
        // Time.time then stops, so the condition is still true in the next frame, which saves,
        // schedules the next save, hides the warning two game seconds later and restores speed a
        // frame later.
        if (nextSaveTime < Time.time)
        {
            // A warning already showing means the first step ran in an earlier frame, so the save
            // happens now.
            if (autosaveWarning.activeSelf)
            {
                // save!
                if (RoadStar.seedSource > 100000000)
                {
                    RoadStar.seedSource = System.Int32.MinValue;
                }
                if (RailStar.seedSource > 100000000)
                {
                    RailStar.seedSource = System.Int32.MinValue;
                }
                if (railScript_Tycoon.seedSource > 100000000)
                {
                    railScript_Tycoon.seedSource = System.Int32.MinValue;
                }
                // Written under the fixed name "Autosave", replacing the previous autosave's name
                // each time.
                SaveGame.Save("Autosave");
                nextSaveTime = Time.time + autosaveTimer;
                Invoke("delayedTurnOffWarning", 2);
                StartCoroutine(waitFrame());
            }
            else
            {
                // The current speed is saved before freezing, and waitFrame brings it back after
                // the save.
                autosaveWarning.SetActive(true);
                referenceTimeSpeed = Time.timeScale;
                Time.timeScale = 0;
            }
        }

        // Repositions and refreshes every city label each frame.
        for (int i = 0; i < allcitiesData.Count; i++)
        {
            UpdateCity(allcitiesData[i]);
        }
        // Train Update-GUI Data
        if (trainCanvas.activated)
        {
            // When a train panel is open, verifyTrainData is called every frame before the panel
            // positions are updated.
            trainCanvas.verifyTrainData();
        }

        // Reset before the update…Data calls so lastCenter only reflects a canvas that was drawn
        // on screen this frame.
        lastCenter = defaultPos;
        updatePriceTag(GameManager.instance.priceDisplay);
        updateStationData(stationCanvas);
        updateTrainData(trainCanvas);
        updateAirPortData(airfieldCanvas);
        updateBusStationData(busStationCanvas);
        updateWarehouseData(warehouseCanvas);
        updateBusData(busCanvas);
        updateDepotData(depotCanvas);
        updateTruckData(truckCanvas);
        updatePlaneData(planeCanvas);
        updateAirDocksData(airdockC);
        updateAirshipData(airshipC);
        // Update-GUI Data


        // Update Distant City position!
        if (Vector3.Magnitude(cam.transform.position) < 50f)
        {
            // Camera within 50 units of the world origin: the home-town icon is hidden. The
            // visible flag lets SetActive run only when the state changes.
            if (distantCityIcon.visible)
            {
                distantCityIcon.visible = false;
                distantCityIcon.gameObject.SetActive(false);
            }
        }
        else
        {
            // Otherwise the icon follows the origin's screen X and keeps its own Y, so it slides
            // along a fixed screen row.
            Vector2 screenPos = cam.WorldToScreenPoint(Vector3.zero);
            // Depth of the origin along the camera's forward axis. It must exceed 1, which rules
            // out points behind the camera, where WorldToScreenPoint gives mirrored positions.
            float positivity = cam.transform.InverseTransformDirection(-cam.transform.position).z;
            // Horizontal margin of 60 pixels, so the icon stays up until its half width has left
            // the screen.
            if (positivity > 1f && screenPos.x <= (Screen.width + halfWidthTopIcon) && screenPos.x > -halfWidthTopIcon)
            { // in front
                if (!distantCityIcon.visible)
                {
                    distantCityIcon.visible = true;
                    distantCityIcon.gameObject.SetActive(true);
                }
                // Z is 0 because the icon is positioned in screen space.
                distantCityIcon.transform.position = new Vector3(screenPos.x, distantCityIcon.transform.position.y, 0f);
            }
            else
            {
                if (distantCityIcon.visible)
                {
                    distantCityIcon.visible = false;
                    distantCityIcon.gameObject.SetActive(false);
                }
            }
        }
        // The latest revealed city gets the same follow-the-X icon as the origin, hidden within 50
        // units of that city.
        if (GameManager.instance.lastRevealedCity != null)
        {
            // Text and tinted colour are rebuilt only when a different city becomes the latest.
            if (lastDisplayedCity != GameManager.instance.lastRevealedCity)
            {
                lastDisplayedCity = GameManager.instance.lastRevealedCity;
                latestCityIcon.txt.text = GameManager.instance.lastRevealedCity.shortcut;
                Color t = GameManager.instance.ColorsOfCities[(int)GameManager.instance.lastRevealedCity.typeOfCity];
                // Uses the city-type colour with alpha about 0.59.
                latestCityIcon.img.color = new Color(t.r, t.g, t.b, alphaColor);
            }

            // Same in-front and horizontal margin test as for the origin icon.
            Vector2 screenPos = cam.WorldToScreenPoint(GameManager.instance.lastRevealedCity.transform.position);
            float positivity = cam.transform.InverseTransformDirection(GameManager.instance.lastRevealedCity.transform.position - cam.transform.position).z;
            if (positivity > 1f && screenPos.x <= (Screen.width + halfWidthTopIcon) && screenPos.x > -halfWidthTopIcon)
            { // in front
                // The position is still updated while the icon is hidden this close, so it is in
                // the right place when it appears again.
                if (Vector3.Distance(cam.transform.position, GameManager.instance.lastRevealedCity.transform.position) < 50f)
                {
                    if (latestCityIcon.visible)
                    {
                        latestCityIcon.visible = false;
                        latestCityIcon.gameObject.SetActive(false);
                    }
                }
                else
                {
                    if (!latestCityIcon.visible)
                    {
                        latestCityIcon.visible = true;
                        latestCityIcon.gameObject.SetActive(true);
                    }
                }
                latestCityIcon.transform.position = new Vector3(screenPos.x, latestCityIcon.transform.position.y, 0f);
            }
            else
            {
                if (latestCityIcon.visible)
                {
                    latestCityIcon.visible = false;
                    latestCityIcon.gameObject.SetActive(false);
                }
            }
        }
        else
        {
            // No revealed city: the icon stays hidden.
            if (latestCityIcon.visible)
            {
                latestCityIcon.visible = false;
                latestCityIcon.gameObject.SetActive(false);
            }
        }

        // Escape works through these steps in order: close an announcement, else close the Q menu,
        // else open it from overview, else go back from any toolbar to overview. Each press also
        // closes the bridge submenus and the charts panel.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (activeAnouncement)
                closeAnnouncement();
            else if (activeMenu)
                deactivateMenu();
            else if (currentMode == mode.overview)
                activateMenu();
            else backToMainUNI();
            // Both road and train bridge submenus are reset, because bridgeActive does not record
            // which one is open.
            if (bridgeActive)
            {
                bridgeActive = false;
                roadMain.gameObject.SetActive(true);
                roadBridge.gameObject.SetActive(false);
                trainMain.gameObject.SetActive(true);
                trainBridge.gameObject.SetActive(false);
            }
            // The charts panel is closed on every Escape press, whichever branch ran.
            dataDisplay.SetActive(false);
        }
        // Space outside the menu and announcements: on normal difficulties it pauses a running
        // game, and otherwise it resumes at 1x. On hard it always takes the resume branch, so at
        // 3x it drops to 1x.
        if (Input.GetKeyDown(KeyCode.Space) && !activeMenu && !activeAnouncement)
        {
            // If timeScale is 0 the else branch runs, so Space resumes a paused game at 1x even
            // from a saved 3x.
            if (GameManager.difficulty != GameManager.Difficulty.hard && Time.timeScale > 0)
            {
                Time.timeScale = 0;
                pauseButton.image.sprite = pauseActive;
                playButton.image.sprite = playDeactive;
                play2Button.image.sprite = play2Deactive;
                pauseTime();
            }
            else
            {
                playTime();
                Time.timeScale = 1;
                pauseButton.image.sprite = pauseDeactive;
                playButton.image.sprite = playActive;
                play2Button.image.sprite = play2Deactive;
                if (GameManager.difficulty == GameManager.Difficulty.hard)
                {
                    pauseButton.gameObject.SetActive(false);
                }
            }
        }

        // Update with Mode:
        if (currentMode == mode.switchesMode)
        {
            // Each frame in switch mode, junctionWayDetector.updateGlobal is called.
            junctionWayDetector.updateGlobal();
        }
        // The tooltip box is kept at its source's position plus that source's moveVector.
        if (tooltipGO.activeSelf)
        {
            tooltipGO.transform.position = referenceTrForToolTip.transform.position + referenceTrForToolTip.moveVector;
        }
    }

    // Create City Data for Cities in the game
    public void createCityDetails(CityScript city)
    {
        // Builds a city label from the prefab under cityDataHolder, colours it by city type, wires
        // the expand button and adds it to allcitiesData for UpdateCity.
        GameObject gj = Instantiate(GameManager.instance.DisplayCityPrefab.gameObject, cityDataHolder);
        DisplayCityData details = gj.GetComponent<DisplayCityData>();
        details.cityData = city;
        // getColour supplies the colour, which is shared by the background, the lower image and
        // the connector line.
        details.cityColor = GameManager.instance.getColour(city.typeOfCity);
        details.colorableImage.color = details.cityColor;
        details.colorableImageDown.color = details.cityColor;
        // In colour-blind terrain modes only the top background also gets the pattern material.
        if (terrainColorisator.useGreenTerrain >= 2)
        {
            details.colorableImage.material = backgroundBlindPass[(int)city.typeOfCity];
        }
        details.singlePixel.color = details.cityColor;
        details.nameText.text = city.name;
        // The expand button first returns to overview, then toggles the detail roll-up and flips
        // the arrow. On expanding, the passenger breakdown is filled at once rather than waiting
        // for the count to change.
        details.showMore.onClick.AddListener(() =>
        {
            backToMainUNI();
            if (details.showDetails)
            {
                details.showMore.transform.localScale = Vector3.one;
                details.rollup.SetActive(false);
                details.showDetails = false;
            }
            else
            {
                details.showMore.transform.localScale = negativeOne;
                details.rollup.SetActive(true);
                details.showDetails = true;
                updatePassangerDetails(details);
            }
        });
        // The production icon is chosen from the city's production value.
        details.productionIcon.sprite = GameManager.instance.getProduction(city.production);

        // calculate visibility!
        Vector3 position = city.transform.position;
        // Initial visibility uses the city's base position; UpdateCity later lifts the anchor by
        // the town hall height.
        Vector2 calcPos = cam.WorldToScreenPoint(position);
        float positivity = cam.transform.InverseTransformDirection(position - cam.transform.position).z;
        float halfWidth = details.colorableImage.rectTransform.rect.width / 2f;
        // Visible only in front of the camera (depth above 1), horizontally on screen within half
        // the label width, and closer than 80 units.
        if (positivity > 1f && calcPos.x <= (Screen.width + halfWidth) && calcPos.x > -halfWidth)
        { // in front
            float distance = Vector3.Distance(cam.transform.position, position);
            if (distance < 80f)
            {

                details.visible = true;
                details.gameObject.SetActive(true);
            }
            else
            {
                details.visible = false;
                details.gameObject.SetActive(false);
            }
        }
        else
        {
            details.visible = false;
            details.gameObject.SetActive(false);
        }
        // Registered only after visibility is set, so the first UpdateCity starts from that state.
        allcitiesData.Add(details);
    }

    // Update help display for cities
    public void UpdateCity(DisplayCityData city)
    {
        // The anchor is raised by the town hall height for the city's level, indexed level - 1, so
        // level must be 1 or more.
        Vector3 position = city.cityData.transform.position + (Vector3.up * city.cityData.townHallHeight[city.cityData.level - 1]);
        Vector2 calcPos = cam.WorldToScreenPoint(position);
        float positivity = cam.transform.InverseTransformDirection(position - cam.transform.position).z;
        float halfWidth = city.colorableImage.rectTransform.rect.width / 2f;
        // Same in-front and on-screen test as createCityDetails, with half the background width as
        // the margin.
        if (positivity > 1f && calcPos.x <= (Screen.width + halfWidth) && calcPos.x > -halfWidth)
        { // in front
            Transform townTRC = city.transform;
            // Distance is measured to the city base, not the raised anchor.
            float distance = Vector3.Distance(cam.transform.position, city.cityData.transform.position);

            if (distance < 80f)
            {
                if (!city.visible)
                {
                    townTRC.gameObject.SetActive(true);
                    city.visible = true;
                }
                // Distance factor, 1 at distance 0 and falling with log10(distance² + 1). For
                // example, distance 10 gives 1 - 2.004 × 0.25 ≈ 0.50, and distance 80 gives about
                // 0.05; within the 80-unit limit it stays positive.
                float calcFloat = 1f - Mathf.Log10((distance * distance) + 1f) * 0.25f;
                // At distance 10 the label floats about 3 × halfSymbolHeight above the anchor and
                // is scaled by about 0.62; at distance 0 these are 5× and 1.
                float height = Mathf.Lerp(halfSymbolHeight, halfSymbolHeight * 5f, calcFloat);
                townTRC.localScale = Vector3.one * Mathf.Lerp(0.25f, 1f, calcFloat);
                // The connector image sized further down spans from this raised label back to the
                // anchor, divided by its lossyScale so the length stays right at any label scale.
                townTRC.position = new Vector3(calcPos.x, height + calcPos.y, 0);

                // update coloring (reporting system) :
                if (distance < 20f)
                {
                    // Reparents by distance band: under 20 into closelayer, under 45 into
                    // medlayer, otherwise distlayer. inLayer caches the band so SetParent runs
                    // only on a change.
                    if (city.inLayer != 1)
                    {
                        city.transform.SetParent(closelayer);
                        city.inLayer = 1;
                    }
                }
                else if (distance < 45f)
                {
                    if (city.inLayer != 2)
                    {
                        city.transform.SetParent(medlayer);
                        city.inLayer = 2;
                    }
                }
                else if (city.inLayer != 3)
                {
                    city.transform.SetParent(distlayer);
                    city.inLayer = 3;
                }

                // update sizes:
                city.singlePixel.rectTransform.sizeDelta = new Vector2(2f, (townTRC.position.y - calcPos.y) / city.singlePixel.rectTransform.lossyScale.y);
                // Each text is rewritten only when its cached value differs, which avoids
                // rebuilding strings every frame.
                if (city.lastShownPop != city.cityData.population)
                {
                    city.lastShownPop = city.cityData.population;
                    city.populationText.text = city.lastShownPop + "";
                }
                // The waiting passenger count shown is nextPassangerSorting - 1; a change also
                // refreshes an expanded breakdown.
                if (city.lastPassangersDisplayed != city.cityData.nextPassangerSorting - 1)
                {
                    city.lastPassangersDisplayed = city.cityData.nextPassangerSorting - 1;
                    city.passangersText.text = city.lastPassangersDisplayed + "";
                    if (city.showDetails)
                    {
                        updatePassangerDetails(city);
                    }
                }
                // Usable resources use the same change-only refresh.
                if (city.lastResourcesDisplayed != city.cityData.reourcesUsable)
                {
                    city.lastResourcesDisplayed = city.cityData.reourcesUsable;
                    city.resourcesText.text = city.lastResourcesDisplayed + "";
                }
            }
            else if (city.visible)
            {
                city.visible = false;
                city.gameObject.SetActive(false);
            }
        }
        else if (city.visible)
        {
            city.visible = false;
            city.gameObject.SetActive(false);
        }
    }

    // Update pricetag
    public void updatePriceTagValue()
    {
        // Updates the price text and colours without moving the tag. Text shows the negated price,
        // e.g. 25 becomes "-25 $". Colours switch only when affordability crosses over, tracked by
        // hasenoughMoney.
        if (GameManager.instance.priceDisplay.lastPrice != GameManager.instance.currentPrice)
        {
            GameManager.instance.priceDisplay.lastPrice = GameManager.instance.currentPrice;
            GameManager.instance.priceDisplay.text.text = (-GameManager.instance.priceDisplay.lastPrice) + " $";
            // Money equal to the price counts as enough.
            if (GameManager.money >= GameManager.instance.priceDisplay.lastPrice)
            {
                if (!GameManager.instance.priceDisplay.hasenoughMoney)
                {
                    GameManager.instance.priceDisplay.text.color = GameManager.instance.priceDisplay.enoughMoneyT;
                    GameManager.instance.priceDisplay.backGround.color = GameManager.instance.priceDisplay.enoughMoneyB;
                    GameManager.instance.priceDisplay.hasenoughMoney = true;
                }
            }
            else if (GameManager.instance.priceDisplay.hasenoughMoney)
            {
                GameManager.instance.priceDisplay.text.color = GameManager.instance.priceDisplay.notEnoughT;
                GameManager.instance.priceDisplay.backGround.color = GameManager.instance.priceDisplay.notEnoughB;
                GameManager.instance.priceDisplay.hasenoughMoney = false;
            }
        }
    }
    /// <summary>
    /// Moves the price tag above the active preview. All work, including the text and colour check,
    /// is skipped unless the preview moved since the last calculation, so a price change on a still
    /// preview waits for movement or for updatePriceTagValue.
    /// </summary>
    void updatePriceTag(PriceDisplayHolder holder)
    {
        // Reads Preview.transform while the holder is activated, so a preview must exist whenever
        // the tag is activated.
        if (holder.activated && holder.lastCalculatedPos != MyMovementTycoon.builderInstance.Preview.transform.position)
        {
            holder.lastCalculatedPos = MyMovementTycoon.builderInstance.Preview.transform.position;
            Vector3 position = holder.lastCalculatedPos;
            Vector2 calcPos = cam.WorldToScreenPoint(position);
            float positivity = cam.transform.InverseTransformDirection(position - cam.transform.position).z;
            float halfWidth = holder.backGround.rectTransform.rect.width / 2f;
            if (positivity > 1f && calcPos.x <= (Screen.width + halfWidth) && calcPos.x > -halfWidth)
            { // in front
                if (!holder.visible)
                {
                    holder.gameObject.SetActive(true);
                    holder.visible = true;
                }
                // The tag sits a fixed halfSymbolHeight above the preview's screen point, with no
                // distance scaling.
                holder.transform.position = new Vector3(calcPos.x, halfSymbolHeight + calcPos.y, 0);

                // The same crossing-only colour logic as updatePriceTagValue.
                if (holder.lastPrice != GameManager.instance.currentPrice)
                {
                    holder.lastPrice = GameManager.instance.currentPrice;
                    holder.text.text = (-holder.lastPrice) + " $";
                    if (GameManager.money >= holder.lastPrice)
                    {
                        if (!holder.hasenoughMoney)
                        {
                            holder.text.color = holder.enoughMoneyT;
                            holder.backGround.color = holder.enoughMoneyB;
                            holder.hasenoughMoney = true;
                        }
                    }
                    else if (holder.hasenoughMoney)
                    {
                        holder.text.color = holder.notEnoughT;
                        holder.backGround.color = holder.notEnoughB;
                        holder.hasenoughMoney = false;
                    }
                }
            }
            else if (holder.visible)
            {
                holder.visible = false;
                holder.gameObject.SetActive(false);
            }
        }
    }

    // update all stationdata:
    void updateStationData(StationCanvasManager data)
    {
        // Info canvases follow the same pattern: close the canvas if its target was destroyed,
        // otherwise put it above the target when the target is in front of the camera and on
        // screen, else hide it until it returns.
        if (data.activated)
        {
            // A destroyed target compares equal to null, so the canvas closes itself through
            // deactivate.
            if (data.activeStation == null)
            {
                data.deactivate();
                return;
            }
            Vector3 position = data.activeStation.transform.position;
            Vector2 calcPos = cam.WorldToScreenPoint(position);
            float positivity = cam.transform.InverseTransformDirection(position - cam.transform.position).z;
            float halfWidth = data.background.rectTransform.rect.width / 2f;
            // These canvases use a depth threshold of 0, while city labels and the price tag use
            // 1.
            if (positivity > 0f && calcPos.x <= (Screen.width + halfWidth) && calcPos.x > -halfWidth)
            { // in front
                if (!data.visible)
                {
                    data.gameObject.SetActive(true);
                    data.visible = true;
                }
                // Distance sets the height and the connector fade. Factor at distance 10 is about
                // 0.50, giving Lerp(0.5, 3) of about 1.75 × halfSymbolHeight. The connector alpha
                // is (distance - 5) / 10 clamped: 0 at 5, 0.5 at 10, and fully opaque from 15.
                float distance = Vector3.Distance(cam.transform.position, position);
                float calcFloat = 1f - Mathf.Log10((distance * distance) + 1f) * 0.25f;
                // sizes:
                float height = halfSymbolHeight * Mathf.Lerp(.5f, 3f, calcFloat);
                // This centre is what verifyPointOnScreen tests the next click against.
                lastCenter = new Vector2(calcPos.x, height + calcPos.y);
                data.transform.position = new Vector3(lastCenter.x, lastCenter.y, 0);
                // colors:
                data.singlePixel.color = new Color(data.singlePixel.color.r, data.singlePixel.color.g, data.singlePixel.color.b, Mathf.Clamp((distance - 5f) / 10f, 0f, 1f));
                // The connector is half the vertical gap in height and, unlike the city and train
                // versions, is not divided by lossyScale.
                data.singlePixel.rectTransform.sizeDelta = new Vector2(2f, (data.transform.position.y - calcPos.y) * .5f);
            }
            else if (data.visible)
            {
                data.visible = false;
                data.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Airfield canvas; the same steps as the station canvas, anchored on the airport.
    /// </summary>
    void updateAirPortData(AirFieldCanvas data)
    {
        if (data.activated)
        {
            if (data.airPort == null)
            {
                data.deactivate();
                return;
            }
            Vector3 position = data.airPort.transform.position;
            Vector2 calcPos = cam.WorldToScreenPoint(position);
            float positivity = cam.transform.InverseTransformDirection(position - cam.transform.position).z;
            float halfWidth = data.background.rectTransform.rect.width / 2f;
            if (positivity > 0f && calcPos.x <= (Screen.width + halfWidth) && calcPos.x > -halfWidth)
            { // in front
                if (!data.visible)
                {
                    data.gameObject.SetActive(true);
                    data.visible = true;
                }
                float distance = Vector3.Distance(cam.transform.position, position);
                float calcFloat = 1f - Mathf.Log10((distance * distance) + 1f) * 0.25f;
                // sizes:
                float height = halfSymbolHeight * Mathf.Lerp(.5f, 3f, calcFloat);
                lastCenter = new Vector2(calcPos.x, height + calcPos.y);
                data.transform.position = new Vector3(lastCenter.x, lastCenter.y, 0);
                // colors:
                data.singlePixel.color = new Color(data.singlePixel.color.r, data.singlePixel.color.g, data.singlePixel.color.b, Mathf.Clamp((distance - 5f) / 10f, 0f, 1f));
                data.singlePixel.rectTransform.sizeDelta = new Vector2(2f, (data.transform.position.y - calcPos.y) * .5f);
            }
            else if (data.visible)
            {
                data.visible = false;
                data.gameObject.SetActive(false);
            }
        }
    }
    /// <summary>
    /// Dockyard canvas; same steps, anchored on the stored dockyard.
    /// </summary>
    void updateAirDocksData(airdocksCanvas data)
    {
        if (data.activated)
        {
            if (data.airPort == null)
            {
                data.deactivate();
                return;
            }
            Vector3 position = data.airPort.transform.position;
            Vector2 calcPos = cam.WorldToScreenPoint(position);
            float positivity = cam.transform.InverseTransformDirection(position - cam.transform.position).z;
            float halfWidth = data.background.rectTransform.rect.width / 2f;
            if (positivity > 0f && calcPos.x <= (Screen.width + halfWidth) && calcPos.x > -halfWidth)
            { // in front
                if (!data.visible)
                {
                    data.gameObject.SetActive(true);
                    data.visible = true;
                }
                float distance = Vector3.Distance(cam.transform.position, position);
                float calcFloat = 1f - Mathf.Log10((distance * distance) + 1f) * 0.25f;
                // sizes:
                float height = halfSymbolHeight * Mathf.Lerp(.5f, 3f, calcFloat);
                lastCenter = new Vector2(calcPos.x, height + calcPos.y);
                data.transform.position = new Vector3(lastCenter.x, lastCenter.y, 0);
                // colors:
                data.singlePixel.color = new Color(data.singlePixel.color.r, data.singlePixel.color.g, data.singlePixel.color.b, Mathf.Clamp((distance - 5f) / 10f, 0f, 1f));
                data.singlePixel.rectTransform.sizeDelta = new Vector2(2f, (data.transform.position.y - calcPos.y) * .5f);
            }
            else if (data.visible)
            {
                data.visible = false;
                data.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Airship canvas. Vehicle canvases also let F start camera follow on their target and call
    /// checkUpdate while visible.
    /// </summary>
    void updateAirshipData(airshipCanvas data)
    {
        if (data.activated)
        {
            if (data.activePlane == null)
            {
                data.deactivate();
                return;
            }
            // The key press is read here, so F only works while this vehicle's canvas is
            // activated.
            if (Input.GetKeyDown(KeyCode.F))
            {
                MyMovementTycoon.builderInstance.setFollow(data.activePlane.transform);
            }
            Vector3 position = data.activePlane.transform.position;
            Vector2 calcPos = cam.WorldToScreenPoint(position);
            float positivity = cam.transform.InverseTransformDirection(position - cam.transform.position).z;
            float halfWidth = data.background.rectTransform.rect.width / 2f;
            if (positivity > 0f && calcPos.x <= (Screen.width + halfWidth) && calcPos.x > -halfWidth)
            { // in front
                if (!data.visible)
                {
                    data.gameObject.SetActive(true);
                    data.visible = true;
                }
                // Vehicles fade the connector faster: (distance - 1) / 4 clamped gives 0 at 1, 0.5
                // at 3, and full from 5.
                float distance = Vector3.Distance(cam.transform.position, position);
                float calcFloat = 1f - Mathf.Log10((distance * distance) + 1f) * 0.25f;
                // sizes:
                float height = halfSymbolHeight * Mathf.Lerp(.5f, 3f, calcFloat);
                lastCenter = new Vector2(calcPos.x, height + calcPos.y);
                data.transform.position = new Vector3(lastCenter.x, lastCenter.y, 0);
                // colors:
                data.singlePixel.color = new Color(data.singlePixel.color.r, data.singlePixel.color.g, data.singlePixel.color.b, Mathf.Clamp((distance - 1f) / 4f, 0f, 1f));
                data.singlePixel.rectTransform.sizeDelta = new Vector2(2f, (data.transform.position.y - calcPos.y) * .5f);
                // Panel contents are refreshed only while the canvas is on screen.
                data.checkUpdate();
            }
            else if (data.visible)
            {
                data.visible = false;
                data.gameObject.SetActive(false);
            }
        }
    }
    
    /// <summary>
    /// Bus canvas; same vehicle steps as the airship canvas.
    /// </summary>
    void updateBusData(BusCanvas data)
    {
        if (data.activated)
        {
            if (data.activeBus == null)
            {
                data.deactivate();
                return;
            }
            if (Input.GetKeyDown(KeyCode.F))
            {
                MyMovementTycoon.builderInstance.setFollow(data.activeBus.transform);
            }
            Vector3 position = data.activeBus.transform.position;
            Vector2 calcPos = cam.WorldToScreenPoint(position);
            float positivity = cam.transform.InverseTransformDirection(position - cam.transform.position).z;
            float halfWidth = data.background.rectTransform.rect.width / 2f;
            if (positivity > 0f && calcPos.x <= (Screen.width + halfWidth) && calcPos.x > -halfWidth)
            { // in front
                if (!data.visible)
                {
                    data.gameObject.SetActive(true);
                    data.visible = true;
                }
                float distance = Vector3.Distance(cam.transform.position, position);
                float calcFloat = 1f - Mathf.Log10((distance * distance) + 1f) * 0.25f;
                // sizes:
                float height = halfSymbolHeight * Mathf.Lerp(.5f, 3f, calcFloat);
                lastCenter = new Vector2(calcPos.x, height + calcPos.y);
                data.transform.position = new Vector3(lastCenter.x, lastCenter.y, 0);
                // colors:
                data.singlePixel.color = new Color(data.singlePixel.color.r, data.singlePixel.color.g, data.singlePixel.color.b, Mathf.Clamp((distance - 1f) / 4f, 0f, 1f));
                data.singlePixel.rectTransform.sizeDelta = new Vector2(2f, (data.transform.position.y - calcPos.y) * .5f);
                data.checkUpdate();
            }
            else if (data.visible)
            {
                data.visible = false;
                data.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Aeroplane canvas; same vehicle steps.
    /// </summary>
    void updatePlaneData(PlaneCanvas data)
    {
        if (data.activated)
        {
            if (data.activePlane == null)
            {
                data.deactivate();
                return;
            }
            if (Input.GetKeyDown(KeyCode.F))
            {
                MyMovementTycoon.builderInstance.setFollow(data.activePlane.transform);
            }
            Vector3 position = data.activePlane.transform.position;
            Vector2 calcPos = cam.WorldToScreenPoint(position);
            float positivity = cam.transform.InverseTransformDirection(position - cam.transform.position).z;
            float halfWidth = data.background.rectTransform.rect.width / 2f;
            if (positivity > 0f && calcPos.x <= (Screen.width + halfWidth) && calcPos.x > -halfWidth)
            { // in front
                if (!data.visible)
                {
                    data.gameObject.SetActive(true);
                    data.visible = true;
                }
                float distance = Vector3.Distance(cam.transform.position, position);
                float calcFloat = 1f - Mathf.Log10((distance * distance) + 1f) * 0.25f;
                // sizes:
                float height = halfSymbolHeight * Mathf.Lerp(.5f, 3f, calcFloat);
                lastCenter = new Vector2(calcPos.x, height + calcPos.y);
                data.transform.position = new Vector3(lastCenter.x, lastCenter.y, 0);
                // colors:
                data.singlePixel.color = new Color(data.singlePixel.color.r, data.singlePixel.color.g, data.singlePixel.color.b, Mathf.Clamp((distance - 1f) / 4f, 0f, 1f));
                data.singlePixel.rectTransform.sizeDelta = new Vector2(2f, (data.transform.position.y - calcPos.y) * .5f);
                data.checkUpdate();
            }
            else if (data.visible)
            {
                data.visible = false;
                data.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Truck canvas; same vehicle steps.
    /// </summary>
    void updateTruckData(TruckCanvas data)
    {
        if (data.activated)
        {
            if (data.activeTruck == null)
            {
                data.deactivate();
                return;
            }
            if (Input.GetKeyDown(KeyCode.F))
            {
                MyMovementTycoon.builderInstance.setFollow(data.activeTruck.transform);
            }
            Vector3 position = data.activeTruck.transform.position;
            Vector2 calcPos = cam.WorldToScreenPoint(position);
            float positivity = cam.transform.InverseTransformDirection(position - cam.transform.position).z;
            float halfWidth = data.background.rectTransform.rect.width / 2f;
            if (positivity > 0f && calcPos.x <= (Screen.width + halfWidth) && calcPos.x > -halfWidth)
            { // in front
                if (!data.visible)
                {
                    data.gameObject.SetActive(true);
                    data.visible = true;
                }
                float distance = Vector3.Distance(cam.transform.position, position);
                float calcFloat = 1f - Mathf.Log10((distance * distance) + 1f) * 0.25f;
                // sizes:
                float height = halfSymbolHeight * Mathf.Lerp(.5f, 3f, calcFloat);
                lastCenter = new Vector2(calcPos.x, height + calcPos.y);
                data.transform.position = new Vector3(lastCenter.x, lastCenter.y, 0);
                // colors:
                data.singlePixel.color = new Color(data.singlePixel.color.r, data.singlePixel.color.g, data.singlePixel.color.b, Mathf.Clamp((distance - 1f) / 4f, 0f, 1f));
                data.singlePixel.rectTransform.sizeDelta = new Vector2(2f, (data.transform.position.y - calcPos.y) * .5f);
                data.checkUpdate();
            }
            else if (data.visible)
            {
                data.visible = false;
                data.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Warehouse canvas. The null check uses activeWarehouse, but the position comes from the
    /// canvas's activeTransform.
    /// </summary>
    void updateWarehouseData(WarehousePreview data)
    {
        if (data.activated)
        {
            if (data.activeWarehouse == null)
            {
                data.deactivate();
                return;
            }
            // activeTransform is used as the anchor instead of the warehouse transform.
            Vector3 position = data.activeTransform.position;
            Vector2 calcPos = cam.WorldToScreenPoint(position);
            float positivity = cam.transform.InverseTransformDirection(position - cam.transform.position).z;
            float halfWidth = data.background.rectTransform.rect.width / 2f;
            if (positivity > 0f && calcPos.x <= (Screen.width + halfWidth) && calcPos.x > -halfWidth)
            { // in front
                if (!data.visible)
                {
                    data.gameObject.SetActive(true);
                    data.visible = true;
                }
                float distance = Vector3.Distance(cam.transform.position, position);
                float calcFloat = 1f - Mathf.Log10((distance * distance) + 1f) * 0.25f;
                // sizes:
                float height = halfSymbolHeight * Mathf.Lerp(.5f, 3f, calcFloat);
                lastCenter = new Vector2(calcPos.x, height + calcPos.y);
                data.transform.position = new Vector3(lastCenter.x, lastCenter.y, 0);
                // colors:
                data.singlePixel.color = new Color(data.singlePixel.color.r, data.singlePixel.color.g, data.singlePixel.color.b, Mathf.Clamp((distance - 5f) / 10f, 0f, 1f));
                data.singlePixel.rectTransform.sizeDelta = new Vector2(2f, (data.transform.position.y - calcPos.y) * .5f);

                // Values are refreshed every frame while visible.
                data.updateValues();
            }
            else if (data.visible)
            {
                data.visible = false;
                data.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Depot canvas; same steps as the station canvas, with no content refresh.
    /// </summary>
    void updateDepotData(TruckDepotCanvas data)
    {
        if (data.activated)
        {
            if (data.activeDepot == null)
            {
                data.deactivate();
                return;
            }
            Vector3 position = data.activeDepot.transform.position;
            Vector2 calcPos = cam.WorldToScreenPoint(position);
            float positivity = cam.transform.InverseTransformDirection(position - cam.transform.position).z;
            float halfWidth = data.background.rectTransform.rect.width / 2f;
            if (positivity > 0f && calcPos.x <= (Screen.width + halfWidth) && calcPos.x > -halfWidth)
            { // in front
                if (!data.visible)
                {
                    data.gameObject.SetActive(true);
                    data.visible = true;
                }
                float distance = Vector3.Distance(cam.transform.position, position);
                float calcFloat = 1f - Mathf.Log10((distance * distance) + 1f) * 0.25f;
                // sizes:
                float height = halfSymbolHeight * Mathf.Lerp(.5f, 3f, calcFloat);
                lastCenter = new Vector2(calcPos.x, height + calcPos.y);
                data.transform.position = new Vector3(lastCenter.x, lastCenter.y, 0);
                // colors:
                data.singlePixel.color = new Color(data.singlePixel.color.r, data.singlePixel.color.g, data.singlePixel.color.b, Mathf.Clamp((distance - 5f) / 10f, 0f, 1f));
                data.singlePixel.rectTransform.sizeDelta = new Vector2(2f, (data.transform.position.y - calcPos.y) * .5f);
            }
            else if (data.visible)
            {
                data.visible = false;
                data.gameObject.SetActive(false);
            }
        }
    }
    /// <summary>
    /// Bus stop canvas; same steps as the station canvas.
    /// </summary>
    void updateBusStationData(BusStationPreview data)
    {
        if (data.activated)
        {
            if (data.busStation == null)
            {
                data.deactivate();
                return;
            }
            // Anchored on the stop's referenceTransformForGUI rather than its root transform.
            Vector3 position = data.busStation.referenceTransformForGUI.position;
            Vector2 calcPos = cam.WorldToScreenPoint(position);
            float positivity = cam.transform.InverseTransformDirection(position - cam.transform.position).z;
            float halfWidth = data.background.rectTransform.rect.width / 2f;
            if (positivity > 0f && calcPos.x <= (Screen.width + halfWidth) && calcPos.x > -halfWidth)
            { // in front
                if (!data.visible)
                {
                    data.gameObject.SetActive(true);
                    data.visible = true;
                }
                float distance = Vector3.Distance(cam.transform.position, position);
                float calcFloat = 1f - Mathf.Log10((distance * distance) + 1f) * 0.25f;
                // sizes:
                float height = halfSymbolHeight * Mathf.Lerp(.5f, 3f, calcFloat);
                lastCenter = new Vector2(calcPos.x, height + calcPos.y);
                data.transform.position = new Vector3(lastCenter.x, lastCenter.y, 0);
                // colors:
                data.singlePixel.color = new Color(data.singlePixel.color.r, data.singlePixel.color.g, data.singlePixel.color.b, Mathf.Clamp((distance - 5f) / 10f, 0f, 1f));
                data.singlePixel.rectTransform.sizeDelta = new Vector2(2f, (data.transform.position.y - calcPos.y) * .5f);
            }
            else if (data.visible)
            {
                data.visible = false;
                data.gameObject.SetActive(false);
            }
        }
    }
    /// <summary>
    /// Train canvas; F follows the train, and the target station data is refreshed while visible.
    /// </summary>
    void updateTrainData(TrainCanvas data)
    {
        if (data.activated)
        {
            if (data.activeTrain == null)
            {
                data.deactivate();
                return;
            }
            if (Input.GetKeyDown(KeyCode.F))
            {
                MyMovementTycoon.builderInstance.setFollow(data.activeTrain.transform);
            }
            // The anchor is raised 0.11 units above the train's pivot.
            Vector3 position = data.activeTrain.transform.position + new Vector3(0, .11f, 0);
            Vector2 calcPos = cam.WorldToScreenPoint(position);
            float positivity = cam.transform.InverseTransformDirection(position - cam.transform.position).z;
            float halfWidth = data.background.rectTransform.rect.width / 2f;
            if (positivity > 0f && calcPos.x <= (Screen.width + halfWidth) && calcPos.x > -halfWidth)
            { // in front
                if (!data.visible)
                {
                    data.gameObject.SetActive(true);
                    data.visible = true;
                }
                float distance = Vector3.Distance(cam.transform.position, position);
                float calcFloat = 1f - Mathf.Log10((distance * distance) + 1f) * 0.25f;
                // sizes:
                float height = halfSymbolHeight * Mathf.Lerp(.5f, 3f, calcFloat);
                lastCenter = new Vector2(calcPos.x, height + calcPos.y);
                data.transform.position = new Vector3(lastCenter.x, lastCenter.y, 0);
                // The connector is the full gap divided by lossyScale, as for city labels, instead
                // of half the gap.
                data.singlePixel.rectTransform.sizeDelta = new Vector2(2f, (data.transform.position.y - calcPos.y) / data.singlePixel.rectTransform.lossyScale.y);
                // Called only while the canvas is on screen.
                data.updateTargetStationData();

            }
            else if (data.visible)
            {
                data.visible = false;
                data.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Fills a city's expanded breakdown. Non-zero counts of the seven passenger types are
    /// gathered, sorted largest first, and the top six are shown with their type colour. A capacity
    /// bar then shows waiting passengers against passangersapacity.
    /// </summary>
    void updatePassangerDetails(DisplayCityData data)
    {
        List<passangerData> resources = new List<passangerData>();
        // Reads seven entries, so passangersSorted and ColorsOfCities must each hold at least
        // seven.
        for (int i = 0; i < 7; i++)
        {
            if (data.cityData.passangersSorted[i] != 0)
                resources.Add(new passangerData(GameManager.instance.ColorsOfCities[i], data.cityData.passangersSorted[i], i));
        }

        // Bubble sort, descending. Ties are never swapped because of the strict comparison, so
        // equal counts keep type order; e.g. counts 5 (type 1), 9 (type 3), 2 (type 4) end as 9,
        // 5, 2.
        if (resources.Count > 1)
        {
            bool sth = true;
            while (sth)
            {
                sth = false;
                // Passes repeat until one makes no swap; with at most seven rows this stays small.
                for (int i = 0; i < resources.Count - 1; i++)
                {
                    if (resources[i].value < resources[i + 1].value)
                    {
                        passangerData temp = resources[i];
                        resources[i] = resources[i + 1];
                        resources[i + 1] = temp;
                        sth = true;
                    }
                }
            }
        }
        // Six rows are available, so if all seven types are non-zero the smallest is left out.
        for (int i = 0; i < 6; i++)
        {
            if (i < resources.Count)
            {
                data.rolledUpPassangerTypes[i].gameObject.SetActive(true);
                data.rolledUpPassangerTypes[i].color = resources[i].color;
                data.rolledUpPassangerTexts[i].text = resources[i].value + "";
                // In colour-blind terrain modes the row sprite is also swapped by type index for a
                // patterned one.
                if (terrainColorisator.useGreenTerrain >= 2)
                {
                    // use Material colors:
                    data.rolledUpPassangerTypes[i].sprite = colorBlindPass[resources[i].index];
                }
            }
            else
                data.rolledUpPassangerTypes[i].gameObject.SetActive(false);
        }

        // update slider:
        float percentage = data.lastPassangersDisplayed / data.cityData.passangersapacity;
        // The percentage label is truncated by the int cast, e.g. 0.876 shows "87%".
        data.sliderText.text = (int)(100f * percentage) + "%";
        data.slider.value = percentage;
        // Over capacity the label turns red; it goes back to black only when below 1, so exactly 1
        // keeps the current colour.
        if (percentage > 1f)
        {
            if (!data.redLine)
            {
                data.redLine = true;
                data.sliderText.color = Color.red;
            }
        }
        else if (data.redLine && percentage < 1f)
        {
            // redLine records the colour already applied, so the text colour is set only on a
            // change.
            data.redLine = false;
            data.sliderText.color = Color.black;
        }
    }
}
