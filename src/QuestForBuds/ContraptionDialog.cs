/*
 * Lets the player trade cards with an acquired character's contraption. Show fills the dialog from
 * the contraption data and the user's contraption record, previews the first output item, and
 * feeds the candidate list with the single input requirement. Each candidate click fills the next
 * input slot. Refresh and the trade button collect the filled slots and ask QuestManager to
 * validate or perform the trade. A successful trade grants the outputs with one popup per item,
 * sends a UseContraptionEvent and closes, and Update re-checks the cooldown every frame.
 */
using UnityEngine;
using UnityEngine.UI;

using ElriNix;
using SoltaVex.Services.Mentor;

using System;
using System.Collections.Generic;

namespace QuestForBuds
{
	public class ContraptionDialog : DialogBase
	{
        [Header("References")]
        [SerializeField] TMPro.TextMeshProUGUI _title = null;
        [SerializeField] TMPro.TextMeshProUGUI _descriptionLabel = null;
        [SerializeField] TMPro.TextMeshProUGUI _bubbleLabel = null;
        [SerializeField] Button _closeButton = null;
        /// <summary>
        /// Filled in order by OnCardClicked. When their count of selections is reached, the trade
        /// button appears.
        /// </summary>
        [SerializeField] PlayerCardView[] _inputCards = null;
        [SerializeField] PlayerCardView _outputCard = null;
        [SerializeField] GameObject _outputCurrencyContainer = null;
        [SerializeField] Image _outputCurrencyIcon = null;
        [SerializeField] Button _tradeButton = null;
        [SerializeField] GameObject _speechBubble = null;
        [SerializeField] Button _selectButton = null;
        [SerializeField] Button _inputCardContainerSelectButton = null;
        [SerializeField] Image _contraptionCharacter = null;
        [SerializeField] GameObject _cardsPanel = null;
        [SerializeField] FilteredCardListView _cardsCandidateView = null;
        [SerializeField] TMPro.TextMeshProUGUI _cooldownTimerLabel = null;
        /// <summary>
        /// One instance is created on the first click and then moved onto whichever candidate was
        /// clicked last.
        /// </summary>
        [SerializeField] GameObject _selectedCheckedPrefab = null;

        /// <summary>
        /// Fetched in Show. RefreshCooldown does nothing until it is set.
        /// </summary>
        ContraptionRecord _contraptionRecord;
        /// <summary>
        /// Slot that the next clicked card fills. It wraps back to 0 after passing the last slot.
        /// </summary>
        int selectedInputCardIndex = 0;
        GameObject _checkedSymbolGO;

        public CardData _selectedCard { get; private set; } = null;
        public CharacterData _characterData { get; private set; }
        /// <summary>
        /// Reused buffer that UpdateSelectedInputs rebuilds before each validation or trade.
        /// </summary>
        List<CardData> _selectedInputs = new List<CardData>();

        /// <summary>
        /// The trade button starts hidden, and the dialog stays inactive until Show activates it.
        /// </summary>
        void Awake()
        {
            if(_selectButton != null)
                _selectButton.onClick.AddListener(HandleSelectCardButton);
            if (_inputCardContainerSelectButton != null)
                _inputCardContainerSelectButton.onClick.AddListener(HandleSelectCardButton);

            if (_tradeButton != null)
            {
                _tradeButton.onClick.AddListener(HandleTradeCardButton);
                _tradeButton.gameObject.SetActive(false);
            }
            
            if(_closeButton != null)
                _closeButton.onClick.AddListener(HandleClose);

            gameObject.SetActive(false);
        }

