/*
 * Drives the booted game's card, store and crate features and checks the effects on the wallet,
 * the owned-card records and the UI labels. Each test boots fresh through Boot, or through
 * BootWithBilling when promos or real-money products are needed. Most tests then make a screen
 * current with ShowScreen before reaching into its views. State is often set straight on UserData
 * (levels, wallet amounts, time stamps), and frames are run with Engine.Run so the game's update
 * loop reacts. Game, User, ScreenManager.Instance and the CrateManager are shared singletons, so
 * each assertion depends on the steps before it in the same test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using QuestForBuds;
using UnityEngine;
using UnityEngine.UI;
using UnityStandIn;
using Xunit;

namespace Tests
{
    /// <summary>Cards, shop and store, random packs and preset crates on the booted game.</summary>
    public class CardStoreTests : BootedGameTestBase
    {
        // Reads a serialized field as the prefab holds it.

        static UserData User { get { return Game.userData; } }
        /// <summary>
        /// Level is read through this too (see ReachLevel), so the player level is held as a wallet
        /// currency and comes back as a float.
        /// </summary>
        static float Amount(CurrencyType type) { return User.wallet.GetAmount(type); }
        /// <summary>
        /// Hard cast: an InvalidCastException here means the store screen is of another type.
        /// </summary>
        static StoreScreen Store { get { return (StoreScreen)ScreenManager.Instance.storeScreen; } }
        /// <summary>
        /// Tests use a fixed order in this array: 0 to 2 are the shop cards, 3 the guano pack, 4
        /// the silver crate and 5 the gems pile.
        /// </summary>
        static StoreItemViewBase StoreItem(int i) { return F<StoreItemViewBase[]>(Store, "_storeItems")[i]; }
        /// <summary>
        /// Invoking onClick runs the listeners even when the button is not interactable, so a tap
        /// on a disabled button still reaches the handler. The refusal tests rely on the handler
        /// itself declining.
        /// </summary>
        static void Tap(object view, string button = "_detailedViewButton") { F<Button>(view, button).onClick.Invoke(); }
        /// <summary>
        /// The last object found is taken as the dialog just opened. Linq's Last throws
        /// InvalidOperationException when none exists, so a dialog that failed to open fails the
        /// test here.
        /// </summary>
        static T Open<T>() where T : Component { return UnityEngine.Object.FindObjectsOfType<T>().Last(); }

        /// <summary>
        /// Used by tests that need promos or store products; it waits up to 5 s of real time for
        /// billing to initialize.
        /// </summary>
        void BootWithBilling()
        {
            Boot();
            FinishTutorial();
            Assert.True(RunUntilReal(() => BillingPlugin.instance.isInitialized, 5));
        }

        /// <summary>
        /// No transition, so the switch needs only a few frames; three frames let the screen
        /// activate before the current id is checked.
        /// </summary>
        void ShowScreen(ScreenID id)
        {
            ScreenManager.Instance.ShowScreen(id, ScreenManager.ScreenTransitionType.None);
            Engine.Run(3);
            Assert.Equal(id, ScreenManager.Instance.currentScreenID);
        }

        /// <summary>
        /// Sums the XP required for each level from 2 up to the target, then adds the difference to
        /// the current XP so the total lands exactly on that sum. For example, if levels 2 and 3
        /// need 10 and 25, reaching level 3 sets XP to 35; with 4 already held it adds 31. A target
        /// below the current level adds a negative amount. The final assertion checks that the
        /// wallet derived the level from the XP.
        /// </summary>
        void ReachLevel(int level)
        {
            int xp = 0;
            for (int l = 2; l <= level; l++) xp += CdDatabaseDataProvider.Instance.PlayerProgression.GetExperienceRequired(l);
            User.wallet.AddAmount(CurrencyType.PlayerXp, xp - Amount(CurrencyType.PlayerXp));
            Assert.Equal(level, (int)Amount(CurrencyType.PlayerLevel));
        }

        /// <summary>
        /// Steps the crate reward flow until nothing is running or queued. The 50-step cap ends the
        /// loop on a queue that never empties, without failing the test.
        /// </summary>
        static void DrainCrates()
        {
            for (int i = 0; i < 50 && (CrateManager.Instance.isRunningReward || CrateManager.Instance.rewardQueue.Count > 0); i++) CrateManager.Instance.Next();
        }

        [Fact]
        public void BrowseCardCollection_ListsEveryCardUnderItsRarityAndOpensItsDetails()
        {
            Boot();
            ShowScreen(ScreenID.Strains);
            var screen = (CardScreen)ScreenManager.Instance.GetScreenFromScreenID(ScreenID.Strains);
            Transform[] rarities = F<Transform[]>(screen, "_raretyCategories");
            // At boot the four rarity categories, in array order, hold 3, 2, 1 and 0 card views.
            Assert.Equal(new[] { 3, 2, 1, 0 }, rarities.Select(r => r.childCount));
            var views = rarities.SelectMany(r => Enumerable.Range(0, r.childCount).Select(i => r.GetChild(i).GetComponent<UpgradableCardView>())).ToList();
            // Single throws unless exactly one view carries that name, so this also checks that no
            // card is listed twice.
            var northernLights = views.Single(v => v.CardData.name == "Northern Lights");
            // Same, not Equal: the view holds the very record object of the user data, which is
            // why the count change below shows after a Refresh.
            Assert.Same(User.ownedCards.GetData("Northern Lights"), northernLights.CardLevelData);

            User.ownedCards.AddCardCount("Northern Lights", 1);
            screen.Refresh();
            Assert.Equal(1, northernLights.CardLevelData.count);

            Tap(northernLights, "_infoButton");
            var details = Open<StrainDetailedView>();
            Assert.True(details.gameObject.activeSelf);
            Assert.Equal("Northern Lights", F<TMPro.TextMeshProUGUI>(details, "_nameLabel").text);
            // After one copy is added, the progress label shows the owned count against the copies
            // that the next level needs.
            Assert.Equal("1/2", F<TMPro.TextMeshProUGUI>(details, "_progressionLabel").text);
            // Opening the details clears the card's new label.
            Assert.False(northernLights.CardLevelData.isNewLabelActive);

            // A hydro's details close through their close button and leave no dialog behind.
            details.Close();
            var dialogs = ScreenManager.Instance.dialogContainer;
            // Counted before the hydro dialog opens, so the final check proves closing it left no
            // extra dialog in the container.
            int open = dialogs.childCount;
            ShowScreen(ScreenID.Hydros);
            var hydros = (CardScreen)ScreenManager.Instance.GetScreenFromScreenID(ScreenID.Hydros);
            Tap(F<Transform[]>(hydros, "_raretyCategories").SelectMany(r => r.GetComponentsInChildren<UpgradableCardView>()).Single(v => v.CardData.name == "Bubble Bucket"), "_infoButton");
            var hydro = Open<HydroDetailedView>();
            Assert.Equal("Bubble Bucket", F<TMPro.TextMeshProUGUI>(hydro, "_nameLabel").text);
            // Goes through the button's pointer-click path, not onClick, so the close button's own
            // click handling is exercised.
            F<Button>(hydro, "_closeButton").OnPointerClick(new UnityEngine.EventSystems.PointerEventData(null));
            // One frame lets the destroy take effect.
            Engine.Run(1);
            // Unity's overloaded equality makes a destroyed object compare equal to null, so this
            // checks destruction; Assert.Null would not see it.
            Assert.True(hydro == null);
            Assert.Equal(open, dialogs.childCount);
        }

        [Fact]
        public void StrainDetailsOfAPlantedStrainListTheWorkersThatCanTrimIt()
        {
            Boot();
            // Level 2 is where Blue Dream becomes available (see the unlock test).
            ReachLevel(2);
            User.ownedCards.FirstTimeUnlock("Stoner Steve");   // Blue Dream's trimmer
            // Upgrading slot 1's controller plants its strain, so the details can list trimmers
            // for a planted strain.
            PlantController.GetControllerByDeckSlot(DeckSlot.Slot1).Upgrade();   // Blue Dream is planted
            ShowScreen(ScreenID.Strains);
            var screen = (CardScreen)ScreenManager.Instance.GetScreenFromScreenID(ScreenID.Strains);
            var blueDream = F<Transform[]>(screen, "_raretyCategories").SelectMany(r => r.GetComponentsInChildren<UpgradableCardView>()).Single(v => v.CardData.name == "Blue Dream");
            Tap(blueDream, "_infoButton");
            var workers = F<Transform>(Open<StrainDetailedView>(), "_workersContainer").GetComponentsInChildren<TrimmerButtonView>();
            Assert.Equal(new[] { "Stoner Steve" }, workers.Select(w => F<TMPro.TextMeshProUGUI>(w, "_nameLabel").text));
            // A million game currency, so the hiring cost cannot be the reason the tap fails.
            User.wallet.SetAmount(CurrencyType.Game, 1000000, null);
            Tap(workers[0], "_button");   // hires him: the worker shows as active
            Assert.Equal("ACTIVE", F<TMPro.TextMeshProUGUI>(workers[0], "_hiringStateLabel").text);
        }

        [Fact]
        public void AnEmptyOwnSlotShowsNoCard_AlsoAfterBrowsingAnotherCharactersDeck()
        {
            Boot();
            // An empty strain name marks the slot as empty.
            User.PlantBySlot(DeckSlot.Slot4).strainCardName = "";   // nothing planted there
            ShowScreen(ScreenID.Strains);
            var screen = ScreenManager.Instance.GetScreenFromScreenID(ScreenID.Strains);
            // The child index is the DeckSlot value, so the panel's children must be in slot
            // order.
            GameObject slot4 = F<Transform>(screen, "_deckSlotsPanel").GetChild((int)DeckSlot.Slot4).gameObject;
            Assert.False(slot4.activeSelf);

            Tap(screen, "_switchToNextDeckButton");   // Hermit's deck, by its rules
            Assert.True(slot4.activeSelf);
            Assert.Equal("Granddaddy Purple", slot4.GetComponent<StrainCardView>().CardData.name);
            Tap(screen, "_switchToCurrentDeckButton");
            Assert.False(slot4.activeSelf);
        }

        [Fact]
        public void UpgradeCard_TakesCostAndCopiesRaisesLevelAndGivesXp_RefusedWhenShortOrAtTheTableEnd()
        {
            Boot();
            var card = CdDatabaseDataProvider.Instance.GetCard("Northern Lights");
            var record = User.ownedCards.GetData(card.name);
            // Level 1 row of the strain progression table for this rarity: the copies, cost and XP
            // reward for upgrading from level 1.
            var stats = CdDatabaseDataProvider.Instance.GetCardsProgression(CardType.Strain).GetStats(card.Rarety, 1);
            var screen = (CardScreen)ScreenManager.Instance.GetScreenFromScreenID(ScreenID.Strains);
            Transform commons = F<Transform[]>(screen, "_raretyCategories")[0];
            var view = Enumerable.Range(0, commons.childCount).Select(i => commons.GetChild(i).GetComponent<UpgradableCardView>()).Single(v => v.CardData == card);

            // One copy short: the dialog's upgrade button stays off.
            User.ownedCards.AddCardCount(card.name, stats.NbCards - 1);
            // Opens the dialog directly through the screen rather than through a tap.
            screen.ShowDetails(view, card);
            var dialog = Open<StrainDetailedView>();
            Assert.False(F<Button>(dialog, "_upgradeButton").interactable);
            dialog.Close();
            // One frame so the closed dialog is destroyed; otherwise Open could find it again
            // instead of the new one.
            Engine.Run(1);

            // Copies met but not the cost.
            User.ownedCards.AddCardCount(card.name, 1);
            // Kept so the full balance can be restored after the short-of-cost case.
            float soft = Amount(CurrencyType.Soft);
            // One below the cost: the copies are met but the price is not.
            User.wallet.SetAmount(CurrencyType.Soft, stats.Cost - 1);
            screen.ShowDetails(view, card);
            Assert.False(F<Button>(Open<StrainDetailedView>(), "_upgradeButton").interactable);
            Open<StrainDetailedView>().Close();
            Engine.Run(1);

            // With the balance restored, both conditions hold and the button turns on.
            User.wallet.SetAmount(CurrencyType.Soft, soft);
            screen.ShowDetails(view, card);
            dialog = Open<StrainDetailedView>();
            Assert.True(F<Button>(dialog, "_upgradeButton").interactable);
            float xp = Amount(CurrencyType.PlayerXp);
            Tap(dialog, "_upgradeButton");
            // With NbCards copies owned, an upgrade uses them all: if NbCards is 2, the count goes
            // from 2 to 0 and the level from 1 to 2.
            Assert.Equal(2, record.level);
            Assert.Equal(0, record.count);
            Assert.Equal(soft - stats.Cost, Amount(CurrencyType.Soft));
            Assert.Equal(xp + stats.XpReward, Amount(CurrencyType.PlayerXp));
            // With no copies left, the button is off straight after the upgrade.
            Assert.False(F<Button>(dialog, "_upgradeButton").interactable);

            // Past the table's last row the card is not upgradable whatever is owned.
            record.level = 6;
            // Plenty of copies, so only the table's end can make the card not upgradable.
            User.ownedCards.AddCardCount(card.name, 100);
            Assert.False(CardManager.IsCardUpgradable(card, record));
            screen.ShowDetails(view, card);
            dialog = Open<StrainDetailedView>();
            Assert.False(F<Button>(dialog, "_upgradeButton").interactable);
            // The cost label shows three dashes when no next row exists.
            Assert.Equal("---", F<TMPro.TextMeshProUGUI>(dialog, "_upgradeCostLabel").text);
        }

        [Fact]
        public void CardBonuses_HydroAndPuffPuffLevelsAddToProductionAndAscensionPower()
        {
            Boot();
            var db = CdDatabaseDataProvider.Instance;
            var northernLights = (StrainData)db.GetCard("Northern Lights");   // Indica
            var purpleHaze = (StrainData)db.GetCard("Purple Haze");           // Sativa
            float indicaPayout = northernLights.GetBasePayout(), sativaPayout = purpleHaze.GetBasePayout();
            // With no hydro owned the multiplier is 1.
            Assert.Equal(1f, CardManager.Instance.GetGlobalHydroBonusMultiplier(StrainType.Indica));

            var dripTray = (HydroData)db.GetCard("Drip Tray");     // every strain
            var aeroTower = (HydroData)db.GetCard("Aero Tower");   // Indica only
            User.ownedCards.FirstTimeUnlock(dripTray.name);
            User.ownedCards.FirstTimeUnlock(aeroTower.name);
            // Hydro bonuses add their excess over 1: values of 1.1 and 1.2 would give 1.3, not
            // 1.32.
            float expected = 1f + (dripTray.GetValue(1) - 1f) + (aeroTower.GetValue(1) - 1f);   // added, not multiplied
            Assert.Equal(expected, CardManager.Instance.GetGlobalHydroBonusMultiplier(StrainType.Indica), 4);
            // The payout is BaseValue × (ascension power + hydro bonus).
            Assert.Equal(northernLights.BaseValue * (expected - 1f), northernLights.GetBasePayout() - indicaPayout, 3);
            // Drip Tray applies to every strain but Aero Tower only to Indica, so the Sativa
            // payout gains only Drip Tray's part.
            Assert.Equal(purpleHaze.BaseValue * (dripTray.GetValue(1) - 1f), purpleHaze.GetBasePayout() - sativaPayout, 3);

            // Rusty Van (action All) raises both the ascension power and the ascension currency per crate.
            var van = (CarData)db.GetCard("Rusty Van");
            // Ten ascension currency, which the next assertion turns into a power of 1.5 (1 + 10 ×
            // 5 %).
            User.wallet.SetAmount(CurrencyType.Ascension, 10);
            float before = Game.AscensionPowerMultiplier;
            Assert.Equal(1.5f, before, 4);                              // each puffpuff held adds 5 %
            User.ownedCards.FirstTimeUnlock(van.name);
            // The van's value multiplies the ascension currency only; soft currency keeps a
            // multiplier of 1.
            Assert.Equal(van.GetValue(1), Game.GetCurrencyMultiplier.Invoke(CurrencyType.Ascension), 4);
            Assert.Equal(1f, Game.GetCurrencyMultiplier.Invoke(CurrencyType.Soft));
            // The van scales the bonus part, not the whole power: with a van value of 1.2 the 0.5
            // bonus becomes 0.6 and the power 1.6.
            Assert.Equal((before - 1f) * van.GetValue(1), Game.AscensionPowerMultiplier - 1f, 4);
            ShowScreen(ScreenID.Cars);   // which shows the bonus as a percent
            var readout = ScreenManager.Instance.GetScreenFromScreenID(ScreenID.Cars).GetComponentInChildren<AscensionPowerReadout>();
            // The readout shows only the bonus part as a percent, formatted the same way as the
            // game does.
            Assert.Equal(FormattingUtilities.GetFormattedPercents((Game.AscensionPowerMultiplier - 1f) * 100), F<TMPro.TextMeshProUGUI>(readout, "_valueLabel").text);
        }

        [Fact]
        public void CardsUnlockWithPlayerLevel_AndAFirstTimeUnlockIsRecordedAndAnnounced()
        {
            Boot();
            // Sorted by name descending so the check does not rely on the order of the available
            // list.
            Assert.Equal(new[] { "Purple Haze", "Northern Lights" }, Game.availableCards[(int)Rarety.Common].Select(c => c.name).OrderByDescending(n => n));
            Assert.Empty(Game.availableCards[(int)Rarety.Rare]);

            ReachLevel(2);
            var commons = Game.availableCards[(int)Rarety.Common].Select(c => c.name).ToList();
            Assert.Contains("Blue Dream", commons);
            Assert.Contains("Drip Tray", commons);
            Assert.DoesNotContain("Wick Pot", commons);   // level 3
            // No card is offered twice after the level-up.
            Assert.Equal(commons.Count, commons.Distinct().Count());
            Assert.Equal(new[] { "Trimmer Tina" }, Game.availableCards[(int)Rarety.Rare].Select(c => c.name));

            var found = new List<string>();
            // Records every first-time find so the test can check that exactly one is announced.
            User.ownedCards.onNewCardFound += (name, record) => found.Add(name);
            // Checked beforehand so the unlock below is a real first-time unlock.
            Assert.False(User.ownedCards.GetData("Drip Tray").isUnlocked);
            User.ownedCards.FirstTimeUnlock("Drip Tray");
            var drip = User.ownedCards.GetData("Drip Tray");
            Assert.True(drip.isUnlocked && drip.isNewLabelActive);
            Assert.Equal(1, drip.level);
            Assert.Equal(new[] { "Drip Tray" }, found);
        }

        [Fact]
        public void PickGrowOpDeck_FollowsTheCharactersRules_AndAnIncompleteDeckChangesNothing()
        {
            Boot();
            int changed = 0;
            // Counts deck-change events, so the test can prove a single change and then none on
            // failure.
            CardManager.Instance.onCurrentDeckChanged += () => changed++;
            var slots = Enum.GetValues(typeof(DeckSlot)).Cast<DeckSlot>().ToArray();
            // Every slot starts on the same strain, which no rule-built deck keeps, so any change
            // shows up.
            foreach (var slot in slots) User.PlantBySlot(slot).strainCardName = "Northern Lights";

            CardManager.Instance.SelectAndSetGrowOpDeck();
            // Slot5 best overall, Slot2–4 best Sativa/Hybrid/Indica left, Slot1 the last leftover.
            Assert.Equal(new[] { "Blue Dream", "Purple Haze", "Girl Scout Cookies", "Granddaddy Purple", "Sour Diesel" },
                slots.Select(s => User.PlantBySlot(s).strainCardName));
            // Filling all five slots raises the event once, not once per slot.
            Assert.Equal(1, changed);
            Assert.True(CardManager.Instance.IsCardInCurrentRegistered("Sour Diesel"));
            Assert.False(CardManager.Instance.IsCardInCurrentRegistered("Northern Lights"));

            // Without any Sativa the rules find no deck: the plants keep theirs.
            User.ownedCards.GetData("Purple Haze").isUnlocked = false;
            // With both Sativa strains locked, no deck satisfies the rules.
            User.ownedCards.GetData("Sour Diesel").isUnlocked = false;
            CardManager.Instance.SelectAndSetGrowOpDeck();
            Assert.Equal("Sour Diesel", User.PlantBySlot(DeckSlot.Slot5).strainCardName);
            // A failed selection raises no event and leaves every slot as it was.
            Assert.Equal(1, changed);
        }

        [Fact]
        public void ShopOffers_OneCardPerRaritySlotWithFallback_RedrawnOnlyOnceTheRefreshTimeHasPassed()
        {
            Boot();
            // Level 1 has only common cards: the rare and epic slots fall back to common.
            Assert.Equal(3, User.availableCardsInStore.Count);
            // All three offers are common because nothing rarer is available at level 1.
            Assert.All(User.availableCardsInStore, c => Assert.Equal(Rarety.Common, CdDatabaseDataProvider.Instance.GetCard(c.CardName).Rarety));

            // Level 5 makes rare and epic cards available for the redraw.
            ReachLevel(5);
            User.ClearCardsInShop();
            // Half the refresh period has passed, too soon for a redraw.
            User.lastStoreRefresh = DateTime.Now.AddMinutes(-Game.minutesToRefreshStore / 2);
            Engine.Run(2);
            // The shop stays empty after the frames because the period has not elapsed.
            Assert.Empty(User.availableCardsInStore);

            // One minute past the full period, so the next frame redraws.
            User.lastStoreRefresh = DateTime.Now.AddMinutes(-Game.minutesToRefreshStore - 1);
            Engine.Run(1);
            var offers = User.availableCardsInStore;
            // One offer per rarity slot, in the order common, rare, epic.
            Assert.Equal(new[] { Rarety.Common, Rarety.Rare, Rarety.Epic }, offers.Select(c => CdDatabaseDataProvider.Instance.GetCard(c.CardName).Rarety).ToArray());
            // Stock per slot: 10 common, 5 rare, 2 epic.
            Assert.Equal(new[] { 10, 5, 2 }, offers.Select(c => c.RemainingForPurchase).ToArray());
            // The next refresh is set about one full period from now.
            Assert.True(User.nextStoreRefresh > DateTime.Now.AddMinutes(Game.minutesToRefreshStore - 1));
        }

        [Fact]
        public void BrowseStore_ShowsShopCardsTimersAndTabs()
        {
            Boot();
            ShowScreen(ScreenID.Store);
            for (int i = 0; i < 3; i++)
            {
                var view = StoreItem(i);
                var offer = User.availableCardsInStore[i];
                // The price depends on the rarity and on how many copies remain for purchase.
                var price = CdDatabaseDataProvider.Instance.StoreCostData.GetPriceForRarity(Rarety.Common, offer.RemainingForPurchase);
                Assert.Equal(offer.CardName, F<TMPro.TextMeshProUGUI>(view, "_nameLabel").text);
                Assert.Equal(price.cost.ToString(), F<TMPro.TextMeshProUGUI>(view, "_costLabel").text);
            }
            Assert.Equal("10", F<TMPro.TextMeshProUGUI>(StoreItem(3), "_costLabel").text);
            // The pack's fixed content: 200 guano for a cost of 10.
            Assert.Equal("*200", F<TMPro.TextMeshProUGUI>(StoreItem(3), "_quantityLabel").text);
            Assert.False(string.IsNullOrEmpty(F<TMPro.TextMeshProUGUI>(Store, "_shopTimeLabel").text));
            // The guano tab is the one open when the store is shown.
            Assert.True(F<Toggle>(Store, "_guanoTab").isOn);

            Store.SetTab(StoreScreen.TabType.Gem);
            Assert.True(F<Toggle>(Store, "_gemTab").isOn);
            // Tabs are exclusive: turning on the gem tab turns the others off.
            Assert.False(F<Toggle>(Store, "_guanoTab").isOn || F<Toggle>(Store, "_crateTab").isOn);
        }

        [Fact]
        public void BuyShopCard_SpendsItsPriceAndAddsTheCard_RefusedWithoutTheCurrency()
        {
            Boot();
            ShowScreen(ScreenID.Store);
            var view = StoreItem(0);
            var offer = User.availableCardsInStore[0];
            var price = CdDatabaseDataProvider.Instance.StoreCostData.GetPriceForRarity(Rarety.Common, offer.RemainingForPurchase);
            float money = Amount(price.currency);
            int count = User.ownedCards.GetCardCount(offer.CardName);

            // Buys one copy; the price is taken in the offer's own currency.
            Tap(view);
            Assert.Equal(money - price.cost, Amount(price.currency));
            Assert.Equal(count + 1, User.ownedCards.GetCardCount(offer.CardName));
            // Stock goes from 10 to 9.
            Assert.Equal(9, offer.RemainingForPurchase);
            var next = CdDatabaseDataProvider.Instance.StoreCostData.GetPriceForRarity(Rarety.Common, 9);
            // The label now shows the price for 9 remaining, so the price can change as stock
            // falls.
            Assert.Equal(next.cost.ToString(), F<TMPro.TextMeshProUGUI>(view, "_costLabel").text);

            User.wallet.SetAmount(price.currency, next.cost - 1);
            // Refresh recomputes whether the button is interactable from the new balance.
            view.Refresh();
            Assert.False(F<Button>(view, "_detailedViewButton").interactable);
            // The tap still reaches the handler (see Tap), which refuses: balance, count and stock
            // are all unchanged.
            Tap(view);
            Assert.Equal(next.cost - 1, Amount(price.currency));
            Assert.Equal(count + 1, User.ownedCards.GetCardCount(offer.CardName));
            Assert.Equal(9, offer.RemainingForPurchase);
        }

        [Fact]
        public void BuyCurrencyPackAndCrateWithGems_ConfirmedInTheirDialogs()
        {
            Boot();
            ShowScreen(ScreenID.Store);
            float gems = Amount(CurrencyType.Premium), soft = Amount(CurrencyType.Soft);

            // The pack asks for confirmation in a dialog before paying.
            Tap(StoreItem(3));   // 200 guano for 10 gems
            var dialog = Open<ImageDialog>();
            Assert.True(F<Button>(dialog, "_okButton").interactable);
            Tap(dialog, "_okButton");
            Assert.Equal(soft + 200, Amount(CurrencyType.Soft));
            Assert.Equal(gems - 10, Amount(CurrencyType.Premium));

            // The silver crate costs 30 gems: with 10 left the dialog refuses.
            Tap(StoreItem(4));
            // 10 gems left against a cost of 30, so the buy button is off.
            Assert.False(F<Button>(Open<CrateDialog>(), "_buyButton").interactable);

            // 10 + 25 = 35 gems, enough for the crate.
            User.wallet.AddAmount(CurrencyType.Premium, 25);
            Tap(StoreItem(4));
            var crateDialog = Open<CrateDialog>();
            Assert.True(F<Button>(crateDialog, "_buyButton").interactable);
            Tap(crateDialog, "_buyButton");
            // 35 − 30 = 5 gems left.
            Assert.Equal(5, Amount(CurrencyType.Premium));
            Assert.True(CrateManager.Instance.isRunningReward);
            // The crate's rewards are queued and handed out step by step, not all at once.
            Assert.True(CrateManager.Instance.RewardsLeft > 0);
        }

        [Fact]
        public void FreeCrates_StackUpToTheLimitAndOneIsTakenPerClaim()
        {
            BootWithBilling();   // a promo is on: the mini free crate panel shows
            // The last free crate was five periods ago, so the frames below stack as many as
            // allowed.
            User.stackedFreeCratesCount = 0;
            User.lastFreeCrate = DateTime.Now.AddMinutes(-Game.minutesToAcquireFreeCrate * 5);
            Engine.Run(5);
            // Stacking stops at the limit however many periods have passed.
            Assert.Equal(Game.stackedFreeCratesLimit, User.stackedFreeCratesCount);

            ShowScreen(ScreenID.Store);
            var free = F<StoreItemViewBase[]>(Store, "_miniFreeCrateItems");
            Assert.All(free, item => Assert.True(item.gameObject.activeInHierarchy));
            // The extended items sit under an inactive panel, so activeInHierarchy is false even
            // if the items are active themselves.
            Assert.All(F<StoreItemViewBase[]>(Store, "_extendedFreeCrateItems"), item => Assert.False(item.gameObject.activeInHierarchy));   // under their hidden panel
            Assert.Equal("FREE!", F<TMPro.TextMeshProUGUI>(free[0], "_costLabel").text);

            // Claimed at the limit: the timer restarts now, so no crate is stacked again at once.
            Tap(free[0]);
            // A claim takes one crate off the stack and starts its rewards.
            Assert.Equal(Game.stackedFreeCratesLimit - 1, User.stackedFreeCratesCount);
            Assert.True(CrateManager.Instance.isRunningReward);
            Engine.Run(3);
            // No crate is stacked again in the next frames, because the claim restarted the timer.
            Assert.Equal(Game.stackedFreeCratesLimit - 1, User.stackedFreeCratesCount);
            Assert.True(User.nextFreeCrateTime > DateTime.Now.AddMinutes(Game.minutesToAcquireFreeCrate - 1));
        }

        [Fact]
        public void BuyRealMoneyProduct_UnpaidGivesNothing_PaidIsValidatedAndCreditedOnce()
        {
            BootWithBilling();
            ShowScreen(ScreenID.Store);
            // Priced in real money and shown with the store's price string.
            var item = StoreItem(5);   // gems_pile: 100 gems
            Assert.True(F<Button>(item, "_detailedViewButton").interactable);
            Assert.Equal("$0.01", F<TMPro.TextMeshProUGUI>(item, "_costLabel").text);
            float gems = Amount(CurrencyType.Premium);
            var errors = new List<string>();
            // Collects the error of each purchase result; null means success.
            BillingPlugin.OnPurchaseProduct += (p, id, error) => errors.Add(error);

            // The purchase is declined unless SetNextPurchasePaid named this product first.
            Tap(item);
            Assert.True(BillingPlugin.instance.isPurchasingProduct);
            // The purchase completes asynchronously, so the test waits in real time.
            Assert.True(RunUntilReal(() => !BillingPlugin.instance.isPurchasingProduct, 5));
            Assert.Equal(new[] { "PaymentDeclined" }, errors);
            Assert.Equal(gems, Amount(CurrencyType.Premium));

            // Marks only the next purchase of this product as paid.
            StandInStore.SetNextPurchasePaid("gems_pile");
            Tap(item);
            Assert.True(RunUntilReal(() => !BillingPlugin.instance.isPurchasingProduct, 5));
            Assert.Null(errors[1]);
            Assert.Equal(gems + 100, Amount(CurrencyType.Premium));
            // The wallet already holds the gems, but the offset amount shows them only once the
            // reward popup closes.
            Assert.Equal(gems, User.wallet.GetAmountWithOffset(CurrencyType.Premium));   // held back until the reward popup is closed
            Tap(Open<ImageDialog>(), "_okButton");
            Assert.Equal(gems + 100, User.wallet.GetAmountWithOffset(CurrencyType.Premium));
            // Extra frames must not credit the purchase a second time: the amount and the event
            // count stay the same.
            Engine.Run(5);
            Assert.Equal(gems + 100, Amount(CurrencyType.Premium));
            Assert.Equal(2, errors.Count);
        }

        [Fact]
        public void PromoOffer_ShownDuringItsWindow_CooldownAfterIt_AndBoughtThroughItsDialog()
        {
            BootWithBilling();
            ShowScreen(ScreenID.Store);
            // The shop comes up with the promo's window open and its pack shown.
            var promo = F<PromoPackageView[]>(Store, "_promoItems")[0];
            Assert.Equal("starter_pack", User.currentPromoId);
            Assert.True(User.isPromoActivePeriod);
            Assert.True(promo.gameObject.activeSelf);
            Assert.True(F<GameObject>(Store, "_miniFreeCratePanel").activeSelf);
            Assert.True(BillingPlugin.instance.promoPeriodRemainingTime > TimeSpan.FromHours(23));

            // The window ends: cooldown, the pack is hidden and the extended crate panel is back.
            User.promoPeriodEndTime = DateTime.Now.AddSeconds(-1);
            // Refresh re-evaluates the promo state against the end time that was moved into the
            // past.
            Store.Refresh();
            Assert.False(User.isPromoActivePeriod);
            Assert.False(promo.gameObject.activeSelf);
            Assert.True(F<GameObject>(Store, "_extendedFreeCratePanel").activeSelf);
            // The cooldown ends: a new window opens.
            User.promoPeriodEndTime = DateTime.Now.AddSeconds(-1);
            // Moving the end time past again ends the cooldown, which opens a new window.
            Store.Refresh();
            Assert.True(User.isPromoActivePeriod && promo.gameObject.activeSelf);

            Tap(promo, "_detailsButton");
            var dialog = Open<CratePromoPackageDialog>();
            float gems = Amount(CurrencyType.Premium);
            // Unpaid, so nothing is credited and the promo stays open.
            Tap(dialog, "_buyButton");   // unpaid
            Assert.True(BillingPlugin.instance.isPurchasingProduct, "purchase started");
            Assert.True(RunUntilReal(() => !BillingPlugin.instance.isPurchasingProduct, 5));
            Assert.Equal(gems, Amount(CurrencyType.Premium));
            Assert.True(User.isPromoActivePeriod);

            StandInStore.SetNextPurchasePaid("starter_pack");
            Tap(dialog, "_buyButton");
            Assert.True(RunUntilReal(() => !BillingPlugin.instance.isPurchasingProduct, 5));
            // The pack gives 50 gems, ends the promo window and is no longer for sale.
            Assert.Equal(gems + 50, Amount(CurrencyType.Premium));
            Assert.False(User.isPromoActivePeriod);
            Assert.False(BillingPlugin.instance.GetProductById("starter_pack").isAvailableToPurchase);
            Engine.Run(1);
            // Unity null check: the dialog is destroyed once the pack is bought.
            Assert.True(dialog == null);   // closed once bought
        }

        [Fact]
        public void RandomCardPack_GivesDistinctCardsWithinItsSlots_GuaranteeFallsToLowerRarity()
        {
            Boot();
            // Loaded as an asset, so each GetItems call rolls a fresh pack.
            var pack = Resources.Load<CdRandomCardItem>("Data/Items/Wooden Cards");
            for (int roll = 0; roll < 10; roll++)
            {
                // Level 1: no rare card exists, so the rare guarantee is met with a common one.
                var items = pack.GetItems();
                // The pack holds only card items.
                Assert.All(items, i => Assert.IsType<CardItem>(i));
                var cards = items.Cast<CardItem>().ToList();
                // No card appears twice within one pack.
                Assert.Equal(cards.Count, cards.Select(c => c.Card).Distinct().Count());
                // Each entry's minimum quantity is summed; the total must stay within the pack's
                // own range.
                Assert.InRange(cards.Sum(c => c.QuantityMin), pack.QuantityMin, pack.QuantityMax);
                Assert.All(cards, c => Assert.Equal(Rarety.Common, c.Card.Rarety));
            }
            // From level 5 rare cards exist, so the guarantee is met with a real rare.
            ReachLevel(5);
            for (int roll = 0; roll < 10; roll++)
            {
                var cards = pack.GetItems().Cast<CardItem>().ToList();
                // At least one card is rare or higher; the check relies on Rarety being ordered by
                // value.
                Assert.Contains(cards, c => c.Card.Rarety >= Rarety.Rare);
                Assert.InRange(cards.Sum(c => c.QuantityMin), pack.QuantityMin, pack.QuantityMax);
            }
        }

        [Fact]
        public void StoreIntroPresetsTheFirstFreeCrate_WhichGivesThoseRewards_TheNextCrateIsRolled()
        {
            BootWithBilling();   // a promo is on: the mini free crate panel shows
            ShowScreen(ScreenID.Store);
            // Showing the store starts its intro sequence, which the test waits for in real time.
            Assert.True(RunUntilReal(() => PlotPointDialog.isPlotPointSequenceRunning, 5));
            Engine.Run(5);
            // One tap ends the sequence; the wait below confirms it.
            Open<PlotPointDialog>().HandlePlayerTap();
            Assert.True(RunUntilReal(() => !PlotPointDialog.isPlotPointSequenceRunning, 5));
            float soft = Amount(CurrencyType.Soft), puff = Amount(CurrencyType.Ascension);
            int cards = User.ownedCards.GetCardCount("Purple Haze");

            // The first free crate, whose rewards the intro preset.
            Tap(F<StoreItemViewBase[]>(Store, "_miniFreeCrateItems")[0]);
            // The preset crate holds exactly two rewards.
            Assert.Equal(2, CrateManager.Instance.rewardsCount);
            Assert.InRange(Amount(CurrencyType.Soft) - soft, 20, 40);
            // Four copies of Purple Haze.
            Assert.Equal(cards + 4, User.ownedCards.GetCardCount("Purple Haze"));
            Assert.Equal(puff, Amount(CurrencyType.Ascension));   // a rolled wooden crate always holds puffpuffs
            // Drained so the next crate does not queue behind the rewards left over.
            DrainCrates();

            CrateManager.Instance.StartOpenCrate(Resources.Load<CdCrateData>("Data/Crates/Wooden Crate"), "test", false, false);
            // This crate is rolled, not preset, so it gives puffpuffs.
            Assert.True(Amount(CurrencyType.Ascension) > puff);
        }
    }
}
