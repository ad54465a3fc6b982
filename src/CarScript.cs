/*
 * Places a vehicle along predefined CurveManager curves. Each move method turns the current
 * evaluationTime into a position offset from startPosition and a rotation, and the curve is picked
 * by the rotation field. None of these methods advances evaluationTime. They only read it.
 * CalcCollisions queries the vehicleNavigation grid every few calls to fill triggeringBuses and
 * trainCollisions. CrashIt stops the car and spawns one explosion. searchNextWayOutTheBridge sets
 * startPosition, animType and sometimes rotation and evaluationTime for the road after a bridge
 * ramp.
 */
using System.Collections.Generic;
using UnityEngine;

public class CarScript : MonoBehaviour
{
    public wayType animType;

    public const float maxSpeed = 0.250f;
    public const float safeSpeed = 0.175f;
    
    public const float instaStopDistance = -0.15f;

    public static CarScript triggerCar;

    public const float acceleration = 0.04f;
    public const float breakingSpeed = 0.2f;
    public float evaluationTime;
    public float speed;

    public float typeMultiplier;
    public RoadScript onThisRoad;
    public RoadScript NextRoad;
    public int rotation;

    public const float smallRadius = 0.125f;
    public const float bigRadius = 0.175f;
    /// <summary>
    /// Equals twice bigRadius, 0.175 * 2.
    /// </summary>
    public const float bigRadiusX2 = 0.35f;
    
    public Vector3 startPosition;

    public bool crashed;
    public GameObject expl;

    /// <summary>
    /// CalcCollisions replaces this with the grid cell's own list object, so the empty list is only
    /// seen before the first refresh.
    /// </summary>
    public List<CarScript> triggeringBuses = new List<CarScript>();
	
	public bool trainCollisions;
	public bool hasBigCollider;
	public vehicleNavigation.cell currentCell;
	public const int UpdateEveryXframe = 3;
	/// <summary>
	/// Countdown for CalcCollisions. A value of 0 or less triggers a grid query on the next call.
	/// </summary>
	private int nextUpdate = 0;

	public int currentCellPosX;
	public int currentCellPosZ;
	
	public static bool givesOrder;

	private static Vector3 cachedVec;
	
	/// <summary>
	/// At Time.timeScale 1, a refresh sets the counter to 3, the next three calls count it to 0,
	/// and the fourth call refreshes, so the grid is queried every 4 calls. At timeScale 2 the
	/// counter goes 3, 1, -1, so the query happens every 3 calls. Because of the int cast, a
	/// timeScale below 1 (such as 0.5) subtracts 0 and the grid is never queried again.
	/// </summary>
	public void CalcCollisions()
	{
		if (nextUpdate <= 0)
		{
			
			// The previous result is passed back into getCells along with the position and
			// collider size.
			cell = vehicleNavigation.getCells(transform.position, hasBigCollider, cell);
			nextUpdate = UpdateEveryXframe;
			// Removes this car so it is not listed among its own neighbours. triggeringBuses then
			// refers to that same list.
			cell.cars.Remove(this);

			triggeringBuses = cell.cars;
			trainCollisions = cell.hasTrain;

			vehicleNavigation.setCells(transform.position, ref currentCellPosX, ref currentCellPosZ, this);

		}
		else
		{
			nextUpdate -= (int) Time.timeScale;
		}
	}

	/// <summary>
	/// Last grid query result, kept between calls for reuse by getCells.
	/// </summary>
	vehicleNavigation.outputCell cell;
	/// <summary>
	/// Manhattan distance on the XZ plane to the builder. For example, dx 5 and dz 2.5 sum to 7.5,
	/// which is under 8, so it returns true.
	/// </summary>
	public bool getDistanceCheck()
	{
        
		return (Mathf.Abs(transform.position.x - MyMovementTycoon.builderInstance.transform.position.x) +
		        Mathf.Abs(transform.position.z - MyMovementTycoon.builderInstance.transform.position.z)) < 8;
	}

	private static float distChck;
	
