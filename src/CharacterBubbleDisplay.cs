/*
 * Shows a quest bubble for the character featured on the quest screen, switching between a
 * full-size and a minimized view. Awake wires the hide and show buttons so that a tap plays a
 * sound, switches the view and raises bubbleStyleChanged. SetDisplayStyle switches the view
 * without raising that event. Refresh fills in the goal, progress and reward preview from the
 * featured character's acquisition quest and reapplies the stored style, or falls back to
 * minimized. DisplayBubbleWithStyle is the single place that toggles the two bubble objects and
 * records the style that GetDisplayStyle returns.
 */
using System;
using ElriNix;
using QuestForBuds;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CharacterBubbleDisplay : MonoBehaviour
{
    #region Serialized fields
    [SerializeField] private GameObject _fullSizeBubble;
    [SerializeField] private GameObject _minimizedBubble;
    
    [SerializeField] protected Button _hideFullSizeButton;
    [SerializeField] protected Button _showFullSizeButton;
    
    [SerializeField] private TextMeshProUGUI _questGoal;
    [SerializeField] private TextMeshProUGUI _questProgress;
    [SerializeField] private Image _rewardPreview;
    #endregion
    
    #region Public fields
    /// <summary>
    /// Raised after a button tap changes the view, so listeners can read the new style through
    /// GetDisplayStyle; changes made through SetDisplayStyle or Refresh do not raise it.
    /// </summary>
    public Action bubbleStyleChanged;
    #endregion
    
    #region Private fields
    /// <summary>
    /// The last style passed to DisplayBubbleWithStyle; Refresh reapplies it so a refresh keeps
    /// whichever view was last chosen.
    /// </summary>
    private DisplayStyle _displayStyle;
    #endregion
    
    #region Event methods
    public void Awake()
    {
        if( _hideFullSizeButton != null )
        {
            _hideFullSizeButton.onClick.AddListener(() =>
            {
                EtSingletonComponent<AudioManager>.instance.PlaySound( "CloseButton" );
              
                DisplayBubbleWithStyle( DisplayStyle.MINIMIZED );
                
                if( bubbleStyleChanged != null )
                {
                    bubbleStyleChanged();
                }
            } );
        }
        
        if( _showFullSizeButton != null )
        {
            _showFullSizeButton.onClick.AddListener(() =>
            {
                EtSingletonComponent<AudioManager>.instance.PlaySound( "ButtonTapped" );
                
                DisplayBubbleWithStyle( DisplayStyle.FULL_SIZE );
                
                if( bubbleStyleChanged != null )
                {
                    bubbleStyleChanged();
                }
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
    /// Returns without changing anything when the screen manager's quest screen is not a
    /// QuestScreen or has no featured character.
    /// </summary>
    public void Refresh()
    {
        QuestScreen questScreen = EtSingletonComponent<ScreenManager>.instance.questScreen as QuestScreen;
        if( questScreen == null )
        {
            return;
        }
        
        if( questScreen.featuredCharacter == null )
        {
            return;
        }
        
        // Only a character that is unlocked but not yet acquired, and that has acquisition
        // requirements, gets its quest details written; every other case forces the minimized
        // view, which also overwrites the stored style.
        if( questScreen.featuredCharacter.isUnlocked && !questScreen.featuredCharacter.isAcquired )
        {
            CharacterQuest questRequirements = questScreen.featuredCharacter.acquisitionRequirements;
            
            if( questRequirements != null )
            {
                if( _questGoal != null )
                {
                    _questGoal.text = questRequirements.questDescription;
                }
                
                if( _questProgress != null )
                {
                    _questProgress.text = questRequirements.GetProgressText();
                }
                
                if( _rewardPreview != null )
                {
                    _rewardPreview.sprite = questRequirements.rewardPreview;
                }
                
                // Reapplies the stored style after the text is updated, so a minimized bubble
                // stays minimized and a full-size one stays open.
                DisplayBubbleWithStyle( _displayStyle );
            }
            else
            {
                DisplayBubbleWithStyle( DisplayStyle.MINIMIZED );
            }
        }
        else
        {
            DisplayBubbleWithStyle( DisplayStyle.MINIMIZED );
        }
    }
    #endregion
    
    #region Private methods
    /// <summary>
    /// Each of the three known styles sets both bubble objects, skipping any that are unassigned; a
    /// style outside those cases leaves the objects as they are but is still stored.
    /// </summary>
    private void DisplayBubbleWithStyle( DisplayStyle style )
    {
        switch( style )
        {
            case DisplayStyle.FULL_SIZE:
            {
                if( _fullSizeBubble != null )
                {
                    _fullSizeBubble.gameObject.SetActive( true );
                }
                
                if( _minimizedBubble != null )
                {
                    _minimizedBubble.gameObject.SetActive( false );
                }
                break;
            }
            
            case DisplayStyle.MINIMIZED:
            {
                if( _fullSizeBubble != null )
                {
                    _fullSizeBubble.gameObject.SetActive( false );
                }
                
                if( _minimizedBubble != null )
                {
                    _minimizedBubble.gameObject.SetActive( true );
                }
                break;
            }

            case DisplayStyle.NONE:
            {
                if( _fullSizeBubble != null )
                {
                    _fullSizeBubble.gameObject.SetActive( false );
                }

                if( _minimizedBubble != null )
                {
                    _minimizedBubble.gameObject.SetActive( false );
                }
                break;
            }
        }
        
        _displayStyle = style;
    }
    #endregion
}
