/*
 * Defines the actions and values shown in the SRDebugger options panel, each tagged with a
 * Category for grouping and a Sort number for order. One shared instance, reached through Current,
 * holds the input fields the panel edits; action methods read those fields and forward to the
 * cheat manager, the game manager's user data, or the screen and ad services, and many of them
 * then hide the panel. Read-only properties query live currency and inventory values on every get,
 * and after a change a method raises PropertyChanged with a name so the panel can refresh. The
 * nested attribute classes carry sort, step, range and label metadata.
 */
using System;
using System.ComponentModel;
using UnityEngine;
using ElriNix;
using SoltaVex.GenericStore;
using SoltaVex.Services.VideoAds;
using SoltaVex.Services.Mentor;

using QuestForBuds;

/// <summary>
/// Signature of PropertyChanged: sender is the options instance and propertyName is the string
/// given to OnPropertyChanged.
/// </summary>
public delegate void SROptionsPropertyChanged(object sender, string propertyName);

public class SROptions
{
    /// <summary>
    /// Created once by the static initializer; every read of Current returns this same object, so
    /// values typed into the panel persist between uses.
    /// </summary>
    private static readonly SROptions _current = new SROptions();
 
    /// <summary>
    /// Category names shared by the attributes below; Sort numbers restart within each category.
    /// </summary>
    public const string COMMANDS = "Commands";
    public const string SINGLECRATE = "Single Crate";
    public const string MULTI_CRATE = "Multi Crates";
    public const string CURRENCIES = "Currencies";
    public const string INFO = "Info";
    public const string INVENTORY_CATEGORY = "Inventory";

    public static SROptions Current
    {
        get
        {
            return _current;
        }
    }

    #region Cheat Commands
    [SROptions.Sort(0)]
    [Category(COMMANDS)]
    public void ResetUserData()
    {
        // The reset call runs first, then the panel is hidden.
        CdCheatManager.Instance.ResetUserData();
        // Close the Cheat Menu
        SRDebug.Instance.HideDebugPanel();
    }

    [SROptions.Sort(1)]
    [Category(COMMANDS)]
    public void ForceAscension()
    {
        // Unlike most commands here, this one leaves the panel open.
        CdCheatManager.Instance.ForceAscensionReset();
    }

    [SROptions.Sort(2)]
    [Category(COMMANDS)]
    public void ForceLevelUpCelebration()
    {
        LevelUpCelebrationDialog levelUpCelebration = ScreenManager.instance.ShowLevelUpCelebrationDialogSync();
        // With no dialog the method returns early, leaving the panel open and nothing shown.
        if (levelUpCelebration == null)
        {
            return;
        }
        // The level is read from the wallet directly instead of through GetCurrencyAmount and
        // truncated to int; Initialize runs before Show.
        int playerLevel = (int)CdGameManager.instance.userData.wallet.GetAmount(CurrencyType.PlayerLevel);
        levelUpCelebration.Initialize(playerLevel);
        levelUpCelebration.Show();

        // Close the Cheat Menu
        SRDebug.Instance.HideDebugPanel();
    }

    [SROptions.Sort(3)]
    [Category(COMMANDS)]
    public void ShowVideoAd()
    {
        VideoAds.instance.PlayAdvertisement();

        // Close the Cheat Menu
        SRDebug.Instance.HideDebugPanel();
    }

    [SROptions.Sort(4)]
    [Category(COMMANDS)]
    public void InvalidateSession()
    {
        // Close the Cheat Menu
        SRDebug.Instance.HideDebugPanel();
    }

    [SROptions.Sort(5)]
    [Category(COMMANDS)]
    public void DisplayTOSPopup()
    {
        var dialog = ScreenManager.Instance.ShowDialogSync<TermOfServiceDialog>("Prefabs/PopUps/Term Of Service Dialog");
        // Close the Cheat Menu
        SRDebug.Instance.HideDebugPanel();
    }
    #endregion

    #region Single Crate Methods
    /// <summary>
    /// Each single-crate action runs the full opening flow through the cheat manager and then
    /// closes the panel.
    /// </summary>
    [SROptions.Sort(0)]
    [Category(SINGLECRATE)]
    public void OpenFreeCrate()
    {
        CdCheatManager.Instance.GiveFreeCrate();

        // Close the Cheat Menu
        SRDebug.Instance.HideDebugPanel();
    }

