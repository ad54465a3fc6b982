using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

//can be used to set any gui content in game.
public class GUIScript : MonoBehaviour {

    public static GUIScript instance;

    public Text cities, rails,countDown;
    public int railsMoved = 0;

    public int differencial;
    public int myRails = -1;
    public Text Speed;
    public TrainScript train;
    public bool started = false;

    public RectTransform StationSymbol;
    public Vector3 nextStationPosition;
    public Camera cam;
    public Texture text;
    public Text EndScore;

    public float canvasSize = 400;
    private float halfSymbolHeight;

    // Use this for initialization
    void Start ()
    {
        instance = this;
        // This scales the symbol's canvas height to screen pixels. For a 100-unit symbol on a
        // 600-pixel screen, 100 * 600 / 1200 gives 50.
        halfSymbolHeight = (StationSymbol.rect.height) * ((float)Screen.height / 1200);
        //1200 is the height of the canvas. If the height of canvas is changed, this factor should be updated here as well
        Vector2 nextPosition = cam.WorldToScreenPoint(nextStationPosition);
        nextPosition.x = Mathf.Clamp(nextPosition.x, 0, Screen.width);
        StationSymbol.position = new Vector3(nextPosition.x, StationSymbol.position.y, 0);
	}
	
    //Important when adding a station the amount of rails recieved is the amount of rails it costs +2,
    //so the true ammount is the amount of rails the player recives or spendes when buying a station +2
    public void addRail()
    {
        this.myRails++;
        UpdateStats();
    }

    public void addStation()
    {
        // This adds 3, while addRail adds 1.
        myRails += 3;
        UpdateStats();
    }

    public void UpdateStats()
    {
        // The result counts rails placed but not yet moved. Only railsMoved is shown on screen.
        differencial = myRails - railsMoved;
        rails.text = railsMoved.ToString();
        
    }

    void OnGUI(){

        //Show current train speed in top left corner (speed shown in Mph)
        //1.6 Mph = 1 unit/s  =>  in this case 10 Mph = 1 unit/s
        float currentSpeed = (started == true && train.crash == false ? (float)(train.trainSpeed * 10) : 0);
        // Below 100 the speed keeps one decimal, so 4.25 units/s shows as 42.5 Mph. From 100 up
        // the decimals are dropped.
        if (currentSpeed < 100)
        {
            Speed.text = System.Math.Round(currentSpeed, 1) + " Mph";
        }
        else
        {
            Speed.text = Mathf.Floor(currentSpeed) + " Mph";
        }
        
        Vector2 nextPosition = cam.WorldToScreenPoint(nextStationPosition);
        float pointOnCameraAxis = cam.transform.InverseTransformDirection(nextStationPosition - cam.transform.position).z;


        // Points behind the camera project mirrored, so the side test is reversed: a projection on
        // the left half sends the marker to the right edge. Depths between -1 and 1 change
        // nothing, which leaves the marker where it was.
        if (pointOnCameraAxis < -1)
        {
            if (nextPosition.x < Screen.width / 2)
            {
                nextPosition.x = Screen.width;
            }
            else
            {
                nextPosition.x = 0;
            }
            StationSymbol.position = new Vector3(nextPosition.x, StationSymbol.position.y, 0);
        }
        else if (pointOnCameraAxis > 1)
        {
            if (nextPosition.x > Screen.width)
            {
                nextPosition.x = Screen.width;
            }
            else
            {
                if(nextPosition.x < 0)
                {
                    nextPosition.x = 0;
                }
                else
                {
                    // GUI space has y running down from the top while screen points run up from
                    // the bottom. The bar fills the gap between the lower edge of the symbol and
                    // the station's projected height, and it is skipped when the station sits
                    // above the symbol.
                    float remainingBarHeight = (StationSymbol.position.y - nextPosition.y - halfSymbolHeight);
                    if (remainingBarHeight >= 0)
                    {
                        GUI.DrawTexture(new Rect(nextPosition.x - 2,
                                           Screen.height - StationSymbol.position.y + halfSymbolHeight,
                                           5, remainingBarHeight), text);
                    }
                    
                }
            }
            StationSymbol.position = new Vector3(nextPosition.x, StationSymbol.position.y, 0);
        }

    }

    /// <summary>
    /// After a 5 second wait this loads scene index 0, the first scene in the build settings.
    /// </summary>
    IEnumerator waitForEnd()
    {
        yield return new WaitForSeconds(5);
        SceneManager.LoadScene(0);
    }

}
