/*
 * Flies one airship back and forth between its home dock and a target dock, and settles the fares,
 * passengers and cargo at each end. FixedUpdate moves the ship each physics tick by writing
 * transform.position. flightStage picks climb, cruise or descent, while stageReached tracks the
 * approach: asking for landing permission, closing in, then final docking. On touchdown, onLanded
 * pays out, hands over passengers and goods, applies any pending retarget and reverses direction.
 * rollOffWithDelay then calls TakeOffFirst and prepareToFlight to load the next leg. Hover and
 * click events drive the shared airship panel in GUI_Tycoon, and state is shared with GameManager,
 * DataStorage and the dock cities.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class airship : MonoBehaviour
{
    /// <summary>
    /// Shown only while fastProppelersActive is set; FixedUpdate toggles them around rotorsSpeed
    /// 0.8, and Start and deactivateFromLoad hide them.
    /// </summary>
    public Rotor[] speedRotor;
    /// <summary>
    /// Each one receives rotorsSpeed as its speedUpMultiplier. They are hidden once rotorsSpeed
    /// passes 1 and shown again on landing.
    /// </summary>
    public RotorControllable[] slowRotor;
    private void OnMouseEnter()
    {
        GUI_Tycoon.instance.activateAirshipCanvas(this);
    }
    private void OnMouseExit()
    {
        // Leaving the ship closes the panel only if a click has not pinned it (hardActive). The
        // tooltip is hidden either way.
        if (!GUI_Tycoon.instance.airshipC.hardActive)
        {
            GUI_Tycoon.instance.airshipC.deactivate();
        }
        GUI_Tycoon.instance.tooltipGO.SetActive(false);
    }
    private void OnMouseOver()
    {
        // A left click while hovering pins the panel that OnMouseEnter opened, so that OnMouseExit
        // leaves it open.
        if (Input.GetMouseButtonDown(0) && GUI_Tycoon.instance.airshipC.activated)
        {
            GUI_Tycoon.instance.airshipC.hardActive = true;
        }
    }

    /// <summary>
    /// Upper bound for direct plus indirect passengers loaded in prepareToFlight and
    /// fillPassengers2ndLevelIndirect.
    /// </summary>
    public const int passangerCapacity = 128;
    /// <summary>
    /// The two cargo slots each hold a single resource type, and empty marks a slot as free. Both
    /// slots share goodsCapacity.
    /// </summary>
    public GameManager.Resource resourcePrimary = GameManager.Resource.empty;
    public GameManager.Resource resourceSecondary = GameManager.Resource.empty;
    /// <summary>
    /// Shared by both slots: free space is 7 minus primaryResAmount minus secondaryResAmount.
    /// </summary>
    public const int goodsCapacity = 7;
    public int primaryResAmount;
    public int secondaryResAmount;

    /// <summary>
    /// Deadline after which the final stage lands regardless of remaining distance or rudder state.
    /// It is armed 60 seconds ahead on entering stage 2 or by setTime.
    /// </summary>
    private float LandOverrrideTime;
    public void checkPosition()
    {
        // If any coordinate is beyond 1000 in magnitude, the ship is placed 5 units above a dock.
        // It goes to the target dock when targetIsHome is set and a target exists, and to the home
        // dock otherwise.
        if (Mathf.Abs(transform.position.x) > 1000 || Mathf.Abs(transform.position.y) > 1000 || Mathf.Abs(transform.position.z) > 1000)
        {
            transform.position = (targetIsHome && targetAirport) ? targetAirport.transform.position + Vector3.up * 5 : homeAirport.transform.position+Vector3.up*5;
        }
    }

    public void onLanded()
    {
        // Fare is Distance, which is already scaled by priceMultiplier, times passengers,
        // truncated to int. Example: docks 400 units apart give Distance 10, so 128 passengers
        // earn 1280.
        int profit= (int)(Distance* passangersOnBoard);
        GUI_Tycoon.instance.earnMoney(profit);
        // TimeOnTheRoute holds the departure time set in prepareToFlight. Its initial -1 skips
        // recording a route duration.
        if (TimeOnTheRoute > 0)
        {
            lastRouteTime = Time.time - TimeOnTheRoute;
        }
        DataStorage.instance.addPayment(DataStorage.kindOfPayment.fare, profit,  DataStorage.kindOfSource.plane, passangersOnBoard);
        // Arriving home credits the home city; otherwise the target city gets the rating,
        // passengers and cargo.
        if (targetIsHome)
        {
            homeAirport.city.addRating(profit);
            // Each non-empty bucket i is added to the city's total, its matching bucket and its
            // sorting counter, then zeroed so it cannot be handed over again on a later landing.
            if (hasIndirectPassangers)
            {
                //add pass in array in city and presort cache
                for (int i = 0; i < passangersSorted.Length; i++)
                {
                    if (passangersSorted[i] > 0)
                    {
                        int passInSort = passangersSorted[i];
                        homeAirport.city.passangers += passInSort;
                        homeAirport.city.passangersSorted[i] += passInSort;
                        homeAirport.city.nextPassangerSorting += passInSort ;
                        passangersSorted[i] = 0;
                    }
                }
                hasIndirectPassangers = false;
            }
            // At home, cargo is unloaded only if the city has a warehouse; the target branch below
            // delivers without this check.
            if (homeAirport.city.cityWareHouse != null)
            {
                if (resourcePrimary != GameManager.Resource.empty)
                {
                    // DeliverResources returns how much the city accepted, and the rest stays
                    // aboard. Example: 7 aboard and 4 accepted leaves 3, and the slot keeps its
                    // type until it reaches 0.
                    int hascargoD = homeAirport.city.DeliverResources(primaryResAmount, resourcePrimary);
                    primaryResAmount -= hascargoD;
                    DataStorage.instance.addResources(hascargoD);
                    if (primaryResAmount == 0)
                    {
                        resourcePrimary = GameManager.Resource.empty;
                    }
                }
                if (resourceSecondary != GameManager.Resource.empty)
                {
                    int hascargoD = homeAirport.city.DeliverResources(secondaryResAmount, resourceSecondary);
                    secondaryResAmount -= hascargoD;
                    DataStorage.instance.addResources(hascargoD);

                    if (secondaryResAmount == 0)
                    {
                        resourceSecondary = GameManager.Resource.empty;
                    }
                }
            }
        }
        else
        {
            targetAirport.city.addRating(profit);
            if (hasIndirectPassangers)
            {
                //add pass in array in city and presort cache
                for (int i = 0; i < passangersSorted.Length; i++)
                {
                    if (passangersSorted[i] > 0)
                    {
                        int passInSort = passangersSorted[i];
                        targetAirport.city.passangers += passInSort;
                        targetAirport.city.passangersSorted[i] += passInSort;
                        targetAirport.city.nextPassangerSorting += passInSort;
                        passangersSorted[i] = 0;
                    }
                }
                hasIndirectPassangers = false;
            }
            if (resourcePrimary != GameManager.Resource.empty)
            {
                int hascargoD = targetAirport.city.DeliverResources(primaryResAmount, resourcePrimary);
                primaryResAmount -= hascargoD;
                DataStorage.instance.addResources(hascargoD);
                if (primaryResAmount == 0)
                {
                    resourcePrimary = GameManager.Resource.empty;
                }
            }
            if (resourceSecondary != GameManager.Resource.empty)
            {
                int hascargoD = targetAirport.city.DeliverResources(secondaryResAmount, resourceSecondary);
                secondaryResAmount -= hascargoD;
                DataStorage.instance.addResources(hascargoD);
                if (secondaryResAmount == 0)
                {
                    resourceSecondary = GameManager.Resource.empty;
                }
            }

        }

        // Counts delivered passengers toward revealing the next city. The threshold is taken at
        // numberOfrevealedCities - 2, so that count must be at least 2. Passing it reveals a city
        // and resets the counter.
        GameManager.instance.transportedPassangers += passangersOnBoard;
        GameManager.instance.checkPassengers();
        if (GameManager.instance.transportedPassangersToReveal[GameManager.instance.numberOfrevealedCities - 2] < GameManager.instance.transportedPassangers)
        {
            GameManager.instance.revealCity();
            GameManager.instance.transportedPassangers = 0;
        }
        // Cleared only after the fare, rating and reveal counter have all used it.
        passangersOnBoard = 0;
        // A pending retarget takes effect only on landing at the home dock. Distance is then
        // recomputed for the new pair of docks, and the next leg flies out to the new target.
        if (newTarget != null && targetIsHome)
        {
            targetAirport = newTarget;
            newTarget = null;
            targetIsHome = false;
            Distance = Vector3.Distance(targetAirport.transform.position, homeAirport.transform.position) * priceMultiplier;
            print(Vector3.Distance(targetAirport.transform.position, homeAirport.transform.position)+"  "+ targetAirport.name+"  "+ homeAirport.name);
        }
        else
        {
            targetIsHome = !targetIsHome;
        }
        // Each landing charges flightCost and logs it as a run payment; prepareToFlight charges
        // again on departure.
        GUI_Tycoon.instance.pay(flightCost);
        DataStorage.instance.addPayment(DataStorage.kindOfPayment.run, flightCost,DataStorage.kindOfSource.plane, 0);
        // FixedUpdate does no movement until this time, which gives a 10-second stand at the dock.
        patkTimeLeft = timeToLoad + Time.time;
        for (int i = 0; i < slowRotor.Length; i++)
        {
            slowRotor[i].gameObject.SetActive(true);
        }
        slowProppelersActive = true;
        if (GUI_Tycoon.instance.airshipC.activated && GUI_Tycoon.instance.airshipC.activePlane == this)
        {
            GUI_Tycoon.instance.airshipC.updatePassangerDetails();
        }
    }

    /// <summary>
    /// Arms the same 60-second landing override that stage 1 sets when entering the final approach.
    /// </summary>
    public void setTime()
    {
        LandOverrrideTime = Time.time + 60;
    }


    /// <summary>
    /// Forward speed in units per second. It ramps up by acceleration per second to cruiseSpeed
    /// while accelerate is set, and the approach stages lower it.
    /// </summary>
    public float currentSpeed;
    /// <summary>
    /// Set to currentSpeed / cruiseSpeedRottorSwitch and clamped at 1. At exactly 1, FixedUpdate
    /// skips the rotor switching until the final approach sets it to 0.9999.
    /// </summary>
    public float rotorsSpeed;
    public const float acceleration = 0.1f;
    public float patkTimeLeft;
    public const float timeToLoad = 10;
    /// <summary>
    /// Maintained by OnBecameVisible and OnBecameInvisible; rotor visuals are updated only while
    /// this is true.
    /// </summary>
    public bool visible;
    /// <summary>
    /// Used three ways: as the speed that maps to full rotor speed, as the remaining-approach
    /// fraction below which speed is capped, and as the rudder threshold that allows touchdown.
    /// </summary>
    public const float cruiseSpeedRottorSwitch= .25f;
    /// <summary>
    /// Stages 0 and 1 compare these with the squared horizontal distance, so 300 is about 17.3
    /// units and 14 about 3.7 units. navDistanceFinal is instead subtracted from the true distance
    /// in stage 2.
    /// </summary>
    public const float navDistance = 300;
    public const float navDistanceClose = 14;
    public const float navDistanceFinal = 2.35f;
    /// <summary>
    /// 0 is the far approach waiting for landing permission, 1 is closing in on the dock, and 2 is
    /// the final approach and touchdown.
    /// </summary>
    public int stageReached;
    /// <summary>
    /// Pivot position of the destination dock. rotateTowardsTarget turns toward it every tick.
    /// </summary>
    public Vector3 currentTarget;
    public float Distance;
    /// <summary>
    /// Remaining horizontal distance when stage 2 begins. distPrec / testedDistance then falls from
    /// 1 toward 0 during the final approach.
    /// </summary>
    public float testedDistance;
    /// <summary>
    /// Turn rate built up by rotateTowardsTarget, kept between 0.05 and 7 degrees per second.
    /// </summary>
    public float rudderShift;
    public const float rudderSwitchSpeed = 4.5f;
    public const float rudderSwitchPrecisionInDegrees = 4;
    public float distPrec;
    /// <summary>
    /// declination descends to targetLandHeight, stagnation holds cruise height, and rising climbs
    /// to targetCruiseHeight.
    /// </summary>
    public enum flightLevelEnum { declination, stagnation, rising };
    public flightLevelEnum flightStage = flightLevelEnum.rising;
    public float precalcSpeed;
    private void FixedUpdate()
    {
        // The detached follower copies the ship's pose every tick, even while no flight is
        // scheduled.
        follower.transform.position = transform.position;
        follower.transform.rotation = transform.rotation;
        if (!hasFlightShedule) return;
        if (Time.time > patkTimeLeft)
        {
            // Caps rigidbody drift at 0.3 linear and 0.4 angular, because the real motion comes
            // from writing transform.position below.
            if(rigid.velocity.sqrMagnitude > 0.3f * 0.3f)
            {
                rigid.velocity = rigid.velocity.normalized * 0.3f;
            }
            if (rigid.angularVelocity.sqrMagnitude > 0.4f * 0.4f)
            {
                rigid.angularVelocity = rigid.angularVelocity.normalized * 0.4f;
            }
            if (accelerate)
            {
                // With acceleration 0.1, going from 0 to cruiseSpeed 0.75 takes 7.5 seconds.
                currentSpeed += Time.fixedDeltaTime * acceleration;
                if (cruiseSpeed < currentSpeed)
                {
                    currentSpeed = cruiseSpeed;
                    accelerate = false;
                }
            }
            Vector3 movedPos = transform.position;
            switch (flightStage)
            {
                case flightLevelEnum.declination:
                    if (movedPos.y > targetLandHeight)
                    {
                        // Normalised height is (y - 1.875) / 4.85, folded above 0.525 to 1.05
                        // minus itself, so the sink rate peaks midway and tapers at both ends. At
                        // 6.75 it gives about 0.045, at 4.3 it gives 0.5, and at 1.9 about 0.005.
                        float modForHeight = ((movedPos.y - targetLandHeightSpec)) / (targetLandHeightDif);
                        if (modForHeight > 0.525f)
                        {
                            modForHeight = 1.05f - modForHeight;
                        }
                        if (stageReached == 2)
                        {
                            // The weight distPrec / testedDistance is 1 on entering stage 2, which
                            // favours flying along the nose. It falls to 0 at the dock, which
                            // favours sliding straight at the target. The forward term also fades
                            // once within 1 unit squared.
                            Vector2 target = new Vector2(currentTarget.x - movedPos.x, currentTarget.z - movedPos.z);
                            Vector2 dir = target.normalized;
                            movedPos += Vector3.Lerp(new Vector3(dir.x * currentSpeed, -modForHeight, dir.y * currentSpeed), (transform.forward * Mathf.Min(target.SqrMagnitude(),1) * currentSpeed - transform.up * modForHeight), Mathf.Min((distPrec) / testedDistance,1)) * Time.fixedDeltaTime;
                        }
                        else
                        {
                            movedPos += (-transform.up * modForHeight + transform.forward) * currentSpeed * Time.fixedDeltaTime;
                        }
                        // Keeps the descent from sinking below landing height within this tick.
                        if (movedPos.y< targetLandHeight)
                        {
                            movedPos = new Vector3(movedPos.x, targetLandHeight, movedPos.z);
                        }
                    }
                    else
                    {
                        // At landing height the same blend applies, but with no vertical
                        // component.
                        if (stageReached == 2)
                        {
                            Vector2 target = new Vector2(currentTarget.x - movedPos.x, currentTarget.z - movedPos.z);
                            Vector2 dir = target.normalized;
                            movedPos += Vector3.Lerp(new Vector3(dir.x, 0, dir.y), (transform.forward * Mathf.Min(target.SqrMagnitude(), 1)), Mathf.Min((distPrec) / testedDistance, 1)) * currentSpeed * Time.fixedDeltaTime;
                        }
                        else
                        {
                            movedPos += transform.forward * currentSpeed * Time.fixedDeltaTime;
                        }
                    }
                    break;
                case flightLevelEnum.rising:
                    // Climb share is (6.775 - y) / 4.85: about 1 just after lift-off, so mostly
                    // upward, shrinking toward 0 near cruise height as forward motion takes over.
                    float modY = ((targetCruiseHeightSpec - movedPos.y)) / (targetLandHeightDif);
                    movedPos += (transform.up * modY + transform.forward * (1 - modY)) * currentSpeed * Time.fixedDeltaTime;
                    // First departure only: once above 5 units, the ship releases the dock it
                    // left.
                    if (waitForLogout && movedPos.y > 5)
                    {
                        logoutPlanes();
                    }
                    // Snaps exactly to cruise height and switches to level flight.
                    if (movedPos.y > targetCruiseHeight)
                    {
                        flightStage = flightLevelEnum.stagnation;
                        movedPos = new Vector3(movedPos.x, targetCruiseHeight, movedPos.z);
                    }
                    break;
                case flightLevelEnum.stagnation:
                    movedPos += transform.forward * currentSpeed * Time.fixedDeltaTime;
                    break;
                default:
                    break;
            }
            switch (stageReached)
            {
                case 0:
                    // Squared horizontal distance to the dock pivot, checked against 300.
                    if ((Vector3.SqrMagnitude(new Vector2(transform.position.x - currentTarget.x, transform.position.z - currentTarget.z)) < navDistance))
                    {
                        // A target dock that has become null while the ship was outbound sends it
                        // back home.
                        if (!targetIsHome && (targetAirport == null))
                        {
                            currentTarget = homeAirport.pivotTr.position;
                            targetIsHome = true;

                        }
                        else
                        {
                            // getLandingPermission returns a parking line index, or a negative
                            // value to refuse. While refused, the ship slows toward waitSpeed and
                            // asks again every tick.
                            parkLine = targetIsHome ? homeAirport.getLandingPermission(this) : targetAirport.getLandingPermission(this);
                            if (parkLine >= 0)
                            {
                                stageReached = stageReached + 1;
                                flightStage = flightLevelEnum.declination;
                            }
                            else if (currentSpeed > waitSpeed)
                            {
                                currentSpeed = Mathf.Max(waitSpeed, currentSpeed - Time.fixedDeltaTime * acceleration);
                            }
                        }
                    }
                    break;
                case 1:
                    if (Vector2.SqrMagnitude(new Vector2(transform.position.x - currentTarget.x, transform.position.z - currentTarget.z)) < navDistanceClose)
                    {
                        if (!targetIsHome && (targetAirport == null))
                        {
                            currentTarget = homeAirport.pivotTr.position;
                            targetIsHome = true;
                            stageReached = 0;
                        }
                        else
                        {
                            stageReached = stageReached + 1;
                            // Starts distPrec equal to testedDistance, so the approach fraction
                            // begins at exactly 1.
                            testedDistance = Vector2.Distance(new Vector2(transform.position.x,transform.position.z),new Vector2(currentTarget.x,currentTarget.z)) - navDistanceFinal;
                            distPrec = testedDistance;
                            LandOverrrideTime = Time.time + 60;
                        }
                    }
                   
                    break;
                case 2:
                    // Recomputed every tick; it becomes negative once the ship is inside
                    // navDistanceFinal.
                    distPrec = Vector2.Distance(new Vector2(transform.position.x, transform.position.z), new Vector2(currentTarget.x, currentTarget.z)) - navDistanceFinal;
                    if (!targetIsHome && (targetAirport == null))
                    {
                        currentTarget = homeAirport.pivotTr.position;
                        targetIsHome = true;
                        stageReached = 0;
                        accelerate = true;
                        flightStage = flightLevelEnum.rising;
                    }
                    else
                    {
                        // Touchdown needs three things. First, closeness within 0.005 or an
                        // expired override. Second, rudderShift below 0.25 or an expired override.
                        // Third, height at or below landing height.
                        if (distPrec < 0.005f || Time.time > LandOverrrideTime)
                        {
                            if (currentSpeed != 0)
                            {
                                rigid.mass = 50f;
                            }
                            if (rudderShift < cruiseSpeedRottorSwitch || Time.time > LandOverrrideTime)
                            {
                                if (transform.position.y <= targetLandHeight)
                                {
                                    // Order matters: onLanded settles and flips the direction,
                                    // rollOffWithDelay schedules the next departure, and the stage
                                    // resets to rising for that climb.
                                    onLanded();
                                    rollOffWithDelay();
                                    flightStage = flightLevelEnum.rising;
                                }
                            }
                        }
                        else
                        {
                            // Mass grows linearly from 1 to 50 as the ship closes in. A fraction
                            // of 1 gives 1, 0.5 gives 25.5, and 0 gives 50.
                            precalcSpeed = ((distPrec) / testedDistance);
                            rigid.mass = 49f * (1 - precalcSpeed) + 1;
                            {
                                // Below 25% remaining, speed is capped at fraction times
                                // cruiseSpeed, with a floor of 0.05 only while the cap is higher.
                                // Example: 0.1 remaining caps speed at 0.075. Dropping rotorsSpeed
                                // just under 1 re-enables the rotor update.
                                if (precalcSpeed < cruiseSpeedRottorSwitch)
                                {
                                    currentSpeed = Mathf.Min(Mathf.Max(.05f, currentSpeed), (precalcSpeed) * cruiseSpeed);
                                    if (rotorsSpeed == 1)
                                    {
                                        rotorsSpeed = 0.9999f;
                                    }
                                }
                                else if (currentSpeed > cruiseSpeedRottorSwitch)
                                {
                                    currentSpeed -= (Time.fixedDeltaTime) * acceleration;
                                }
                            }
                        }
                    }
                    break;
                default:
                    break;
            }
            // Written once, after both the height stage and the approach stage have adjusted
            // movedPos.
            transform.position = movedPos;
            rotateTowardsTarget();
            if (visible)
            {
                if (rotorsSpeed < 1)
                {
                    // Example: currentSpeed 0.2 gives 0.8. Going above that shows the fast rotors,
                    // and dropping back hides them and plays the stop sound.
                    rotorsSpeed = currentSpeed / cruiseSpeedRottorSwitch;
                    if (rotorsSpeed > .8f)
                    {
                        if (!fastProppelersActive)
                        {
                            fastProppelersActive = true;
                            for (int i = 0; i < speedRotor.Length; i++)
                            {
                                speedRotor[i].gameObject.SetActive(true);
                            }
                        }
                    }
                    else
                    {
                        if (fastProppelersActive)
                        {
                            fastProppelersActive = false;
                            for (int i = 0; i < speedRotor.Length; i++)
                            {
                                speedRotor[i].gameObject.SetActive(false);
                            }
                            callStop();
                        }
                    }
                    for (int i = 0; i < slowRotor.Length; i++)
                    {
                        slowRotor[i].speedUpMultiplier = rotorsSpeed;
                    }
                    // Above 0.25 speed the value is clamped to 1 and the slow rotors are hidden.
                    // From then on this block is skipped until the value drops below 1.
                    if (rotorsSpeed > 1)
                    {
                        rotorsSpeed = 1;
                        for (int i = 0; i < slowRotor.Length; i++)
                        {
                            slowRotor[i].gameObject.SetActive(false);
                        }
                    }
                    else
                    {
                        for (int i = 0; i < slowRotor.Length; i++)
                        {
                            slowRotor[i].gameObject.SetActive(true);
                        }
                    }
                }
                rotateRotors();
            }
        }   
    }
    public void rollOffWithDelay()
    {
        StartCoroutine(rolloffWaiter());
    }

    /// <summary>
    /// Turns the ship's yaw gradually toward currentTarget and zeroes pitch and roll. LookAt gives
    /// the wanted yaw, both angles are mapped into -180..180, and the yaw then steps by at most
    /// rudderShift times the time step times a factor. The factor is 0.5, or currentSpeed capped at
    /// 0.5 while rising. The step never overshoots the wanted yaw.
    /// </summary>
    private void rotateTowardsTarget()
    {
        Vector3 oldEulers = transform.localEulerAngles;
        transform.LookAt(currentTarget);
        float newYEul = transform.localEulerAngles.y;
        if (newYEul > 180f)
        {
            newYEul -= 360;
        }
        if (oldEulers.y > 180)
        {
            oldEulers.y -= 360;
        }
        // Unwraps across the ±180 seam. Example: old 170 and new -170 differ by 340, so new
        // becomes 190 and the ship turns 20 degrees instead of 340.
        if ((Mathf.Abs(oldEulers.y - newYEul) > 180))
        {
            if (oldEulers.y > newYEul)
            {
                newYEul += 360;
            }
            else
            {
                oldEulers.y += 360;
            }
        }
        if (oldEulers.y > newYEul)
        {

            // More than 4 degrees off: the rudder builds up by 4.5 per second, up to 7. Inside 4
            // degrees it eases proportionally to the error, with a floor of 0.05.
            if (oldEulers.y > newYEul + rudderSwitchPrecisionInDegrees)
            {
                rudderShift = Mathf.Min(Time.fixedDeltaTime * rudderSwitchSpeed + rudderShift, 7);
            }
            else
            {
                float shiftHelper = Mathf.Min(rudderShift, (((oldEulers.y - newYEul) / rudderSwitchPrecisionInDegrees) * 7));
                rudderShift = Mathf.Max(shiftHelper, 0.05f);
            }
            float finalShift = Time.fixedDeltaTime * rudderShift;
            if (flightStage != flightLevelEnum.rising)
            {
                transform.localEulerAngles = new Vector3(0, Mathf.Max(newYEul, oldEulers.y -finalShift*0.5f), 0);
            }
            else
            {
                transform.localEulerAngles = new Vector3(0, Mathf.Max(newYEul, oldEulers.y-finalShift*Mathf.Min(currentSpeed,0.5f)), 0);
            }
        }
        else
        {
            if (oldEulers.y < newYEul - rudderSwitchPrecisionInDegrees)
            {
                rudderShift = Mathf.Min(Time.fixedDeltaTime * rudderSwitchSpeed + rudderShift, 7);
            }
            else
            {
                float shiftHelper = Mathf.Min(rudderShift, (((oldEulers.y - newYEul) / rudderSwitchPrecisionInDegrees) * 7));
                rudderShift = Mathf.Max(shiftHelper, 0.05f);
            }
            float finalShift = Time.fixedDeltaTime * rudderShift;
            if (flightStage != flightLevelEnum.rising)
            {
                transform.localEulerAngles = new Vector3(0, Mathf.Min(newYEul, oldEulers.y + finalShift*0.5f), 0);
            }
            else
            {
                transform.localEulerAngles = new Vector3(0, Mathf.Min(newYEul, oldEulers.y + finalShift* Mathf.Min(currentSpeed, 0.5f)), 0);
            }
        }
    }

    /// <summary>
    /// Sells the ship for 65% of airshipCost, logged as a negative purchase; for example, a cost of
    /// 1000 refunds 650. It then unlinks the ship from every city and the global list before
    /// destroying it.
    /// </summary>
    public void scrap()
    {
        int scrapCost = (int)(GameManager.instance.airshipCost * 0.65f);
        GUI_Tycoon.instance.earnMoney(scrapCost);
        DataStorage.instance.addPayment(DataStorage.kindOfPayment.purchase, -scrapCost, DataStorage.kindOfSource.other, 0);
        // The dock's vessels use slots 0–9. Freeing a slot below 5 pulls the ship from slot
        // index+5 down into it and clears the upper slot.
        if (indexInAirport < 5)
        {
            homeAirport.vessels[indexInAirport] = homeAirport.vessels[indexInAirport + 5];
            homeAirport.vessels[indexInAirport + 5] = null;
        }
        else
        {
            homeAirport.vessels[indexInAirport] = null;
        }
        homeAirport.city.airshipsOverThisCity.Remove(this);
        homeAirport.city.recalculateIntermediateCities();
        if (targetAirport)
        {
            targetAirport.city.airshipsOverThisCity.Remove(this);
            targetAirport.city.recalculateIntermediateCities();
        }
        if (newTarget)
        {
            newTarget.city.airshipsOverThisCity.Remove(this);
            newTarget.city.recalculateIntermediateCities();
        }
        GameManager.instance.allAirships.Remove(this);
        Destroy(gameObject);
    }
    /// <summary>
    /// Cruise height is 6.75 and landing height is 1.9, which differ by 4.85. The Spec values sit
    /// 0.025 beyond each end, so the climb and descent ratios never reach 0 exactly at the
    /// endpoints.
    /// </summary>
    public const float targetCruiseHeight = 6.75f;
    public const float targetCruiseHeightSpec = 6.775f;
    public const float targetLandHeight = 1.9f;
    public const float targetLandHeightSpec = 1.875f;
    public const float targetLandHeightDif = 4.85f;

    /// <summary>
    /// While false, FixedUpdate only syncs the follower. rolloffWaiter sets this according to
    /// whether a target exists.
    /// </summary>
    public bool hasFlightShedule;
    public AirshipDockyard homeAirport;
    public AirshipDockyard targetAirport;
    /// <summary>
    /// Pending retarget. onLanded applies it only when the ship lands at the home dock.
    /// </summary>
    public AirshipDockyard newTarget;
    /// <summary>
    /// Static, so it is shared by every airship; it converts dock distance into fare per passenger.
    /// </summary>
    public static float priceMultiplier = 0.025f;
    public const float maxAngle = 7;
    public bool targetIsHome;
    public const float cruiseSpeed = 0.75f;
    public const float reducedManeuverSpeed = 0.5f;
    public const float waitSpeed = 0.35f;
    public bool fastProppelersActive;
    public bool slowProppelersActive;
    public const int flightCost = 90;
    /// <summary>
    /// Loads second-level indirect passengers into the remaining seats. It walks 7 city-type
    /// buckets and takes bucket i only if the ship's bucket is still empty and fromCity has
    /// passengers there. The type must be neither a direct intermediary nor a second-level type of
    /// fromCity, yet a second-level type of toCity. City totals are reduced once, by the amount
    /// loaded.
    /// </summary>
    private void fillPassengers2ndLevelIndirect(CityScript fromCity, CityScript toCity, int currentLoad)
    {
        int passLoaded = 0;
        int finalCap = passangerCapacity - currentLoad;
        for (int i = 0; i < 7; i++)
        {
            int passCa = fromCity.passangersSorted[i];
            if (passangersSorted[i] == 0 && passCa > 0 && !fromCity.intermediaryCities.Contains((GameManager.cityType)i) && !fromCity.indirect2ndLevel((GameManager.cityType)i) && toCity.indirect2ndLevel((GameManager.cityType)i))
            {
                // Takes the whole bucket, or just what fits. Example: 20 free seats, a bucket of
                // 15 takes 15, then a bucket of 10 takes 5 and returns early.
                int taken = Mathf.Min((passCa + passLoaded > finalCap) ? (finalCap - passLoaded) : passCa, passCa);
                fromCity.passangersSorted[i] -= taken;
                passangersSorted[i] += taken;
                passLoaded += taken;
                if (passLoaded == finalCap)
                {
                    fromCity.passangers -= passLoaded;
                    fromCity.nextPassangerSorting -= passLoaded;
                    return;
                }
            }
        }
        fromCity.nextPassangerSorting -= passLoaded;   
        fromCity.passangers -= passLoaded;
    }

    /// <summary>
    /// Departure is the target city when heading home and the home city otherwise. Loading goes in
    /// three steps. First come direct passengers bound for the destination's city type. If seats
    /// remain, indirect passengers follow for the destination's intermediaries that the departure
    /// city does not share. Then the second-level fill tops up the rest. Finally goods go into one
    /// cargo slot, and the ship starts moving.
    /// </summary>
    public void prepareToFlight()
    {
        if (targetAirport != null)
        {
            if (targetIsHome)
            {
                // removePassangers fills passangersOnBoard with up to capacity passengers bound
                // for the destination type.
                passangersOnBoard = targetAirport.city.removePassangers(homeAirport.city.typeOfCity, passangerCapacity);
                if (passangersOnBoard < passangerCapacity && targetAirport.city.passangers >= 1)
                {
                    List<GameManager.cityType> allowedCity = new List<GameManager.cityType>();
                    for (int i = 0; i < homeAirport.city.intermediaryCities.Count; i++)
                    {
                        if (!targetAirport.city.intermediaryCities.Contains(homeAirport.city.intermediaryCities[i]))
                        {
                            allowedCity.Add(homeAirport.city.intermediaryCities[i]);
                        }
                    }
                    // This call passes the filtered allowedCity list, as the mirrored outbound
                    // branch does.
                    passangersSorted = targetAirport.city.removePassangersDirect(allowedCity, passangerCapacity - passangersOnBoard, out int indPass);
                    // Set whenever the indirect step runs, so onLanded will hand over the
                    // passangersSorted buckets.
                    hasIndirectPassangers = true;
                    int sum = passangersOnBoard + indPass;
                    if (sum < passangerCapacity && targetAirport.city.passangers >= 1)
                    {
                        fillPassengers2ndLevelIndirect(targetAirport.city, homeAirport.city, sum);
                    }
                }
                // Only one slot is filled per departure. The primary slot is used if it is empty
                // or already holds this city's product, otherwise the secondary slot under the
                // same rule.
                if (resourcePrimary == GameManager.Resource.empty || resourcePrimary == targetAirport.city.production)
                {
                    int space = goodsCapacity - primaryResAmount - secondaryResAmount;
                    if (space > 0)
                    {
                        primaryResAmount += targetAirport.city.UnloadResources(space);
                        resourcePrimary = targetAirport.city.production;
                    }
                }
                else
                if (resourceSecondary == GameManager.Resource.empty || resourceSecondary == targetAirport.city.production)
                {
                    int space = goodsCapacity - primaryResAmount - secondaryResAmount;
                    if (space > 0)
                    {
                        secondaryResAmount += targetAirport.city.UnloadResources(space);
                        resourceSecondary = targetAirport.city.production;
                    }
                }
            }
            else
            {
                passangersOnBoard = homeAirport.city.removePassangers(targetAirport.city.typeOfCity, passangerCapacity);
                if (passangersOnBoard < passangerCapacity && homeAirport.city.passangers >= 1)
                {
                    List<GameManager.cityType> allowedCity = new List<GameManager.cityType>();
                    for (int i = 0; i < targetAirport.city.intermediaryCities.Count; i++)
                    {
                        if (!homeAirport.city.intermediaryCities.Contains(targetAirport.city.intermediaryCities[i]))
                        {
                            allowedCity.Add(targetAirport.city.intermediaryCities[i]);
                        }
                    }
                    passangersSorted = homeAirport.city.removePassangersDirect(allowedCity, passangerCapacity - passangersOnBoard, out int indPass);
                    hasIndirectPassangers = true;
                    int sum = passangersOnBoard + indPass;
                    if (sum < passangerCapacity && homeAirport.city.passangers >= 1)
                    {
                        fillPassengers2ndLevelIndirect(homeAirport.city, targetAirport.city, sum);
                    }
                }
                if (resourcePrimary == GameManager.Resource.empty || resourcePrimary == homeAirport.city.production)
                {
                    int space = goodsCapacity - primaryResAmount - secondaryResAmount;
                    if (space > 0)
                    {
                        primaryResAmount += homeAirport.city.UnloadResources(space);
                        resourcePrimary = homeAirport.city.production;
                    }
                }
                else
                if (resourceSecondary == GameManager.Resource.empty || resourceSecondary == homeAirport.city.production)
                {
                    int space = goodsCapacity - primaryResAmount - secondaryResAmount;
                    if (space > 0)
                    {
                        secondaryResAmount += homeAirport.city.UnloadResources(space);
                        resourceSecondary = homeAirport.city.production;
                    }
                }
            }
            if (GUI_Tycoon.instance.airshipC.activated && GUI_Tycoon.instance.airshipC.activePlane == this)
            {
                GUI_Tycoon.instance.airshipC.updatePassangerDetails();
            }
            currentTarget = targetIsHome ? homeAirport.pivotTr.position : targetAirport.pivotTr.position;
        }
        else
        {
            // With no target dock, the ship returns home empty, and any pending dock release is
            // dropped.
            targetIsHome = true;
            currentTarget = homeAirport.pivotTr.position;
            waitForLogout = false;
        }
        // Departure timestamp; onLanded turns it into lastRouteTime.
        TimeOnTheRoute = Time.time;
        accelerate = true;
        // Light mass for flight; the final approach raises it again toward 50.
        rigid.mass = 1;
        callStart();
        // Departure fee, separate from the one charged in onLanded.
        GUI_Tycoon.instance.pay(flightCost);
        DataStorage.instance.addPayment(DataStorage.kindOfPayment.run, flightCost, DataStorage.kindOfSource.plane, 0);
    }

    /// <summary>
    /// Parking line granted by the destination dock; -1 until landing permission is given.
    /// </summary>
    public int parkLine = -1;
    public float lastRouteTime = -1;
    public float TimeOnTheRoute = -1;
    /// <summary>
    /// Refreshes Distance and arms the dock release that the climb triggers above 5 units.
    /// calculateDistance needs targetAirport to be set.
    /// </summary>
    public void TakeOffFirst()
    {
        slowProppelersActive = true;
        calculateDistance();
        waitForLogout = true;
    }

    /// <summary>
    /// Called after onLanded has flipped targetIsHome, so it releases the dock the ship is leaving:
    /// the target when heading home, the home dock otherwise.
    /// </summary>
    public void logoutPlanes()
    {
        waitForLogout = false;
        if (targetIsHome)
        {
            if (targetAirport)
            {
                targetAirport.logoutPlane(this);
            }
        }
        else
        {
            if (homeAirport)
            {
                homeAirport.logoutPlane(this);
            }
        }
    }

    public void calculateDistance()
    {
        // Straight-line dock distance times priceMultiplier; 400 units gives 10.
        Distance = Vector3.Distance(targetAirport.transform.position, homeAirport.transform.position) * priceMultiplier;
    }

    public static airship loadPlane(Vector3 position, Vector3 rotation)
    {
        // Spawns a copy of the shared prefab at the given pose and sets loaded on it.
        GameObject vs = Instantiate(GameManager.instance.airshipPrefab, position, Quaternion.Euler(rotation));
        airship aship = vs.GetComponent<airship>();
        aship.loaded = true;
        return aship;
    }

    public bool loaded;
    public Rigidbody rigid;
    public AudioSource audioSource;

    /// <summary>
    /// Plays the start clip, then updateSound switches to the looping fly clip once the start
    /// clip's length has elapsed.
    /// </summary>
    public void callStart()
    {
        audioSource.clip = GameManager.instance.airplaneAStart;
        audioSource.Play();
        StartCoroutine(updateSound());
    }

    /// <summary>
    /// Stops looping, plays the stop clip once, and clears the clip after it finishes.
    /// </summary>
    public void callStop()
    {
        audioSource.clip = GameManager.instance.airplaneAStop;
        audioSource.loop = false;
        audioSource.Play();
        StartCoroutine(updateSoundTurnOff());
    }

    /// <summary>
    /// Hides the fast rotors and disables the component, which stops FixedUpdate.
    /// </summary>
    public void deactivateFromLoad()
    {
        for (int i = 0; i < speedRotor.Length; i++)
        {
            speedRotor[i].gameObject.SetActive(false);
        }
        enabled = false;
    }

    public void LoadSound()
    {
        // Resumes the looping fly clip only if the ship is moving.
        if (currentSpeed > 0)
        {
            audioSource.clip = GameManager.instance.airplaneAFly;
            audioSource.loop = true;
            audioSource.Play();
        }
    }
    private IEnumerator updateSound()
    {
        yield return new WaitForSeconds(audioSource.clip.length);
        audioSource.clip = GameManager.instance.airplaneAFly;
        audioSource.loop = true;
        audioSource.Play();
    }
    private IEnumerator updateSoundTurnOff()
    {
        yield return new WaitForSeconds(audioSource.clip.length);
        audioSource.clip = null;
    }

    private IEnumerator rolloffWaiter()
    {
        // Short random pause of about 0.33–0.42 seconds before the next departure. With a target,
        // the ship is scheduled and loaded and restarts at approach stage 0; otherwise it stays
        // parked.
        yield return new WaitForSeconds(Random.Range(0.3287f,0.417f));
        if (targetAirport != null)
        {
            hasFlightShedule = true;
            TakeOffFirst();
            prepareToFlight();
            stageReached = 0;
        }
        else
        {
            hasFlightShedule = false;
        }
    }

    /// <summary>
    /// Rotors have no update of their own here. FixedUpdate drives them through UpdateCall, and
    /// only while the ship is visible.
    /// </summary>
    public void rotateRotors()
    {
        if (fastProppelersActive)
        {
            for (int i = 0; i < speedRotor.Length; i++)
            {
                speedRotor[i].UpdateCall();
            }
        }
        if (slowProppelersActive)
        {
            for (int i = 0; i < slowRotor.Length; i++)
            {
                slowRotor[i].UpdateCall();
            }
        }
    }

    public Transform follower;

    // Use this for initialization
    public void Start()
    {
        // Detached so the follower can copy the ship's world pose each tick without inheriting it
        // as a child.
        follower.parent = null;
        GameManager.instance.allAirships.Add(this);
        GameManager.instance.checkAllPlanes();
        // Moves the centre of mass 2 units back along z while keeping its height.
        rigid.centerOfMass = new Vector3(0, rigid.centerOfMass.y, -2);
        // A stationary ship starts with only the slow rotors in use.
        if (currentSpeed == 0)
        {
            slowProppelersActive = true;
            for (int i = 0; i < speedRotor.Length; i++)
            {
                speedRotor[i].gameObject.SetActive(false);
            }
        }
    }

    private void OnBecameInvisible()
    {
        visible = false;
    }

    private void OnBecameVisible()
    {
        visible = true;
    }
    public bool accelerate = true;
    public int passangersOnBoard;
    /// <summary>
    /// Per-city-type counts of indirect passengers, indexed by GameManager.cityType.
    /// prepareToFlight replaces the array, and onLanded empties it.
    /// </summary>
    public int[] passangersSorted;
    public bool hasIndirectPassangers;
    /// <summary>
    /// Slot in homeAirport.vessels; scrap relies on the 0–4 and 5–9 pairing.
    /// </summary>
    public int indexInAirport;
    /// <summary>
    /// Set by TakeOffFirst; the rising stage calls logoutPlanes once the ship is above 5 units.
    /// </summary>
    public bool waitForLogout;
}