    [SROptions.Sort(1)]
    [Category(SINGLECRATE)]
    public void OpenCardboardCrate()
    {
        CdCheatManager.Instance.GiveCardboardCrate();

        // Close the Cheat Menu
        SRDebug.Instance.HideDebugPanel();
    }

    [SROptions.Sort(2)]
    [Category(SINGLECRATE)]
    public void OpenWoodenCrate()
    {
        CdCheatManager.Instance.GiveWoodenCrate();

        // Close the Cheat Menu
        SRDebug.Instance.HideDebugPanel();
    }

    [SROptions.Sort(3)]
    [Category(SINGLECRATE)]
    public void OpenSilverCrate()
    {
        CdCheatManager.Instance.GiveSilverCrate();

        // Close the Cheat Menu
        SRDebug.Instance.HideDebugPanel();
    }

    [SROptions.Sort(4)]
    [Category(SINGLECRATE)]
    public void OpenGoldCrate()
    {
        CdCheatManager.Instance.GiveGoldCrate();

        // Close the Cheat Menu
        SRDebug.Instance.HideDebugPanel();
    }
    #endregion

    #region Multi-Crate Opening
    /// <summary>
    /// Number of crates the multi-crate actions simulate, stepped by 1 in the panel. It starts at
    /// 0, so pressing a multi-crate button before setting it grants nothing.
    /// </summary>
    [SROptions.Sort(0)]
    [SROptions.Increment(1)]
    [Category(MULTI_CRATE)]
    public int CrateCount
    {
        get;
        set;
    }

    /// <summary>
    /// When true, each simulated crate raises the ascension level by one after its rewards are
    /// given, so later crates in the same run roll at higher levels.
    /// </summary>
    [SROptions.Sort(1)]
    [Category(MULTI_CRATE)]
    public bool AutoIncreaseAscensionLevel { get; set; }
    
    /// <summary>
    /// Multi-crate actions grant rewards straight to the player without the opening flow, pass the
    /// current CrateCount and flag, and leave the panel open so a run can be repeated.
    /// </summary>
    [SROptions.Sort(2)]
    [Category(MULTI_CRATE)]
    public void FakeMultipleFreeCrates()
    {
        CdCheatManager.Instance.FakeOpenFreeCrate(CrateCount, AutoIncreaseAscensionLevel);
    }

    [SROptions.Sort(3)]
    [Category(MULTI_CRATE)]
    public void FakeMultipleCardboardCrates()
    {
        CdCheatManager.Instance.FakeOpenCardboardCrate(CrateCount, AutoIncreaseAscensionLevel);
    }

    [SROptions.Sort(4)]
    [Category(MULTI_CRATE)]
    public void FakeMultipleWoodenCrates()
    {
        CdCheatManager.Instance.FakeOpenWoodCrate(CrateCount, AutoIncreaseAscensionLevel);
    }

    [SROptions.Sort(5)]
    [Category(MULTI_CRATE)]
    public void FakeMultipleSilverCrates()
    {
        CdCheatManager.Instance.FakeOpenSilverCrate(CrateCount, AutoIncreaseAscensionLevel);
    }

    [SROptions.Sort(6)]
    [Category(MULTI_CRATE)]
    public void FakeMultipleGoldCrates()
    {
        CdCheatManager.Instance.FakeOpenGoldCrate(CrateCount, AutoIncreaseAscensionLevel);
    }
    #endregion

    #region Currency Changes
    /// <summary>
    /// Read-only balance display, fetched and cast to int on every read, truncating if the stored
    /// amount is fractional.
    /// </summary>
    [SROptions.Sort(0)]
    [Category(CURRENCIES)]
    public int InGame
    {
        get
        {
            return (int)CdGameManager.Instance.userData.GetCurrencyAmount(CurrencyType.Game);
        }
    }

    /// <summary>
    /// Amount the matching Add action applies; starts at 0 and steps by 100 in the panel. Its
    /// value, including a negative one, is passed as-is to UpdateCurrencyAmount.
    /// </summary>
    [SROptions.Sort(1)]
    [SROptions.Increment(100)]
    [Category(CURRENCIES)]
    public int InGameToAdd
    {
        get;
        set;
    }