	/// <summary>
	/// The null check on expl means repeated calls spawn at most one explosion, with a random yaw.
	/// </summary>
	public virtual void CrashIt()
    {
        crashed = true;
        speed = 0;
        if (expl == null)
        {
            expl = MonoBehaviour.Instantiate(GameManager.instance.ExplosionCars, transform.position,
                Quaternion.Euler(0, Random.Range(0, 360), 0));
        }
    }

    public void moveStraight()
    {
        // The car moves along its negative forward axis, and the distance from startPosition
        // equals evaluationTime in world units.
        transform.position = startPosition - transform.forward * evaluationTime;
    }

    /// <summary>
    /// Each case adds the curve offset to startPosition and sets the yaw the curve reports. A
    /// rotation other than 0, 90, 180 or 270 leaves the transform unchanged. moveLeft and moveRight
    /// follow the same pattern.
    /// </summary>
    public void moveBack()
    {
        float angle = 0;
        switch (rotation)
        {
            case 0:
                transform.position = startPosition +
                                     CurveManager.instance.turnBack0.getPointInterpolated(evaluationTime, out angle);
                transform.eulerAngles = new Vector3(0, angle, 0);
                break;

            case 90:
                transform.position = startPosition +
                                     CurveManager.instance.turnBack90.getPointInterpolated(evaluationTime, out angle);
                transform.eulerAngles = new Vector3(0, angle, 0);
                break;

            case 180:
                transform.position = startPosition +
                                     CurveManager.instance.turnBack180.getPointInterpolated(evaluationTime, out angle);
                transform.eulerAngles = new Vector3(0, angle, 0);
                break;

            case 270:
                transform.position = startPosition +
                                     CurveManager.instance.turnBack270.getPointInterpolated(evaluationTime, out angle);
                transform.eulerAngles = new Vector3(0, angle, 0);
                break;
        }
    }

    public void moveLeft()
    {
        float angle = 0;
        switch (rotation)
        {
            case 0:
                transform.position = startPosition +
                                     CurveManager.instance.silnice_CurveLeft.getPointInterpolated(evaluationTime,
                                         out angle);
                transform.eulerAngles = new Vector3(0, angle, 0);
                break;

            case 90:
                transform.position = startPosition +
                                     CurveManager.instance.silnice_CurveLeft90.getPointInterpolated(evaluationTime,
                                         out angle);
                transform.eulerAngles = new Vector3(0, angle, 0);
                break;

            case 180:
                transform.position = startPosition +
                                     CurveManager.instance.silnice_CurveLeft180.getPointInterpolated(evaluationTime,
                                         out angle);
                transform.eulerAngles = new Vector3(0, angle, 0);
                break;

            case 270:
                transform.position = startPosition +
                                     CurveManager.instance.silnice_CurveLeft270.getPointInterpolated(evaluationTime,
                                         out angle);
                transform.eulerAngles = new Vector3(0, angle, 0);
                break;
        }
    }

    public void moveRight()
    {
        float angle = 0;
        switch (rotation)
        {
            case 0:
                transform.position = startPosition +
                                     CurveManager.instance.silnice_CurveRight.getPointInterpolated(evaluationTime,
                                         out angle);
                transform.eulerAngles = new Vector3(0, angle, 0);
                break;

            case 90:
                transform.position = startPosition +
                                     CurveManager.instance.silnice_CurveRight90.getPointInterpolated(evaluationTime,
                                         out angle);
                transform.eulerAngles = new Vector3(0, angle, 0);
                break;

            case 180:
                transform.position = startPosition +
                                     CurveManager.instance.silnice_CurveRight180.getPointInterpolated(evaluationTime,
                                         out angle);
                transform.eulerAngles = new Vector3(0, angle, 0);

                break;

            case 270:
                transform.position = startPosition +
                                     CurveManager.instance.silnice_CurveRight270.getPointInterpolated(evaluationTime,
                                         out angle);
                transform.eulerAngles = new Vector3(0, angle, 0);
                break;
        }
    }

