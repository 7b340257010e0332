/*
 * Holds one character's configuration as an asset; every accessor reads a serialized field
 * straight through, except characterName, which is the asset's own name, and isUnlocked and
 * isAcquired, which are worked out on each read from QuestManager.instance's lists rather than
 * stored here.
 */
using UnityEngine;
using SoltaVex.PlotPoints;

namespace QuestForBuds
{
    /// <summary>
    /// A character of the quest screen: how it is unlocked and acquired, the sequences it plays, its
    /// grow-op look, the deck rules of its grow-op and its contraption. Saves refer to it by asset
    /// name, which is also its characterName.
    /// </summary>
    [CreateAssetMenu(menuName = "Data/Character")]
    public class CharacterData : ScriptableObject
    {
        #region Fields

        [Header("Quests")]
        [SerializeField]
        private BaseQuest _unlockRequirements;

        [SerializeField]
        private CharacterQuest _acquisitionRequirements;

        /// <summary>
        /// Defaults to true, so a new character shows on the quest screen until this is unchecked.
        /// </summary>
        [SerializeField]
        private bool _includeInQuestScreen = true;

        [Header("Sequences")]
        [SerializeField]
        private PlotPointSequenceData _unlockSequence;

        [SerializeField]
        private PlotPointSequenceData _acquiredSequence;

        [SerializeField]
        private PlotPointSequenceData _firstTimeGrowOpSequence;

        [Header("Visuals")]
        [SerializeField]
        private Sprite _lockedSprite;

        [SerializeField]
        private Sprite _unlockedSprite;

        [SerializeField]
        private Sprite _foregroundSprite;

        [SerializeField]
        private Sprite _growOpIcon;

        [SerializeField]
        private string _growopName;

        /// <summary>
        /// Null keeps the default background and sky; empty keeps the default background with this
        /// character's sky.
        /// </summary>
        [SerializeField]
        private Texture[] _growOpBackgrounds;

        [SerializeField]
        private GameObject[] _growOpSpecificPlantsScreenParts;

        /// <summary>
        /// Both sky colors default to white, which stands when no color is set in the inspector.
        /// </summary>
        [SerializeField]
        private Color _growOpTopSkyColor = Color.white;

        [SerializeField]
        private Color _growOpBottomSkyColor = Color.white;

        [Header("Gameplay")]
        [SerializeField]
        private int _growopWeight = 1;

        [SerializeField]
        private DeckRulesData _deckRules;

        [SerializeField]
        private ContraptionData _contraptionData;

        #endregion

        #region Accessors

        /// <summary>
        /// Comes from the Unity object name, so renaming the asset renames the character.
        /// </summary>
        public string characterName { get { return name; } }

        public BaseQuest unlockRequirements { get { return _unlockRequirements; } }
        public CharacterQuest acquisitionRequirements { get { return _acquisitionRequirements; } }
        public bool includeInQuestScreen { get { return _includeInQuestScreen; } }

        /// <summary>
        /// Looks this asset up in QuestManager.instance's unlocked characters on every read, so it
        /// follows the quest manager's current state and needs QuestManager.instance to be set.
        /// </summary>
        public bool isUnlocked { get { return QuestManager.instance.unlockedCharacters.Contains(this); } }
        /// <summary>
        /// Same lookup against the acquired characters.
        /// </summary>
        public bool isAcquired { get { return QuestManager.instance.acquiredCharacters.Contains(this); } }

        public PlotPointSequenceData unlockSequence { get { return _unlockSequence; } }
        public PlotPointSequenceData acquiredSequence { get { return _acquiredSequence; } }
        public PlotPointSequenceData firstTimeGrowOpSequence { get { return _firstTimeGrowOpSequence; } }

        public Sprite lockedSprite { get { return _lockedSprite; } }
        public Sprite unlockedSprite { get { return _unlockedSprite; } }
        public Sprite foregroundSprite { get { return _foregroundSprite; } }
        public Sprite growOpIcon { get { return _growOpIcon; } }
        public string growopName { get { return _growopName; } }
        /// <summary>
        /// Hands out the serialized array itself, so null and empty stay distinct for callers,
        /// which the field's two cases depend on.
        /// </summary>
        public Texture[] growOpBackgrounds { get { return _growOpBackgrounds; } }
        public GameObject[] growOpSpecificPlantsScreenParts { get { return _growOpSpecificPlantsScreenParts; } }
        public Color growOpTopSkyColor { get { return _growOpTopSkyColor; } }
        public Color growOpBottomSkyColor { get { return _growOpBottomSkyColor; } }

        public int growopWeight { get { return _growopWeight; } }
        public DeckRulesData deckRules { get { return _deckRules; } }
        public ContraptionData contraptionData { get { return _contraptionData; } }

        #endregion
    }
}