    [SROptions.Sort(2)]
    [Category(CURRENCIES)]
    public void AddInGame()
    {
        // Adds the entered amount, then raises a notice named after the input field so the panel
        // can refresh it.
        CdGameManager.Instance.userData.UpdateCurrencyAmount(CurrencyType.Game, InGameToAdd);
        OnPropertyChanged("InGameToAdd");
    }

    [SROptions.Sort(3)]
    [Category(CURRENCIES)]
    public int Soft
    {
        get
        {
            return (int)CdGameManager.Instance.userData.GetCurrencyAmount(CurrencyType.Soft);
        }
    }

    [SROptions.Sort(4)]
    [SROptions.Increment(100)]
    [Category(CURRENCIES)]
    public int SoftToAdd
    {
        get;
        set;
    }

    [SROptions.Sort(5)]
    [Category(CURRENCIES)]
    public void AddSoft()
    {
        // Soft and Premium additions also pass a MentorInfo holding the currency's name, the
        // amount and the source "cheatMenu"; the other currencies use the two-argument overload
        // without it.
        MentorInfo currencySpent = new MentorInfo();
        currencySpent.currencyName = CurrencyEventManager.GetCurrencyName(CurrencyType.Soft);
        currencySpent.amount = SoftToAdd;
        currencySpent.source = "cheatMenu";

        CdGameManager.Instance.userData.UpdateCurrencyAmount(CurrencyType.Soft, SoftToAdd, currencySpent);
        OnPropertyChanged("SoftToAdd");
    }

    [SROptions.Sort(6)]
    [Category(CURRENCIES)]
    public int Premium
    {
        get
        {
            return (int)CdGameManager.Instance.userData.GetCurrencyAmount(CurrencyType.Premium);
        }
    }

    [SROptions.Sort(7)]
    [SROptions.Increment(100)]
    [Category(CURRENCIES)]
    public int PremiumToAdd
    {
        get;
        set;
    }

    [SROptions.Sort(8)]
    [Category(CURRENCIES)]
    public void AddPremium()
    {
        MentorInfo currencySpent = new MentorInfo();
        currencySpent.currencyName = CurrencyEventManager.GetCurrencyName(CurrencyType.Premium);
        currencySpent.amount = PremiumToAdd;
        currencySpent.source = "cheatMenu";

        CdGameManager.Instance.userData.UpdateCurrencyAmount(CurrencyType.Premium, PremiumToAdd, currencySpent);
        OnPropertyChanged("PremiumToAdd");
    }

    /// <summary>
    /// Ascension and AscensionLevel are separate currency types, each with its own display, input
    /// and add action.
    /// </summary>
    [SROptions.Sort(9)]
    [Category(CURRENCIES)]
    public int Ascension
    {
        get
        {
            return (int)CdGameManager.Instance.userData.GetCurrencyAmount(CurrencyType.Ascension);
        }
    }

    [SROptions.Sort(10)]
    [SROptions.Increment(100)]
    [Category(CURRENCIES)]
    public int AscensionToAdd
    {
        get;
        set;
    }

    [SROptions.Sort(11)]
    [Category(CURRENCIES)]
    public void AddAscension()
    {
        // Same add-then-notify pattern as the other currencies, without a MentorInfo.
        CdGameManager.Instance.userData.UpdateCurrencyAmount(CurrencyType.Ascension, AscensionToAdd);
        OnPropertyChanged("AscensionToAdd");
    }

    [SROptions.Sort(12)]
    [Category(CURRENCIES)]
    public int PlayerLevel
    {
        get
        {
            return (int)CdGameManager.Instance.userData.GetCurrencyAmount(CurrencyType.PlayerLevel);
        }
    }

    /// <summary>
    /// Player level input steps by 1 rather than 100.
    /// </summary>
    [SROptions.Sort(13)]
    [SROptions.Increment(1)]
    [Category(CURRENCIES)]
    public int PlayerLevelToAdd
    {
        get;
        set;
    }

