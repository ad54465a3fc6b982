/*
 * Loads the text for the chosen language into the attached TextHolder, fills an empty city list
 * and its shortcuts from GameManager, then saves the holder back.
 */
using UnityEngine;
using UnityEngine.UI;

public class Translations : MonoBehaviour
{
    public TextHolder.Language language;

    public void Call()
    {
        TextHolder holder = gameObject.GetComponent<TextHolder>();
        holder.LoadIt(language);
        if (holder.allCities.Length == 0)
        {
            GameManager gm = FindObjectOfType<GameManager>();

            holder.allCities = gm.names.ToArray();
            holder.allCitiesShortcut = gm.shortcuts.ToArray();
        }
        holder.SaveIt(language);
    }  
}
