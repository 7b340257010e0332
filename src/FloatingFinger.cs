/*
 * Places a pointing-finger object under a target transform and plays one of four animator triggers
 * chosen by the stored state. CreateFloatingFinger must run first: it reparents, positions and
 * optionally mirrors the object, records the state and sets the created flag, then starts the
 * animation. OnEnable replays the animation whenever the object is enabled again, but
 * StartAnimation does nothing until the created flag is set and the object is active in the
 * hierarchy.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ElriNix;
using QuestForBuds;

public class FloatingFinger : MonoBehaviour
{
    /// <summary>
    /// Stays false until CreateFloatingFinger runs, so an OnEnable that happens before setup plays
    /// nothing.
    /// </summary>
    private bool _isCreated = false;
    private FloatingFingerState _fingerState;

    public void CreateFloatingFinger(Transform parentContainer, Vector3 localPosition, FloatingFingerState fingerState, bool flipX, bool flipY)
    {
        _fingerState = fingerState;
        // Passing false keeps the local values instead of the world position, so the localPosition
        // set next is measured in the parent's space.
        transform.SetParent(parentContainer, false);
        transform.localPosition = localPosition;

        // Mirroring negates the current scale component, so a local scale of (1,1,1) with flipX
        // becomes (-1,1,1); setting up the same object again with flipX turns it back to (1,1,1).
        if (flipX)
        {
            Vector3 localScale = transform.localScale;
            localScale.x *= -1;
            transform.localScale = localScale;
        }
        if (flipY)
        {
            Vector3 localScale = transform.localScale;
            localScale.y *= -1;
            transform.localScale = localScale;
        }

        // Moves the object to the layer numbered one above its current one; each call adds another
        // one.
        gameObject.layer = gameObject.layer + 1;

        _isCreated = true;
        StartAnimation();
    }

    private void OnEnable()
    {
        StartAnimation();
    }

    private void StartAnimation()
    {
        if (_isCreated && gameObject.activeInHierarchy)
        {
            // Takes the first Animator on this object or its children; without one, no trigger is
            // set.
            Animator animator = gameObject.GetComponentInChildren<Animator>();
            if (animator != null)
            {
                if (!animator.isInitialized)
                {
                    StartCoroutine(WaitForAnimatorInitialized(animator));
                }

                // Each state sets the animator trigger of the matching name; a state with no case
                // here sets no trigger.
                switch (_fingerState)
                {
                    case FloatingFingerState.NormalTap:
                        animator.SetTrigger("Normal Tap");
                        break;
                    case FloatingFingerState.FastTap:
                        animator.SetTrigger("Fast Tap");
                        break;
                    case FloatingFingerState.Swipe:
                        animator.SetTrigger("Swipe");
                        break;
                    case FloatingFingerState.Indicate:
                        animator.SetTrigger("Indicate");
                        break;
                }
            }
        }
    }

    private IEnumerator WaitForAnimatorInitialized(Animator animator)
    {
        while (!animator.isInitialized)
            yield return null;
    }
}
