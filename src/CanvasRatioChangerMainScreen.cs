/*
 * Lays out the main menu for the current screen aspect ratio once, in Start. For ratios between
 * 2.3 and 2.45, or between 1.2 and 1.4, it copies position and scale from template transforms onto
 * the live menu panels. For ratios between 1.5 and 1.65 it swaps in another background sprite and
 * stretches the backgrounds vertically. The 2.3–2.45 branch also replaces the how-to-play images
 * and moves that screen's buttons. Other ratios keep the layout as built. Both template canvases
 * are then destroyed, so the templates can only be read during this Start.
 */
using UnityEngine;
using UnityEngine.UI;


public class CanvasRatioChangerMainScreen : MonoBehaviour
{
    public Transform can21, can4;

    public Transform headlineOrig;
    public Transform headline21;
    public Transform headline4;
   
    public Transform rightBlockOrig;
    public Transform rightBlock21;
    public Transform rightBlock4;

    public Transform SettingsheadlineOrig;
    public Transform Settingsheadline21;
    public Transform Settingsheadline4;

    public Transform SettingsrightBlockOrig;
    public Transform SettingsrightBlock21;
    public Transform SettingsrightBlock4;

    public Transform NGheadlineOrig;
    public Transform NGrightBlockOrig;

    public Transform CredheadlineOrig;
    public Transform CredrightBlockOrig;

    public Transform LGheadlineOrig;
    public Transform LGrightBlockOrig;

    public Transform buttonNextHTP;
    public Transform buttonprevHTP;
    public Transform buttonbackHTP;
    public Transform buttonNextHTP21;
    public Transform buttonprevHTP21;
    public Transform buttonbackHTP21;

	public Sprite [] htp21_9;

	public Menu menu;
    public RectTransform rct;

    public Image background;
    public Transform videoBackground;
    public Transform videoBackground2;

    public Sprite bcg21;
    public Sprite bcg25_16;

    /// <summary>
    /// Used as the Y scale of rct and of the background in the 2.3–2.45 branch. scaleRatio25 plays
    /// the same role in the 1.5–1.65 branch.
    /// </summary>
    public const float scaleRatio21 = 0.761625100f;
    public const float scaleRatio25 = 1.14f;
    
    
    private void Start()
    {
        // The float cast keeps the division from truncating. For example, 2560x1080 gives about
        // 2.37 and takes the first branch, 1024x768 gives 1.33 and takes the second, and 1920x1080
        // gives 1.78 and matches no branch.
        float ratio =  Screen.width/(float) Screen.height;
        print(ratio);
        if (ratio > 2.3f && ratio < 2.45f)
        {

			// Position is copied in world space, while localScale is copied as a local value.
			rightBlockOrig.position = rightBlock21.position;
            rightBlockOrig.localScale = rightBlock21.localScale;
            
            SettingsrightBlockOrig.position = SettingsrightBlock21.position;
            SettingsrightBlockOrig.localScale = SettingsrightBlock21.localScale;
            
            // The new-game, credits and LG panels have no templates of their own, so they reuse
            // the settings template.
            NGrightBlockOrig.position = SettingsrightBlock21.position;
            NGrightBlockOrig.localScale = SettingsrightBlock21.localScale;

            CredrightBlockOrig.position = SettingsrightBlock21.position;
            CredrightBlockOrig.localScale = SettingsrightBlock21.localScale;

            LGrightBlockOrig.position = SettingsrightBlock21.position;
            LGrightBlockOrig.localScale = SettingsrightBlock21.localScale;


            // The first image is assigned at once so the screen already showing matches the new
            // set. htp21_9 needs at least one element.
            menu.HtPScrs  = htp21_9;
			menu.HowToPlayScreens.sprite = menu.HtPScrs [0];


			rct.localScale = new Vector3(1, scaleRatio21,1);
            background.sprite = bcg21;
            background.transform.localScale =
                new Vector3(1, scaleRatio21,1);

            buttonbackHTP.position = buttonbackHTP21.position;
            buttonbackHTP.localScale = buttonbackHTP21.localScale;

            buttonprevHTP.position = buttonprevHTP21.position;
            buttonprevHTP.localScale = buttonprevHTP21.localScale;

            buttonNextHTP.position = buttonNextHTP21.position;
            buttonNextHTP.localScale = buttonNextHTP21.localScale;

        }
        else if (ratio > 1.2f && ratio < 1.4f)
        {
            rightBlockOrig.position = rightBlock4.position;
            rightBlockOrig.localScale = rightBlock4.localScale;
            
            
            SettingsrightBlockOrig.position = SettingsrightBlock4.position;
            SettingsrightBlockOrig.localScale = SettingsrightBlock4.localScale;
            
            NGrightBlockOrig.position = SettingsrightBlock4.position;
            NGrightBlockOrig.localScale = SettingsrightBlock4.localScale;

            CredrightBlockOrig.position = SettingsrightBlock4.position;
            CredrightBlockOrig.localScale = SettingsrightBlock4.localScale;

            LGrightBlockOrig.position = SettingsrightBlock4.position;
            LGrightBlockOrig.localScale = SettingsrightBlock4.localScale;
        }
        else if (ratio > 1.5f && ratio < 1.65f)
        {
            background.sprite = bcg25_16;
            background.transform.localScale =
                new Vector3(1, scaleRatio25, 1);
            videoBackground.localScale = new Vector3(1, scaleRatio25, 1);
            videoBackground2.localScale = new Vector3(1, scaleRatio25, 1);
        }

        // This runs on every path, including when no branch matched.
        Destroy(can21.gameObject);
        Destroy(can4.gameObject);
    }
}
