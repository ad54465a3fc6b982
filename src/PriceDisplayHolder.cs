/*
 * Data-only component holding a price label and background, colours for affordable versus
 * unaffordable prices, and the last shown price state.
 */
using UnityEngine;
using UnityEngine.UI;

public class PriceDisplayHolder : MonoBehaviour
{
    public Text text;
    public Image backGround;
    public Color enoughMoneyT;
    public Color notEnoughT;
    public Color enoughMoneyB;
    public Color notEnoughB;

    //saves
    public bool activated;
    public Vector3 lastCalculatedPos;
    public bool visible;
    public int lastPrice;
    public int lastMoney;
    public bool hasenoughMoney;
}
