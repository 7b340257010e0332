/*
 * Holds the single critter shown at a time and reacts to CritterManager's static appear and
 * collect events. When a critter appears, its prefab is loaded from Resources by name and spawned
 * as a child. The hit box turns on only after the critter's animator reaches Idle and the
 * container is visible. A tap is passed to CritterManager, whose collect event either plays a
 * currency loot explosion or opens a video-ad bubble; the bubble's yes and no answers go back to
 * CritterManager. Initialize subscribes the static events and OnDestroy removes them.
 */
using ElriNix;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using SoltaVex.Services.Mentor;

namespace QuestForBuds
{
    public class CritterContainer : MonoBehaviour
    {
        [SerializeField]
        private Button _critterHitBox = null;

        /// <summary>
        /// Only the width and height are used, as the size of the spawned loot.
        /// </summary>
        [SerializeField]
        private Rect _lootSize;

        [Header("Video Ad Bubble Settings")]
        [SerializeField]
        private GameObject _videoAdBubble = null;

        [SerializeField]
        private Button _bubbleYesButton = null;

        [SerializeField]
        private Button _bubbleNoButton = null;

        [SerializeField]
        private Button _bubbleLaterButton = null;

        [SerializeField]
        private Touchable _videoAdHideArea = null;

        private CritterView _currentCritter = null;

        /// <summary>
        /// Gates both whether the critter object is active and whether the hit box may be turned
        /// on.
        /// </summary>
        private bool _visible = false;

        public void Initialize()
        {
            _critterHitBox.onClick.AddListener(HandleTap);
            // Stays off until the critter reports it is ready through HandleCritterReady.
            _critterHitBox.enabled = false;
            
            _bubbleYesButton.onClick.AddListener(HandleWatchAd);
            _bubbleNoButton.onClick.AddListener(HandleDeclineAd);
            _bubbleLaterButton.onClick.AddListener(this.HideCritterBubble);
            
            // At this point there is no critter yet, so this only hides the bubble and its hide
            // area.
            this.RemoveCritterAndHideBubble();

            // Static events outlive this object, which is why OnDestroy removes these handlers.
            CritterManager.onCritterAppeared += HandleCritterAppeared;
            CritterManager.onCritterCollected += HandleCritterCollected;

            if (_videoAdHideArea != null)
            {
                _videoAdHideArea.OnTouchUp += HandleTouchAreaTapped;
            }
        }

        /// <summary>
        /// Hiding also turns the hit box off. Showing does not turn it on; that waits for the next
        /// HandleCritterReady.
        /// </summary>
        public void Show(bool show)
        {
            _visible = show;

            if (_currentCritter != null)
            {
                _currentCritter.gameObject.SetActive(_visible);
            }

            if (!_visible)
            {
                this.EnableCritterHitBox(false);
            }
        }

        public void OnDestroy()
        {
            CritterManager.onCritterAppeared -= HandleCritterAppeared;
            CritterManager.onCritterCollected -= HandleCritterCollected;

            if (_videoAdHideArea != null)
            {
                _videoAdHideArea.OnTouchUp -= HandleTouchAreaTapped;
            }
        }

        private void RemoveOldCritter()
        {
            if (_currentCritter != null)
            {
                Destroy(_currentCritter.gameObject);
                _currentCritter = null;
            }
        }

        public void HandleCritterAppeared(CritterData critter)
        {
            // Any previous critter is destroyed at once, so only one critter exists at a time.
            this.RemoveOldCritter();

            string critterPrefabName = critter.name;
            // The prefab must sit at Prefabs/Critters/<critter name> under a Resources folder and
            // carry a CritterView on its root.
            CritterView critterPrefab = Resources.Load<CritterView>("Prefabs/Critters/" + critterPrefabName);
            if (critterPrefab != null)
            {
                GameObject instance = Instantiate(critterPrefab.gameObject, Vector3.zero, Quaternion.identity, this.gameObject.transform);
                _currentCritter = instance.GetComponent<CritterView>();
                // Gives the view a back-reference so that reaching its Idle state can call
                // HandleCritterReady.
                _currentCritter.Initialize(this);
                EtSingletonComponent<ScreenManager>.Instance.plantsScreen.UpdateCritterVisibility(true);
                // The entry animation plays only while the container is visible.
                if (_visible)
                {
                    this._currentCritter.Enter();
                }
            }
            else
            {
                Debug.Log("Failed to load critter: " + critterPrefabName);
            }
        }