    [SROptions.Sort(14)]
    [Category(CURRENCIES)]
    public void AddPlayerLevel()
    {
        // Adds whole levels directly; the XP currency is changed separately below.
        CdGameManager.Instance.userData.UpdateCurrencyAmount(CurrencyType.PlayerLevel, PlayerLevelToAdd);
        OnPropertyChanged("PlayerLevelToAdd");
    }

    [SROptions.Sort(15)]
    [Category(CURRENCIES)]
    public int PlayerXp
    {
        get
        {
            return (int)CdGameManager.Instance.userData.GetCurrencyAmount(CurrencyType.PlayerXp);
        }
    }

    /// <summary>
    /// XP input steps by 10.
    /// </summary>
    [SROptions.Sort(16)]
    [SROptions.Increment(10)]
    [Category(CURRENCIES)]
    public int PlayerXpToAdd
    {
        get;
        set;
    }

    [SROptions.Sort(17)]
    [Category(CURRENCIES)]
    public void AddPlayerXp()
    {
        CdGameManager.Instance.userData.UpdateCurrencyAmount(CurrencyType.PlayerXp, PlayerXpToAdd);
        OnPropertyChanged("PlayerXpToAdd");
    }

    /// <summary>
    /// This is the value FakeOpenCrate reads to roll rewards, so raising it here changes what later
    /// simulated crates give.
    /// </summary>
    [SROptions.Sort(18)]
    [Category(CURRENCIES)]
    public int AscensionLevel
    {
        get
        {
            return (int)CdGameManager.Instance.userData.GetCurrencyAmount(CurrencyType.AscensionLevel);
        }
    }

    [SROptions.Sort(19)]
    [SROptions.Increment(1)]
    [Category(CURRENCIES)]
    public int AscensionLevelToAdd
    {
        get;
        set;
    }

    [SROptions.Sort(20)]
    [Category(CURRENCIES)]
    public void AddAscensionLevel()
    {
        // Applied once per press; with AscensionLevelToAdd at 3 and a level of 2, the level reads
        // 5 afterwards.
        CdGameManager.Instance.userData.UpdateCurrencyAmount(CurrencyType.AscensionLevel, AscensionLevelToAdd);
        OnPropertyChanged("AscensionLevelToAdd");
    }

    [SROptions.Sort(21)]
    [Category(CURRENCIES)]
    public int InvestedCash
    {
        get
        {
            return (int)CdGameManager.Instance.userData.GetCurrencyAmount(CurrencyType.InvestedCash);
        }
    }

    [SROptions.Sort(22)]
    [SROptions.Increment(100)]
    [Category(CURRENCIES)]
    public int InvestedCashToAdd
    {
        get;
        set;
    }

    [SROptions.Sort(23)]
    [Category(CURRENCIES)]
    public void AddInvestedCash()
    {
        CdGameManager.Instance.userData.UpdateCurrencyAmount(CurrencyType.InvestedCash, InvestedCashToAdd);
        OnPropertyChanged("InvestedCashToAdd");
    }
    #endregion

    #region Session Info
    /// <summary>
    /// Shows the generic store's last saved time using ToString with no format argument.
    /// </summary>
    [SROptions.Sort(1)]
    [Category(INFO)]
    public string LastDateDaySaved
    {
        get
        {
            return GenericStore.instance.LastSavedTime.ToString ();
        }
    }
    #endregion

    #region Inventory
    /// <summary>
    /// Per-category cursors into the card database, one per card type shown below; each starts at 0
    /// and its setter wraps it around the ends of the type's card list.
    /// </summary>
    int _idleCardItemIndex = 0;
    int _idleCardUpgradeItemIndex = 0;
    int _ascensionUpgradeItemIndex = 0;
    int _trimmerUpgradeItemIndex = 0;

    /// <summary>
    /// Number of database cards of the given type; the index is also passed to GetCardsCount.
    /// </summary>
    int GetCategoryItemCount(CardType pCardType, int pIndex)
    {
        return CdDatabaseDataProvider.Instance.GetCardsCount(pCardType, pIndex);
    }

    /// <summary>
    /// Owned quantity is looked up by the card's name, so it goes through GetItemName for the index
    /// first.
    /// </summary>
    int GetItemCount(CardType pCardType, int pIndex)
    {
        return CdGameManager.Instance.userData.ownedCards.GetCardCount(GetItemName(pCardType, pIndex));
    }

