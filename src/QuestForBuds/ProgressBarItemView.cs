using UnityEngine;
using UnityEngine.UI;

namespace QuestForBuds {

    /// <summary>
    ///   Acts as a detached item above an
    ///   <see cref="AscensionProgressReadout"/> which animates
    ///   between slots.
    /// </summary>
    public class ProgressBarItemView : MonoBehaviour, IAnimatorStateCallback {
        #region Inspector
        [Header("Item View Settings")]

        [SerializeField]
        protected Image _icon;

        [SerializeField]
        protected RectTransform _rect;

        [SerializeField]
        [Tooltip("Optional animator with Exit and Enter states")]
        protected Animator _animator;

        #endregion

        #region Fields

        protected AscensionProgressReadout _ascensionProgressReadout;

        protected bool _playEnter = false;
        protected bool _floating = false;

        #endregion

        #region Properties

        /// <summary>
        ///   The Unity <see cref="Sprite"/> of the
        ///   <see cref="ProgressBarItemView"/>'s <see cref="Image"/>
        /// </summary>
        public Sprite sprite {
            // Null when no Image is assigned.
            get {
                if (_icon != null) {
                    return _icon.sprite;
                }

                return null;
            }
        }

        /// <summary>
        ///   The <see cref="RectTransform"/> of the
        ///   <see cref="AscensionProgressSlotView"/> this
        ///   <see cref="ProgressBarItemView"/> should be moved/parented
        ///   to.
        /// </summary>
        public RectTransform CurrentSlot { get; private set; }

        /// <summary>
        ///   The <see cref="RectTransform"/> of the
        ///   <see cref="AscensionProgressSlotView"/> this
        ///   <see cref="ProgressBarItemView"/> was prior to having a
        ///   new one assigned.
        /// </summary>
        public RectTransform PreviousSlot { get; private set; }

        #endregion

        #region Methods

        /// <summary>
        ///   Allows the <see cref="ProgressBarItemView"/> to know
        ///   references of its <see cref="AscensionProgressReadout"/>
        ///   container.
        /// </summary>
        /// <param name="ascensionProgressReadout">
        ///   The <see cref="AscensionProgressReadout"/> which will be
        ///   animating this <see cref="ProgressBarItemView"/>.
        /// </param>
        public virtual void Initialize(
            AscensionProgressReadout ascensionProgressReadout
        ) {
            _ascensionProgressReadout = ascensionProgressReadout;
        }

        protected virtual void OnEnable() {
            RebuildAnimatorState();
        }

        /// <summary>
        ///   Ensures that the animator state machine has the correct
        ///   values after an <see cref="OnDisable"/> callback
        /// </summary>
        protected void RebuildAnimatorState() {
            // RebuildAnimatorState is also callable outside OnEnable, so the active check keeps
            // triggers off an inactive object.
            if (_animator != null && gameObject.activeInHierarchy) {
                // Since we keep re-enabling/disabling the object, we need to
                // keep ensuring the callback scripts are set.
                //
                // We also shouldn't run animations while disabled
                var behaviors = _animator.GetBehaviours<AnimatorStateCallback>();
                foreach (var behavior in behaviors) {
                    behavior.callbackScript = this;
                }

                // _playEnter survives a disable during Exit, so a move interrupted mid-Exit
                // completes on the next enable.
                if (_playEnter) {
                    // Because this behavior can be inactive for a while, we
                    // don't want to parent it/snap it to the new slot until
                    // the animator is enabled & playing the 'Enter' state
                    SetSlotInternal();
                    _animator.SetTrigger("Enter");
                    _playEnter = false;
                }

                if (_floating) {
                    // Because animator triggers (only Enter so far) are
                    // dependant on the animator being enabled & OnDisable
                    // resetting the animator, we need to call OnEnable here to
                    // set back the Floating value correctly
                    _animator.SetBool("Floating", _floating);
                }
            }
        }

        /// <summary>
        ///   Hides/shows the <see cref="ProgressBarItemView"/> without
        ///   playing an exit animation
        /// </summary>
        /// <param name="show">Whether or not the object is to show</param>
        public void Show(bool show) {
            // Hiding skips Exit. Showing again runs OnEnable, which restores animator callbacks
            // and any pending move.
            gameObject.SetActive(show);
        }