        /// <summary>
        /// Requires contraption data with at least one output item, and only the first output
        /// decides the preview. Each call hides the input slots and the trade button, shows the
        /// speech bubble and closes the card panel before filling anything.
        /// </summary>
        public void Show(CharacterData characterData)
        {
            _characterData = characterData;
            _contraptionRecord = EtSingletonComponent<CdGameManager>.instance.userData.GetCharacterContraptionRecord(characterData);

            _title.text = _characterData.contraptionData.title;
            _descriptionLabel.text = _characterData.contraptionData.description;
            _bubbleLabel.text = _characterData.contraptionData.bubbleText;

            _contraptionCharacter.sprite = _characterData.foregroundSprite;
            
            if (_inputCards != null)
            {                
                foreach (PlayerCardView pcv in _inputCards)
                {
                    pcv.gameObject.SetActive(false);
                }
            }

            _tradeButton.gameObject.SetActive(false);

            _speechBubble.SetActive(true);
            _cardsPanel.SetActive(false);

            if (_characterData.contraptionData.outputItems[0].ItemType == ItemType.Card)
            {                
                CardData cardData = ((_characterData.contraptionData.outputItems[0]) as CardItem).Card;
                UserCardRecord userCardRecord = EtSingletonComponent<CdGameManager>.Instance.userData.ownedCards.GetData(cardData.name);
                _outputCard.SetData(cardData, userCardRecord);

                _outputCard.gameObject.SetActive(true);
                _outputCurrencyContainer.SetActive(false);
            }
            else if (_characterData.contraptionData.outputItems[0].ItemType == ItemType.Crate)
            {
                _outputCard.gameObject.SetActive(false);
                _outputCurrencyContainer.SetActive(false);                
            }
            else if (_characterData.contraptionData.outputItems[0].ItemType == ItemType.Currency)
            {
                // If the cast fails, the currency container is hidden rather than showing an old
                // sprite.
                var currencyItem = _characterData.contraptionData.outputItems[0] as CdCurrencyItem;
                if (currencyItem != null)
                {
                    _outputCurrencyIcon.sprite = currencyItem.Sprite;
                    _outputCurrencyContainer.SetActive(true);
                }
                else
                    _outputCurrencyContainer.SetActive(false);

                _outputCard.gameObject.SetActive(false);
            }
            else if (_characterData.contraptionData.outputItems[0].ItemType == ItemType.RandomCard)
            {
                // need to flip the card to show the back
                Vector3 turn = new Vector3(0, 180, 0);
                _outputCard.transform.Rotate(turn);

                _outputCard.gameObject.SetActive(true);
                _outputCurrencyContainer.SetActive(false);                
            }
            
            // The candidate list is set up only when there is exactly one input requirement. With
            // none or several, it keeps its earlier setup.
            if (_cardsCandidateView != null)
            {
                if (characterData.contraptionData.inputItems != null && characterData.contraptionData.inputItems.Count == 1)
                {
                    _cardsCandidateView.Initialize(characterData.contraptionData.inputItems[0], OnCardClicked);                    
                }
            }

            // Runs before activation. If the contraption is out of cooldown, this also runs
            // Refresh.
            RefreshCooldown();

            gameObject.SetActive(true);
        }

        /// <summary>
        /// Callback from the candidate list. It fills slot selectedInputCardIndex and then advances
        /// the index. For example, with two slots the first click fills slot 0 and the second fills
        /// slot 1. The index then reaches 2, equal to the slot count, which shows the trade button
        /// if no cooldown is running. A third click wraps back to slot 0.
        /// </summary>
        void OnCardClicked(UpgradableCardView cardView, CardData cardData)
        {
            if (_inputCards == null)
                return;

            EtSingletonComponent<AudioManager>.instance.PlaySound("ButtonTapped");

            // The wrap happens before use rather than after the increment, so the index can equal
            // the slot count right after the last slot fills and the check below can see it.
            if (selectedInputCardIndex >= _inputCards.Length)
                selectedInputCardIndex = 0;
            PlayerCardView pcv = _inputCards[selectedInputCardIndex];
            if (pcv == null)
                return;

            if (_checkedSymbolGO == null)
            {
                // Later clicks reparent this single instance, so only one check mark exists at a
                // time.
                _checkedSymbolGO = Instantiate(_selectedCheckedPrefab, Vector3.zero, Quaternion.identity);
            }

            if (_checkedSymbolGO != null)
            {
                _checkedSymbolGO.transform.SetParent(cardView.transform);
                _checkedSymbolGO.transform.localPosition = new Vector3(-54f, 135f, 0f);
                _checkedSymbolGO.transform.localScale = Vector3.one;
            }

            UserCardRecord userCardRecord = cardView.CardLevelData;
            pcv.SetData(cardData, userCardRecord);
            pcv.gameObject.SetActive(true);

            QuantityEvolutionView numberLabel = pcv.gameObject.GetComponentInChildren<QuantityEvolutionView>();
            if(numberLabel != null)
            {
                // Shows the count before and after the trade. For example, owning 7 copies with a
                // requirement of 3 shows 7 and 4. Every slot uses inputItems[0].
                int amt = userCardRecord.count - _characterData.contraptionData.inputItems[0].requiredAmount;
                numberLabel.SetData(userCardRecord.count, amt);
            }

            TradedQuantityView tradeLabel = pcv.gameObject.GetComponentInChildren<TradedQuantityView>();
            if (tradeLabel != null)
            {
                tradeLabel.SetData(_characterData.contraptionData.inputItems[0].requiredAmount);
            }

            _selectedCard = cardData;

            ++selectedInputCardIndex;
            if (_tradeButton != null && !EtSingletonComponent<QuestManager>.instance.IsContraptionInCooldown(_characterData) && selectedInputCardIndex == _inputCards.Length)
            {
                _tradeButton.gameObject.SetActive(true);
                _tradeButton.interactable = true;
            }
        }

