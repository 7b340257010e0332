/*
 * Drives a staggered sparkle animation over a list of UI elements, each shown after its own delay
 * and animated for a shared lifetime. StartSparkle resets every sparkle, works out when the last
 * one finishes and restarts the shared timer. Update then advances that timer in play mode only,
 * activating sparkles as their delays pass and driving rotation, scale, position and alpha from
 * the curves. Past the end time the cycle restarts, after an optional delay, when looping, and
 * stops otherwise. Each Sparkle keeps its position from activation so a reset can put it back.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ElriNix
{
    [ExecuteInEditMode]
    public class SparkleUI : MonoBehaviour
    {
        #region Inspector Settings
        /// <summary>
        /// Per-element state: which transform to animate, an optional graphic whose alpha is faded,
        /// and how long after the timer starts the element appears.
        /// </summary>
        [System.Serializable]
        public class Sparkle
        {
            public Transform transform;
            public MaskableGraphic image;
            public float spawnDelay;

            private bool _activated;
            public bool isActivated { get { return _activated; } }

            /// <summary>
            /// All-MaxValue marks that no position has been recorded yet, so CleanUp leaves the
            /// position alone until the first activation.
            /// </summary>
            private Vector3 _originalPosition = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);

            /// <summary>
            /// Shows or hides the GameObject and sets the flag together; only activation records
            /// the current world position, which becomes the point CleanUp returns to.
            /// </summary>
            public void Activate(bool activate = true)  {
                transform.gameObject.SetActive(activate);
                _activated = activate;

                if (activate) {
                    _originalPosition = transform.position;
                }
            }

            /// <summary>
            /// Undoes what the animation writes: rotation to zero, scale to one, alpha to fully
            /// opaque while keeping the colour, and position back to the one recorded at
            /// activation.
            /// </summary>
            public void CleanUp() {
                transform.localEulerAngles = Vector3.zero;
                transform.localScale = Vector3.one;

                if(image != null) { 
                    image.color = new Color(image.color.r, image.color.g, image.color.b, 1f);
                }

                if (_originalPosition != new Vector3(float.MaxValue, float.MaxValue, float.MaxValue)) { 
                    transform.position = _originalPosition;
                }
            }
        }

        [Header("References")]
        [SerializeField, Tooltip("Sparkle settings for each sparkle in order of desired appearence.")]
        private Sparkle[] _sparkles;

        [Header("Settings")]
        [SerializeField, Tooltip("Start Sparkle animation when object is enabled.")]
        private bool _activeOnEnable;
        [SerializeField, Tooltip("Each time step is added to the current rotation, different then how the scale curve works.")]
        private AnimationCurve _sparkleXRotationCurve;
        [SerializeField, Tooltip("Each time step is added to the current rotation, different then how the scale curve works.")]
        private AnimationCurve _sparkleYRotationCurve;
        [SerializeField, Tooltip("Each time step is added to the current rotation, different then how the scale curve works.")]
        private AnimationCurve _sparkleZRotationCurve;
        [SerializeField, Tooltip("Scale is set to value at each time step, different then how the rotation curves work.")]
        private AnimationCurve _sparkleScaleCurve;
        [SerializeField, Tooltip("At each time step the position is set to this.")]
        private AnimationCurve _sparkleXMovementCurve;
        [SerializeField, Tooltip("At each time step the position is set to this.")]
        private AnimationCurve _sparkleYMovementCurve;
        [SerializeField, Tooltip("At Each time step alpha is set to the value of the curve.")]
        private AnimationCurve _sparkleFadeCurve;
        [SerializeField]
        private bool _loop;
        [SerializeField]
        private float _loopDelay;

        [SerializeField]
        private float _sparkleAliveTime = 1f;
        /// <summary>
        /// Time at which the latest sparkle finishes; StartSparkle only ever raises it, so it holds
        /// the largest spawnDelay plus lifetime it has seen.
        /// </summary>
        private float _maxTimer = float.MinValue;

        private float _timer;

        private bool _active;
        public bool isActive {  get { return _active; } }
        private float _timeSinceActivated;

        #endregion

        #region Unity Function Calls
        private void OnEnable() {
            if (_activeOnEnable) {
                StartSparkle();
            }
        }

        /// <summary>
        /// Resetting before deactivating puts each sparkle back at its recorded position before it
        /// is hidden; the sparkles then wait for UpdateSparkes to activate them once the timer
        /// reaches their delay.
        /// </summary>
        public void StartSparkle() {
            foreach(Sparkle sparkle in _sparkles) {
                sparkle.CleanUp();
                sparkle.Activate(false);

                // For delays of 0 and 0.5 with a lifetime of 1, the end time becomes 1.5.
                if(sparkle.spawnDelay + _sparkleAliveTime > _maxTimer) {
                    _maxTimer = sparkle.spawnDelay + _sparkleAliveTime;
                }
            }
            _timer = 0f;

            _active = true;
        }

        /// <summary>
        /// Hides and resets each sparkle, then shows the GameObjects again while their flags stay
        /// false, leaving them visible at rest with the animation stopped.
        /// </summary>
        private void CleanUp() {
            foreach (Sparkle sparkle in _sparkles) {
                sparkle.Activate(false);
                sparkle.CleanUp();
                sparkle.transform.gameObject.SetActive(true);
            }

            _timer = 0f;
            _active = false;
        }

        public void Update() {
            // The animation runs only in play mode, even though the component also executes in the
            // editor.
            if (Application.isPlaying) {
                UpdateSparkes();
            }
        }

        private void UpdateSparkes() {
            // Looping with a positive delay extends the window past the end time; with an end of
            // 1.5 and a loop delay of 2, the window ends at 3.5.
            float max = _loop && _loopDelay > 0f ? _maxTimer + _loopDelay : _maxTimer;
            // Keeps updating while active or still inside the window, so a stopped run still
            // advances the timer until it passes the window.
            if (_timer <= max || _active) {
                foreach (Sparkle sparkle in _sparkles) {
                    // Activation happens once per run: the flag stays true after the sparkle is
                    // hidden, so it is not shown again until StartSparkle clears it.
                    if (!sparkle.isActivated && _timer >= sparkle.spawnDelay) {
                        sparkle.Activate();
                    }

                    if (sparkle.isActivated) {
                        // Once the lifetime has passed since the spawn delay, only the GameObject
                        // is hidden; the transform keeps its last animated values until the next
                        // reset.
                        if (_timer - sparkle.spawnDelay >= _sparkleAliveTime) {
                            sparkle.transform.gameObject.SetActive(false);
                        }
                        else {
                            // Rotation curves are read at the total timer rather than at the
                            // sparkle's own progress, and their values are added every frame, so
                            // the total spin depends on how many frames run.
                            sparkle.transform.localEulerAngles = new Vector3(sparkle.transform.localEulerAngles.x + _sparkleXRotationCurve.Evaluate(_timer), 
                                sparkle.transform.localEulerAngles.y + _sparkleYRotationCurve.Evaluate(_timer),
                                sparkle.transform.localEulerAngles.z + _sparkleZRotationCurve.Evaluate(_timer));

                            // Progress through the sparkle's lifetime, from 0 to 1; with a delay
                            // of 0.5, a lifetime of 1 and a timer of 0.75, perc is 0.25.
                            float perc = (_timer - sparkle.spawnDelay) / _sparkleAliveTime;
                            sparkle.transform.localScale = new Vector3(_sparkleScaleCurve.Evaluate(perc),
                                _sparkleScaleCurve.Evaluate(perc), _sparkleScaleCurve.Evaluate(perc));

                            // Movement curve values are added to the current position every frame,
                            // so offsets accumulate until CleanUp restores the recorded position;
                            // Z is left unchanged.
                            sparkle.transform.position = new Vector3(sparkle.transform.position.x + _sparkleXMovementCurve.Evaluate(perc),
                                sparkle.transform.position.y + _sparkleYMovementCurve.Evaluate(perc),
                                sparkle.transform.position.z);

                            // Only alpha comes from the fade curve; the graphic's RGB is kept.
                            if (sparkle.image != null) {
                                sparkle.image.color = new Color(sparkle.image.color.r, sparkle.image.color.g, sparkle.image.color.b, _sparkleFadeCurve.Evaluate(perc));
                            }
                        }
                    }
                }

                if (Application.isPlaying) {
                    // After the last sparkle ends, a loop with no delay restarts at once, a
                    // delayed loop waits until the timer reaches the extended window, and a run
                    // that does not loop clears the active flag.
                    if (_timer >= _maxTimer) {
                        //Loop
                        if (_loop) {
                            if (_loopDelay > 0f) {
                                if (_timer >= max) {
                                    StartSparkle();
                                }
                            }
                            else {
                                StartSparkle(); 
                            }
                        }
                        else {
                            _active = false;
                        }
                    }

                    // The timer advances after the checks, so a restart in this frame begins the
                    // next run at deltaTime rather than at zero.
                    _timer += Time.deltaTime;
                }
            }
        }

        #endregion
    }
}
