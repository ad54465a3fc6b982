/*
 * Stores itself in the static instance on Start and then calls loadData, which has an empty body.
 */
using UnityEngine;
using UnityEngine.UI;

public class SteamSupport : MonoBehaviour
{
    public static SteamSupport instance;
    public Text AchievementName;
    public Text AchievementDescription;
    public Image[] achievementsIcons;
    public Image displayAchievemntIcon;

    void Start() {
        instance = this;
        loadData();
    }
    void loadData()
    {
        
    }
}