        /// <summary>
        /// Trade is allowed only for a single-input contraption that is out of cooldown, when every
        /// input slot has card data and QuestManager accepts the cards in the slots. Otherwise the
        /// trade button is hidden and disabled. Nothing happens if the slots, the button or the
        /// character are missing.
        /// </summary>
        public void Refresh()
        {
            if (_cardsCandidateView != null)
                _cardsCandidateView.Refresh();

            if (_inputCards != null && _tradeButton != null && _characterData != null)
            {
                if (_characterData.contraptionData.inputItems != null && _characterData.contraptionData.inputItems.Count == 1)
                {
                    bool canTrade = !EtSingletonComponent<QuestManager>.instance.IsContraptionInCooldown(_characterData);
                    if (canTrade)
                    {
                        foreach (PlayerCardView pcv in _inputCards)
                        {
                            if (pcv.CardLevelData == null)
                                canTrade = false;
                        }
                    }
                    if (canTrade)
                    {
                        UpdateSelectedInputs();

                        canTrade = EtSingletonComponent<QuestManager>.instance.IsContraptionInputRequirementsValid(_characterData, _selectedInputs);
                    }

                    if (canTrade)
                    {
                        _tradeButton.gameObject.SetActive(true);
                        _tradeButton.interactable = true;
                    }
                    else
                    {
                        _tradeButton.gameObject.SetActive(false);
                        _tradeButton.interactable = false;
                    }
                }
            }
        }

        public void ShowCardContainer()
        {
            _cardsPanel.SetActive(true);
            _cardsCandidateView.Refresh();
        }

        /// <summary>
        /// Both select buttons share this handler. It swaps the select button and the speech bubble
        /// for the card panel.
        /// </summary>
        public void HandleSelectCardButton()
        {
            if(_cardsPanel == null)
                return;

            EtSingletonComponent<AudioManager>.instance.PlaySound("ButtonTapped");

            _selectButton.gameObject.SetActive(false);
            _cardsPanel.SetActive(true);
            _speechBubble.SetActive(false);
        }

        /// <summary>
        /// Collects only non-null slots that report IsDataSet, in slot order, so the list can be
        /// shorter than the slot array.
        /// </summary>
        void UpdateSelectedInputs()
        {
            _selectedInputs.Clear();
            if (_inputCards != null)
            {
                foreach (PlayerCardView pcv in _inputCards)
                {
                    if (pcv != null && pcv.IsDataSet())
                    {
                        _selectedInputs.Add(pcv.CardData);
                    }
                }
            }
        }

