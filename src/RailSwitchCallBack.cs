/*
 * Sets the animator's AnimationEnd bool to true whenever this behaviour's state exits.
 */
using UnityEngine;

public class RailSwitchCallBack : StateMachineBehaviour
{
    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        animator.SetBool("AnimationEnd", true);
    }
}