        public void HandleCritterReady(CritterView critter)
        {
            this.EnableCritterHitBox(true);
        }

        /// <summary>
        /// Disabling is always allowed, but enabling is only allowed while visible.
        /// </summary>
        private void EnableCritterHitBox(bool enable)
        {
            // Make sure we can't turn on the hitbox if we're not visible
            if (_visible || !enable)
            {
                _critterHitBox.enabled = enable;
            }
        }

        private void HandleTap()
        {
            // Turned off first so repeated taps don't reach CritterManager while the critter is
            // being collected.
            this.EnableCritterHitBox(false);
            EtSingletonComponent<CritterManager>.Instance.HandleCritterTapped();
        }

        private void HandleCritterCollected(CritterReward rewardType, float rewardAmount)
        {
            switch (rewardType)
            {
                case CritterReward.GameCurrency:
                    _currentCritter.Exit();

                    string currencyName = CurrencyType.Game.ToString();

                    List<LootExplosion.Loot> lootInfo = new List<LootExplosion.Loot>();
                    LootExplosion.Loot loot = new LootExplosion.Loot();
                    loot.spawningWorldLocation = transform.position;
					loot.size = new Vector2(_lootSize.width, _lootSize.height);
                    lootInfo.Add(loot);

                    // A negative offset of rewardAmount is registered under a group id and removed
                    // in the explosion's completion callback. Plant viewers are refreshed at both
                    // points so their values follow the offset.
                    int groupId = CdGameManager.Instance.userData.wallet.AddCurrencyOffset(CurrencyType.Game, -rewardAmount);
                    CdGameManager.Instance.ForceDataRefreshForPlantViewers();

                    LootExplosion.Explode(currencyName, rewardAmount, lootInfo, "Loot", null, null, null, () =>
                    {
                        CdGameManager.Instance.userData.wallet.ClearCurrencyOffset(CurrencyType.Game, groupId);
                        CdGameManager.Instance.ForceDataRefreshForPlantViewers();

                    }, true, groupId);
                    break;

                // The critter stays until the player answers. Yes and no remove it, while later
                // (or a tap on the hide area) only closes the bubble.
                case CritterReward.VideoAd:
                    _videoAdBubble.SetActive(true);
                    _videoAdHideArea.gameObject.SetActive(true);
                    break;
            }
        }

        private void HandleWatchAd()
        {
            EtSingletonComponent<CritterManager>.Instance.HandleVideoAdWatched();
            this.RemoveCritterAndHideBubble();
        }

        private void HandleDeclineAd()
        {
            EtSingletonComponent<CritterManager>.Instance.HandleVideoAdDeclined();
            this.RemoveCritterAndHideBubble();
        }

        private void RemoveCritterAndHideBubble()
        {
            if (_currentCritter != null)
            {
                _currentCritter.Exit();
            }

            _videoAdHideArea.gameObject.SetActive(false);
            _videoAdBubble.SetActive(false);
        }

        private void HandleTouchAreaTapped(UnityEngine.EventSystems.PointerEventData pointerData)
        {
            this.HideCritterBubble();
        }

        /// <summary>
        /// Turning the hit box back on, subject to visibility, lets the remaining critter be tapped
        /// again.
        /// </summary>
        private void HideCritterBubble()
        {
            this.EnableCritterHitBox(true);
            _videoAdHideArea.gameObject.SetActive(false);
            _videoAdBubble.SetActive(false);
        }
    }
}