        public void HandleTradeCardButton()
        {
            if (_inputCards != null && _characterData != null)
            {
                EtSingletonComponent<AudioManager>.instance.PlaySound("ButtonTapped");

                UpdateSelectedInputs();

                // QuestManager decides the trade. Outputs are granted and the event is sent only
                // when it returns true.
                if (EtSingletonComponent<QuestManager>.instance.UseContraption(_characterData, _selectedInputs))
                {
                    int inputIndex = 0;

                    List<KeyValuePair<string, int>> inputsList = new List<KeyValuePair<string, int>>();
                    // Pairs each input requirement with the selected card at the same position, so
                    // _selectedInputs must hold at least as many cards as there are requirements.
                    foreach (var inputData in _characterData.contraptionData.inputItems)
                    {
                        CardData input = _selectedInputs[inputIndex];
                        inputsList.Add(new KeyValuePair<string, int>(input.name, inputData.requiredAmount));

                        ++inputIndex;
                    }

                    List<KeyValuePair<string, int>> outputsList = new List<KeyValuePair<string, int>>();
                    // RewardPlayer fills outputsList, including items expanded from random card
                    // outputs, before it goes into the event.
                    RewardPlayer(_characterData.contraptionData.outputItems, outputsList);

                    UseContraptionEvent evt = new UseContraptionEvent(_characterData.contraptionData.name, inputsList, outputsList);
                    Mentor.Instance.SendEvent(evt);


                    Close();                                      
                }
                else
                {
                    // On refusal the selection is cleared: the button is hidden, the index returns
                    // to the first slot, and all slots are hidden so the player picks again.
                    _tradeButton.gameObject.SetActive(false);
                    _tradeButton.interactable = false;

                    selectedInputCardIndex = 0;
                    foreach(PlayerCardView pcv in _inputCards)
                    {
                        if (pcv != null)
                        {                            
                            pcv.gameObject.SetActive(false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Grants each item and opens a confirmation popup for each grant. A card gets a card view
        /// built for its popup. A currency item gets an image popup if it has a sprite and a plain
        /// popup otherwise. A random card item is expanded through GetItems and handled by
        /// recursion. Other item types are skipped. Every granted name and amount is appended to
        /// outputList.
        /// </summary>
        void RewardPlayer(List<BaseItem> items, List<KeyValuePair<string, int>> outputList)
        {
            string title = "Deal!";
            CardItem cardItem = null;
            CdCurrencyItem currencyItem = null;
            GameObject displayedItem = null;

            foreach (BaseItem item in items)
            {
                cardItem = item as CardItem;
                if (cardItem != null)
                {
                    // The returned amount feeds both the event entry and the popup text.
                    int amt = item.GiveToPlayer("trade");
                    outputList.Add(new KeyValuePair<string, int>(item.Name, amt));

                    displayedItem = CardManager.BuildCardView(cardItem.Card, null).gameObject;
                    if (displayedItem != null)
                    {
                        string msg = $"{_characterData.characterName} gave you {amt}x {cardItem.Card.name}!";

                        PrefabDialog d = EtSingletonComponent<ScreenManager>.Instance.ShowDialogSync<PrefabDialog>("Prefabs/PopUps/Confirmation Popup with Prefab", true);
                        d.Initialize(title, msg, displayedItem, null, () =>
                        {
                            // The card view exists only for the popup, so the popup's callback
                            // destroys it.
                            GameObject.Destroy(displayedItem);
                        }, true, false, false);
                    }
                }
                else
                {
                    CdRandomCardItem randomCardItem = item as CdRandomCardItem;
                    if (randomCardItem != null)
                    {
                        List<BaseItem> newItems = randomCardItem.GetItems();
                        if (newItems != null && newItems.Count > 0)
                            RewardPlayer (newItems, outputList);
                    }
                    else
                    {
                        currencyItem = item as CdCurrencyItem;
                        if (currencyItem != null)
                        {
                            int amt = item.GiveToPlayer("trade");
                            outputList.Add(new KeyValuePair<string, int>(item.Name, amt));

                            string msg = $"{_characterData.characterName} gave you {amt}x {item.Name}!";

                            if (item.Sprite != null)
                            {
                                ImageDialog d = EtSingletonComponent<ScreenManager>.Instance.ShowDialogSync<ImageDialog>("Prefabs/PopUps/Confirmation Popup with Image", true);
                                d.Initialize(title, msg, item.Sprite, null, null, true, false, true, okBtnSfx: "CloseButton");
                            }
                            else
                            {
                                BasicDialog bd = EtSingletonComponent<ScreenManager>.Instance.ShowDialogSync<BasicDialog>("Prefabs/PopUps/Confirmation Popup", true);
                                bd.Initialize(title, msg, null, null, okBtnSfx: "CloseButton");
                            }
                        }
                        
                    }
                }
            }
        }

        public void HandleClose()
        {
            EtSingletonComponent<AudioManager>.instance.PlaySound("CloseButton");

            // Close is inherited, since this class does not define it.
            Close();
        }

        /// <summary>
        /// Uses the local clock DateTime.Now. For example, available at 10:05:00 with now at
        /// 10:02:30 gives 2 min 30 s. During cooldown the trade button is only made
        /// non-interactable, not hidden. Out of cooldown it calls Refresh, so through Update the
        /// trade rules are re-checked every frame.
        /// </summary>
        private void RefreshCooldown()
        {
            if (_contraptionRecord == null)
                return;
            if (_cooldownTimerLabel == null)
                return;

            if (_contraptionRecord.IsInCooldown(_characterData.contraptionData))
            {
                var time = _contraptionRecord.NextContraptionAvailabilityTime(_characterData.contraptionData);
                TimeSpan timeLeft = time - System.DateTime.Now;
                _cooldownTimerLabel.text = FormattingUtilities.GetFormattedDigitalTime(timeLeft, false);
                _tradeButton.interactable = false;
            }
            else
            {
                _cooldownTimerLabel.text = "Ready!";
                Refresh();
            }
        }

        /// <summary>
        /// Runs only while the dialog's object is active, which Show and Awake control.
        /// </summary>
        void Update()
        {
            RefreshCooldown();
        }
    }
}
