/*
 * Checks the shipped data assets as the game's own data types read them. DataTests loads the
 * Database asset from Resources and walks its category collections, card upgrade tables,
 * single-asset collections, critter settings and one contraption. BootedDataTests boots the game
 * first, because a crate's content description reads the player's wallet. The assertions use exact
 * shipped values such as asset names, counts and costs, so editing a data asset can fail these
 * tests without any code change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuestForBuds;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>The shipped data set (src/Resources) read by the game's data types.</summary>
    public class DataTests : GameTestBase
    {
        /// <summary>
        /// Every Database test gets the asset through this one Resources path, so moving the asset
        /// fails each of them at its first lookup.
        /// </summary>
        static Database LoadDatabase() { return Resources.Load<Database>("Data/Database"); }

        [Fact]
        public void ShippedDatabaseLoadsEveryCategoryAndSingleAssetCollection()
        {
            Database db = LoadDatabase();
            // CardsCategory and CardsProgressionByType are both arrays indexed by the enum's
            // integer value, and only these four card types are checked.
            foreach (CardType type in new[] { CardType.Strain, CardType.Hydro, CardType.PuffPuff, CardType.PlantManager })
            {
                // The lookup takes two steps: the category array gives a collection name, and the
                // database indexer turns that name into the DataCollection.
                DataCollection cards = db[db.CardsCategory[(int)type]];
                Assert.True(cards.Count > 0, type.ToString());
                // Each card type's progression entry is picked by name out of the CardsProgression
                // collection and must be the rarity-based upgrade table.
                Assert.IsType<CdRaretyCardUpgradeData>(db[db.CardsProgression][db.CardsProgressionByType[(int)type]]);
            }
            // Values keep the asset order, which is the card index.
            Assert.Equal(new[] { "Drip Tray", "Aero Tower", "Wick Pot", "Bubble Bucket" }, db["Hydros"].Values.Select(card => card.name));
            // Keys equal the asset names in the same order, so a collection's keys and its values
            // line up index by index.
            Assert.Equal(new[] { "Drip Tray", "Aero Tower", "Wick Pot", "Bubble Bucket" }, db["Hydros"].Keys);
            Assert.All(db["Hydros"].Values.Concat(db["PuffPuffs"].Values), card => Assert.IsAssignableFrom<CardData>(card));
            // Data is the raw name-to-collection map, and ContainsKey checks it without throwing;
            // the indexer throws KeyNotFoundException on an unknown name.
            Assert.True(db.Data.ContainsKey("Characters"));
            Assert.False(db.Data.ContainsKey("Nope"));
            Assert.Throws<KeyNotFoundException>(() => db["Nope"]);

            // Single-asset collections are read at Values[0], as CdDatabaseDataProvider does.
            CurrenciesData currencies = db[db.CurrenciesData].Values[0] as CurrenciesData;
            // Icons and BackgroundColors must each hold one entry per CurrencyType value, so a new
            // currency in the enum also needs an entry in both arrays of the asset.
            int currencyCount = Enum.GetValues(typeof(CurrencyType)).Length;
            Assert.Equal(currencyCount, currencies.Icons.Length);
            Assert.Equal(currencyCount, currencies.BackgroundColors.Length);
            Assert.All(currencies.Icons, icon => Assert.True(icon != null));
            // These four collections are also read at Values[0], so each must hold exactly one
            // asset.
            foreach (string single in new[] { db.BreakpointCollection, db.LevelProgression, db.StoreCostData, db.PlayerProgression })
            {
                Assert.Single(db[single].Values);
            }
        }

        [Fact]
        public void CardUpgradeRequirementsRiseWithLevelAndEndWithTheTablePerRarity()
        {
            Database db = LoadDatabase();
            // Both tables are checked against the common Strain level 1 row: Strain for rarity and
            // level, PuffPuff for card type.
            var strains = (CdRaretyCardUpgradeData)db[db.CardsProgression][db.CardsProgressionByType[(int)CardType.Strain]];
            var puffPuffs = (CdRaretyCardUpgradeData)db[db.CardsProgression][db.CardsProgressionByType[(int)CardType.PuffPuff]];

            // At level 1 a common Strain needs 2 cards and costs 5; level 2 must be higher in card
            // count, cost and XP reward.
            CdCardUpgradeStatData common1 = strains.GetStats(Rarety.Common, 1), common2 = strains.GetStats(Rarety.Common, 2);
            Assert.Equal(2, common1.NbCards);
            Assert.Equal(5, common1.Cost);
            Assert.True(common2.NbCards > common1.NbCards && common2.Cost > common1.Cost && common2.XpReward > common1.XpReward);
            // Cost rises with rarity (Epic above Common) and with card type (PuffPuff above
            // Strain) at the same level.
            Assert.True(strains.GetStats(Rarety.Epic, 1).Cost > common1.Cost);
            Assert.True(puffPuffs.GetStats(Rarety.Common, 1).Cost > common1.Cost);

            // The table caps the level: past its last row a card is not upgradable.
            Assert.NotNull(strains.GetStats(Rarety.Common, 5));
            // Common rows run to level 5 and Legendary rows to level 2, so GetStats returns null
            // for the level after each. Undefined rarity has no rows and returns null even at
            // level 1.
            Assert.Null(strains.GetStats(Rarety.Common, 6));
            Assert.NotNull(strains.GetStats(Rarety.Legendary, 2));
            Assert.Null(strains.GetStats(Rarety.Legendary, 3));
            Assert.Null(strains.GetStats(Rarety.Undefined, 1));
        }

        [Fact]
        public void CrittersJoinWithThePlayerLevelAndTheirDelayGrowsWithCollects()
        {
            // CritterSettings is loaded straight from its Resources path, not through the
            // Database.
            var settings = Resources.Load<CritterSettings>(Constants.PATH_CRITTER_SETTINGS);
            var critters = new List<CritterData>();
            // The list is cleared between the two calls, so the level 6 result is checked on its
            // own: only Squirrel at level 1, then Squirrel, Raccoon and Skunk in that order.
            settings.GetAvailableCritters(1, ref critters);
            Assert.Equal(new[] { "Squirrel" }, critters.Select(c => c.name));
            critters.Clear();
            settings.GetAvailableCritters(6, ref critters);
            Assert.Equal(new[] { "Squirrel", "Raccoon", "Skunk" }, critters.Select(c => c.name));
            Assert.All(critters, c => Assert.True(c.payoutSeconds > 0));

            var videoAdCritters = new List<CritterData>();
            settings.GetVideoAdCritters(ref videoAdCritters);
            // Exactly one shipped critter is flagged for video ads.
            Assert.Single(videoAdCritters);

            // The maximum appear time grows from argument 0 to 1 and is equal at 3 and at 50, so
            // it has stopped growing by 3. At 0 the minimum is at most the maximum.
            Assert.True(settings.GetMinAppearTime() <= settings.GetMaxAppearTime(0));
            Assert.True(settings.GetMaxAppearTime(1) > settings.GetMaxAppearTime(0));
            Assert.Equal(settings.GetMaxAppearTime(3), settings.GetMaxAppearTime(50));
        }

        [Fact]
        public void ContraptionInputLoadsWithItsKind()
        {
            // The contraption's single input must deserialize as the card-input subtype and keep
            // its card type, its Undefined strain filter and its amount of 3.
            var contraption = Resources.Load<ContraptionData>("Data/Characters/Sasquatch Contraption");
            var cardInput = Assert.IsType<ContraptionCardInputData>(Assert.Single(contraption.inputItems));
            Assert.Equal(CardType.PuffPuff, cardInput.cardType);
            Assert.Equal(StrainType.Undefined, cardInput.strainType);
            Assert.Equal(3, cardInput.requiredAmount);
            Assert.True(contraption.frequencyOfUseInMinutes > 0);
        }
    }
    /// <summary>The shipped data set worked by the game's own code once booted: crate rolls and texts.</summary>
    public class BootedDataTests : BootedGameTestBase
    {
        /// <summary>
        /// For ascension levels 1, 2, 3 and 7 the tier must hold exactly one soft-currency item and
        /// one random card pack. A roll must give only currency and cards, must include that same
        /// currency item, and its card quantities must sum within the pack's range.
        /// </summary>
        [Fact]
        public void CrateRollGivesOnlyCurrencyAndCardsWithinTheTierRanges_AndItsDescriptionFollowsTheTier()
        {
            // Boot must run before anything reads Game.userData, which the description step below
            // uses.
            Boot();
            var crate = Resources.Load<CdCrateData>("Data/Crates/Wooden Crate");
            foreach (int ascension in new[] { 1, 2, 3, 7 })
            {
                CdTierRewardData tier = crate.GetTierReward(ascension);
                var guano = tier.Items.OfType<CdCurrencyItem>().Single(i => i.CurrencyType == CurrencyType.Soft);
                var pack = tier.Items.OfType<CdRandomCardItem>().Single();
                BaseItem[] rolled = crate.GetRewardItems(ascension);
                Assert.All(rolled, item => Assert.True(item is CdCurrencyItem || item is CardItem, item.GetType().Name));
                Assert.Contains(guano, rolled);
                // The sum uses QuantityMin, so each rolled card's minimum counts as its quantity.
                Assert.InRange(rolled.OfType<CardItem>().Sum(c => c.QuantityMin), pack.QuantityMin, pack.QuantityMax);
                Assert.InRange(guano.ComputeAmountGivenToPlayer(), guano.QuantityMin, guano.QuantityMax);

                // GetCrateContentDescription takes no level, so the wallet's ascension level is
                // set to the tier being checked.
                Game.userData.wallet.SetAmount(CurrencyType.AscensionLevel, ascension);
                CdCrateData.CrateContentDescription text = crate.GetCrateContentDescription();
                Assert.Equal(guano.QuantityMin + "-" + guano.QuantityMax, text.guanoAmount);
                Assert.Equal(pack.QuantityMin + "-" + pack.QuantityMax, text.cardsAmount);
                // The rare line is "x" followed by the number of guaranteed distinct rare cards
                // times the minimum copies of each.
                Assert.Equal("x" + pack.GetGuaranteedDisctinctCardCount(Rarety.Rare) * pack.GetMinimumCardCopyCount(Rarety.Rare), text.minRare);
            }
            // Levels 2 and 3 map to different tier objects.
            Assert.NotSame(crate.GetTierReward(2), crate.GetTierReward(3));
            Game.userData.wallet.SetAmount(CurrencyType.AscensionLevel, 1);
            var description = crate.GetCrateContentDescription();
            // At ascension 1 the shipped crate reads 20-40 soft currency, 4-6 cards, one
            // guaranteed rare and no guaranteed epic.
            Assert.Equal(new[] { "20-40", "4-6", "x1", "x0" }, new[] { description.guanoAmount, description.cardsAmount, description.minRare, description.minEpic });
        }
    }
}
