/*
 * Plays a level-up celebration. A star animation moves the shown level from the previous value to
 * the new one, then labels and glow rays appear, and the cards whose unlock level equals the new
 * level pop up face down and flip over one by one. Initialize must run before Show: it builds the
 * cards and wires the tap and fade handlers, and Show links the animator callbacks and starts the
 * star. The star animator reports state exits to HandleOnExit, which starts the card coroutine. A
 * tap either jumps straight to the final layout or, once the celebration is complete, fades the
 * dialog out, and the fade-out closes it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using ElriNix;
using UnityEngine.UI;
using TMPro;

namespace QuestForBuds
{	//!----------------------------------------------------------------------------------- TasteTest (LevelUpCelebrationDialog.cs)
	public class LevelUpCelebrationDialog : DialogBase, IAnimatorStateCallback
	{
		#region Constants members

		/// <summary>
		/// Two rows of up to three cards each, so at most six cards are built; with three or fewer,
		/// all of them go in the first row.
		/// </summary>
		private const int MAX_CARDS_PER_ROW = 3;

		#endregion Constants members


		#region Protected and private attributes and references 

		/// <summary>
		/// A tap that comes within this many seconds after Show is ignored, so an early tap does
		/// not jump straight to the final layout.
		/// </summary>
		[SerializeField, TooltipAttribute("Delay (s) before skipping the anim when tap")]
		protected float _ignoreTapDuration = 0.5f;

		/// <summary>
		/// Set by Show; while it stays MinValue, the tap delay check is skipped.
		/// </summary>
		private DateTime _startingTime = DateTime.MinValue;

		[SerializeField, TooltipAttribute("Delay (s) between cards to pop-up")]
		protected float _cardsPopupUpDelay = 0.5f;

		[SerializeField, TooltipAttribute("Delay (s) between last card pop-up and first card reveal")]
		protected float _cardsDelayBeforeReveal = 0.5f;

		[SerializeField, TooltipAttribute("Delay (s) between cards to reveal")]
		protected float _cardsRevelationDelay = 0.5f;

		[SerializeField, TooltipAttribute("Duration (s) for card revelation")]
		protected float _cardsRevelationDuration = 0.7f;

		[SerializeField]
		protected Animator _levelUpLabelAnimator;

		[SerializeField]
		protected Transform _levelUpTransform;

		[SerializeField]
		protected TextMeshProUGUI _levelUpTextLabel;

		[SerializeField]
		protected Animator _levelStarAnimator;

		[SerializeField]
		protected Transform _levelStarTransform;

		[SerializeField]
		protected Transform _playerLevelTransform;

		[SerializeField]
		protected Animator _unlockedLabelAnimator;

		[SerializeField]
		protected Transform _unlockedTransform;

		[SerializeField]
		protected TextMeshProUGUI _unlockedTextLabel;
		
		[SerializeField]
		protected FadeUI _fadeController;
		
		[SerializeField]
		protected Button _tapArea;
		
		[SerializeField]
		protected TextMeshProUGUI _levelText;

		[SerializeField]
		protected GameObject _glowRaysContainer;
		
		[SerializeField]
		protected Transform _1stCardsContainer;

		[SerializeField]
		protected Transform _2ndCardsContainer;

		/// <summary>
		/// Only the first accepted tap halts the animators.
		/// </summary>
		private bool _firstTap = true;

		private List<GameObject> _cardGameObjectsList = new List<GameObject>();

		/// <summary>
		/// Set by the card coroutine once every card is revealed, or by a tap that forces the final
		/// display; while it is true, a tap fades the dialog out.
		/// </summary>
		private bool _celebrationCompleted = false;

		/// <summary>
		/// Stays 0 when _levelText is not assigned, because Initialize only stores the level inside
		/// that check.
		/// </summary>
		private int _playerLevel = 0;

		#endregion Protected and private attributes and references



		#region Public methods
		/// <summary>
		/// Removing the listeners before adding one, and unhooking the fade handler before hooking
		/// it, keeps repeated calls from stacking handlers. The level text starts at the previous
		/// level, for example 7 when playerLevel is 8. It switches to the new level when the star
		/// leaves its old-level state or when a tap forces the final display.
		/// </summary>
		public void Initialize(int playerLevel)
		{
			if (_tapArea != null)
			{
				_tapArea.onClick.RemoveAllListeners();
				_tapArea.onClick.AddListener(HandlePlayerTap);
			}

			if (_fadeController != null)
			{
				_fadeController.onFadedOut -= HandleFadeOut;
				_fadeController.onFadedOut += HandleFadeOut;
			}
			
			if (_levelText != null)
			{
				_playerLevel = playerLevel;
				_levelText.text = (playerLevel - 1).ToString();
			}

			if (_glowRaysContainer != null)
			{
				// The glow rays stay hidden until the old-level state ends or the final display is
				// forced.
				_glowRaysContainer.SetActive(false);
			}
			
			if (_1stCardsContainer != null && _2ndCardsContainer != null)
			{
				GameObject cardPrefab = DataManager.instance.GetDialogPrefab("Prefabs/Cards/Card Presentation");
				if (cardPrefab != null)
				{
					InitializeUnlockedCards(playerLevel, cardPrefab);
				}
			}
		}
		#endregion Public methods


		#region Coroutines
		/// <summary>
		/// Shows the face-down cards and waits _cardsDelayBeforeReveal, then starts each card's
		/// reveal with _cardsRevelationDelay between starts. It polls once per frame until every
		/// card reports revelationCompleted, then marks the celebration complete. With no cards,
		/// the poll ends after one frame. If either container is missing, nothing happens, and
		/// completion can only come from a tap.
		/// </summary>
		private IEnumerator StartShowUpUnlockedCardsAnimation()
		{
			if (_1stCardsContainer != null && _2ndCardsContainer != null)
			{
				foreach (GameObject cardGO in _cardGameObjectsList)
				{
					cardGO.SetActive(true);
				}
				
				yield return new WaitForSeconds(_cardsDelayBeforeReveal);
				
				foreach (GameObject cardGO in _cardGameObjectsList)
				{
					CardPresentationView cardView = cardGO.GetComponent<CardPresentationView>();
					if(cardView != null)
					{
						cardView.StartCardRevelation(_cardsRevelationDuration);
						yield return new WaitForSeconds(_cardsRevelationDelay);
					}
				}

				bool cardsRevelationCompleted = false;
				while(cardsRevelationCompleted == false)
				{
					cardsRevelationCompleted = true;
					foreach (GameObject cardGO in _cardGameObjectsList)
					{
						CardPresentationView cardView = cardGO.GetComponent<CardPresentationView>();

						if (cardView != null)
						{
							// AND-ing with the running value means that one unfinished card keeps
							// the loop going for another frame.
							cardsRevelationCompleted = cardView.revelationCompleted && cardsRevelationCompleted;
						}
					}

					yield return new WaitForEndOfFrame();
				}

				_celebrationCompleted = true;

				yield break;
			}
		}
		#endregion

		#region private
		/// <summary>
		/// Collects the cards of every card type except Undefined whose UnlockLevel equals
		/// playerLevel, in enum order and then in provider order, and stops at six. Each card gets
		/// its data and is flipped face down. Then every card is parented to a row, set to unit
		/// scale and hidden until the coroutine shows it.
		/// </summary>
		private void InitializeUnlockedCards(int playerLevel, GameObject cardPrefab)
		{
			if(cardPrefab == null)
			{
				return;
			}

			List<CardData> cardDataList = null;
			Array cardTypeValues = Enum.GetValues(typeof(CardType));
			foreach (CardType cardType in cardTypeValues)
			{
				if (cardType != CardType.Undefined)
				{
					cardDataList = new List<CardData>(EtSingletonComponent<CdDatabaseDataProvider>.Instance.GetAllCards(cardType).Values.ConvertAll(x => x as CardData));
				
					for (int i = 0; i < cardDataList.Count; ++i)
					{
						CardData cardData = cardDataList[i];
						
						if (cardData != null)
						{
							// The count check caps the list at 2 * MAX_CARDS_PER_ROW, so any later
							// matches are dropped.
							if (cardData.UnlockLevel == playerLevel && _cardGameObjectsList.Count < 2 * MAX_CARDS_PER_ROW)
							{
								GameObject cardGameObject = Instantiate(cardPrefab);
								if (cardGameObject != null)
								{    
									// Instances without a CardPresentationView are not kept in the
									// list.
									CardPresentationView cardView = cardGameObject.GetComponent<CardPresentationView>();
									if (cardView != null)
									{
										cardView.SetData(cardData);
										// reversing a card for it to appear facing down
										cardView.FlipCardToReversedSide();
										
										_cardGameObjectsList.Add(cardGameObject);
									}
								}
							}
						}
					}
				}
			}
			
			if(_cardGameObjectsList.Count <= MAX_CARDS_PER_ROW)
			{
				foreach (GameObject cardGO in _cardGameObjectsList)
				{
					cardGO.transform.SetParent(_1stCardsContainer);
					cardGO.transform.localScale = Vector3.one;
					cardGO.SetActive(false);
				}
			}
			else
			{
				// The first row takes the larger half: 5 cards give 3 and 2, 4 cards give 2 and 2,
				// and 6 cards give 3 and 3.
				int secondRowCount = _cardGameObjectsList.Count / 2;
				int firstRowCount = _cardGameObjectsList.Count - secondRowCount;
				
				// placing cards in containers
				GameObject cardGameObject = null;
				for (int i = 0; i < _cardGameObjectsList.Count; i++)
				{
					cardGameObject = _cardGameObjectsList[i];
					
					if (i < firstRowCount)
					{
						cardGameObject.transform.SetParent(_1stCardsContainer);

						cardGameObject.transform.localScale = Vector3.one;
						
						cardGameObject.SetActive(false);
					}
					else
					{
						cardGameObject.transform.SetParent(_2ndCardsContainer);

						cardGameObject.transform.localScale = Vector3.one;
						
						cardGameObject.SetActive(false);
					}
				}
			}
		}

		/// <summary>
		/// The callbacks are assigned before the "Start" trigger so that HandleOnExit receives the
		/// star's state exits. The start time recorded here drives the tap delay check.
		/// </summary>
		public void Show()
		{
			SetupAnimationScriptReferences();

			_fadeController.FadeIn(false);
			gameObject.SetActive(true);

			_startingTime = System.DateTime.Now;
			
			_levelStarAnimator.SetTrigger("Start");

			EtSingletonComponent<AudioManager>.instance.PlaySound("PlayerLevelUp", -1, 1f);
		}
		
		private void SetupAnimationScriptReferences()
		{
			// Each AnimatorStateCallback behaviour on the star animator forwards to this dialog
			// through its callbackScript field.
			AnimatorStateCallback[] callbackScripts = _levelStarAnimator.GetBehaviours<AnimatorStateCallback>();

			foreach(AnimatorStateCallback callbackScript in callbackScripts)
			{
				callbackScript.callbackScript = this;
			}
		}

		/// <summary>
		/// Flips every card face up and activates it at once, skipping the staged reveal.
		/// </summary>
		private void ShowUnlockedCards()
		{
			if (_1stCardsContainer != null && _2ndCardsContainer != null)
			{
				foreach (GameObject cardGO in _cardGameObjectsList)
				{
					CardPresentationView cardView = cardGO.GetComponent<CardPresentationView>();

					if(cardView != null)
					{
						cardView.FlipCardToFaceSide();
					}

					cardGO.SetActive(true);
				}
			}
		}
		#endregion

		#region private animation management method
		private void StopAllAnimations()
		{
			_levelStarAnimator.Stop();
			_levelUpLabelAnimator.Stop();
			_unlockedLabelAnimator.Stop();
		}
		#endregion

		#region Action handlers
		/// <summary>
		/// A tap that comes before _ignoreTapDuration has passed since Show is dropped. The first
		/// accepted tap halts the animators. After that, if the celebration is not complete, a tap
		/// forces the final display and marks it complete, so the next tap fades out. If it is
		/// already complete, the tap starts the fade-out, whose handler closes the dialog.
		/// </summary>
		private void HandlePlayerTap()
		{
			// calculating delay since animation start
			if(_startingTime != DateTime.MinValue)
			{
				float delay = (float)(System.DateTime.Now - _startingTime).TotalSeconds;
			
				// ignoring failing quick tap => ignoring the popup when closing it starting in the final phase of the animation
				if(delay < _ignoreTapDuration)
				{
					return;
				}
			}
			
			// stopping running anims
			if(_firstTap)
			{
				StopAllAnimations();
				_firstTap = false;
			}

			if(_celebrationCompleted)
			{
				_fadeController.FadeOut();
			}
			else
			{
				// pushing the animation to the final phase
				SetFinalDisplay();

				_celebrationCompleted = true;
			}
		}

		/// <summary>
		/// Applies the end state the animations would reach: the new level text, glow rays on, the
		/// star and level at unit scale, the labels at world x = 0 and unit scale with their text
		/// shown, and the cards face up.
		/// </summary>
		private void SetFinalDisplay()
		{
			_levelText.text = _playerLevel.ToString();
			_glowRaysContainer.SetActive(true);

			// removing scaling
			if(_levelStarTransform != null )
			{
				_levelStarTransform.localScale = Vector3.one;
			}
			
			if(_playerLevelTransform != null )
			{
				_playerLevelTransform.localScale = Vector3.one;
			}

			if(_levelUpTransform != null )
			{
				Vector3 newPos = _levelUpTransform.position;
				newPos.x = 0;
				_levelUpTransform.position = newPos;

				_levelUpTransform.localScale = Vector3.one;

				if (_levelUpTextLabel != null)
				{
					_levelUpTextLabel.gameObject.SetActive(true);
				}
			}
			// moving unlocked grid & text to center
			if(_unlockedTransform != null )
			{
				Vector3 newPos = _unlockedTransform.position;
				newPos.x = 0;
				_unlockedTransform.position = newPos;

				_unlockedTransform.localScale = Vector3.one;

				if (_unlockedTextLabel != null)
				{
					_unlockedTextLabel.gameObject.SetActive(true);
				}
			}

			// showing unlocked cards in their face side
			ShowUnlockedCards();
		}

		/// <summary>
		/// Hooked to the fade controller in Initialize, so closing waits for the fade-out to
		/// finish.
		/// </summary>
		private void HandleFadeOut()
		{
			Close();
		}
		#endregion

		#region IAnimatorStateCallback implementation
		public void HandleOnEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
		}

		public void HandleOnUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
		}

		/// <summary>
		/// Only leaving the "BlueStar_OldLevel" state matters. The level text switches to the new
		/// level, both label animators start, the glow rays turn on and the card coroutine begins.
		/// The enter and update callbacks do nothing.
		/// </summary>
		public void HandleOnExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
			if (stateInfo.IsName("BlueStar_OldLevel"))
			{
				_levelText.text = _playerLevel.ToString();
				
				_levelUpLabelAnimator.SetTrigger ("Start");

				_unlockedLabelAnimator.SetTrigger("Start");

				_glowRaysContainer.SetActive(true);

				StartCoroutine(StartShowUpUnlockedCardsAnimation());
			}
		}
		#endregion
	} //<-----------------------------------------------------------------------------End of - LevelUpCelebrationDialog -
} //<------------------------------------------------------------------------------------------------------- Namespace -
