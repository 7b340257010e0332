/*
 * Drives one character portrait slot on the quest screen. Initialize stores the character and the
 * owning screen, subscribes to QuestManager's unlock and acquisition events, and wires the
 * portrait and both speech-bubble buttons to one click handler. Refresh and ShowCharacter choose
 * the sprite, the lock icon and which bubble is visible from the character's state, and Update
 * keeps a cooldown label ticking. A click either opens a ContraptionDialog or makes the quest
 * screen feature the character, and OnDestroy removes the event handlers Initialize added.
 */
using UnityEngine;
using UnityEngine.UI;
using ElriNix;
using SoltaVex.Services.Mentor;
using SoltaVex.Services.Time;

using System;

namespace QuestForBuds
{
    public class CharacterSlotView : MonoBehaviour
    {
        [SerializeField] Image _characterImage = null;
        [SerializeField] Button _characterButton = null;
        [SerializeField] Image _lockImage = null;
        [SerializeField] GameObject _questSpeechBubble = null;
        [SerializeField] Button _questBubbleButton = null;
        [SerializeField] GameObject _tradeSpeechBubble = null;
        [SerializeField] Button _tradeBubbleButton = null;
        /// <summary>
        /// Shows the time left until the contraption can be used again, or a ready text. Only
        /// RefreshCooldown writes it.
        /// </summary>
        [SerializeField] TMPro.TextMeshProUGUI _contraptionCooldownLabel = null;

        QuestScreen _questScreen;
        ContraptionDialog _contraptionDialog;


        /// <summary>
        /// Set only through Initialize. It stays null if Initialize returned early, and then
        /// Refresh hides the portrait and Update does nothing.
        /// </summary>
        public CharacterData characterData { get; private set; }


        /// <summary>
        /// Does nothing unless both arguments are non-null, so an early return leaves no
        /// subscriptions and no button listeners. It does not draw the slot, so the caller must
        /// call Refresh afterwards. Calling it twice adds the handlers and listeners twice.
        /// </summary>
        public void Initialize(QuestScreen questScreen, CharacterData characterData)
        {
            if (questScreen == null)
                return;
            if (characterData == null)
                return;

            this.characterData = characterData;
            _questScreen = questScreen;

            // The handlers compare against the stored character and are removed in OnDestroy.
            EtSingletonComponent<QuestManager>.instance.onUnlockedCharacterChanged += HandleCharacterChanged;

            EtSingletonComponent<QuestManager>.instance.onAcquiredCharacterChanged += HandleCharacterChanged;

            // All three buttons share one handler, so tapping a bubble acts exactly like tapping
            // the portrait.
            if (_characterButton != null)
                _characterButton.onClick.AddListener(HandleCharacterClicked);
            if (_questBubbleButton != null)
                _questBubbleButton.onClick.AddListener(HandleCharacterClicked);
            if (_tradeBubbleButton != null)
                _tradeBubbleButton.onClick.AddListener(HandleCharacterClicked);
        }

        public void Refresh()
        {
            if (characterData != null)
                ShowCharacter();
            else
                HideCharacter();
        }

        /// <summary>
        /// Assumes characterData is set; Refresh is the entry point that checks this. A locked
        /// character shows the locked sprite and lock icon with no bubble. An acquired character
        /// shows the trade bubble only if it has a contraption. An unlocked character that is not
        /// yet acquired shows the quest bubble only while its acquisition requirements exist and
        /// are not completed.
        /// </summary>
        public void ShowCharacter()
        {
            _characterImage.enabled = true;

            if (characterData.isUnlocked)
            {
                _characterImage.sprite = characterData.unlockedSprite;

                if (_lockImage != null)
                    _lockImage.gameObject.SetActive(false);

                if (characterData.isAcquired)
                {
                    if (characterData.contraptionData != null)
                    {
                        if (_questSpeechBubble != null)
                            _questSpeechBubble.SetActive(false);
                        if (_tradeSpeechBubble != null)
                            _tradeSpeechBubble.SetActive(true);
                        // Fills the label at once so it does not show stale text until the next
                        // Update.
                        RefreshCooldown();
                    }                    
                    else
                    {                        
                        if (_questSpeechBubble != null)
                            _questSpeechBubble.SetActive(false);
                        if (_tradeSpeechBubble != null)
                            _tradeSpeechBubble.SetActive(false);
                    }
                }
                else if (characterData.acquisitionRequirements != null && !characterData.acquisitionRequirements.isCompleted)
                {
                    if (_questSpeechBubble != null)
                        _questSpeechBubble.SetActive(true);
                    if (_tradeSpeechBubble != null)
                        _tradeSpeechBubble.SetActive(false);
                }                    
                else
                {
                    if (_questSpeechBubble != null)
                        _questSpeechBubble.SetActive(false);
                    if (_tradeSpeechBubble != null)
                        _tradeSpeechBubble.SetActive(false);
                }
            }
            else
            {
                _characterImage.sprite = characterData.lockedSprite;

                if (_lockImage != null)
                    _lockImage.gameObject.SetActive(true);

                if (_questSpeechBubble != null)
                    _questSpeechBubble.SetActive(false);
                if (_tradeSpeechBubble != null)
                    _tradeSpeechBubble.SetActive(false);
            }
        }

