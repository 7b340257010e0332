/*
 * Tracks the player's progress through a linear campaign of classic quests, the unlocking and
 * acquiring of characters, and the use of character contraptions that spend cards or currency and
 * then cool down. Initialize must run first: it loads the quest at the saved quest index and
 * starts every character's unlock or acquisition quest, whose completion callbacks drive the rest.
 * A completed classic quest sets a saved rewards flag, and its rewards are then handed out one at
 * a time by index; after the last one the saved quest index advances and the next quest is loaded.
 * Characters move from unlocked to acquired in that order, and each step raises an event and arms
 * a one-shot sequence on the quest screen. A single shared timer raises the available-contraptions
 * event when the soonest running cooldown ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElriNix;
using SoltaVex.Services.Mentor;
using SoltaVex.Services.Time;
using QuestForBuds;
using UnityEngine;

public class QuestManager : EtSingletonComponent<QuestManager>
{
    #region Public properties
    /// <summary>
    /// Both character events are raised on every unlock or acquire call for a character, even when
    /// that character was already in the list.
    /// </summary>
    public event Action<CharacterData> onUnlockedCharacterChanged;
    public event Action<CharacterData> onAcquiredCharacterChanged;
    /// <summary>
    /// Carries the current availableContraptions count.
    /// </summary>
    public event Action<int> onAvailableContraptionsChanged;
    public Quest currentClassicQuest
    {
        get { return _currentClassicQuest; }
    }
    public CharacterData[] allCharacters
    {
        get { return _allCharacters; }
    }
    /// <summary>
    /// Built once on first read from allCharacters, keeping those flagged for the quest screen; the
    /// cached list is not rebuilt afterwards.
    /// </summary>
    public List<CharacterData> questCharacters
    {
        get
        {
            if( _questCharacters == null )
            {
                _questCharacters = new List<CharacterData>();
                
                foreach( CharacterData characterData in EtSingletonComponent<QuestManager>.instance.allCharacters )
                {
                    if( characterData.includeInQuestScreen )
                    {
                        _questCharacters.Add( characterData );
                    }
                }
            }
            
            return _questCharacters;
        }
    }
    public List<CharacterData> unlockedCharacters
    {
        get { return _unlockedCharacters; }
    }
    public List<CharacterData> acquiredCharacters
    {
        get { return _acquiredCharacters; }
    }
    /// <summary>
    /// Counts acquired characters that have contraption data, a saved contraption record and no
    /// running cooldown; the count is recomputed on every read.
    /// </summary>
    public int availableContraptions
    {
        get 
        {
            int numAvailableContraptions = 0;
            foreach( CharacterData characterData in _acquiredCharacters )
            {
                if( characterData.contraptionData != null )
                {
                    ContraptionRecord record = CdGameManager.instance.userData.GetCharacterContraptionRecord( characterData );
                    if( record != null && !record.IsInCooldown( characterData.contraptionData ) )
                    {
                        numAvailableContraptions++;
                    }
                }
            }
        
            return numAvailableContraptions;
        }
    }
    #endregion
    
    
    #region Public methods
    public void Initialize()
    {
        UpdateClassicQuests();
        InitializeCharacterQuests();
    }
    
    /// <summary>
    /// Returns the reward at the saved reward index without advancing it, since GiveRewardToPlayer
    /// does the advancing. Returns null when there is no current quest or no rewards are pending.
    /// When the index is already past the last reward, as with a quest that has no rewards, it
    /// finishes the quest and returns null.
    /// </summary>
    public BaseItem ClaimNextClassicQuestReward()
    {
        BaseItem reward = null;
        
        if( _currentClassicQuest != null && CdGameManager.Instance.userData.questRewardsAvailable )
        {
            if ( CdGameManager.Instance.userData.currentQuestRewardIndex < _currentClassicQuest.rewards.Count() )
            {
                reward = _currentClassicQuest.rewards.ElementAt( CdGameManager.Instance.userData.currentQuestRewardIndex );
            }
            else
            {
                HandleFinishedClaimClassicQuestRewards();
            }
        }
    
        return reward;
    }
    
    /// <summary>
    /// Loops claim and give until a null reward comes back. Giving the last reward finishes the
    /// quest and loads the next one with the rewards flag cleared, so the next claim returns null.
    /// For a quest with two rewards: r0 is given at index 0 and the index becomes 1, then r1 is
    /// given and the index becomes 2, which equals the count and ends the quest.
    /// </summary>
    public void ClaimAllClassicQuestRewards()
    {
        BaseItem reward = ClaimNextClassicQuestReward();
        while( reward != null )
        {
            GiveRewardToPlayer( reward );
            reward = ClaimNextClassicQuestReward();
        }
    }
    
    public int GiveRewardToPlayer( BaseItem reward )
    {
        // For saved quest index 3 the item type is "classicQuest_3", and the index string "3" is
        // passed alongside the reward name.
        string itemType = "classicQuest" + "_" + CdGameManager.instance.userData.currentQuestIndex;
        int difference = reward.GiveToPlayer( itemType, CdGameManager.instance.userData.currentQuestIndex.ToString(), reward.Name );
        // The reward index advances only after GiveToPlayer returns.
        CdGameManager.instance.userData.currentQuestRewardIndex++;
        
        if( CdGameManager.instance.userData.currentQuestRewardIndex >= _currentClassicQuest.rewards.Count() )
        {
            HandleFinishedClaimClassicQuestRewards();
        }
        
        return difference;
    }
    
    /// <summary>
    /// Sends the award event, clears the current quest, advances the saved quest index and clears
    /// the rewards flag, then loads the quest at the new index; the reward index is left for
    /// HandleClassicQuestComplete to reset.
    /// </summary>
    public void HandleFinishedClaimClassicQuestRewards()
    {
        if( _currentClassicQuest != null )
        {
            AwardEvent awardEvent = new AwardEvent( "classicQuest", string.Empty, _currentClassicQuest.rewardDescription, _currentClassicQuest.rewardDescription, 0, 0, "classicQuest", _currentClassicQuest.displayName );
            Mentor.Instance.SendEvent( awardEvent );
            
            _currentClassicQuest = null; 
            CdGameManager.instance.userData.currentQuestIndex++;
            CdGameManager.instance.userData.questRewardsAvailable = false;
        }
    
        UpdateClassicQuests();
    }
    
    public bool IsContraptionInCooldown( CharacterData character )
    {
        ContraptionData contraptionData = character.contraptionData;
        ContraptionRecord characterContraptionRecord = CdGameManager.instance.userData.GetCharacterContraptionRecord( character );
        return characterContraptionRecord.IsInCooldown( contraptionData );
    }
    
    /// <summary>
    /// Checks card and currency inputs without spending anything. It first snapshots the owned
    /// count of each distinct non-null card offered, taking 0 for a locked card. Card input items
    /// then take the offered cards in slot order and subtract their required amount from the
    /// snapshot, so a card offered in several slots must cover the total: owning 5 of a card with
    /// two slots needing 3 each leaves 2 after the first slot and fails the second. cardInputs
    /// needs at least one entry per card input item.
    /// </summary>
    public bool IsContraptionInputRequirementsValid( CharacterData character, List<CardData> cardInputs )
    {
        ContraptionData contraptionData = character.contraptionData;
        Dictionary<CardData, int> currentPlayerCardState = new Dictionary<CardData, int>();
        foreach( CardData card in cardInputs )
        {
            if( card != null )
            {
                int cardCount = 0;
                UserCardRecord ownedCardRecord = CdGameManager.instance.userData.ownedCards.GetData( card.name );
                if( ownedCardRecord.isUnlocked )
                {
                    cardCount = ownedCardRecord.count;
                }
                
                if( !currentPlayerCardState.ContainsKey( card ) )
                {
                    currentPlayerCardState.Add( card, cardCount );
                }
            }
        }
        
        int cardQuantity = 0;
        // Once set to false it stays false; the loop keeps going rather than exiting early.
        bool valid = true;
        
        int slotIndex = 0;
        foreach( ContraptionBaseInputData inputItem in contraptionData.inputItems )
        {
            ContraptionCardInputData cardInput = inputItem as ContraptionCardInputData;
            ContraptionExplicitCardInputData explicitCardInput = inputItem as ContraptionExplicitCardInputData;
            if( cardInput != null || explicitCardInput != null )
            {
                CardData inputCard = cardInputs[ slotIndex ];
                if( inputCard != null )
                {
                    cardQuantity = 0;
                    if( currentPlayerCardState.TryGetValue( inputCard, out cardQuantity ) )
                    {
                        if( cardQuantity >= inputItem.requiredAmount )
                        {
                            currentPlayerCardState[ inputCard ] = cardQuantity - inputItem.requiredAmount;
                        }
                        else
                        {
                            valid = false;
                        }
                    }
                    else
                    {
                        valid = false;
                    }
                }
                else
                {
                    valid = false;
                }
            
                // Only card input items consume a slot, so currency items placed between them do
                // not shift the slot index.
                slotIndex++;
            }
            else
            {
                ContraptionCurrencyInputData currencyInput = inputItem as ContraptionCurrencyInputData;
                if( currencyInput != null )
                {
                    float currentCurrency = CdGameManager.instance.userData.wallet.GetAmount( currencyInput.inputCurrency );
                    if( currentCurrency < currencyInput.requiredAmount )
                    {
                        valid = false;
                    }
                }
            }
        }
        
        return valid;
    }
    
    /// <summary>
    /// Returns false without spending anything when a cooldown is running or the inputs fail
    /// validation. Otherwise it stamps the usage time, deducts each card and currency input by its
    /// required amount, reschedules the cooldown timer and raises the availability event.
    /// </summary>
    public bool UseContraption( CharacterData character, List<CardData> cardInputs )
    {
        ContraptionData contraptionData = character.contraptionData;
        ContraptionRecord characterContraptionRecord = CdGameManager.instance.userData.GetCharacterContraptionRecord( character );
        
        if( characterContraptionRecord.IsInCooldown( contraptionData ) )
        {
            return false;
        }
        
        if( !IsContraptionInputRequirementsValid( character, cardInputs ) )
        {
            return false;
        }
        
        // RefreshAvailableContraptionTimer starts its trigger from this stamp.
        characterContraptionRecord.lastUsageTime = DateTime.Now;
        
        int slotIndex = 0;
        foreach( ContraptionBaseInputData inputItem in contraptionData.inputItems )
        {
            ContraptionCardInputData cardInput = inputItem as ContraptionCardInputData;
            ContraptionExplicitCardInputData explicitCardInput = inputItem as ContraptionExplicitCardInputData;
            if( cardInput != null || explicitCardInput != null )
            {
                CardData inputCard = cardInputs[ slotIndex ];
                if( inputCard != null )
                {
                    MentorInfo mentorInfo = new MentorInfo();
                    mentorInfo.currencyName = "cards";
                    // Negative amounts remove cards, and the MentorInfo records the same change
                    // with "trade" as its source.
                    mentorInfo.amount = - inputItem.requiredAmount;
                    mentorInfo.source = "trade";
                    mentorInfo.itemType = EnumHelper.GetCardTypeFromCardData( inputCard ).ToString();
                    mentorInfo.itemName = inputCard.name;
                    
                    CdGameManager.Instance.userData.ownedCards.AddCardCount( inputCard.name, -inputItem.requiredAmount, mentorInfo );
                }
                slotIndex++;
            }
            else
            {
                ContraptionCurrencyInputData currencyInput = inputItem as ContraptionCurrencyInputData;
                if( currencyInput != null )
                {
                    MentorInfo mentorInfo = new MentorInfo();
                    mentorInfo.currencyName = CurrencyEventManager.GetCurrencyName( currencyInput.inputCurrency );
                    mentorInfo.amount = - inputItem.requiredAmount;
                    mentorInfo.source = "trade";
                    mentorInfo.itemName = character.name;
                    
                    CdGameManager.instance.userData.wallet.AddAmount( currencyInput.inputCurrency, -inputItem.requiredAmount, mentorInfo );
                }
            }
        }
        
        // The new cooldown may end sooner than the one already tracked, so the timer is
        // rescheduled before the count event goes out.
        RefreshAvailableContraptionTimer();
        FireAvailableContraptionsChanged();
        
        return true;
    }
    #endregion
    
    
    #region Private properties
    /// <summary>
    /// Null before Initialize runs, and again once the saved campaign index passes the last quest.
    /// </summary>
    private Quest _currentClassicQuest;
    [SerializeField] private CharacterData[] _allCharacters;
    private List<CharacterData> _questCharacters;
    
    private List<Quest> _completedClassicQuests = new List<Quest>();
    
    private List<CharacterData> _unlockedCharacters = new List<CharacterData>();
    private List<CharacterData> _acquiredCharacters = new List<CharacterData>();
    
    private Timer _closerContraptionCooldownEnding;
    #endregion
    
    #region Private fields
    /// <summary>
    /// Ordered list of quests; the saved quest index picks the current entry.
    /// </summary>
    [SerializeField] private Campaign _campaign;
    #endregion
    
    #region Quest Management
    /// <summary>
    /// Does nothing while a quest is current. The completion callback is attached only when no
    /// rewards are pending, so a quest reloaded with unclaimed rewards is not started again.
    /// </summary>
    private void UpdateClassicQuests()
    {
        if( _currentClassicQuest == null )
        {
            int currentQuestIndex = CdGameManager.Instance.userData.currentQuestIndex;
            // An index at or past the quest count means the campaign is finished and leaves the
            // current quest null.
            _currentClassicQuest = ( currentQuestIndex < _campaign.quests.Count ) ? _campaign.quests[ currentQuestIndex ] : null;

            if( _currentClassicQuest != null && !CdGameManager.Instance.userData.questRewardsAvailable )
            {
                _currentClassicQuest.Initialize( HandleClassicQuestComplete );
            }
        }
    }
    
    /// <summary>
    /// Characters whose unlock quest is already complete are unlocked right away; the others wait
    /// for HandleCharacterUnlockQuestComplete.
    /// </summary>
    private void InitializeCharacterQuests()
    {
        // initialize all character's unlock requirements
        if( _allCharacters != null )
        {
            foreach( CharacterData characterData in _allCharacters )
            {
                if( characterData != null )
                {
                    BaseQuest unlockRequirements = characterData.unlockRequirements;
                    if( unlockRequirements != null )
                    {
                        unlockRequirements.Initialize( HandleCharacterUnlockQuestComplete );
                        if( unlockRequirements.isCompleted )
                        {
                            UnlockCharacter( characterData );
                        }
                    }
                    else
                    {
                        // Without an unlock requirement a character is unlocked at once, which also
                        // starts its acquisition quest; with no acquisition requirement either, it
                        // is acquired at once.
                        if( characterData.acquisitionRequirements != null )
                        {
                            UnlockCharacter( characterData );
                        }
                        else
                        {
                            // This path skips UnlockCharacter, so the character is acquired
                            // without entering the unlocked list or raising the unlock event.
                            InitializeCharacterAcquisitionQuest( characterData );
                        }
                    }
                }
            }
        }
    }
    #endregion
    
    #region Save data Management
    /// <summary>
    /// Adds the character once and raises the unlock event. It arms the character's unlock sequence
    /// for the next quest screen visit and plays it at once when that screen is showing. It then
    /// starts the acquisition quest, which may acquire the character straight away.
    /// </summary>
    private void UnlockCharacter( CharacterData characterData )
    {
        if( characterData == null )
        {
            return;
        }

        if( !_unlockedCharacters.Contains( characterData ) )
        {
            _unlockedCharacters.Add( characterData );
            Debug.Log( "QuestManager: " + characterData.characterName + " is unlocked!" );
        }
        
        if( onUnlockedCharacterChanged != null )
        {
            onUnlockedCharacterChanged( characterData );
        }
        
        // Happy dance!
        if( characterData.unlockSequence != null )
        {
            ScreenBase questScreen = ScreenManager.Instance.GetScreenFromScreenID( ScreenID.Quest );
            if( questScreen != null )
            {
                questScreen.ArmNextVisitOneShotSequence( characterData.unlockSequence );
            }

            if( ScreenManager.Instance.currentScreenID == ScreenID.Quest )
            {
                questScreen.AutoTriggerSequence();
            }
        }
        
        InitializeCharacterAcquisitionQuest( characterData );
    }
    
    private void FireAvailableContraptionsChanged()
    {
        if( onAvailableContraptionsChanged != null )
        {
            onAvailableContraptionsChanged( availableContraptions );
        }
    }
    
    /// <summary>
    /// Keeps one trigger aimed at the soonest cooldown end among acquired characters. The first
    /// cooling character creates it, and later ones amend it when it has already run out or when
    /// their end time is earlier. With cooldowns ending in 20 and then 5 minutes, in that order,
    /// the trigger is created for 20 minutes and then moved to 5.
    /// </summary>
    private void RefreshAvailableContraptionTimer()
    {
        foreach( CharacterData characterData in _acquiredCharacters )
        {
            if( characterData.contraptionData != null )
            {
                ContraptionRecord record = CdGameManager.instance.userData.GetCharacterContraptionRecord( characterData );
                if( record != null )
                {
                    if( record.IsInCooldown( characterData.contraptionData ) )
                    {
                        DateTime lastSave = record.lastUsageTime;
                        DateTime cooldownEndTime = record.NextContraptionAvailabilityTime( characterData.contraptionData );
                        if( _closerContraptionCooldownEnding == null )
                        {
                            // track the contraption cooldown ending
                            _closerContraptionCooldownEnding = TimeService.instance.CreateTrigger( 
                                lastSave,
                                cooldownEndTime,
                                FireAvailableContraptionsChanged,
                                false );
                        }
                        else if( _closerContraptionCooldownEnding.remainingTime == TimeSpan.Zero || cooldownEndTime < _closerContraptionCooldownEnding.scheduledTime )
                        {
                                
                            TimeService.instance.AmendTrigger( 
                                _closerContraptionCooldownEnding,
                                lastSave, 
                                cooldownEndTime,
                                FireAvailableContraptionsChanged, 
                                false, 
                                true );
                        }
                    }
                }
            }
        }
    }
    #endregion

    #region Character Management
    /// <summary>
    /// Pushes the character into the current character list and calls the character discovered callbacks.
    /// </summary>
    private void AcquireCharacter( CharacterData characterData )
    {
        // Works like UnlockCharacter, but also reschedules the cooldown timer and, for characters
        // with a contraption, raises the availability event, since the count can grow by one.
        if( characterData == null )
        {
            return;
        }

        if( !_acquiredCharacters.Contains( characterData ) )
        {
            _acquiredCharacters.Add( characterData );
            Debug.Log( "QuestManager: " + characterData.characterName + " is acquired!" );
        }
        
        if( onAcquiredCharacterChanged != null )
        {
            onAcquiredCharacterChanged( characterData );
        }
        
        RefreshAvailableContraptionTimer();
        
        if( characterData.contraptionData != null )
        {
            FireAvailableContraptionsChanged();
        }
        
        // Happy dance!
        if( characterData.acquiredSequence != null )
        {
            ScreenBase questScreen = ScreenManager.Instance.GetScreenFromScreenID( ScreenID.Quest );
            if( questScreen != null )
            {
                questScreen.ArmNextVisitOneShotSequence( characterData.acquiredSequence );
            }
            
            if( ScreenManager.Instance.currentScreenID == ScreenID.Quest )
            {
                questScreen.AutoTriggerSequence();
            }
        }
    }
    
    /// <summary>
    /// A missing acquisition quest, or one already complete, acquires the character at once;
    /// otherwise HandleCharacterAcquisitionQuestComplete does it later.
    /// </summary>
    private void InitializeCharacterAcquisitionQuest( CharacterData characterData )
    {
        if( characterData == null )
        {
            return;
        }
        
        CharacterQuest characterQuest = characterData.acquisitionRequirements;
        if( characterQuest != null )
        {
            characterQuest.Initialize( HandleCharacterAcquisitionQuestComplete );

            if( characterQuest.isCompleted )
            {
                AcquireCharacter( characterData );
            }
        }
        else
        {
            AcquireCharacter( characterData );
        }
    }
    #endregion
    
    #region Quest Callbacks
    /// <summary>
    /// Only the current quest sets the saved rewards flag and resets the reward index to 0. Because
    /// the current quest stays set until all its rewards are given, the UpdateClassicQuests call
    /// leaves it in place.
    /// </summary>
    private void HandleClassicQuestComplete( Quest quest )
    {
        if( quest == _currentClassicQuest )
        {
            // The quest index is zero-based, so index 2 reports 3 quests completed out of the
            // campaign's quest count.
            int completedQuestCount = CdGameManager.Instance.userData.currentQuestIndex + 1;

            QuestEndEvent questEvent = new QuestEndEvent( quest.displayName, "classicQuest", completedQuestCount, _campaign.quests.Count, true );
            Mentor.Instance.SendEvent( questEvent );

            CdGameManager.Instance.userData.questRewardsAvailable = true;
            CdGameManager.Instance.userData.currentQuestRewardIndex = 0;
        }
        
        _completedClassicQuests.Add( quest );
        UpdateClassicQuests();
    }
    
    /// <summary>
    /// Finds the character whose unlock quest is this same object and unlocks only the first match;
    /// null or incomplete quests are ignored.
    /// </summary>
    private void HandleCharacterUnlockQuestComplete( BaseQuest quest )
    {
        if( quest == null )
        {
            return;
        }

        if( !quest.isCompleted )
        {
            return;
        }
        
        foreach( CharacterData characterData in _allCharacters )
        {
            if( characterData != null )
            {
                BaseQuest characterQuest = characterData.unlockRequirements;
                if( characterQuest == quest )
                {
                    UnlockCharacter( characterData );
                    return;
                }
            }
        }
    }

    private void HandleCharacterAcquisitionQuestComplete( BaseQuest quest )
    {
        if( quest == null )
        {
            return;
        }
        
        if( !quest.isCompleted )
        {
            return;
        }

        CharacterQuest characterQuest = quest as CharacterQuest;
        if( characterQuest == null )
        {
            return;
        }

        // Only unlocked characters are searched, so an acquisition quest that completes before its
        // character is unlocked acquires nothing here.
        foreach( CharacterData characterData in _unlockedCharacters )
        {
            if( characterData != null )
            {
                CharacterQuest acquisitionRequirements = characterData.acquisitionRequirements;
                if( acquisitionRequirements == characterQuest )
                {
                    AcquireCharacter( characterData );
                    return;
                }
            }
        }
    }
    #endregion
}
