/*
 * Defines the game's fixed vocabulary: enums for currencies, cards, items, rarity, strains, HUD
 * layout, deck slots and event or upgrade kinds, a static class of string constants grouped as
 * resource paths, sound names and popup text, and delegate signatures for the purchase flow.
 * Nothing here holds state or runs logic. Every value is a const or an enum member, so it is
 * compiled into the code that uses it. Reordering unnumbered enum members shifts their integer
 * values, which matters wherever those integers are saved or compared.
 */
using System;
using QuestForBuds.Services;
using SoltaVex.ThirdParty.LitJson;
using SoltaVex.ThirdParty.uPromise;
using SoltaVex.Services.VideoAds;

namespace QuestForBuds
{
    /// <summary>
    /// enum of all generic currencies (for inheritable items)
    /// </summary>
    public enum CurrencyType
    {
        /// <summary>
        /// Members take implicit values from 0 in declaration order, so PlayerLevel is 0 and
        /// InvestedCash is 8; inserting a member in the middle renumbers every one after it.
        /// </summary>
        PlayerLevel,
        PlayerXp,
        Soft,
        Premium,
        Ascension,
        Game,
        Real,
        AscensionLevel,
        InvestedCash
    }

    /// <summary>
    /// enum of different types of cards (Strain, Hydro, PuffPuff, etc)
    /// </summary>
    public enum CardType
    {
        Strain,
        Hydro,
        PuffPuff,
        PlantManager,
        /// <summary>
        /// Undefined is pinned at 100, away from the 0 to 3 of the real card types, so a fifth type
        /// added after PlantManager gets 4 and never collides with it.
        /// </summary>
        Undefined = 100
    }

    public enum ItemType
    {
        Currency,
        Card,
        Crate,
        RandomCard
    }

    public static class Constants
    {
        public const int NB_GOALS = 3;
        /// <summary>
        /// Same text as the member name StrainType.All, so StrainType.All.ToString() equals
        /// TYPE_ALL.
        /// </summary>
        public const string TYPE_ALL = "All";

        // paths for loading resources
        public const string PATH_CURRENCY_FORMAT_SETTINGS = "Data/Settings/CurrencyFormatSettings";
		public const string PATH_LOOT_SETTINGS = "Data/Settings/LootSettings";
        public const string PATH_TEST_PURCHASES_WHITE_LIST = "Data/Settings/TestPurchasesWhiteList";
        public const string PATH_CRITTER_SETTINGS = "Data/Settings/CritterSettings";
        public const string PATH_VIDEO_AD_SETTINGS = "Data/Settings/VideoAdSettings";

        public const string PATH_PURCHASE_SETTINGS = "Data/Settings/Purchasing";

        public const string PATH_COLOR_DICTIONARY = "Data/Settings/ColorDictionary";
        
        public const string PATH_BACKEND_SETTINGS = "Data/Settings/BackendSettings";

        /// <summary>
        /// Ends with a slash because the pot and animated-plant paths below are built by appending
        /// to it.
        /// </summary>
        public const string PLANT_UI_PATH = "Prefabs/Plants/";
        /// <summary>
        /// These four repeat the "Prefabs/Plants/" text instead of using PLANT_UI_PATH, so changing
        /// PLANT_UI_PATH does not move them.
        /// </summary>
        public const string PLANT_BUY_BUTTON_PATH = "Prefabs/Plants/Buy Button";
        public const string PLANT_PROGRESS_BAR_PATH = "Prefabs/Plants/Progress Bar";
        public const string PLANT_INFO_PANEL_PATH = "Prefabs/Plants/Info Panel";
        public const string PLANT_TIMER_PATH = "Prefabs/Plants/Timer";
        /// <summary>
        /// Joining constants yields a constant: PLANT_UI_PATH + "Pots/" is "Prefabs/Plants/Pots/",
        /// so PLANT_BEST_OVERALL_POT_PATH becomes "Prefabs/Plants/Pots/Best Overall Pot".
        /// </summary>
        public const string PLANT_POTS_UI_PATH = PLANT_UI_PATH + "Pots/";
        public const string PLANT_WORST_OVERALL_POT_PATH = PLANT_POTS_UI_PATH + "Worst Overall Pot";
        public const string PLANT_BEST_HYBRID_POT_PATH = PLANT_POTS_UI_PATH + "Best Hybrid Pot";
        public const string PLANT_BEST_SATIVA_POT_PATH = PLANT_POTS_UI_PATH + "Best Sativa Pot";
        public const string PLANT_BEST_INDICA_POT_PATH = PLANT_POTS_UI_PATH + "Best Indica Pot";
        public const string PLANT_BEST_OVERALL_POT_PATH = PLANT_POTS_UI_PATH + "Best Overall Pot";
        public const string ANIMATED_PLANTS_UI_PATH = PLANT_UI_PATH + "Animated Plants/";
        public const string TEMPLATE_PLANT_PATH = ANIMATED_PLANTS_UI_PATH + "Plant template";
        public const string SEED_PATH = ANIMATED_PLANTS_UI_PATH + "Seed/Seed Stage";
        /// <summary>
        /// Ends with a slash like the folder constants, unlike its sibling paths that name a single
        /// prefab.
        /// </summary>
        public const string PLANT_PARTS_PATH = ANIMATED_PLANTS_UI_PATH + "Parts/";