        /// <summary>
        /// Subtracts the TimeService clock from the next availability time in the user's
        /// contraption record. For example, available at 14:30:00 with now at 14:28:15 gives 1 min
        /// 45 s to format.
        /// </summary>
        private void RefreshCooldown()
        {
            if (_contraptionCooldownLabel == null)
                return;

            if (EtSingletonComponent<QuestManager>.instance.IsContraptionInCooldown(characterData))
            {
                var characterCardRecord = EtSingletonComponent<CdGameManager>.instance.userData.GetCharacterContraptionRecord(characterData);
                var time = characterCardRecord.NextContraptionAvailabilityTime(characterData.contraptionData);
                TimeSpan timeLeft = time - TimeService.instance.now;
                _contraptionCooldownLabel.text = FormattingUtilities.GetFormattedDigitalTime(timeLeft, false);
            }
            else
                _contraptionCooldownLabel.text = "Ready!";
        }

        /// <summary>
        /// Runs every frame, but only under the same condition that makes ShowCharacter show the
        /// trade bubble.
        /// </summary>
        void Update()
        {
            if(characterData == null)
                return;

            if(characterData.isAcquired && characterData.contraptionData != null)
                RefreshCooldown();
        }

        /// <summary>
        /// Leaves the speech bubbles as they are and hides only the portrait and the lock icon.
        /// </summary>
        public void HideCharacter()
        {
            _characterImage.enabled = false;
            if (_lockImage != null)
                _lockImage.gameObject.SetActive(false);
        }

        /// <summary>
        /// Acts only for an unlocked character on a slot that has a quest bubble. It redraws the
        /// whole slot, so which bubble appears still depends on the character's state.
        /// </summary>
        public void ShowBubble()
        {
            if (characterData == null)
                return;
            if (!characterData.isUnlocked)
                return;
            if (_questSpeechBubble == null)
                return;

            ShowCharacter();
        }

        /// <summary>
        /// Uses the same guards as ShowBubble. It hides both bubbles but keeps the sprite and the
        /// lock icon.
        /// </summary>
        public void HideBubble()
        {
            if (characterData == null)
                return;
            if (!characterData.isUnlocked)
                return;
            if (_questSpeechBubble == null)
                return;

            if (_questSpeechBubble != null)
                _questSpeechBubble.SetActive(false);
            if (_tradeSpeechBubble != null)
                _tradeSpeechBubble.SetActive(false);
        }

        /// <summary>
        /// Locked characters, and acquired characters without a contraption, ignore the click and
        /// play no sound.
        /// </summary>
        void HandleCharacterClicked()
        {
            if (characterData.isUnlocked)
            {
                if (characterData.isAcquired)
                {
                    if (characterData.contraptionData != null)
                    {
                        EtSingletonComponent<AudioManager>.instance.PlaySound("ButtonTapped");

                        // The dialog is created synchronously and then filled by Show. The
                        // onClosed subscription lets HandleDialogClosed drop the stored reference.
                        _contraptionDialog = ElriNix.EtSingletonComponent<ScreenManager>.Instance.ShowDialogSync<ContraptionDialog>("Prefabs/Dialogs/Contraption Dialog");
                        _contraptionDialog.Show(characterData);
                        _contraptionDialog.onClosed += HandleDialogClosed;
                    }                    
                }
                else
                {
                    if (_questScreen != null)
                    {
                        EtSingletonComponent<AudioManager>.instance.PlaySound("ButtonTapped");
                        // Without a quest screen, a click on a character that is not yet acquired
                        // is silent.
                        _questScreen.SetFeaturedCharacter(characterData);
                    }
                }
            }
        }

        void HandleDialogClosed(DialogBase dialog)
        {
            dialog.onClosed -= HandleDialogClosed;
            _contraptionDialog = null;
        }

        /// <summary>
        /// The events fire for every character, so reference equality keeps this slot from
        /// redrawing for the others.
        /// </summary>
        void HandleCharacterChanged(CharacterData changedCharacter)
        {
            if (changedCharacter == characterData)
                Refresh();
        }

        void OnDestroy()
        {
            // A QuestManager already gone is not created again here.
            if (!EtSingletonComponent<QuestManager>.isAvailable())
                return;
            var questManager = EtSingletonComponent<QuestManager>.instance;
            questManager.onUnlockedCharacterChanged -= HandleCharacterChanged;
            questManager.onAcquiredCharacterChanged -= HandleCharacterChanged;
        }
    }
}
