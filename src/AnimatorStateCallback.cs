using UnityEngine;

/// <summary>
/// State machine behaviour put on animator states; it hands the state's enter, update and exit to
/// the script its owner assigns (fetched with Animator.GetBehaviours). Nothing is forwarded while
/// no script is assigned.
/// </summary>
public class AnimatorStateCallback : StateMachineBehaviour
{
    public IAnimatorStateCallback callbackScript;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (callbackScript != null)
        {
            callbackScript.HandleOnEnter(animator, stateInfo, layerIndex);
        }
    }

    public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (callbackScript != null)
        {
            callbackScript.HandleOnUpdate(animator, stateInfo, layerIndex);
        }
    }

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (callbackScript != null)
        {
            callbackScript.HandleOnExit(animator, stateInfo, layerIndex);
        }
    }
}
