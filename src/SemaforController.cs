/*
 * Sets a track signal's displayed state from a rail switch's junction direction and from train
 * traffic on a reference path segment. hardLock uses fastSelector to pick one junction direction
 * flag: if that flag is off the signal is locked, otherwise it shows red or green depending on
 * trains. calcUpdate only flips between red and green and leaves every other state alone. The
 * static updateAllsemafors sweeps allActiveSemafors, dropping null or hidden entries and
 * refreshing the rest. Every state change cross-fades the animator to "Open" or "Close" and then
 * records the new state in semaforState.
 */
using System.Collections.Generic;
using UnityEngine;

//Description: Mid-tier script that controls the active and inactive states of semaphores.
public class SemaforController : MonoBehaviour
{

    /// <summary>
    /// Shared list swept by updateAllsemafors, which removes destroyed or hidden entries as it
    /// goes, so the sweep itself only ever shrinks it.
    /// </summary>
    public static List<SemaforController> allActiveSemafors = new List<SemaforController>();

    /// <summary>
    /// hardLock compares against this value to skip repeated animator calls, and each set method
    /// writes it only after starting its cross-fade.
    /// </summary>
    public semaforStatus semaforState;
    /// <summary>
    /// Whether this object is active also acts as the mode flag: getTrains looks past the reference
    /// segment only when it is active.
    /// </summary>
    public GameObject chainSignal;
    public MeshRenderer[] classicSignal;
    public railSwitch rSwitch;
    /// <summary>
    /// When this is null the signal counts as clear, so an unlocked signal goes green and the null
    /// check always comes before getTrains.
    /// </summary>
    public RailJunction.pathSegment referenceSegment;
    public railScript_Tycoon referenceRail;
    public Animator anim;
    /// <summary>
    /// Values 1 to 3 gate the signal on enabledDirection_FE, _FE_1 and _FE_2, and 4 to 6 on _SE,
    /// _SE_1 and _SE_2. Any other value, including the default 0, makes hardLock change nothing.
    /// </summary>
    public int fastSelector = 0;

    void Start()
    {
        // A semaphore that starts hidden keeps its state, because hardLock returns at once for
        // hidden.
        hardLock();
    }

    /// <summary>
    /// hardLock returns early only for hidden, so hiddenButActive and stopOnly still go through its
    /// switch. calcUpdate ignores them.
    /// </summary>
    public enum semaforStatus{hidden, locked, red, green, hiddenButActive, stopOnly}

    //SWITCH SET TO CHAIN SIGNAL
    public void setChain()
    {
        // Chain mode shows the chain object and turns off every classic renderer. setBlock does
        // the reverse, so the two modes are never shown together.
        chainSignal.SetActive(true);

        for (int mod = 0; mod < classicSignal.Length; mod++)
        {
            classicSignal[mod].enabled = false;
        }
    }

    //SWITCH SET TO BLOCK SIGNAL
    public void setBlock()
    {
        chainSignal.SetActive(false);

        for (int mod = 0; mod < classicSignal.Length; mod++)
        {
            classicSignal[mod].enabled = true;
        }
    }



    //If the switch is set to the right direction, set the semafor to either RED or GREEN, otherwise lock it.
    public void hardLock()
    {
        //No change if there currently is no semafor!
        if (semaforState == semaforStatus.hidden) { return; }



        // All six cases follow the same logic and differ only in the flag they read. For example,
        // fastSelector 4 with enabledDirection_SE false locks the signal whether or not trains are
        // coming.
        switch (fastSelector)
        {
            case 1:
                //Desired state is green or red...
                if (rSwitch.junction.enabledDirection_FE)
                {
                    //No train near, next section free.
                    if (referenceSegment == null || !getTrains())
                    {
                        if (semaforState != semaforStatus.green)
                        {
                            setGreen();
                        }
                    }
                    //Incoming train, light red.
                    else
                    {
                        if (semaforState != semaforStatus.red)
                        {
                            setRed();
                        }
                    }
                }
                //Desired state is locked.
                else
                {
                    if (semaforState != semaforStatus.locked)
                    {
                        setLocked();
                    }
                }
                break;



            case 2:
                //Desired state is green or red...
                if (rSwitch.junction.enabledDirection_FE_1)
                {
                    //No train near, next section free.
                    if (referenceSegment == null || !getTrains())
                    {
                        if (semaforState != semaforStatus.green)
                        {
                            setGreen();
                        }
                    }
                    //Incoming train, light red.
                    else
                    {
                        if (semaforState != semaforStatus.red)
                        {
                            setRed();
                        }
                    }
                }
                //Desired state is locked.
                else
                {
                    if (semaforState != semaforStatus.locked)
                    {
                        setLocked();
                    }
                }
                break;



            case 3:
                //Desired state is green or red...
                if (rSwitch.junction.enabledDirection_FE_2)
                {
                    //No train near, next section free.
                    if (referenceSegment == null || !getTrains())
                    {
                        if (semaforState != semaforStatus.green)
                        {
                            setGreen();
                        }
                    }
                    //Incoming train, light red.
                    else
                    {
                        if (semaforState != semaforStatus.red)
                        {
                            setRed();
                        }
                    }
                }
                //Desired state is locked.
                else
                {
                    if (semaforState != semaforStatus.locked)
                    {
                        setLocked();
                    }
                }
                break;



            case 4:
                //Desired state is green or red...
                if (rSwitch.junction.enabledDirection_SE)
                {
                    //No train near, next section free.
                    if (referenceSegment == null || !getTrains())
                    {
                        if (semaforState != semaforStatus.green)
                        {
                            setGreen();
                        }
                    }
                    //Incoming train, light red.
                    else
                    {
                        if (semaforState != semaforStatus.red)
                        {
                            setRed();
                        }
                    }
                }
                //Desired state is locked.
                else
                {
                    if (semaforState != semaforStatus.locked)
                    {
                        setLocked();
                    }
                }
                break;



            case 5:
                //Desired state is green or red...
                if (rSwitch.junction.enabledDirection_SE_1)
                {
                    //No train near, next section free.
                    if (referenceSegment == null || !getTrains())
                    {
                        if (semaforState != semaforStatus.green)
                        {
                            setGreen();
                        }
                    }
                    //Incoming train, light red.
                    else
                    {
                        if (semaforState != semaforStatus.red)
                        {
                            setRed();
                        }
                    }
                }
                //Desired state is locked.
                else
                {
                    if (semaforState != semaforStatus.locked)
                    {
                        setLocked();
                    }
                }
                break;



            case 6:
                //Desired state is green or red...
                if (rSwitch.junction.enabledDirection_SE_2)
                {
                    //No train near, next section free.
                    if (referenceSegment == null || !getTrains())
                    {
                        if (semaforState != semaforStatus.green)
                        {
                            setGreen();
                        }
                    }
                    //Incoming train, light red.
                    else
                    {
                        if (semaforState != semaforStatus.red)
                        {
                            setRed();
                        }
                    }
                }
                //Desired state is locked.
                else
                {
                    if (semaforState != semaforStatus.locked)
                    {
                        setLocked();
                    }
                }
                break;
        }
    }