        /// <summary>
        /// CARDS_PATH, DIALOGS_PATH and POPUPS_PATH are folder prefixes, but the paths under each
        /// spell the folder out again rather than concatenating it.
        /// </summary>
        public const string CARDS_PATH = "Prefabs/Cards/";
        public const string CARD_PRESENTATION_PATH = "Prefabs/Cards/Card Presentation";
        public const string STRAIN_CARD_PATH = "Prefabs/Cards/Strain Card";
        public const string STRAIN_CARD_DETAILS_PATH = "Prefabs/Cards/Strain Details Dialog";
        public const string HYDRO_CARD_PATH = "Prefabs/Cards/Hydro Card";
        public const string HYDRO_CARD_DETAILS_PATH = "Prefabs/Cards/Hydro Details Dialog";
        public const string PUFFPUFF_CARD_PATH = "Prefabs/Cards/PuffPuff Card";
        public const string PUFFPUFF_CARD_DETAILS_PATH = "Prefabs/Cards/PuffPuff Details Dialog";
        public const string WORKER_CARD_DETAILS_PATH = "Prefabs/Cards/Worker Details Dialog";
        public const string WORKER_BUTTON_MINI_PATH = "Prefabs/Cards/Trimmer Button mini";
        public const string WORKER_SLOT_ITEM_PATH = "Prefabs/Cards/Trimmer Slot Item";
        public const string ACTIVE_WORKER_ICON_PATH = "Prefabs/Cards/Trimmer Active Icon";
        public const string AFFECTED_PLANT_ITEM_PATH = "Prefabs/Cards/Affected Plant Item";

        public const string DIALOGS_PATH = "Prefabs/Dialogs/";
        public const string PLOTPOINT_DIALOG_PATH = "Prefabs/Dialogs/Plot Point Dialog";
        public const string CONTRAPTION_DIALOG_PATH = "Prefabs/Dialogs/Contraption Dialog";
        public const string LEVELUP_CELEBRATION_DIALOG_PATH = "Prefabs/Dialogs/Lvl Up Celebration";
        public const string MANAGER_RECRUITMENT_DIALOG_PATH = "Prefabs/Dialogs/Manager Recruitment Dialog";

        public const string POPUPS_PATH = "Prefabs/PopUps/";
        public const string CONFIRMATION_POPUP_PATH = "Prefabs/PopUps/Confirmation Popup";
        public const string IMAGE_CONFIRMATION_POPUP_PATH = "Prefabs/PopUps/Confirmation Popup with Image";
        public const string PREFAB_CONFIRMATION_POPUP_PATH = "Prefabs/PopUps/Confirmation Popup with Prefab";
        public const string CRATE_PURCHASE_CONFIRMATION_POPUP_PATH = "Prefabs/PopUps/Crate Purchase Confirmation Popup";
        public const string STARTER_PACK_PURCHASE_CONFIRMATION_POPUP_PATH = "Prefabs/PopUps/Starter Pack Purchase Confirmation Popup";
        public const string SINGLE_ITEM_PACK_PURCHASE_CONFIRMATION_POPUP_PATH = "Prefabs/PopUps/Single Item Pack Purchase Confirmation Popup";
        public const string TERM_OF_SERVICE_POPUP_PATH = "Prefabs/PopUps/Term Of Service Dialog";
        public const string CRITTERS_PATH = "Prefabs/Critters/";

        // sound names
        public const string MAIN_BG_MUSIC = "MainBGMusic";
        public const string BUTTON_TAPPED_SFX = "ButtonTapped";
        public const string NO_CANCEL_CLOSE_BUTTON_SFX = "CloseButton";
        public const string GEMS_PURCHASE_SFX = "InAppPurchase";
        public const string CARD_PURCHASE_SFX = "GuanoSpent";
        /// <summary>
        /// Same string as CARD_PURCHASE_SFX, so both purchases resolve to one sound name; editing
        /// only one of them splits them.
        /// </summary>
        public const string GUANO_PURCHASE_SFX = "GuanoSpent";
        public const string ASCENSION_CRATES_SFX = "AscensionCrates";
        public const string OTHER_CRATES_SFX = "OtherCrates";
        public const string PLANT_PURCHASE_SFX = "PlantPurchase";
        public const string PLANT_SEEDED_SFX = "PlantSeeded";
        public const string PLANT_HARVEST_SFX = "ManualHarvest";
        public const string PLANT_BUDS_FLOOR_HIT_SFX = "BudsHitFloor";
        public const string TRIMMER_HIRED_SFX = "TrimmerHired";
        public const string REWARD_CLAIMED_SFX = "RewardClaimed";
        public const string BONUS_ACTIVATED_SFX = "BonusActivated";
        public const string PLAYER_LEVEL_UP_SFX = "PlayerLevelUp";
        public const string CARD_LEVEL_UP_SFX = "CardLevelUp";
        public const string CRITTER_CLAIMED_SFX = "CritterClaimed";
        public const string ASCENSION_SCREENS_SFX = "AscensionScreens";
        public const string ALL_PLANTS_BREAKPOINT_REACHED_SFX = "AllPlantsBreakpoint";
        public const string LOOT_HIT_HUD_SFX = "LootHitHud";

