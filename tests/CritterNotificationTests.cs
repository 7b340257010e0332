/*
 * Exercises critters and local reminders on a booted game, driving them with taps on the critter
 * container's buttons and on the toolbar. A critter is made due in one of two ways: by amending
 * the time service's pending appear trigger, or by saving an appear time that has already passed
 * and relaunching. Notification tests pause and unpause the engine, read the notification
 * service's scheduled list, and check how the plugin moves fire times into waking hours.
 */
using System;
using System.Linq;
using QuestForBuds;
using SoltaVex.Services.Time;
using SoltaVex.Services.VideoAds;
using UnityEngine;
using UnityEngine.UI;
using UnityStandIn;
using VoxelBusters.NativePlugins;
using Xunit;
using static Tests.QuestTests;

namespace Tests
{
    /// <summary>Critters; reminder and push notifications. On the shipped critter settings and the Game Controller's notification plugin.</summary>
    public class CritterNotificationTests : BootedGameTestBase
    {
        static UserData User { get { return Game.userData; } }
        static CritterContainer Container { get { return F<CritterContainer>(ScreenManager.Instance.plantsScreen, "_critterContainer"); } }
        /// <summary>A player's tap: only an active, enabled, interactable button answers it.</summary>
        static void Press(object owner, string button) { F<Button>(owner, button).OnPointerClick(new UnityEngine.EventSystems.PointerEventData(null)); }

        /// <summary>The critter walks in: its hit box turns on once its animator reaches Idle.</summary>
        static void CritterReady() { Assert.True(Engine.RunUntil(() => F<Button>(Container, "_critterHitBox").enabled, 10), "the critter never reached Idle"); }

        /// <summary>The pending appear trigger's time is reached (the wait is taken as passed).</summary>
        static void CritterTimeComes()
        {
            // Takes the critter manager's pending appear timer and re-registers it with the
            // current time as its due time, keeping its start time and callback.
            var timer = F<Timer>(CritterManager.Instance, "_critterAppearTimer");
            TimeService.instance.AmendTrigger(timer, timer.startTime, DateTime.Now, timer.callback, false);
            // One frame lets the time service fire the callback; after that, the critter must walk
            // in to Idle.
            Engine.Run(1);
            CritterReady();
        }

        /// <summary>
        /// Taps the buy button of the first slot's plant view, so the deck earns per second.
        /// </summary>
        static void PlantFirstSlot() { Press(ScreenManager.Instance.plantsScreen.GetPlantView(DeckSlot.Slot1), "_buyButton"); }

        [Fact]
        public void ACritterDueWhileClosedAppearsAtLaunch_AndATapPaysTheDeckEpsForItsSeconds()
        {
            Boot();
            FinishTutorial();
            PlantFirstSlot();
            VideoAdsManager.Instance.CooldownAd(VideoAdType.FreeCrateVideoAd);   // no ad critter this time
            // An appear time already in the past, saved and then relaunched, stands for a critter
            // that fell due while the app was closed.
            User.critterAppearTime = DateTime.Now.AddSeconds(-1);
            WaitForLocalSave();
            Relaunch();

            Assert.True(RunUntilReal(() => CritterManager.Instance.critterActive, 5));
            Assert.Equal("Squirrel", CritterManager.Instance.currentCritter.name);   // the only critter at level 1
            // Deck earnings per second and cash are read before the tap; the collect must pay 30
            // seconds' worth.
            float eps = Game.GetEffectiveDeckEPS(), cash = User.wallet.GetAmount(CurrencyType.Game);
            Assert.True(eps > 0);
            CritterReady();
            // Two taps on the Cars toolbar button go to Cars and back again, so the critter has to
            // walk in a second time.
            ToolbarView.instance.GetButton(ScreenID.Cars).Button.OnPointerClick(new UnityEngine.EventSystems.PointerEventData(null));
            ToolbarView.instance.GetButton(ScreenID.Cars).Button.OnPointerClick(new UnityEngine.EventSystems.PointerEventData(null));
            CritterReady();   // back on Plants, the critter walks in again

            Press(Container, "_critterHitBox");

            // For example, with eps at 2 the tap pays 60 cash; the comparison is made to 3 decimal
            // places.
            Assert.Equal(cash + eps * 30, User.wallet.GetAmount(CurrencyType.Game), 3);
            Assert.False(CritterManager.Instance.critterActive);
            Assert.Equal(1, User.critterCollectsSinceReset);
            // The next appear time must be 60 to 240 seconds away, with a second of slack on each
            // side, and the reset must be at least 4 hours off.
            Assert.True(User.critterAppearTime >= DateTime.Now.AddSeconds(59) && User.critterAppearTime <= DateTime.Now.AddSeconds(241));
            Assert.True(User.critterResetTime > DateTime.Now.AddMinutes(239));
        }

