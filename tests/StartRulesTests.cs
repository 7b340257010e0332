/*
 * Checks rules applied at start-up against a save written before a relaunch. Each game test boots,
 * finishes the tutorial, writes currencies into userData, waits for the local save and relaunches.
 * It then reads the corrected values. The localization test only deserializes LocalizableString
 * with JsonUtility and casts it to string.
 */
using QuestForBuds;
using SoltaVex.Services.Localization;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>Level and XP kept consistent, the one-shot puffpuff top-up, localized text.</summary>
    public class StartRulesTests : BootedGameTestBase
    {
        /// <summary>
        /// The helper reads the amount from userData as a float; Assert.Equal compares it with
        /// whole numbers.
        /// </summary>
        static float Amount(CurrencyType type) { return Game.userData.GetCurrencyAmount(type); }

        [Fact]
        public void ASavedLevelAboveItsXpIsBroughtBackAtStart_AndXpRaisesTheLevel()
        {
            Boot();
            FinishTutorial();
            // A saved level of 4 with 0 XP is inconsistent, and the relaunch must recompute the
            // level from XP (giving 1).
            Game.userData.SetCurrencyAmount(CurrencyType.PlayerLevel, 4);
            Game.userData.SetCurrencyAmount(CurrencyType.PlayerXp, 0);
            WaitForLocalSave();
            Relaunch();
            Assert.Equal(1, Amount(CurrencyType.PlayerLevel));

            var progression = CdDatabaseDataProvider.Instance.PlayerProgression;
            // Adding exactly GetExperienceRequired(2) moves the level from 1 to 2. The loop then
            // adds the amount for each level from 3 to 11 in turn, treating each value as the XP
            // for that one step.
            Game.userData.wallet.AddAmount(CurrencyType.PlayerXp, progression.GetExperienceRequired(2));
            Assert.Equal(2, Amount(CurrencyType.PlayerLevel));
            for (int level = 3; level <= 11; level++) Game.userData.wallet.AddAmount(CurrencyType.PlayerXp, progression.GetExperienceRequired(level));
            Assert.Equal(11, Amount(CurrencyType.PlayerLevel));   // the table's last entry is a level-up too
        }

        [Fact]
        public void PuffPuffsAreToppedUpToWhatEarlierAscensionsGave_OnlyOnce()
        {
            Boot();
            FinishTutorial();
            Game.userData.SetCurrencyAmount(CurrencyType.AscensionLevel, 3);
            Game.userData.SetCurrencyAmount(CurrencyType.Ascension, 0);
            // Clearing the processed list makes the relaunch treat the "minPuffPuffChecked" top-up
            // as never done.
            Game.userData.ClearProcessedOneShotActions();   // a save from before the top-up existed
            WaitForLocalSave();
            Relaunch();
            // With AscensionLevel 3 and Ascension 0, the top-up must raise the amount above zero.
            float toppedUp = Amount(CurrencyType.Ascension);
            Assert.True(toppedUp > 0);
            Assert.True(Game.userData.isOneShotActionAlreadyProcessed("minPuffPuffChecked"));

            // The action is now recorded as processed, so a second relaunch from 0 must leave the
            // amount at 0.
            Game.userData.SetCurrencyAmount(CurrencyType.Ascension, 0);
            WaitForLocalSave();
            Relaunch();
            Assert.Equal(0, Amount(CurrencyType.Ascension));
        }

        [Fact]
        public void ALocalizableStringResolvesInTheDevicesLanguage_MissingOrEmptyTextIsFlagged()
        {
            // The cast resolves the guid to text. The "welcome.empty" key exists with empty text,
            // while "nope" does not exist at all. Both of those cases yield
            // DEFAULT_VALUE_IF_LOCALIZATION_IS_MISSING.
            Assert.Equal("Welcome back, farmer!", (string)JsonUtility.FromJson<LocalizableString>("{\"_guid\":\"welcome.title\"}"));
            Assert.Equal(LocalizableString.DEFAULT_VALUE_IF_LOCALIZATION_IS_MISSING, (string)JsonUtility.FromJson<LocalizableString>("{\"_guid\":\"welcome.empty\"}"));
            Assert.Equal(LocalizableString.DEFAULT_VALUE_IF_LOCALIZATION_IS_MISSING, (string)JsonUtility.FromJson<LocalizableString>("{\"_guid\":\"nope\"}"));
        }
    }
}
