/*
 * Checks a first launch and a relaunch through BootedGameTestBase. A first boot must land in the
 * main scene on the Plants screen with the starter kit and a connected backend. A relaunch must
 * bring back a premium balance that was saved before quitting.
 */
using System.Linq;
using QuestForBuds;
using UnityEngine;
using UnityStandIn;
using Xunit;

namespace Tests
{
    /// <summary>Launch and boot, a new install's starting kit.</summary>
    public class BootTests : BootedGameTestBase
    {
        [Fact]
        public void LaunchLoadsMainSceneAndBootsToThePlantsScreenWithTheStarterKit()
        {
            Boot();
            Assert.Equal("main", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
            Assert.True(Game.isUserDataLoaded);
            Assert.Equal(ScreenID.Plants, ScreenManager.Instance.currentScreenID);
            Assert.Equal(50, Game.userData.wallet.GetAmount(CurrencyType.Game));
            Assert.True(Game.userData.PlantBySlot(DeckSlot.Slot1).isUnlock);
            Assert.False(Game.userData.PlantBySlot(DeckSlot.Slot2).isUnlock);
            Assert.Equal(5, Game.plantControllers.Count());
            Assert.NotNull(Server.backend);
        }
    }
}
namespace Tests
{
    public class BootRelaunchTests : BootedGameTestBase
    {
        [Fact]
        public void RelaunchLoadsTheSavedProgress()
        {
            Boot();
            Game.userData.wallet.AddAmount(CurrencyType.Premium, 7);
            // Without this wait the relaunch would boot on the data saved at boot time and would
            // miss the 7 gems added afterwards.
            WaitForLocalSave();
            float gems = Game.userData.wallet.GetAmount(CurrencyType.Premium);
            Relaunch();
            Assert.Equal(gems, Game.userData.wallet.GetAmount(CurrencyType.Premium));
        }
    }
}