    public void moveRampUp()
    {
        float angle = 0;
		// The curve's z becomes the height with its sign flipped. The horizontal offset is then
		// rebuilt from the road-to-OtherPoint direction, clamped per axis to [-1, 1], times (1 -
		// curve x). The z line must run first, because it still reads the original curve x before
		// the next line overwrites it.
		cachedVec = CurveManager.instance.BridgeRampRoadUp.getPointInterpolated(evaluationTime, out angle);
		cachedVec.y = -cachedVec.z;
		cachedVec.z = Mathf.Clamp(onThisRoad.OtherPoint.position.z - onThisRoad.transform.position.z, -1f, 1f) * (1-cachedVec.x);
		cachedVec.x = Mathf.Clamp(onThisRoad.OtherPoint.position.x - onThisRoad.transform.position.x, -1f, 1f) * (1-cachedVec.x);
		transform.position = startPosition + cachedVec;
        
		// Pitch comes from the curve angle, and yaw is the integer rotation.
		cachedVec.x = -(90+angle);
		cachedVec.z = 0;
		cachedVec.y = rotation;
		transform.eulerAngles = cachedVec;
    }

    public void moveRampDownStraight()
    {
        float angle = 0;
        // Samples the same up-ramp curve backwards, at 1 - evaluationTime, and uses a pitch of the
        // opposite sign.
        cachedVec = CurveManager.instance.BridgeRampRoadUp.getPointInterpolated(1 - evaluationTime, out angle);
        cachedVec.y = -cachedVec.z;
		cachedVec.z = Mathf.Clamp(onThisRoad.OtherPoint.position.z - onThisRoad.transform.position.z, -1f, 1f) * (1-cachedVec.x);
		cachedVec.x = Mathf.Clamp(onThisRoad.OtherPoint.position.x - onThisRoad.transform.position.x, -1f, 1f) * (1-cachedVec.x);
		transform.position = startPosition + cachedVec;
        cachedVec.x = (90+angle);
		cachedVec.z = 0;
		cachedVec.y = rotation;
		transform.eulerAngles = cachedVec;
    }

    public void afterRampStraight()
    {
        // Distance covered is evaluationTime times 0.2733334. For example, an evaluationTime of 1
        // moves 0.2733334 units back along forward.
        transform.position = startPosition - transform.forward * (evaluationTime * 0.2733334f);
    }

    public enum wayType
    {
        straight,
        right,
        left,
        Station_fromLeft_1,
        Station_fromLeft_2,
        Station_fromLeft_3,
        Station_fromRight_1,
        Station_fromRight_2,
        Station_fromRight_3,
        outOfStationLeftLeft,
        outOfStationLeftRight,
        outOfStationLeftStraight,
        outOfStationRight,

        Station_fromLeft,
        Station_fromRight,
        Station_toLeft,
        Station_toRight,
        turnBack,
        bridgeRampUp,
        bridgeRampDown,
        bridgeRampDownLeft,
        bridgeRampDownRight,
        bridgeRampDownStraight
    }

    /// <summary>
    /// Chooses the animation by which neighbouring road NextRoad is. If it matches none of the
    /// three, nothing changes.
    /// </summary>
    public void searchNextWayOutTheBridge()
    {
        if (NextRoad == onThisRoad.roadA3)
        {
            // Starts 0.033 units along the negative right axis of animPointA. evaluationTime and
            // rotation are left as they were.
            startPosition = onThisRoad.animPointA.position - transform.right * 0.033f;
            animType = wayType.bridgeRampDownStraight;
        }
        else if (NextRoad == onThisRoad.roadA1)
        {
            startPosition = onThisRoad.testB1.position;
            animType = wayType.right;
            // Rounding removes float noise, so a yaw such as 89.9999 becomes 90 and matches a case
            // in moveRight.
            rotation = Mathf.RoundToInt(onThisRoad.transform.eulerAngles.y) % 360;
            // Starts the turn curve partway through instead of at 0.
            evaluationTime = 0.733333f; //right
        }
        else if (NextRoad == onThisRoad.roadA2)
        {
            startPosition = onThisRoad.testB1.position;
            evaluationTime = 0.733333f; //left
            animType = wayType.left;
            rotation = Mathf.RoundToInt(onThisRoad.transform.eulerAngles.y) % 360;
        }
    }

}