    /// <summary>
    /// Fetches the database card at the index for that type and returns its name.
    /// </summary>
    string GetItemName(CardType pCardType, int pIndex)
    {
        return CdDatabaseDataProvider.Instance.GetCard(pCardType, pIndex).name;
    }

    [SROptions.Sort(0)]
    [SROptions.DisplayName("Strain Card Item Index")]
    [Category(INVENTORY_CATEGORY)]
    public int IdleCardIndex
    {
        get
        {
            return _idleCardItemIndex;
        }

        set
        {
            _idleCardItemIndex = value;
            // Below zero wraps to the last index: with 5 Strain cards, stepping down from 0 to -1
            // gives 4. With no cards, -1 gives -1, which the next check does not change.
            if (_idleCardItemIndex < 0)
            {
                _idleCardItemIndex = GetCategoryItemCount(CardType.Strain, _idleCardItemIndex) - 1;
            }

            // At or past the end wraps to the first: with 5 cards, 5 becomes 0. The count is
            // fetched again after any change above.
            if (_idleCardItemIndex >= GetCategoryItemCount(CardType.Strain, _idleCardItemIndex))
            {
                _idleCardItemIndex = 0;
            }
            // Raise notices so the panel can refresh the item name and quantity rows for the new
            // index.
            OnPropertyChanged("Idle Card Item Item");
            OnPropertyChanged("Idle Card Quantity");
        }
    }

    [SROptions.Sort(1)]
    [SROptions.DisplayName("Strain Card Item")]
    [Category(INVENTORY_CATEGORY)]
    public string IdleCardItem
    {
        get
        {
            // Name of the Strain card at the current cursor, computed on each read.
            return GetItemName(CardType.Strain, _idleCardItemIndex);
        }
    }

    [SROptions.Sort(2)]
    [SROptions.DisplayName("Strain Card Quantity")]
    [Category(INVENTORY_CATEGORY)]
    public int IdleCardQuantity
    {
        get
        {
            // Owned count for that card, read live from the player's cards.
            return GetItemCount(CardType.Strain, _idleCardItemIndex);
        }
    }

    /// <summary>
    /// Quantity the add action gives; starts at 0 and steps by 10.
    /// </summary>
    [SROptions.Sort(3)]
    [SROptions.DisplayName("Strain Card To Add")]
    [SROptions.Increment(10)]
    [Category(INVENTORY_CATEGORY)]
    public int IdleCardItemQuantityToAdd
    {
        get;
        set;
    }

    [SROptions.Sort(4)]
    [SROptions.DisplayName("Add Strain Card Items")]
    [Category(INVENTORY_CATEGORY)]
    public void AddIdleCardItem()
    {
        // Adds to the owned count of the card currently named by the cursor, then refreshes its
        // quantity row.
        CdGameManager.Instance.userData.ownedCards.AddCardCount(IdleCardItem, IdleCardItemQuantityToAdd);
        OnPropertyChanged("Idle Card Quantity");
    }

    [SROptions.Sort(5)]
    [SROptions.DisplayName("Hydro Card Upgrade Item Index")]
    [Category(INVENTORY_CATEGORY)]
    public int IdleCardUpgradeIndex
    {
        get
        {
            return _idleCardUpgradeItemIndex;
        }

        set
        {
            // Same wrap-around as the Strain cursor, applied to Hydro cards: negative goes to the
            // last index, at or past the count goes to 0.
            _idleCardUpgradeItemIndex = value;
            if (_idleCardUpgradeItemIndex < 0)
            {
                _idleCardUpgradeItemIndex = GetCategoryItemCount(CardType.Hydro, _idleCardUpgradeItemIndex) - 1;
            }

            if (_idleCardUpgradeItemIndex >= GetCategoryItemCount(CardType.Hydro, _idleCardUpgradeItemIndex))
            {
                _idleCardUpgradeItemIndex = 0;
            }
            OnPropertyChanged("Idle Card Upgrade Item Item");
            OnPropertyChanged("Idle Card Upgrade Quantity");
        }
    }