        /// <summary>
        ///   Sets the target <see cref="AscensionProgressSlotView"/> to the
        ///   provided <see cref="RectTransform"/> <paramref name="slot"/>
        /// </summary>
        /// <param name="slot">
        ///   The <see cref="RectTransform"/> of the new target
        ///   <see cref="AscensionProgressSlotView"/>
        /// </param>
        public void SetSlot(RectTransform slot) {
            PreviousSlot = CurrentSlot;
            CurrentSlot = slot;

            if (_animator != null && gameObject.activeInHierarchy) {
                // Assigning the slot already held does nothing here, even while an earlier move is
                // still pending.
                if (PreviousSlot != CurrentSlot) {
                    // With a previous slot the move is split: Exit plays first, HandleOnUpdate
                    // fires Enter once Exit ends, and HandleOnEnter reparents on entering Enter. A
                    // first assignment has nothing to exit from, so it snaps at once.
                    if (PreviousSlot != null) {
                        _playEnter = true;
                        _animator.SetTrigger("Exit");
                    } else {
                        SetSlotInternal();
                    }
                }
            } else {
                // With no animator or while inactive, no animation can run, so reparent
                // immediately.
                SetSlotInternal();
            }
        }

        /// <summary>
        /// Reparents to CurrentSlot and snaps to its origin; CurrentSlot must not be null, since it
        /// is dereferenced. A zero sizeDelta makes the rect span exactly its anchors inside the
        /// slot. The reparent is skipped when already under that slot, so repeated calls keep the
        /// current layout.
        /// </summary>
        protected void SetSlotInternal() {
            // Otherwise we will set the parent & reset position to 0
            if (transform.parent != CurrentSlot.transform) {
                _rect.SetParent(CurrentSlot);
                _rect.localPosition = Vector2.zero;
                _rect.sizeDelta = Vector2.zero;
            }
        }

        /// <summary>
        ///   Calls the <see cref="Animator.SetBool(string, bool)"/> of
        ///   the word "Floating" in the attached <see cref="Animator"/>
        ///   state machine, causing a change in the playing animation.
        /// </summary>
        /// <param name="floating">
        ///   Whether or not the set value is to be `true` or `false`
        /// </param>
        public void SetFloating(bool floating) {
            if (_animator != null && gameObject.activeInHierarchy) {
                // The flag is stored only when the animator can take it, so a request made while
                // inactive is lost and RebuildAnimatorState will not restore it.
                _floating = floating;
                _animator.SetBool("Floating", floating);
            }
        }

        /// <summary>
        ///   Triggers the Bounce and Flash animation only if the attached
        ///   <see cref="Animator"/> attribute is not null, and is enabled
        ///   in the hierarchy
        /// </summary>
        public void TriggerBounceWithFlash() {
            // Not queued: a request made while inactive or without an animator is lost.
            if (_animator != null && gameObject.activeInHierarchy) {
                _animator.SetTrigger("BounceFlash");
            }
        }

        /// <summary>
        ///   Triggers the Bounce animation only if the attached
        ///   <see cref="Animator"/> attribute is not null, and is enabled
        ///   in the hierarchy
        /// </summary>
        public void TriggerBounce() {
            // Not queued: a request made while inactive or without an animator is lost.
            if (_animator != null && gameObject.activeInHierarchy) {
                _animator.SetTrigger("Bounce");
            }
        }

        #region IAnimatorStateCallback

        public void HandleOnEnter(
            Animator animator,
            AnimatorStateInfo stateInfo,
            int layerIndex
        ) {
            // Reparenting waits for the Enter state, so the jump to the new slot happens only
            // after Exit has played out.
            if (stateInfo.IsName("Enter")) {
                SetSlotInternal();
            }
        }

        public void HandleOnUpdate(
            Animator animator,
            AnimatorStateInfo stateInfo,
            int layerIndex
        ) {
            // A normalizedTime of 1 or more means the Exit clip has played through once. Clearing
            // _playEnter keeps Enter from being triggered again on later updates.
            if (
                stateInfo.normalizedTime >= 1f
                && stateInfo.IsName("Exit")
                && _playEnter
            ) {
                _animator.SetTrigger("Enter");
                _playEnter = false;
            }
        }

        /// <summary>
        /// Required by IAnimatorStateCallback; no state exit needs handling.
        /// </summary>
        public void HandleOnExit(
            Animator animator,
            AnimatorStateInfo stateInfo,
            int layerIndex
        ) {
            // do nothing
        }

        #endregion

        #endregion

    }

}
