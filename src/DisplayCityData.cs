/*
 * Holds the UI references and display state for one city's info panel, fed from cityData. Its only
 * logic, textSync, copies tooltip strings from TextHolder.instance into the panel's tooltip
 * components, so it must run after TextHolder.instance exists.
 */
using UnityEngine;
using UnityEngine.UI;

public class DisplayCityData : MonoBehaviour {

    public CityScript cityData;
    public Image colorableImage;

    public Image colorableImageDown;

    public GameObject rollup;

    public Image[] rolledUpPassangerTypes;

    public Text[] rolledUpPassangerTexts;

    public bool visible = true;

    public bool showDetails;

    public Text nameText;
    public Text populationText;
    public Text passangersText;
    public Text resourcesText;
    public Image passangersImage;

    public Color cityColor;
    public Image productionIcon;

    public Image consumption;

    public int lastShownPop = -1;
    public int lastPassangersDisplayed = -1;
    public int lastResourcesDisplayed = -1;

    public int inLayer;

    public Button showMore;

    /// <summary>
    /// Every entry of passengersDetails gets the same text, and both station-fullness tooltips
    /// share one string.
    /// </summary>
    public void textSync() {
        population.showText = TextHolder.instance.cityPopulation;
        passengers.showText = TextHolder.instance.totalPassangers;
        resources.showText = TextHolder.instance.AmountofResources;
        showHideDetails.showText = TextHolder.instance.showHideDetails;
        for(int i = 0; i < passengersDetails.Length; i++) {
            passengersDetails[i].showText = TextHolder.instance.passengersToBeTransported;
        }
        howMuchStationsAreFull.showText = TextHolder.instance.howMuchStationsAreFull;
        howMuchStationsAreFull2.showText = TextHolder.instance.howMuchStationsAreFull;
    }

    private Transform rootTransform;

    public Image singlePixel;

    public Slider slider;

    public Text sliderText;

    public bool redLine;

    /// <summary>
    /// Tooltip targets written by textSync; each must be assigned, or textSync fails on a null
    /// reference.
    /// </summary>
    public toolTipScript population;
    public toolTipScript passengers;
    public toolTipScript resources;
    public toolTipScript showHideDetails;
    public toolTipScript[] passengersDetails;
    public toolTipScript howMuchStationsAreFull;
    public toolTipScript howMuchStationsAreFull2;
}