        [Fact]
        public void VideoAdCritter_LaterKeepsIt_WatchingGivesTheFreeCrate()
        {
            Boot();
            FinishTutorial();
            // The ad is waited for until ready; with it ready, the next critter is the TV Owl, as
            // the assert after CritterTimeComes checks.
            Assert.True(RunUntilReal(() => VideoAds.instance.IsAdvertisementReadyToPlay(), 10));
            var bubbleButtons = new[] { "_bubbleYesButton", "_bubbleNoButton", "_bubbleLaterButton" }.Select(b => F<Button>(Container, b).gameObject).ToArray();
            Assert.DoesNotContain(bubbleButtons, b => b.activeInHierarchy);   // no critter, no bubble
            CritterTimeComes();
            Assert.Equal("TV Owl", CritterManager.Instance.currentCritter.name);
            var bubble = F<GameObject>(Container, "_videoAdBubble");

            Press(Container, "_critterHitBox");
            Assert.True(bubble.activeSelf);
            Assert.All(bubbleButtons, b => Assert.True(b.activeInHierarchy));
            // Later hides the bubble but keeps the critter, so it can be tapped again.
            Press(Container, "_bubbleLaterButton");
            Assert.False(bubble.activeSelf);
            Assert.True(CritterManager.Instance.critterActive);

            Press(Container, "_critterHitBox");
            // Yes removes the critter and opens the free Wooden Crate; afterwards the free-crate
            // ad bonus is no longer available.
            Press(Container, "_bubbleYesButton");
            Assert.False(CritterManager.Instance.critterActive);
            Assert.DoesNotContain(bubbleButtons, b => b.activeInHierarchy);
            Assert.True(Engine.RunUntil(() => CrateManager.instance.isRunningReward, 10));   // the Wooden Crate opens
            Assert.False(VideoAdsManager.Instance.isBonusAvailable(DataManager.instance.videoAdSettings.GetVideoAdData(VideoAdType.FreeCrateVideoAd)));
        }

        [Fact]
        public void DecliningTheAdCritterCoolsTheAdDown_AndTheNextCritterPaysCash()
        {
            Boot();
            FinishTutorial();
            Assert.True(RunUntilReal(() => VideoAds.instance.IsAdvertisementReadyToPlay(), 10));
            CritterTimeComes();
            Press(Container, "_critterHitBox");
            Press(Container, "_bubbleNoButton");

            Assert.False(CritterManager.Instance.critterActive);
            // The decline is recorded against collect index 0, since nothing has been collected
            // yet.
            Assert.Equal(0, User.critterVideoAdDeclineAtCollectIndex);
            Assert.True(VideoAdsManager.Instance.isBonusOnCooldown(DataManager.instance.videoAdSettings.GetVideoAdData(VideoAdType.FreeCrateVideoAd)));
            Assert.Equal(DateTime.MinValue, User.critterResetTime);               // a decline is no collect
            CritterTimeComes();
            // With the ad cooling down, the next critter is the cash-paying Squirrel.
            Assert.Equal("Squirrel", CritterManager.Instance.currentCritter.name);
        }

        [Fact]
        public void LeavingTheAppSchedulesTheRemindersInWakingHours_ComingBackCancelsThem()
        {
            Boot();
            FinishTutorial();
            var plugin = NotificationPlugin.Instance;

            // Pausing stands for leaving the app, which schedules the reminders.
            Engine.Pause(true);

            var scheduled = NPBinding.NotificationService.ScheduledNotifications;
            var comeBack = scheduled.Single(n => n.AlertBody == "Your plants miss you!");
            Assert.Equal(eNotificationRepeatInterval.DAY, comeBack.RepeatInterval);
            // The daily come-back reminder fires one day after leaving, moved into waking hours,
            // to within 5 seconds.
            Assert.True(Math.Abs((plugin.ForceAlertRestrictions(DateTime.Now.AddDays(1)) - comeBack.FireDate).TotalSeconds) < 5);
            Assert.DoesNotContain(scheduled, n => n.AlertBody == "Finish the tutorial!");    // the tutorial is done
            // Every fire time falls between 9 and 22 hours, and each reminder carries a badge
            // count of 1.
            Assert.All(scheduled, n => Assert.InRange(n.FireDate.TimeOfDay.TotalHours, 9, 22));
            Assert.All(scheduled, n => Assert.Equal(1, n.iOSProperties.BadgeCount));

            // Resuming clears every scheduled reminder.
            Engine.Pause(false);
            Assert.Empty(NPBinding.NotificationService.ScheduledNotifications);
        }

        [Fact]
        public void FireTimesAreMovedIntoTheWakingHours()
        {
            Boot();
            var plugin = NotificationPlugin.Instance;
            var day = new DateTime(2030, 5, 10);
            // 23:00 moves to 9:00 the next day, 7:00 moves to 9:00 the same day, and 14:30 stays
            // as it is.
            Assert.Equal(day.AddDays(1).AddHours(9), plugin.ForceAlertRestrictions(day.AddHours(23)));
            Assert.Equal(day.AddHours(9), plugin.ForceAlertRestrictions(day.AddHours(7)));
            Assert.Equal(day.AddHours(14.5), plugin.ForceAlertRestrictions(day.AddHours(14.5)));
        }

        [Fact]
        public void LaunchRegistersTheAlertTypesAndAsksForPush_ClearingOldReminders()
        {
            Boot();
            Assert.Equal(NotificationType.Alert | NotificationType.Badge | NotificationType.Sound, NPBinding.NotificationService.RegisteredNotificationTypes);
            // Reminders left from an earlier session are cleared at launch, so the scheduled list
            // is empty.
            Assert.Empty(NPBinding.NotificationService.ScheduledNotifications);
            // Asking for push at launch does not leave the game registered for remote
            // notifications at this point.
            Assert.False(SoltaVex.Services.Notifications.NotificationUtils.IsRegisteredForRemoteNotifications());
        }
    }
}
