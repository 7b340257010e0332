/*
 * Shows the current campaign quest in a panel that can be full size or minimized, with a claim
 * button when rewards are waiting. Awake wires the hide, show and claim buttons. Hide and show
 * switch the view and raise bubbleStyleChanged, while claim only plays a sound and raises
 * claimButtonClicked, leaving the reward logic to its listener. Refresh pulls the current quest
 * from QuestManager and chooses between the complete panel and the quest panel, and between the
 * claim button and the progress text. It then reapplies the stored view style, which
 * DisplayBubbleWithStyle applies to the full-size and minimized panels and records for
 * GetDisplayStyle.
 */
using System;
using System.Collections.Generic;
using ElriNix;
using QuestForBuds;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class QuestDisplay : MonoBehaviour
{
    #region Public fields
    public Action claimButtonClicked;
    public Action bubbleStyleChanged;
    #endregion
    
    #region Serialized fields
    [SerializeField] private GameObject _fullSizeQuestPanel;
    [SerializeField] private GameObject _minimizedQuestPanel;
    [SerializeField] protected Button _hideQuestPanelButton;
    [SerializeField] protected Button _showQuestPanelButton;
    
    [SerializeField] private GameObject _questsCompletePanel;
    [SerializeField] private GameObject _currentQuestPanel;
    [SerializeField] private TextMeshProUGUI _currentGoal;
    [SerializeField] private TextMeshProUGUI _currentReward;
    [SerializeField] private TextMeshProUGUI _questProgress;
    [SerializeField] private Button _claimRewardButton;
    #endregion
    
    #region Private fields
    private DisplayStyle _displayStyle;
    #endregion
    
    #region Event methods
    public void Awake()
    {
        if( _hideQuestPanelButton != null )
        {
            _hideQuestPanelButton.onClick.AddListener(() =>
            {
                EtSingletonComponent<AudioManager>.instance.PlaySound( "CloseButton" );
              
                DisplayBubbleWithStyle( DisplayStyle.MINIMIZED );
                
                if( bubbleStyleChanged != null )
                {
                    bubbleStyleChanged();
                }
            } );
        }
        
        if( _showQuestPanelButton != null )
        {
            _showQuestPanelButton.onClick.AddListener(() =>
            {
                EtSingletonComponent<AudioManager>.instance.PlaySound( "ButtonTapped" );
                
                DisplayBubbleWithStyle( DisplayStyle.FULL_SIZE );
                
                if( bubbleStyleChanged != null )
                {
                    bubbleStyleChanged();
                }
            } );
        }
        
        if( _claimRewardButton != null )
        {
            _claimRewardButton.onClick.AddListener(() =>
            {
                EtSingletonComponent<AudioManager>.instance.PlaySound( "RewardClaimed" );
                
                claimButtonClicked();
            } );
        }
    }
    #endregion
    
    #region Public methods
    public void SetDisplayStyle( DisplayStyle style )
    {
        DisplayBubbleWithStyle( style );
    }
    
    public DisplayStyle GetDisplayStyle()
    {
        return _displayStyle;
    }
    
    /// <summary>
    /// Call this after the quest or reward state changes; a null current quest means the saved
    /// campaign index has run past its last quest, so the complete panel replaces the quest panel.
    /// </summary>
    public void Refresh()
    {
        Quest quest = QuestManager.Instance.currentClassicQuest;
        if( quest != null )
        {
            _questsCompletePanel.SetActive( false );
            _currentQuestPanel.SetActive( true );
            _currentGoal.gameObject.SetActive( true );
            _currentReward.gameObject.SetActive( true );

            // The serialized format strings wrap the quest name and the reward description; with
            // the default "{0}" the text is the value unchanged.
            _currentGoal.text = string.Format( _questTextFormat, quest.displayName );
            _currentReward.text = string.Format( _rewardTextFormat, quest.rewardDescription );
            
            // The reward state comes from the saved user data, not from the quest; while it is
            // set, the claim button takes the place of the progress text.
            if( CdGameManager.Instance.userData.questRewardsAvailable )
            {
                _claimRewardButton.gameObject.SetActive( true );
                _questProgress.gameObject.SetActive( false );
            }
            else
            {
                _claimRewardButton.gameObject.SetActive( false );
                _questProgress.gameObject.SetActive( true );
                string progressText = string.Empty;
                List<Quest.Progress> progressList = QuestManager.Instance.currentClassicQuest.GetProgress();
                // Each progress entry becomes "current/total, "; for entries 3 of 5 and 1 of 2 the
                // text is "3/5, 1/2, ", and the Substring below trims the trailing comma and space
                // to give "3/5, 1/2".
                foreach( Quest.Progress progress in progressList )
                {
                    progressText += progress.current + "/" + progress.total + ", ";
                }
                _questProgress.text = progressText.Substring( 0, progressText.Length - 2 );
            }
        }
        else
        {
            // Quests complete for our campaign!
            _questsCompletePanel.SetActive( true );
            _currentQuestPanel.SetActive( false );
        }
        
        // Reapplies the stored style so that the panel content changes above do not reset the
        // chosen view.
        DisplayBubbleWithStyle( _displayStyle );
    }
    #endregion
    
    #region Private methods
    /// <summary>
    /// Uses the same toggling rule as the character bubble: each known style sets both panels,
    /// skipping unassigned ones, and the style is stored even when no case matches.
    /// </summary>
    private void DisplayBubbleWithStyle( DisplayStyle style )
    {
        switch( style )
        {
            case DisplayStyle.FULL_SIZE:
            {
                if( _fullSizeQuestPanel != null )
                {
                    _fullSizeQuestPanel.gameObject.SetActive( true );
                }
                
                if( _minimizedQuestPanel != null )
                {
                    _minimizedQuestPanel.gameObject.SetActive( false );
                }
                break;
            }
            
            case DisplayStyle.MINIMIZED:
            {
                if( _fullSizeQuestPanel != null )
                {
                    _fullSizeQuestPanel.gameObject.SetActive( false );
                }
                
                if( _minimizedQuestPanel != null )
                {
                    _minimizedQuestPanel.gameObject.SetActive( true );
                }
                break;
            }

            case DisplayStyle.NONE:
            {
                if( _fullSizeQuestPanel != null )
                {
                    _fullSizeQuestPanel.gameObject.SetActive( false );
                }

                if( _minimizedQuestPanel != null )
                {
                    _minimizedQuestPanel.gameObject.SetActive( false );
                }
                break;
            }
        }
        
        _displayStyle = style;
    }
    #endregion
    
    #region Debug
    /// <summary>
    /// Format strings for the goal and reward lines, each given exactly one argument.
    /// </summary>
    [SerializeField]
    private string _questTextFormat = "{0}";
    [SerializeField]
    private string _rewardTextFormat = "{0}";
    #endregion
}