    /// <summary>
    /// Never leaves or enters locked. After a junction direction change, only hardLock can unlock
    /// or lock the signal.
    /// </summary>
    private void calcUpdate()
    {
        if (semaforState == semaforStatus.red)
        {
            //No train near, next section free.
            if (referenceSegment == null || !getTrains())
            {
                setGreen();
            }
        }
        else if (semaforState == semaforStatus.green)
        {
            //Incoming train, light red.
            if (referenceSegment != null && getTrains())
            {
                setRed();
            }
        }
    }

    /// <summary>
    /// Callers make sure referenceSegment is not null before calling this. Any positive
    /// incomingTrains count means blocked. In chain mode, when the junction at the segment's end is
    /// not a station, the answer comes from that junction's switch, which checks its other
    /// semaphores for the end rail. Otherwise the result is false.
    /// </summary>
    private bool getTrains()
    {
        if (referenceSegment.incomingTrains > 0)
        {
            return true;
        }
        else if (chainSignal.activeSelf)
        {
            if (!referenceSegment.connectedJunction.isStation)
            {
                return referenceSegment.connectedJunction.attachedSwitch.getOtherSemaforStatuses(referenceSegment.endRail);
            }
        }
        return false;
    }

    private void setGreen()
    {
        // Reads the state on animator layer 0. If it plays at a speed below 1, for example paused,
        // "Open" starts with no offset argument. Otherwise the offset passed is the remaining
        // fraction times the clip length: normalizedTime 0.25 and length 2 give 1.5.
        AnimatorStateInfo current = anim.GetCurrentAnimatorStateInfo(0);

        if (current.speed < 1f)
        {
            anim.CrossFade("Open", 0.0f);
        }
        else
        {
            anim.CrossFade("Open", 0.0f, 0, (1f - current.normalizedTime) * current.length);
        }
        
        semaforState = semaforStatus.green;
    }

    private void setRed()
    {
        // Uses the same cross-fade timing rule as setGreen, but targets "Close".
        AnimatorStateInfo current = anim.GetCurrentAnimatorStateInfo(0);

        if (current.speed < 1f)
        {
            anim.CrossFade("Close", 0.0f);
        }
        else
        {
            anim.CrossFade("Close", 0.0f, 0, (1f - current.normalizedTime) * current.length);
        }
        
        semaforState = semaforStatus.red;
    }

    /// <summary>
    /// Plays the same "Close" animation as setRed, so the only difference is the recorded state.
    /// That state is what keeps calcUpdate from reopening a locked signal.
    /// </summary>
    private void setLocked()
    {
        AnimatorStateInfo current = anim.GetCurrentAnimatorStateInfo(0);

        if (current.speed < 1f)
        {
            anim.CrossFade("Close", 0.0f);
        }
        else
        {
            anim.CrossFade("Close", 0.0f, 0, (1f - current.normalizedTime) * current.length);
        }

        semaforState = semaforStatus.locked;
    }

    public static void updateAllsemafors()
    {
        // Walks the list by index because it removes items while iterating.
        for (int mod = 0; mod < allActiveSemafors.Count; mod++)
        {
            if(allActiveSemafors[mod] == null || allActiveSemafors[mod].semaforState == semaforStatus.hidden)
            {
                // Unity's overloaded == also treats destroyed components as null here. The
                // decrement after RemoveAt makes sure the item that shifts into the freed slot
                // gets checked: removing index 2 of 5 means the next pass checks the new index 2.
                allActiveSemafors.RemoveAt(mod);
                mod--;
            }
            else
            {
                // Live entries are only toggled between red and green here. Locking still needs
                // hardLock.
                allActiveSemafors[mod].calcUpdate();
            }
        }
    }
}
