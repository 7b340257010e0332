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
        static Database LoadDatabase() { return Resources.Load<Database>("Data/Database"); }

        [Fact]
        public void ShippedDatabaseLoadsEveryCategoryAndSingleAssetCollection()
        {
            Database db = LoadDatabase();
            foreach (CardType type in new[] { CardType.Strain, CardType.Hydro, CardType.PuffPuff, CardType.PlantManager })
            {
                DataCollection cards = db[db.CardsCategory[(int)type]];
                Assert.True(cards.Count > 0, type.ToString());
                Assert.IsType<CdRaretyCardUpgradeData>(db[db.CardsProgression][db.CardsProgressionByType[(int)type]]);
            }
            // Values keep the asset order, which is the card index.
            Assert.Equal(new[] { "Drip Tray", "Aero Tower", "Wick Pot", "Ebb And Flow" }, db["Hydros"].Values.Select(card => card.name));
            Assert.Equal(new[] { "Drip Tray", "Aero Tower", "Wick Pot", "Ebb And Flow" }, db["Hydros"].Keys);
            Assert.All(db["Hydros"].Values.Concat(db["PuffPuffs"].Values), card => Assert.IsAssignableFrom<CardData>(card));
            Assert.True(db.Data.ContainsKey("Characters"));
            Assert.False(db.Data.ContainsKey("Nope"));
            Assert.Throws<KeyNotFoundException>(() => db["Nope"]);

            // Single-asset collections are read at Values[0], as CdDatabaseDataProvider does.
            CurrenciesData currencies = db[db.CurrenciesData].Values[0] as CurrenciesData;
            int currencyCount = Enum.GetValues(typeof(CurrencyType)).Length;
            Assert.Equal(currencyCount, currencies.Icons.Length);
            Assert.Equal(currencyCount, currencies.BackgroundColors.Length);
            Assert.All(currencies.Icons, icon => Assert.True(icon != null));
            foreach (string single in new[] { db.BreakpointCollection, db.LevelProgression, db.StoreCostData, db.PlayerProgression })
            {
                Assert.Single(db[single].Values);
            }
        }

        [Fact]
        public void CardUpgradeRequirementsRiseWithLevelAndEndWithTheTablePerRarity()
        {
            Database db = LoadDatabase();
            var strains = (CdRaretyCardUpgradeData)db[db.CardsProgression][db.CardsProgressionByType[(int)CardType.Strain]];
            var puffPuffs = (CdRaretyCardUpgradeData)db[db.CardsProgression][db.CardsProgressionByType[(int)CardType.PuffPuff]];

            CdCardUpgradeStatData common1 = strains.GetStats(Rarety.Common, 1), common2 = strains.GetStats(Rarety.Common, 2);
            Assert.Equal(2, common1.NbCards);
            Assert.Equal(5, common1.Cost);
            Assert.True(common2.NbCards > common1.NbCards && common2.Cost > common1.Cost && common2.XpReward > common1.XpReward);
            Assert.True(strains.GetStats(Rarety.Epic, 1).Cost > common1.Cost);
            Assert.True(puffPuffs.GetStats(Rarety.Common, 1).Cost > common1.Cost);

            // The table caps the level: past its last row a card is not upgradable.
            Assert.NotNull(strains.GetStats(Rarety.Common, 5));
            Assert.Null(strains.GetStats(Rarety.Common, 6));
            Assert.NotNull(strains.GetStats(Rarety.Legendary, 2));
            Assert.Null(strains.GetStats(Rarety.Legendary, 3));
            Assert.Null(strains.GetStats(Rarety.Undefined, 1));
        }

        [Fact]
        public void CrittersJoinWithThePlayerLevelAndTheirDelayGrowsWithCollects()
        {
            var settings = Resources.Load<CritterSettings>(Constants.PATH_CRITTER_SETTINGS);
            var critters = new List<CritterData>();
            settings.GetAvailableCritters(1, ref critters);
            Assert.Equal(new[] { "Squirrel" }, critters.Select(c => c.name));
            critters.Clear();
            settings.GetAvailableCritters(6, ref critters);
            Assert.Equal(new[] { "Squirrel", "Raccoon", "Skunk" }, critters.Select(c => c.name));
            Assert.All(critters, c => Assert.True(c.payoutSeconds > 0));

            var videoAdCritters = new List<CritterData>();
            settings.GetVideoAdCritters(ref videoAdCritters);
            Assert.Single(videoAdCritters);

            Assert.True(settings.GetMinAppearTime() <= settings.GetMaxAppearTime(0));
            Assert.True(settings.GetMaxAppearTime(1) > settings.GetMaxAppearTime(0));
            Assert.Equal(settings.GetMaxAppearTime(3), settings.GetMaxAppearTime(50));
        }

        [Fact]
        public void ContraptionInputsLoadInOrderWithTheirKinds()
        {
            var contraption = Resources.Load<ContraptionData>("Data/Characters/Sasquatch Contraption");
            var cardInput = Assert.IsType<ContraptionCardInputData>(contraption.inputItems[0]);
            Assert.Equal(CardType.PuffPuff, cardInput.cardType);
            Assert.Equal(StrainType.Undefined, cardInput.strainType);
            Assert.Equal("Drip Tray", Assert.IsType<ContraptionExplicitCardInputData>(contraption.inputItems[1]).explicitCard.name);
            var currencyInput = Assert.IsType<ContraptionCurrencyInputData>(contraption.inputItems[2]);
            Assert.Equal(CurrencyType.Soft, currencyInput.inputCurrency);
            Assert.Equal(50, currencyInput.requiredAmount);
            Assert.True(contraption.frequencyOfUseInMinutes > 0);
        }
    }
}
