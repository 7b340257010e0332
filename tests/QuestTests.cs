/*
 * Checks the classic quest chain, its rewards, the characters that unlock and are acquired from
 * wallet balances, contraption trades and the quest badge, all against the shipped campaign and
 * characters. Tests harvest slot 1 by hand, set balances and card counts, or click buttons on the
 * quest screen and its dialogs, then assert on UserData's quest fields, card counts and
 * QuestManager state. Character unlocks and acquisitions are checked right after the wallet
 * changes, with no frames run between.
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
    /// <summary>Classic quests, rewards, characters and contraptions; the quest badge. On the shipped campaign and characters.</summary>
    public class QuestTests : BootedGameTestBase
    {
        // A serialized or private field, as the scene or the object holds it.

        static QuestManager Quests { get { return QuestManager.Instance; } }
        static UserData User { get { return Game.userData; } }
        static QuestScreen QuestScreen { get { return (QuestScreen)ScreenManager.Instance.GetScreenFromScreenID(ScreenID.Quest); } }
        /// <summary>
        /// Looked up by name on each use; First throws if no character has the name.
        /// </summary>
        static CharacterData Sasquatch { get { return Quests.allCharacters.First(c => c.name == "Sasquatch"); } }
        static CharacterData Hermit { get { return Quests.allCharacters.First(c => c.name == "Hermit"); } }

        /// <summary>Plants slot 1 and harvests it by hand through its view, n times (the grow time is taken as passed).</summary>
        static void HarvestByHand(int n)
        {
            var view = ScreenManager.Instance.plantsScreen.GetPlantView(DeckSlot.Slot1);
            var plant = PlantController.GetControllerByDeckSlot(DeckSlot.Slot1);
            // The seed is bought only when the plant is unplanted, so repeated calls harvest
            // without levelling it further.
            if (plant.plantData.progression == 0) F<Button>(view, "_buyButton").onClick.Invoke();
            for (int i = 0; i < n; i++)
            {
                // The start is set one second past the grow time, so the coming frames mark the
                // harvest waiting.
                plant.plantData.startTime = DateTime.Now.AddSeconds(-plant.growDuration - 1);
                Assert.True(Engine.RunUntil(() => plant.plantData.isHarvestWaiting, 600));
                F<Button>(view, "_collectButton").onClick.Invoke();
            }
        }

        /// <summary>
        /// Sums owned counts over every strain card, so any strain a trade hands out raises the
        /// total.
        /// </summary>
        static int StrainCount() { return CdDatabaseDataProvider.Instance.GetAllCards(CardType.Strain).Values.Sum(c => User.ownedCards.GetCardCount(c.name)); }

        static void AcquireSasquatch()
        {
            // Adding the difference sets the gems to exactly 30 and the soft currency to exactly
            // 200, the balances the Sasquatch tests unlock and acquire with.
            User.wallet.AddAmount(CurrencyType.Premium, 30 - User.wallet.GetAmount(CurrencyType.Premium));
            User.wallet.AddAmount(CurrencyType.Soft, 200 - User.wallet.GetAmount(CurrencyType.Soft));
        }

        /// <summary>
        /// First Harvest needs three hand harvests; its completion raises questRewardsAvailable and
        /// keeps the quest current.
        /// </summary>
        [Fact]
        public void ManualHarvestsCompleteTheFirstClassicQuest_AndItsRewardsWait()
        {
            Boot();
            Quest first = Quests.currentClassicQuest;
            Assert.Equal("First Harvest", first.displayName);

            HarvestByHand(2);
            Assert.Equal(2, first.GetProgress().Single().current);
            Assert.False(User.questRewardsAvailable);

            HarvestByHand(1);
            Assert.True(User.questRewardsAvailable);
            // Rewards start at index 0 of the finished quest.
            Assert.Equal(0, User.currentQuestRewardIndex);
            Assert.Same(first, Quests.currentClassicQuest);          // kept until its rewards are claimed
            Assert.Empty(User.currentQuestProgress);                  // the goal records are cleared
        }

        [Fact]
        public void GoalProgressIsSavedAndResumesAfterARelaunch()
        {
            Boot();
            HarvestByHand(2);
            WaitForLocalSave();
            // After two harvests are saved and the game relaunched, the goal resumes at 2, and one
            // more collect completes it.
            Relaunch();
            Assert.Equal(2, Quests.currentClassicQuest.GetProgress().Single().current);

            var plant = PlantController.GetControllerByDeckSlot(DeckSlot.Slot1);
            plant.plantData.startTime = DateTime.Now.AddSeconds(-plant.growDuration - 1);
            Assert.True(Engine.RunUntil(() => plant.plantData.isHarvestWaiting, 600));
            plant.ManualCollect(true);
            Assert.True(User.questRewardsAvailable);
        }

        /// <summary>
        /// Claiming the first quest's reward moves on to Green Thumb; a repeated click pays
        /// nothing; Green Thumb's card reward is claimed the same way and then Savings starts.
        /// </summary>
        [Fact]
        public void ClaimButtonGivesTheQuestRewardOnce_ThenTheNextQuestStarts()
        {
            Boot();
            User.questRewardsAvailable = true;                        // the first quest done, its reward waiting
            User.currentQuestRewardIndex = 0;
            float soft = User.wallet.GetAmount(CurrencyType.Soft);
            var claim = F<Button>(F<QuestDisplay>(QuestScreen, "_classicQuestDisplay"), "_claimRewardButton");

            claim.onClick.Invoke();

            float gained = User.wallet.GetAmount(CurrencyType.Soft) - soft;
            Assert.InRange(gained, 20, 40);                           // Wooden Guano
            Assert.False(User.questRewardsAvailable);
            Assert.Equal(1, User.currentQuestIndex);
            Assert.Equal("Green Thumb", Quests.currentClassicQuest.displayName);
            var dialog = UnityEngine.Object.FindObjectOfType<ImageDialog>();
            Assert.NotNull(dialog);

            F<Button>(dialog, "_okButton").onClick.Invoke();          // confirming asks for the next reward: there is none
            claim.onClick.Invoke();
            // Soft currency holds at its first gain and the quest index stays 1, so the second
            // click claimed nothing.
            Assert.Equal(soft + gained, User.wallet.GetAmount(CurrencyType.Soft));
            Assert.Equal(1, User.currentQuestIndex);

            User.wallet.AddAmount(CurrencyType.Game, 100000);
            for (int i = 0; i < 5; i++) Game.plantControllers.First().Upgrade();   // Green Thumb done: its cards are claimed the same way
            Assert.True(User.questRewardsAvailable);
            int cards = User.ownedCards.GetCardCount("Purple Haze");
            claim.onClick.Invoke();
            // The reward adds 4 Purple Haze cards.
            Assert.Equal(cards + 4, User.ownedCards.GetCardCount("Purple Haze"));
            F<Button>(UnityEngine.Object.FindObjectOfType<PrefabDialog>(), "_okButton").onClick.Invoke();
            Assert.Equal("Savings", Quests.currentClassicQuest.displayName);
        }

        /// <summary>
        /// Claiming the rewards of the quest at index 2 moves the index to 3, past the campaign,
        /// leaving no current quest and no next reward.
        /// </summary>
        [Fact]
        public void PastTheLastQuestThereIsNoCurrentQuest()
        {
            Boot();
            User.currentQuestIndex = 1;
            Quests.HandleFinishedClaimClassicQuestRewards();          // the current quest ends: the one at index 2 loads
            Assert.Equal("Savings", Quests.currentClassicQuest.displayName);
            User.questRewardsAvailable = true;

            Quests.ClaimAllClassicQuestRewards();

            Assert.Null(Quests.currentClassicQuest);
            Assert.Equal(3, User.currentQuestIndex);
            Assert.Null(Quests.ClaimNextClassicQuestReward());
        }

        /// <summary>
        /// Sasquatch is locked until the player holds 30 gems, then featured on the quest screen,
        /// then acquired at 200 soft currency, which adds a contraption.
        /// </summary>
        [Fact]
        public void SasquatchUnlocksWithGems_IsFeatured_ThenIsAcquiredWithCoins()
        {
            Boot();
            var floyd = Quests.allCharacters.First(c => c.name == "Floyd");
            Assert.Contains(floyd, Quests.acquiredCharacters);      // no requirements: acquired at once
            Assert.False(Sasquatch.isUnlocked);
            var slot = F<List<CharacterSlotView>>(QuestScreen, "_characterSlots").First(s => s.characterData == Sasquatch);
            F<Button>(slot, "_characterButton").onClick.Invoke();   // locked: nothing
            Assert.Null(QuestScreen.featuredCharacter);
            int contraptions = Quests.availableContraptions;

            User.wallet.AddAmount(CurrencyType.Premium, 30 - User.wallet.GetAmount(CurrencyType.Premium));
            Assert.True(Sasquatch.isUnlocked);
            Assert.False(Sasquatch.isAcquired);
            Assert.Same(Sasquatch, QuestScreen.featuredCharacter);
            Assert.True(F<GameObject>(slot, "_questSpeechBubble").activeSelf);

            // Acquiring a character removes its featured spot and shows its trade bubble.
            User.wallet.AddAmount(CurrencyType.Soft, 200 - User.wallet.GetAmount(CurrencyType.Soft));
            Assert.True(Sasquatch.isAcquired);
            Assert.Null(QuestScreen.featuredCharacter);
            Assert.True(F<GameObject>(slot, "_tradeSpeechBubble").activeSelf);
            Assert.Equal(contraptions + 1, Quests.availableContraptions);
        }

        /// <summary>
        /// Meeting the soft currency goal first does not acquire Sasquatch; once the gems unlock
        /// it, the goal already met counts at once.
        /// </summary>
        [Fact]
        public void AnAcquisitionMetBeforeTheUnlockCountsOnceUnlocked()
        {
            Boot();
            User.wallet.AddAmount(CurrencyType.Soft, 200 - User.wallet.GetAmount(CurrencyType.Soft));
            Assert.False(Sasquatch.isAcquired);

            User.wallet.AddAmount(CurrencyType.Premium, 30 - User.wallet.GetAmount(CurrencyType.Premium));
            Assert.True(Sasquatch.isAcquired);
        }

        /// <summary>
        /// Runs for Hermit and for Sasquatch, who must first be acquired.
        /// </summary>
        [Theory]
        [InlineData("Hermit")]
        [InlineData("Sasquatch")]
        public void TradeAtTheContraptionDialog_TakesTheCards_GivesStrains_AndStartsTheCooldown(string name)
        {
            Boot();
            if (name == "Sasquatch") AcquireSasquatch();
            var character = Quests.allCharacters.First(c => c.name == name);
            User.ownedCards.FirstTimeUnlock("Rusty Van");
            // Rusty Van is unlocked and set to exactly 5 cards.
            User.ownedCards.AddCardCount("Rusty Van", 5 - User.ownedCards.GetCardCount("Rusty Van"));
            int strains = StrainCount();
            ScreenManager.Instance.ShowScreen(ScreenID.Quest, ScreenManager.ScreenTransitionType.None);
            var slot = F<List<CharacterSlotView>>(QuestScreen, "_characterSlots").First(s => s.characterData == character);

            F<Button>(slot, "_characterButton").onClick.Invoke();
            var dialog = UnityEngine.Object.FindObjectOfType<ContraptionDialog>();
            Assert.Same(character, dialog._characterData);
            var candidate = F<FilteredCardListView>(dialog, "_cardsCandidateView").GetComponentsInChildren<UpgradableCardView>().Single();
            Assert.Equal("Rusty Van", candidate.CardData.name);
            F<Button>(candidate, "_infoButton").onClick.Invoke();     // pick it for the one input slot
            var trade = F<Button>(dialog, "_tradeButton");
            Assert.True(trade.gameObject.activeSelf);
            int contraptions = Quests.availableContraptions;
            trade.onClick.Invoke();

            // 5 − 3 = 2, so the trade took three cards.
            Assert.Equal(2, User.ownedCards.GetCardCount("Rusty Van"));
            Assert.True(StrainCount() > strains);
            Assert.True(Quests.IsContraptionInCooldown(character));
            Assert.Equal(contraptions - 1, Quests.availableContraptions);
        }

        /// <summary>
        /// UseContraption returns false and spends nothing for locked cards, null inputs, short
        /// counts or a cooldown, and works again once the last use is backdated.
        /// </summary>
        [Fact]
        public void UseContraption_IsRefusedForShortOrLockedInputsAndOnCooldown_WithoutSpending()
        {
            Boot();
            var inputs = new List<CardData> { CdDatabaseDataProvider.Instance.GetCard("Rusty Van") };
            User.ownedCards.AddCardCount("Rusty Van", 5 - User.ownedCards.GetCardCount("Rusty Van"));
            Assert.False(Quests.UseContraption(Hermit, inputs));               // still locked: counts as none
            User.ownedCards.FirstTimeUnlock("Rusty Van");
            // A null card in the list is refused as well.
            Assert.False(Quests.UseContraption(Hermit, new List<CardData> { null }));
            User.ownedCards.AddCardCount("Rusty Van", -3);
            Assert.False(Quests.UseContraption(Hermit, inputs));               // 2 of 3
            Assert.False(Quests.IsContraptionInCooldown(Hermit));
            // All refusals left the 2 cards untouched.
            Assert.Equal(2, User.ownedCards.GetCardCount("Rusty Van"));

            User.ownedCards.AddCardCount("Rusty Van", 4);
            Assert.True(Quests.UseContraption(Hermit, inputs));
            Assert.False(Quests.UseContraption(Hermit, inputs));               // on cooldown
            // 2 + 4 = 6, less 3 for the trade, leaves 3.
            Assert.Equal(3, User.ownedCards.GetCardCount("Rusty Van"));

            // Moving the last use 61 minutes back lets the next trade pass, so the cooldown has
            // ended by then.
            User.GetCharacterContraptionRecord(Hermit).lastUsageTime = DateTime.Now.AddMinutes(-61);
            Assert.True(Quests.UseContraption(Hermit, inputs));
        }

        /// <summary>
        /// The badge count is raised through onNotificationsChanged: 1 for a waiting reward plus 2
        /// for Sasquatch being unlocked and acquired; opening the screen clears the character part.
        /// </summary>
        [Fact]
        public void QuestBadgeCountsWaitingRewardsAndUnseenCharacters_EnteringTheScreenClearsTheCharacters()
        {
            Boot();
            var counts = new List<int>();
            QuestScreen.onNotificationsChanged += counts.Add;

            User.questRewardsAvailable = true;
            Assert.Equal(1, counts.Last());
            AcquireSasquatch();                                                     // unlocked and acquired while away
            Assert.Equal(3, counts.Last());

            ScreenManager.Instance.ShowScreen(ScreenID.Quest, ScreenManager.ScreenTransitionType.None);
            Assert.Equal(1, counts.Last());
            User.questRewardsAvailable = false;
            Assert.Equal(0, counts.Last());
        }

        [Fact]
        public void ToolbarQuestButtonsFloydCallsOutWhileARewardWaits()
        {
            Boot();
            var button = (QuestButton)ToolbarView.instance.GetButton(ScreenID.Quest);
            Assert.Same(QuestScreen, button.Screen);                                // the scene's "/_questScreen", read after the toolbar
            var floyd = F<Animator>(button, "_floydAnimator");

            User.questRewardsAvailable = true;
            // One frame lets the animator move to the Notification state.
            Engine.Run(1);
            Assert.True(floyd.GetCurrentAnimatorStateInfo(0).IsName("Notification"));
            User.questRewardsAvailable = false;
            Engine.Run(1);
            Assert.True(floyd.GetCurrentAnimatorStateInfo(0).IsName("Stop"));
        }
    }
}
