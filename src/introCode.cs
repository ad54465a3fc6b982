using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Main holder for starting screen
/// </summary>
public class introCode : MonoBehaviour
{

    /// <summary>
    /// Screen on which video will be played
    /// </summary>
    public RawImage sourceImage;

    /// <summary>
    /// Video player
    /// </summary>
    public UnityEngine.Video.VideoPlayer player;

    /// <summary>
    /// Main background object
    /// </summary>
    public GameObject background;

    /// <summary>
    /// Placeholder for all objects that will fill up the background
    /// </summary>
    public GameObject objects;

    /// <summary>
    /// Main screen audio that will start playing immediatly after this
    /// </summary>
    public AudioSource mainScreenAudio;

    /// <summary>
    /// Will be true if you already watched the clip - then won't show it again if you come to the menu
    /// 
    /// Will persist through scenes
    /// </summary>
    public static bool played = false;

    /// <summary>
    /// Time until end of clip
    /// </summary>
    float stopTime;

    /// <summary>
    /// When the intro has already played this session, show the menu at once: hide the background
    /// and this object and start the menu audio.
    /// </summary>
    private void Awake()
    {
        if (played)
        {
            background.SetActive(false);
            this.gameObject.SetActive(false);
            mainScreenAudio.enabled = true;
            return;
        }

        // The player draws into this texture and the RawImage shows it, so both must get the same
        // one.
        RenderTexture text = new RenderTexture(1920, 1080, 0);
        sourceImage.texture = text;
        player.targetTexture = text;

        // Update ends the intro once Time.time passes this, even if no key is pressed.
        stopTime = Time.time + 66;

        // Set at the start rather than at the end, so a skipped intro still counts; it is static,
        // so it resets only when the game restarts.
        played = true;
    }

    private void Update()
    {
        if (Input.anyKeyDown || Time.time > stopTime)
        {
            background.SetActive(false);
            this.gameObject.SetActive(false);
            mainScreenAudio.enabled = true;
        }
    }
}