    [SROptions.Sort(6)]
    [SROptions.DisplayName("Hydro Card Upgrade Item")]
    [Category(INVENTORY_CATEGORY)]
    public string IdleCardUpgradeItem
    {
        get
        {
            // Name of the Hydro card at the current cursor.
            return GetItemName(CardType.Hydro, _idleCardUpgradeItemIndex);
        }
    }

    [SROptions.Sort(7)]
    [SROptions.DisplayName("Hydro Card Upgrade Quantity")]
    [Category(INVENTORY_CATEGORY)]
    public int IdleCardUpgradeQuantity
    {
        get
        {
            return GetItemCount(CardType.Hydro, _idleCardUpgradeItemIndex);
        }
    }

    [SROptions.Sort(8)]
    [SROptions.DisplayName("Hydro Card Upgrade To Add")]
    [SROptions.Increment(10)]
    [Category(INVENTORY_CATEGORY)]
    public int IdleCardUpgradeItemQuantityToAdd
    {
        get;
        set;
    }

    [SROptions.Sort(9)]
    [SROptions.DisplayName("Hydro Idle Card Upgrade Items")]
    [Category(INVENTORY_CATEGORY)]
    public void AddIdleCardUpgradeItem()
    {
        // Adds the entered quantity to the selected Hydro card by name.
        CdGameManager.Instance.userData.ownedCards.AddCardCount(IdleCardUpgradeItem, IdleCardUpgradeItemQuantityToAdd);
        OnPropertyChanged("Idle Card Upgrade Quantity");
    }

    [SROptions.Sort(10)]
    [SROptions.DisplayName("PuffPuff Upgrade Item Index")]
    [Category(INVENTORY_CATEGORY)]
    public int AscensionUpgradeIndex
    {
        get
        {
            return _ascensionUpgradeItemIndex;
        }

        set
        {
            // Same wrap-around for the PuffPuff cursor; with 3 cards, 3 becomes 0 and -1 becomes
            // 2.
            _ascensionUpgradeItemIndex = value;
            if (_ascensionUpgradeItemIndex < 0)
            {
                _ascensionUpgradeItemIndex = GetCategoryItemCount(CardType.PuffPuff, _ascensionUpgradeItemIndex) - 1;
            }

            if (_ascensionUpgradeItemIndex >= GetCategoryItemCount(CardType.PuffPuff, _ascensionUpgradeItemIndex))
            {
                _ascensionUpgradeItemIndex = 0;
            }
            OnPropertyChanged("Ascension Upgrade Item Item");
            OnPropertyChanged("Ascension Upgrade Quantity");
        }
    }

    [SROptions.Sort(11)]
    [SROptions.DisplayName("PuffPuff Upgrade Item")]
    [Category(INVENTORY_CATEGORY)]
    public string AscensionUpgradeItem
    {
        get
        {
            // Name of the PuffPuff card at the current cursor.
            return GetItemName(CardType.PuffPuff, _ascensionUpgradeItemIndex);
        }
    }

    [SROptions.Sort(12)]
    [SROptions.DisplayName("PuffPuff Upgrade Quantity")]
    [Category(INVENTORY_CATEGORY)]
    public int AscensionUpgradeQuantity
    {
        get
        {
            return GetItemCount(CardType.PuffPuff, _ascensionUpgradeItemIndex);
        }
    }

    [SROptions.Sort(13)]
    [SROptions.DisplayName("PuffPuff Upgrade To Add")]
    [SROptions.Increment(10)]
    [Category(INVENTORY_CATEGORY)]
    public int AscensionUpgradeItemQuantityToAdd
    {
        get;
        set;
    }

    [SROptions.Sort(14)]
    [SROptions.DisplayName("Add PuffPuff Upgrade Items")]
    [Category(INVENTORY_CATEGORY)]
    public void AddAscensionUpgradeItem()
    {
        // Adds the entered quantity to the selected PuffPuff card by name.
        CdGameManager.Instance.userData.ownedCards.AddCardCount(AscensionUpgradeItem, AscensionUpgradeItemQuantityToAdd);
        OnPropertyChanged("Ascension Upgrade Quantity");
    }

