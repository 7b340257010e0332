/*
 * Drives the quest screen: it binds character slot views inside a scroll view to the quest
 * characters, picks a featured character, keeps the classic quest bubble and the featured
 * character bubble from both being full size, and lets the player claim classic quest rewards one
 * popup at a time. Initialize must run first, since it fills the slot list and the first and last
 * scroll items that other methods read, and it subscribes to manager and user data events. A
 * notification count goes to the navigation base, built from pending rewards and from characters
 * unlocked or acquired while another screen showed.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using ElriNix;

namespace QuestForBuds
{
	/// <summary>
	/// UI controller for QUEST screen.
	/// </summary>
	public class QuestScreen : NavigationScreen
	{
		#region Internal Types

		/// <summary>
		/// Items that ModifyVisibilty can show or hide.
		/// </summary>
		public enum QuestScreenItem
		{
			Foreground_characters,
			Close_button
		}

		#endregion

		#region Properties

		/// <summary>
		/// Null when no unlocked character is still unacquired, or when UpdateFeaturedCharacter has
		/// not found one.
		/// </summary>
		public CharacterData featuredCharacter
		{
			get { return _featuredCharacter; }
		}

		#endregion

		#region Fields

		[Header("References")]
		[SerializeField] private ScrollRect		_scrollRect;
		[SerializeField] private RectTransform	_background;
		[SerializeField] private GameObject		_questPanel;
		[SerializeField] private Transform		_dialogContainer;

		[Header("Floyd's")]
		[SerializeField] private QuestDisplay	_classicQuestDisplay;

		[Header( "Featured Character" )]
		[SerializeField] private GameObject				_featuredCharacterPanel;
		[SerializeField] private Image					_featuredCharacterImg;
		[SerializeField] private Button					_featuredCharacterButton;
		[SerializeField] private CharacterBubbleDisplay _characterBubbleDisplay;
		private CharacterData							_featuredCharacter;

		[Header("Tweakables")]
		[SerializeField, Tooltip("The screen jumps to show the first character when it opens. Change this value to offset that final position.")]
		private float _bottomOfScrollViewOffset;

		[Header("FTUE display tweaks")]
		[SerializeField] private Transform[]		_foregroundItems;

		/// <summary>
		/// Every child of the scroll content that carries a CharacterSlotView, in bottom-to-top
		/// order, including slots left without a character.
		/// </summary>
		private List<CharacterSlotView>				_characterSlots;
		private Transform							_firstScrollViewItem;
		private Transform							_lastScrollViewItem;

		/// <summary>
		/// Quest whose rewards were last being claimed; TryClaimNextReward compares it with the
		/// current classic quest to notice a quest change.
		/// </summary>
		private Quest								_currentQuestWithRewards;
		private ContraptionDialog					_contraptionDialog;

		/// <summary>
		/// Set only when the event arrives while another screen is current; each adds one to the
		/// notification count until OnScreenEnter clears it.
		/// </summary>
		private bool								_undiscoveredUnlockedCharacter;
		private bool								_undiscoveredAcquiredCharacter;
		#endregion

		#region Operations

		public override void Initialize()
		{
			base.Initialize();

			// Children are read once here, so scroll content items added later are not seen as
			// first or last.
			_firstScrollViewItem = _scrollRect.content.GetChild( 0 );
			_lastScrollViewItem = _scrollRect.content.GetChild( _scrollRect.content.childCount - 1 );

			_characterSlots = new List<CharacterSlotView>();
			CharacterSlotView crtCharacterView;
			int crtIndex = 0;

			List<CharacterData> allCharacters = EtSingletonComponent<QuestManager>.instance.questCharacters;

			// Children are walked from last to first so the bottom item gets the first quest
			// character. For example, if children 4, 2 and 1 hold slot views and two characters
			// exist, child 4 gets character 0, child 2 gets character 1, and child 1 is listed but
			// never initialized.
			for ( int i = _scrollRect.content.childCount - 1; i >= 0; i-- )
			{
				crtCharacterView = _scrollRect.content.GetChild( i ).GetComponent<CharacterSlotView>();
				if ( crtCharacterView != null )
				{
					if (crtIndex < allCharacters.Count)
					{
						crtCharacterView.Initialize( this, allCharacters[ crtIndex ] );
						crtIndex ++;
					}

					_characterSlots.Add( crtCharacterView );
				}
			}

			_scrollRect.onValueChanged.AddListener( OnScrolling );

			UpdateFeaturedCharacter();
			
			EtSingletonComponent<QuestManager>.instance.onUnlockedCharacterChanged += HandleUnlockedCharacterChanged;
			
			EtSingletonComponent<QuestManager>.instance.onAcquiredCharacterChanged += HandleAcquiredCharacterChanged;

			_classicQuestDisplay.claimButtonClicked += TryClaimNextReward;
			// The two bubble handlers keep at most one display full size: the one that changed
			// keeps its style, the other is minimized, and then the background slot bubbles
			// follow.
			_classicQuestDisplay.bubbleStyleChanged += () =>
			{
				if (_classicQuestDisplay.GetDisplayStyle() == DisplayStyle.FULL_SIZE && _characterBubbleDisplay.GetDisplayStyle() == DisplayStyle.FULL_SIZE)
				{
					_characterBubbleDisplay.SetDisplayStyle(DisplayStyle.MINIMIZED);
				}

				RefreshBgCharacterBubbles();
			};

			_characterBubbleDisplay.bubbleStyleChanged += () =>
			{
				if (_classicQuestDisplay.GetDisplayStyle() == DisplayStyle.FULL_SIZE && _characterBubbleDisplay.GetDisplayStyle() == DisplayStyle.FULL_SIZE)
				{
					_classicQuestDisplay.SetDisplayStyle(DisplayStyle.MINIMIZED);
				}

				RefreshBgCharacterBubbles();
			};

			EtSingletonComponent<CdGameManager>.Instance.userData.onPropertyChanged += OnUserDataPropertyChangedHandler;

			// Publishes the starting badge count now that all subscriptions exist.
			ForceNotificationsRefresh();
		}

		void HandleUnlockedCharacterChanged(CharacterData unlockedCharacter)
		{
			// Changes seen while the quest screen is showing are not counted as undiscovered.
			if (EtSingletonComponent<ScreenManager>.instance.currentScreenID != ScreenID.Quest)
			{
				_undiscoveredUnlockedCharacter = true;
			}
			UpdateFeaturedCharacter();
			FireNotificationsChangedEvent( GetNotificationValue() );
		}

		void HandleAcquiredCharacterChanged(CharacterData acquiredCharacter)
		{
			if (EtSingletonComponent<ScreenManager>.instance.currentScreenID != ScreenID.Quest)
			{
				_undiscoveredAcquiredCharacter = true;
			}
			UpdateFeaturedCharacter();
			FireNotificationsChangedEvent( GetNotificationValue() );
		}

		void OnDestroy()
		{
			// A QuestManager already gone is not created again here.
			if (!EtSingletonComponent<QuestManager>.isAvailable())
				return;
			EtSingletonComponent<QuestManager>.instance.onUnlockedCharacterChanged -= HandleUnlockedCharacterChanged;
			EtSingletonComponent<QuestManager>.instance.onAcquiredCharacterChanged -= HandleAcquiredCharacterChanged;
		}

		void UpdateFeaturedCharacter()
		{
			// The first unlocked character not yet acquired, in unlockedCharacters order, becomes
			// featured; with none left the panel is hidden.
			foreach (CharacterData character in EtSingletonComponent<QuestManager>.instance.unlockedCharacters)
			{
				if (!character.isAcquired)
				{
					SetFeaturedCharacter(character);
					return;
				}
			}
			
			SetFeaturedCharacter(null);
		}

		void RefreshBgCharacterBubbles()
		{
			// Slot bubbles are hidden while either display is full size, and shown only when
			// neither is.
			if (_classicQuestDisplay.GetDisplayStyle() == DisplayStyle.FULL_SIZE || _characterBubbleDisplay.GetDisplayStyle() == DisplayStyle.FULL_SIZE)
			{
				foreach (CharacterSlotView characterSlot in _characterSlots)
				{
					characterSlot.HideBubble();
				}
			}
			else
			{
				foreach (CharacterSlotView characterSlot in _characterSlots)
				{
					characterSlot.ShowBubble();
				}
			}
		}

		public void SetFeaturedCharacter(CharacterData characterData)
		{
			// Without the panel or the image nothing changes, not even _featuredCharacter.
			if (_featuredCharacterPanel == null)
			{
				return;
			}

			if (_featuredCharacterImg == null)
			{
				return;
			}

			if (characterData != null)
			{
				_featuredCharacter				= characterData;

				if (characterData.foregroundSprite != null)
				{
					_featuredCharacterImg.sprite = characterData.foregroundSprite;
				}

				if (_characterBubbleDisplay != null && _classicQuestDisplay != null)
				{
					// A newly featured character takes the full size bubble, and the classic quest
					// display is minimized to match.
					_characterBubbleDisplay.SetDisplayStyle(DisplayStyle.FULL_SIZE);
					_characterBubbleDisplay.Refresh();

					_classicQuestDisplay.SetDisplayStyle(DisplayStyle.MINIMIZED);
					_classicQuestDisplay.Refresh();
				}

				_featuredCharacterPanel.SetActive(true);
			}
			else
			{
				_featuredCharacter				= null;
				_featuredCharacterPanel.SetActive(false);
			}
		}

		void OnUserDataPropertyChangedHandler(object sender, PropertyChangedEventArgs e)
		{
			// Only this property affects the count, so other user data changes are ignored.
			if (e.PropertyName == "questRewardsAvailable")
			{
				FireNotificationsChangedEvent( GetNotificationValue() );
			}
		}

		private int GetNotificationValue()
		{
			// Each of the three sources adds one, so the count ranges from 0 to 3; for example,
			// rewards waiting plus a character unlocked elsewhere gives 2.
			int finalValue = 0;

			if (EtSingletonComponent<CdGameManager>.Instance.userData.questRewardsAvailable)
			{
				finalValue++;
			}

			if (_undiscoveredUnlockedCharacter)
			{
				finalValue++;
			}

			if (_undiscoveredAcquiredCharacter)
			{
				finalValue++;
			}

			return finalValue;
		}

		public override void ForceNotificationsRefresh()
		{
			base.ForceNotificationsRefresh();
			FireNotificationsChangedEvent( GetNotificationValue() );
		}

		public override void OnScreenEnter()
		{
			base.OnScreenEnter();

			_undiscoveredUnlockedCharacter = false;
			_undiscoveredAcquiredCharacter = false;
			FireNotificationsChangedEvent( GetNotificationValue() );

			// The content is moved so the last scroll item, which holds the first character, is in
			// view. For example, a last item at local y -1200 with an offset of 100 puts the
			// content at y 1100.
			if ( _scrollRect != null && _lastScrollViewItem != null )
			{
				_scrollRect.content.localPosition = new Vector2( _lastScrollViewItem.localPosition.x, -_lastScrollViewItem.localPosition.y - _bottomOfScrollViewOffset );
			}

			if ( _background != null && _firstScrollViewItem != null )
			{
				_background.position = _firstScrollViewItem.position;
			}

			if ( _characterSlots != null )
			{
				for ( int i = 0; i < _characterSlots.Count; i ++ )
				{
					_characterSlots[i].Refresh();
				}
			}

			if ( _contraptionDialog != null )
			{
				_contraptionDialog.Refresh();
			}

			// Cleared so the first claim after entering claims straight away instead of only
			// recording the quest.
			_currentQuestWithRewards = null;

			if ( _classicQuestDisplay != null)
			{
				_classicQuestDisplay.SetDisplayStyle(DisplayStyle.FULL_SIZE);
				_classicQuestDisplay.Refresh();
			}

			if ( _characterBubbleDisplay != null )
			{
				// The featured bubble starts minimized because the classic display was just made
				// full size; with no featured character it is not shown.
				if ( _featuredCharacter != null )
				{
					_characterBubbleDisplay.SetDisplayStyle(DisplayStyle.MINIMIZED);
					_characterBubbleDisplay.Refresh();
				}
				else
				{
					_characterBubbleDisplay.SetDisplayStyle(DisplayStyle.NONE);
				}
			}

			RefreshBgCharacterBubbles();
		}

		private void OnScrolling( Vector2 scrollPercents )
		{
			// The background follows the first scroll item on every scroll so it stays aligned
			// with the content.
			_background.position = _firstScrollViewItem.position;
		}

		private void TryClaimNextReward()
		{
			if (EtSingletonComponent<CdGameManager>.Instance.userData.questRewardsAvailable)
			{
				// A reward is claimed only if the classic quest is the one already being claimed
				// or none is recorded yet; if the quest changed, this press only records the new
				// quest and the next press claims.
				if (_currentQuestWithRewards == EtSingletonComponent<QuestManager>.Instance.currentClassicQuest ||
				    _currentQuestWithRewards == null)
				{
					_currentQuestWithRewards = EtSingletonComponent<QuestManager>.Instance.currentClassicQuest;
				
					BaseItem reward = EtSingletonComponent<QuestManager>.Instance.ClaimNextClassicQuestReward();
					if (reward != null)
					{
						ShowQuestReward(reward);
					}
				}
				else
				{
					_currentQuestWithRewards = EtSingletonComponent<QuestManager>.Instance.currentClassicQuest;
				}
			}
			else
			{
				_currentQuestWithRewards = null;
			}

			_classicQuestDisplay.Refresh();
		}

		private void ShowQuestReward(BaseItem reward)
		{
			const string titleLabelKey = "Reward";
			const string subtitleLabelKey = "You got {0}x {1}!";

			// Card and currency rewards are granted at once, and their popups call
			// TryClaimNextReward when their action runs, chaining popups until rewards run out or
			// the quest changes; a crate is granted only inside its popup's action and does not
			// chain.
			if (reward as CrateItem != null)
			{
				var confirmationDialog =
					EtSingletonComponent<ScreenManager>.Instance.ShowDialogSync<ImageDialog>("Prefabs/PopUps/Confirmation Popup with Image");
				// The crate text uses QuantityMax because the granted amount is not known until
				// the action runs.
				confirmationDialog.Initialize(titleLabelKey, string.Format(subtitleLabelKey, reward.QuantityMax, reward.Name), reward.Sprite, null, () =>
				{
					EtSingletonComponent<QuestManager>.Instance.GiveRewardToPlayer(reward);
				}, true, false, false);
			}
			else if (reward as CardItem != null)
			{
				int quantity = EtSingletonComponent<QuestManager>.Instance.GiveRewardToPlayer(reward);

				CardView cardView = CardManager.BuildCardView((reward as CardItem).Card);

				var confirmationDialog =
					EtSingletonComponent<ScreenManager>.Instance.ShowDialogSync<PrefabDialog>("Prefabs/PopUps/Confirmation Popup with Prefab");
				confirmationDialog.Initialize(titleLabelKey, string.Format(subtitleLabelKey, quantity, reward.Name), cardView.gameObject, null, () =>
				{
					TryClaimNextReward();
				}, true, false, true);
			}
			else if (reward as CdCurrencyItem != null)
			{
				int quantity = EtSingletonComponent<QuestManager>.Instance.GiveRewardToPlayer(reward);
				ImageDialog confirmationDialog = EtSingletonComponent<ScreenManager>.Instance.ShowDialogSync<ImageDialog>("Prefabs/PopUps/Confirmation Popup with Image");
				confirmationDialog.Initialize(titleLabelKey, string.Format(subtitleLabelKey, quantity, reward.Name), reward.Sprite, null, () =>
				{
					CdCurrencyItem rewardAsCurrency = reward as CdCurrencyItem;
					// Player XP also starts a loot effect from the popup's position, sized from
					// the reward sprite.
					if (rewardAsCurrency.CurrencyType == CurrencyType.PlayerXp)
					{
						Vector2 posFrom = confirmationDialog.transform.position;
						Vector2 spriteSize = new Vector2(reward.Sprite.rect.width, reward.Sprite.rect.height);
						EtSingletonComponent<CardManager>.instance.StartPlayerXPLootEffect(quantity, posFrom, spriteSize);
					}
					TryClaimNextReward();
				}, true, false, true);
			}
		}

		public void ModifyVisibilty(QuestScreenItem item, bool visibility)
		{
			switch (item)
			{
				case QuestScreenItem.Foreground_characters:
				{
					if (_foregroundItems != null)
					{
						foreach (Transform foregroundItem in _foregroundItems)
						{
							if (foregroundItem != null)
							{
								foregroundItem.gameObject.SetActive(visibility);
							}
						}

						// Because the whole of OnScreenEnter runs, showing the items also clears
						// the undiscovered character flags and resets the scroll position and
						// reward tracking.
						if (visibility)
						{
							//The method disables and enables the characters in background.
							//OnScreenEnter is used because it alters the features for characters(it's basicaly the same).
							OnScreenEnter();
						}
					}
				}
				break;

				case QuestScreenItem.Close_button:
				{
					if (_closeButton != null)
					{
						_closeButton.gameObject.SetActive(visibility);
					}
				}
				break;
			}
		}

		#endregion
	}
}
