/*
 * Drives a critter's Animator and relays its state callbacks. On each enable it points every
 * AnimatorStateCallback behaviour at itself. When the Idle state is entered, it tells the owning
 * CritterContainer that the critter can be tapped.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using ElriNix;

namespace QuestForBuds
{
    public class CritterView : MonoBehaviour, IAnimatorStateCallback
    {
        [SerializeField]
        private Animator _critterAnimator = null;

        private CritterContainer _parent = null;

        public void Initialize(CritterContainer critterContainer)
        {
            _parent = critterContainer;
        }

        public void OnEnable()
        {
            this.RebuildAnimatorState();
        }
        private void RebuildAnimatorState()
        {
            AnimatorStateCallback[] stateCallbacks = _critterAnimator.GetBehaviours<AnimatorStateCallback>();
            foreach (AnimatorStateCallback stateCallback in stateCallbacks)
            {
                stateCallback.callbackScript = this;
            }
        }

        public void Enter()
        {
            _critterAnimator.Play("Enter");
        }

        public void Exit()
        {
            // Exit sets a trigger, so the animator controller decides when the current state is
            // left, while Enter jumps straight to its state.
            _critterAnimator.SetTrigger("Exit");
        }

        public void HandleOnEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            if (stateInfo.IsName("Idle") && _parent != null)
            {
                _parent.HandleCritterReady(this);
            }
        }

        public void HandleOnUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }

        public void HandleOnExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }
    }
}