    [SROptions.Sort(15)]
    [SROptions.DisplayName("Trimmer Upgrade Item Index")]
    [Category(INVENTORY_CATEGORY)]
    public int TrimmerUpgradeIndex
    {
        get
        {
            return _trimmerUpgradeItemIndex;
        }

        set
        {
            _trimmerUpgradeItemIndex = value;
            if (_trimmerUpgradeItemIndex < 0)
            {
                _trimmerUpgradeItemIndex = GetCategoryItemCount(CardType.PlantManager, _ascensionUpgradeItemIndex) - 1;
            }

            // Values at or past the PlantManager card count wrap back to 0.
            if (_trimmerUpgradeItemIndex >= GetCategoryItemCount(CardType.PlantManager, _trimmerUpgradeItemIndex))
            {
                _trimmerUpgradeItemIndex = 0;
            }
            OnPropertyChanged("Trimmer Upgrade Item Item");
            OnPropertyChanged("Trimmer Upgrade Quantity");
        }
    }

    [SROptions.Sort(16)]
    [SROptions.DisplayName("Trimmer Upgrade Item")]
    [Category(INVENTORY_CATEGORY)]
    public string TrimmerUpgradeItem
    {
        get
        {
            // Name of the PlantManager card at the trimmer cursor.
            return GetItemName(CardType.PlantManager, _trimmerUpgradeItemIndex);
        }
    }

    [SROptions.Sort(17)]
    [SROptions.DisplayName("Trimmer Upgrade Quantity")]
    [Category(INVENTORY_CATEGORY)]
    public int TrimemrUpgradeQuantity
    {
        get
        {
            return GetItemCount(CardType.PlantManager, _trimmerUpgradeItemIndex);
        }
    }

    [SROptions.Sort(18)]
    [SROptions.DisplayName("Trimmer Upgrade To Add")]
    [SROptions.Increment(10)]
    [Category(INVENTORY_CATEGORY)]
    public int TrimmerUpgradeItemQuantityToAdd
    {
        get;
        set;
    }

    [SROptions.Sort(19)]
    [SROptions.DisplayName("Add Trimmer Upgrade Items")]
    [Category(INVENTORY_CATEGORY)]
    public void AddTrimmerUpgradeItem()
    {
        // Adds the entered quantity to the selected PlantManager card by name, then refreshes its
        // quantity row.
        CdGameManager.Instance.userData.ownedCards.AddCardCount(TrimmerUpgradeItem, TrimmerUpgradeItemQuantityToAdd);
        OnPropertyChanged("Trimmer Upgrade Quantity");
    }
    #endregion

    #region INotifyPropertyChanged Members

    /// <summary>
    /// Raised by OnPropertyChanged; null until something subscribes.
    /// </summary>
    public event SROptionsPropertyChanged PropertyChanged;
    public void OnPropertyChanged (string propertyName)
    {
        // Invoking an event with no subscribers would throw a NullReferenceException, so the call
        // is skipped when nobody listens.
        if (PropertyChanged != null)
            PropertyChanged (this, propertyName);
    }

    #endregion

    /// <summary>
    /// Min and Max bounds for a numeric property, stored exactly as given to the constructor.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class NumberRangeAttribute : Attribute
    {
        public readonly double Max;
        public readonly double Min;

        public NumberRangeAttribute(double min, double max)
        {
            this.Min = min;
            this.Max = max;
        }
    }

    /// <summary>
    /// Panel step size for a numeric property, as in Increment(100) on the currency inputs above.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class IncrementAttribute : Attribute
    {
        public readonly double Increment;

        public IncrementAttribute(double increment)
        {
            this.Increment = increment;
        }
    }

    /// <summary>
    /// Ordering key set through Sort(n); allowed on fields, properties and methods, unlike the two
    /// attributes above, which apply only to properties.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field|AttributeTargets.Property|AttributeTargets.Method)]
    public sealed class SortAttribute : Attribute
    {
        public readonly int SortPriority;
        public SortAttribute(int priority)
        {
            this.SortPriority = priority;
        }
    }

    /// <summary>
    /// Label used in place of the member name, as the inventory entries do to show card-type names.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field|AttributeTargets.Property|AttributeTargets.Method)]
    public sealed class DisplayNameAttribute : Attribute
    {
        public readonly string Name;

        public DisplayNameAttribute(string name)
        {
            this.Name = name;
        }
    }
}