        // Strings for the video ad buff confirmation popup
        public const string VIDEO_AD_BONUS_CONFIRMATION_TITLE = "speed bonus!";
        public const string VIDEO_AD_BONUS_CONFIRMATION_TEXT = "Do you want 2x speed bonus? Watch now!";

    }

    public delegate void PurchaseFlowEvent();

    public delegate void RequestProductsEvent(String error);

    public delegate void PurchaseProductEvent(BillingPlugin.Product product, String transactionId, String error);

    public enum RollResult
    {
        ProbationaryPass,
        PartialPass,
        FullPass,
        CriticalPass
    }

    public enum PlantQuality
    {
        LOW,
        HIGH
    }

    public enum CritterReward
    {
        GameCurrency,
        VideoAd
    }

    /// <summary>
    /// Common is 0 and Legendary 3, with Undefined at 100 as in CardType and StrainType.
    /// </summary>
    public enum Rarety
    {
        Common,
        Rare,
        Epic,
        Legendary,
        Undefined = 100
    }

    public enum StrainType
    {
        /// <summary>
        /// All is 3, sitting after the three real strains and before Undefined at 100.
        /// </summary>
        Indica,
        Sativa,
        Hybrid,
        All,
        Undefined = 100
    }

    /// <summary>
    /// enum of the screens that display the HUD
    /// </summary>
    public enum ScreenPart
    {
        /// <summary>
        /// Numbering starts at 1, so default(ScreenPart), which is 0, matches no named member.
        /// </summary>
        TOP_HUD_EXTENDED = 1,
        TOP_HUD_MINI = 2,
        BOTTOM_HUD = 3,
        PLANT_SCREEN = 4,
        QUEST_SCREEN = 5,
        SHOP_SCREEN = 6,
        PUFFPUFF_CARD_SCREEN = 7,
        STRAIN_CARD_SCREEN = 8,
        HYRDO_CARD_SCREEN = 9,
        SETTINGS_SCREEN = 10,
        TRIMMERS_SCREEN = 11
    }

    public enum DisplayStyle
    {
        /// <summary>
        /// NONE is the last member (2), not 0, so a default value of this type is FULL_SIZE;
        /// likewise MINI for HudStyle.
        /// </summary>
        FULL_SIZE,
        MINIMIZED,
        NONE
    }

    public enum HudStyle
    {
        MINI,
        EXTENDED,
        NONE
    }

    public enum HudItem
    {
        /// <summary>
        /// Also starts at 1, leaving 0 unnamed as in ScreenPart.
        /// </summary>
        CASH = 1,
        GEMS = 2,
        GUANO = 3,
        PLAYER_LEVEL = 4,
        CHARACTER = 5,
        PROGRESS_BAR = 6,
        PROGRESS_BAR_FREE_BUTTON = 7,
        PROGRESS_BAR_BUY_BUTTON = 8,
        CRATE_CONFIRMATION_POPUP = 9,
        CURRENT_GOAL_CRATE = 10,
        AVAILABLE_GOAL_CRATE = 11
    }

    /// <summary>
    /// Specifies which of the possible deck slots a card is in.
    /// </summary>
    public enum DeckSlot
    {
        /// <summary>
        /// Slot1 is 0, so SlotN has integer value N - 1; Slot5 is 4.
        /// </summary>
        Slot1,
        Slot2,
        Slot3,
        Slot4,
        Slot5
    }

    public enum DeckSlot_DEPRECATED
    {
        /// <summary>
        /// Names match the pot prefab names in Constants, but in a different order: here
        /// Best_Sativa comes before Best_Hybrid.
        /// </summary>
        Worst_Overall,
        Best_Sativa,
        Best_Hybrid,
        Best_Indica,
        Best_Overall
    }

    public enum E_CdEventType
    {
        OnAscend,
        /// <summary>
        /// Keeps value 1, so OnOpenBaggie stays 2 and OnManualHarvest 3; removing it would renumber
        /// both.
        /// </summary>
        OnOpenCrate_DEPRECATED,
        OnOpenBaggie,
        OnManualHarvest
    }

    public enum E_CdAscensionUpgradeAction
    {
        AscensionPower,
        CurrencyPerCrate,
        All
    }
}
