using System.Reflection;
using System.Threading;
using SoltaVex.Core;
using SoltaVex.ThirdParty.LitJson;
using UnityStandIn;
using Xunit;

namespace Tests
{
    /// <summary>Save and load pieces that build today: the JSON diff, the main-thread hand-off and the player id.</summary>
    public class SaveLoadTests : GameTestBase
    {
        /// <summary>Boots as a new player start would; ThreadUtility's drain coroutine is made anew on this scene.</summary>
        internal static void BootFresh()
        {
            // The field is private and static, so reflection with a null target reaches it. It is
            // cleared before Engine.Boot runs, not after.
            typeof(ThreadUtility).GetField("_mainThreadCoroutine", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            Engine.Boot();
        }

        [Fact]
        public void JsonDiffMinimalKeepsOnlyNewOrChangedKeys()
        {
            string oldJson = "{\"level\":3,\"name\":\"Floyd\",\"wallet\":{\"cash\":10.5,\"gems\":2},\"owned\":[1,2],\"gone\":true}";
            string newJson = "{\"level\":3,\"name\":\"Floyd\",\"wallet\":{\"cash\":12.0,\"gems\":2},\"owned\":[1,2,3],\"tutorial\":false}";

            // Expected diff: "level" and "name" are equal and drop out. "gone" exists only in the
            // old JSON and is not kept. Inside "wallet" only "cash" changed (10.5 to 12.0), so
            // "gems" drops out. "owned" changed and comes back as the whole new array. "tutorial"
            // is new.
            JsonData diff = JsonMapper.ToObject(LitJsonUtilities.JsonDiffMinimal(oldJson, newJson));

            // The key order matches the order of the keys in newJson.
            Assert.Equal(new[] { "wallet", "owned", "tutorial" }, diff.Keys);
            Assert.Equal(new[] { "cash" }, diff["wallet"].Keys);
            // The diff must keep 12.0 as a real number, not turn it into the integer 12.
            Assert.True(diff["wallet"]["cash"].IsReal);
            Assert.Equal(12.0, diff["wallet"]["cash"].GetReal());
            Assert.Equal("[1,2,3]", diff["owned"].ToJson());
            Assert.False(diff["tutorial"].GetBoolean());
        }

        [Fact]
        public void WorkerThreadRunsItsActionOnTheMainThreadAndGetsTheResult()
        {
            BootFresh();
            Thread main = Thread.CurrentThread;
            bool ranOnMain = false;
            int result = 0;
            // RunOnMainThread blocks the worker until the main thread has run the lambda and
            // handed back 42.
            var worker = new Thread(() => result = ThreadUtility.RunOnMainThread(() => { ranOnMain = Thread.CurrentThread == main; return 42; }));
            worker.Start();

            // RunUntilReal pumps frames on this thread; the worker's request is run during those
            // frames, so the worker can finish.
            Assert.True(RunUntilReal(() => !worker.IsAlive));
            Assert.True(ranOnMain);
            Assert.Equal(42, result);
        }

        [Fact]
        public void PlayerIdStaysTheSameAcrossLaunches()
        {
            string id = PlayerID.GetPlayerID();
            // Reset stands for a relaunch, so the second read must return the stored id rather
            // than a new one.
            Engine.Reset();
            Assert.False(string.IsNullOrEmpty(id));
            Assert.Equal(id, PlayerID.GetPlayerID());
        }
    }
}
