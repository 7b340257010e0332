using UnityEngine;

/// <summary>
/// Receives an animator's state changes through the AnimatorStateCallback behaviours on its states.
/// </summary>
public interface IAnimatorStateCallback
{
    void HandleOnEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex);
    void HandleOnUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex);
    void HandleOnExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex);
}
