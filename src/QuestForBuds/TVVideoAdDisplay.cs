/*
 * Video ad display shown as a TV. It hides its image while there is no ad or an ad is running, and
 * shows a watch button only when an ad is ready. When no ad is playing, a click on a ready ad
 * either plays the ad directly, if the ad manager has popups disabled, or first asks the player.
 * The first time it asks through a one-shot intro sequence and later through a confirmation popup,
 * and each of these plays the ad from its callback.
 */
using UnityEngine;
using UnityEngine.UI;
using ElriNix;
using SoltaVex.PlotPoints;

namespace QuestForBuds 
{
    public class TVVideoAdDisplay : VideoAdDisplay
    {
        #region Unity members
        
        [Header("TVVideoAdDisplay References")]

        [SerializeField]
        protected Image _TVImage = null;

        [SerializeField]
        protected GameObject _watchButton = null;

	    [SerializeField] private PlotPointSequenceData _firstTimeIntroSequence = null;

        #endregion

        /// <summary>
        /// The base runs first. Then the image is hidden for NoAd and Running and shown for any
        /// other state, and the watch button is active only while _state is AdReady.
        /// </summary>
        protected override void SetState(State state)
        {
            base.SetState(state);

            if(state == State.NoAd || state == State.Running)
            {
                _TVImage.gameObject.SetActive(false);
            }
            else
            {
                _TVImage.gameObject.SetActive(true);
            }

            if(_state == State.AdReady)
            {
                _watchButton.SetActive(true);
            }
            else
            {
                _watchButton.SetActive(false);
            }
        }

        /// <summary>
        /// Clicks while an ad is playing, or before one is ready, do nothing.
        /// </summary>
        protected override void HandleClick()
        {
            // playing call to action after first TV click
            if (EtSingletonComponent<VideoAdsManager>.Instance.playingAd == false && _state == State.AdReady)
            {
                if (EtSingletonComponent<VideoAdsManager>.instance.arePopupsDisabled() == false)
                {
		            // On the first eligible click, the intro sequence, or the popup if the
		            // sequence is unset, leads to the ad. The sequence is then marked displayed,
		            // so every later click takes the popup branch.
		            if (EtSingletonComponent<CdGameManager>.instance.userData.isOneShotSequenceAlreadyDisplayed(_firstTimeIntroSequence) == false)
		            {
                        if (_firstTimeIntroSequence != null)
                        {
						    PlotPointDialog.ShowOverlaySequence(_firstTimeIntroSequence, () => {
                                EtSingletonComponent<VideoAdsManager>.Instance.PlayAd(_videoAdType);
                            });
					    }
                        else //Can't play PPS Sequence, displaying basic dialog
                        {
                            BasicDialog dialog = EtSingletonComponent<ScreenManager>.Instance.ShowDialogSync<BasicDialog>("Prefabs/PopUps/Confirmation Popup", true, false, null);
                            dialog.Initialize("speed bonus!", "Do you want 2x speed bonus? Watch now!", null, () =>
                            {
                		        EtSingletonComponent<VideoAdsManager>.Instance.PlayAd(_videoAdType);
                            },
                            false, false, null, null, "ButtonTapped", "CloseButton");
                        }

                        EtSingletonComponent<CdGameManager>.instance.userData.MarkSequenceAsDisplayed(_firstTimeIntroSequence);
		            }
		            else
		            {
                        BasicDialog dialog = EtSingletonComponent<ScreenManager>.Instance.ShowDialogSync<BasicDialog>("Prefabs/PopUps/Confirmation Popup", true, false, null);
                        dialog.Initialize("speed bonus!", "Do you want 2x speed bonus? Watch now!", null, () =>
                        {
                		    EtSingletonComponent<VideoAdsManager>.Instance.PlayAd(_videoAdType);
                        },
                        false, false, null, null, "ButtonTapped", "CloseButton");
                    }

		            // The tap sound plays only on the popup paths, not when the ad plays directly.
		            EtSingletonComponent<AudioManager>.instance.PlaySound("ButtonTapped", -1, 1f);
                }
                else
                {
                    EtSingletonComponent<VideoAdsManager>.Instance.PlayAd(_videoAdType);
                }
            }
        }
    }
}
