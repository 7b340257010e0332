using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using ElriNix;
using UnityEngine;
using UnityStandIn;
using Xunit;

namespace Tests
{
    /// <summary>The ElriNix library parts that are in the build.</summary>
    public class LibraryElriNixTests : GameTestBase
    {
        /// <summary>
        /// An empty component, so that an EtCoroutine has an owner whose GameObject can be switched
        /// off.
        /// </summary>
        public class Owner : MonoBehaviour { }


        /// <summary>
        /// Input.touches is a static list, so touches a test leaves behind are cleared here, before
        /// the base reset, and cannot reach the next test.
        /// </summary>
        public override void Dispose()
        {
            Input.touches.Clear();
            base.Dispose();
        }

        #region EtMessenger

        /// <summary>
        /// Listeners run in the order they were added, and each gets the fired arguments; the
        /// expected strings are the listener's prefix, then n, then s.
        /// </summary>
        [Fact]
        public void MessengerFiresTypedArgsToEveryListenerUntilTheLastIsRemoved()
        {
            var got = new List<string>();
            Action<int, string> first = (n, s) => got.Add("1:" + n + s);
            Action<int, string> second = (n, s) => got.Add("2:" + n + s);
            EtMessenger.AddListener("pair", first);
            EtMessenger.AddListener("pair", second);
            EtMessenger.Fire("pair", 3, "x");
            Assert.Equal(new[] { "1:3x", "2:3x" }, got);

            EtMessenger.RemoveListener("pair", first);
            EtMessenger.RemoveListener("pair", second);
            EtMessenger.Fire("pair", 4, "y");            // emptied key: no listeners, no error
            EtMessenger.Fire("never-added");               // unknown key: nothing
            EtMessenger.AddListener("pair", second);       // the emptied key takes listeners again
            EtMessenger.Fire("pair", 5, "z");
            // Only second was added back, so the fire with 5 and "z" adds just "2:5z" to the
            // earlier two entries.
            Assert.Equal(new[] { "1:3x", "2:3x", "2:5z" }, got);

            int sum = 0;
            // The four-argument overload passes all four values through: 1 + 2 + 3 + 4 = 10.
            EtMessenger.AddListener<int, int, int, int>("four", (a, b, c, d) => sum = a + b + c + d);
            EtMessenger.Fire("four", 1, 2, 3, 4);
            Assert.Equal(10, sum);
        }

        /// <summary>
        /// Adding a listener under a key does not check what will be fired; a wrong argument type
        /// or a wrong argument count throws at Fire, and a correct fire afterwards still reaches
        /// the listener.
        /// </summary>
        [Fact]
        public void MessengerSignatureMismatchThrowsOnlyWhenFired()
        {
            int got = 0;
            EtMessenger.AddListener<int>("int", n => got = n);
            Assert.ThrowsAny<ArgumentException>(() => EtMessenger.Fire("int", "text"));
            Assert.Throws<TargetParameterCountException>(() => EtMessenger.Fire("int"));
            EtMessenger.Fire("int", 7);
            Assert.Equal(7, got);
        }

        #endregion

        #region EtSafeAction / EtSafeFunc

        [Fact]
        public void SafeActionFiresInOrderAndReportsWhetherAnythingWasCalled()
        {
            var action = new EtSafeAction<int, string>();
            // Fire returns whether any listener ran, so an action with none returns false.
            Assert.False(action.Fire(1, "a"));
            var got = new List<string>();
            Action<int, string> a = (n, s) => got.Add("a" + n + s);
            Action<int, string> b = (n, s) => got.Add("b" + n + s);
            action.AddListener(a);
            action.AddListener(b);
            Assert.True(action.Fire(2, "x"));
            Assert.Equal(new[] { "a2x", "b2x" }, got);
            action.RemoveListener(a);
            action.RemoveListener(b);
            // With both listeners removed, the action is empty again and Fire is back to false.
            Assert.False(action.Fire(3, "y"));

            // A throwing listener stops the ones after it and the exception reaches the caller.
            var plain = new EtSafeAction();
            int after = 0;
            plain.AddListener(() => throw new InvalidOperationException("boom"));
            plain.AddListener(() => after++);
            Assert.Throws<InvalidOperationException>(() => plain.Fire());
            Assert.Equal(0, after);
        }

        [Fact]
        public void SafeFuncReturnsItsDefaultUntilSetAndTheLastResultOfAMulticast()
        {
            // The value passed to the constructor is what Invoke returns while no function is set.
            var one = new EtSafeFunc<int, int>(7);
            Assert.Equal(7, one.Invoke(5));
            one.SetFunc(x => x * 2);
            Assert.Equal(10, one.Invoke(5));
            // With a multicast delegate both functions run and the last one's result comes back: 5
            // * 100 = 500, not 5 + 1.
            one.SetFunc((Func<int, int>)(x => x + 1) + (x => x * 100));
            Assert.Equal(500, one.Invoke(5));
            // Setting null falls back to the constructor default, 7.
            one.SetFunc(null);
            Assert.Equal(7, one.Invoke(5));

            var three = new EtSafeFunc<int, int, int, string>();
            // No default was given, so Invoke returns default(string), which is null.
            Assert.Null(three.Invoke(1, 2, 3));
            three.SetFunc((a, b, c) => "" + a + b + c);
            Assert.Equal("123", three.Invoke(1, 2, 3));

            // Default and function can both be given to the constructor: 1 * 2 * 3 * 4 = 24, and
            // -1 once the function is cleared.
            var four = new EtSafeFunc<int, int, int, int, int>(-1, (a, b, c, d) => a * b * c * d);
            Assert.Equal(24, four.Invoke(1, 2, 3, 4));
            four.SetFunc(null);
            Assert.Equal(-1, four.Invoke(1, 2, 3, 4));
        }

        #endregion

        #region EtCoroutine / EtTaskManager

        /// <summary>
        /// Records Time.frameCount at each step, so the list shows on which frames the task
        /// advanced.
        /// </summary>
        static IEnumerator Steps(List<int> frames, int count)
        {
            for (int i = 0; i < count; i++)
            {
                frames.Add(Time.frameCount);
                yield return new WaitForSeconds(10f);   // ignored: every step takes one frame
            }
        }

        /// <summary>An enumerator that can replay after it finishes, as EtCoroutine's loop needs.</summary>
        class Replaying : IEnumerator
        {
            /// <summary>
            /// _step counts within one pass, and steps counts across all passes.
            /// </summary>
            int _step; public int steps;
            public object Current { get { return null; } }
            /// <summary>
            /// Three true results, then false; _step goes back to 0 on that false, so the same
            /// object replays another three steps without Reset being called.
            /// </summary>
            public bool MoveNext() { if (_step < 3) { _step++; steps++; return true; } _step = 0; return false; }
            public void Reset() { _step = 0; }
        }

        [Fact]
        public void TaskStepsOncePerFramePausesAndResumesOnTheTaskManager()
        {
            // Instance and instance give the same manager, and a new task that has never been
            // started reports Done.
            var task = EtTaskManager.Instance.CreateTask();
            Assert.Same(EtTaskManager.Instance, EtTaskManager.instance);
            Assert.Equal(E_EtCoroutineState.Done, task.State);

            var frames = new List<int>();
            Assert.NotNull(task.Start(Steps(frames, 3)));
            Assert.Equal(E_EtCoroutineState.Running, task.State);
            // The first step runs during Start at frame 0, and this frame records frame 1.
            Engine.Run(1);
            task.Pause();
            // Frames 2 and 3 pass while the task is paused, so nothing is recorded for them.
            Engine.Run(2);
            Assert.Equal(E_EtCoroutineState.Paused, task.State);
            task.Resume();
            // The third step records frame 4, and on frame 5 the enumerator ends and the task
            // turns Done, which gives { 0, 1, 4 }.
            Engine.Run(2);
            Assert.Equal(new[] { 0, 1, 4 }, frames);
            Assert.Equal(E_EtCoroutineState.Done, task.State);

            var stopped = new List<int>();
            task.Start(Steps(stopped, 5));
            Engine.Run(1);
            // One entry from Start and one from the frame before Stop; the three frames after Stop
            // add nothing, so the count stays at 2 of the 5 steps.
            task.Stop();
            Engine.Run(3);
            Assert.Equal(2, stopped.Count);
            Assert.Equal(E_EtCoroutineState.Done, task.State);
        }

        [Fact]
        public void CoroutineOnAnInactiveOrMissingOwnerRunsNothing()
        {
            var go = new GameObject("owner");
            go.SetActive(false);
            var frames = new List<int>();
            var idle = new EtCoroutine(go.AddComponent<Owner>());
            // Start returns null when the owner's GameObject is inactive, and again when the owner
            // is null, and neither enumerator advances over the next three frames.
            Assert.Null(idle.Start(Steps(frames, 2)));
            Assert.Null(new EtCoroutine(null).Start(Steps(frames, 2)));
            Engine.Run(3);
            Assert.Empty(frames);
            Assert.Equal(E_EtCoroutineState.Done, idle.State);
        }

        [Fact]
        public void CoroutineLoopRestartsTheSameEnumeratorOnce()
        {
            var replay = new Replaying();
            var task = EtTaskManager.Instance.CreateTask();
            // The second argument turns on Loop.
            task.Start(replay, true);
            Assert.True(Engine.RunUntil(() => task.State == E_EtCoroutineState.Done, 20));
            // Each pass is three MoveNext calls returning true; one restart gives 3 + 3 = 6, and
            // Loop reads false afterwards, so a third pass never starts.
            Assert.Equal(6, replay.steps);      // two passes: the restart clears Loop
            Assert.False(task.Loop);
        }

        #endregion

        #region EtGameSaveBase / EtJsonGameSave

        /// <summary>
        /// items starts as an empty list, so a freshly written default save holds an empty list
        /// rather than null.
        /// </summary>
        [Serializable]
        public class Progress
        {
            public int coins;
            public List<string> items = new List<string>();
        }

        public class ProgressSave : EtJsonGameSave<Progress>
        {
            /// <summary>
            /// _saveName "progress" is why the tests look for progress.sav in the data folder.
            /// </summary>
            public ProgressSave() { _saveName = "progress"; }
        }

        [Fact]
        public void JsonGameSaveCreatesADefaultFileAndRoundTripsItsData()
        {
            string file = Path.Combine(DataPath, "progress.sav");
            var save = new GameObject("save").AddComponent<ProgressSave>();
            Assert.True(File.Exists(file));                 // missing file: default object written on Awake
            Assert.True(save.Exist);
            Assert.Equal(0, save.GameSave.coins);

            save.GameSave.coins = 42;
            save.GameSave.items.Add("lamp");
            save.Save();                                     // existing file: the in-memory save is written as is
            Assert.Contains("42", File.ReadAllText(file));
            UnityEngine.Object.Destroy(save.gameObject);

            // A new component reads the file written above, and Instance refers to it once the
            // first one has been destroyed.
            var reloaded = new GameObject("save2").AddComponent<ProgressSave>();
            Assert.Equal(42, reloaded.GameSave.coins);
            Assert.Equal(new[] { "lamp" }, reloaded.GameSave.items);
            Assert.Same(reloaded, ProgressSave.Instance);
        }

        [Fact]
        public void JsonGameSaveDeleteClearsAndResetWritesAFreshSave()
        {
            var save = new GameObject("save").AddComponent<ProgressSave>();
            save.GameSave.coins = 9;
            save.Save();

            // Delete removes the file and clears the in-memory data, so Exist is false and
            // GameSave is null.
            save.Delete();
            Assert.False(save.Exist);
            Assert.Null(save.GameSave);
            save.Delete();                                   // nothing to delete: no error

            // Reset writes a fresh default save, so coins are back to 0 and the file exists again.
            save.Reset();
            Assert.True(save.Exist);
            Assert.Equal(0, save.GameSave.coins);
            save.GameSave.coins = 3;
            save.Load();                                     // reading the file replaces unsaved changes
            Assert.Equal(0, save.GameSave.coins);
        }

        #endregion

        #region UI tweens

        [Fact]
        public void GrowUIScalesByItsCurvesThenRestoresAndSignalsDone()
        {
            // Both keys hold 2, so the curve gives 2 at any progress and the expected scale does
            // not depend on timing.
            var curve = new AnimationCurve(new Keyframe(0f, 2f), new Keyframe(1f, 2f));
            var scalar = new GameObject("scalar").AddComponent<GrowUI>();
            Set(scalar, "_horizontalCurve", curve);
            Set(scalar, "_verticalCurve", curve);
            Set(scalar, "_duration", 0.2f);
            int done = 0;
            scalar.OnDone.AddListener(() => done++);

            Assert.True(scalar.Play());
            // Play applies the curve at once: x and y become 2, and z keeps its 1.
            Assert.Equal(new Vector3(2f, 2f, 1f), scalar.transform.localScale);
            // Duration 0.2 s; RunUntil allows up to 30 frames, a second at this engine's 30 frames
            // per second, for OnDone to fire, and the scale is then back to one.
            Assert.True(Engine.RunUntil(() => done == 1, 30));
            Assert.Equal(Vector3.one, scalar.transform.localScale);

            var additive = new GameObject("additive").AddComponent<GrowUI>();
            Set(additive, "_growType", GrowUI.GrowType.Additive);
            Set(additive, "_horizontalCurve", curve);
            Set(additive, "_verticalCurve", new AnimationCurve(new Keyframe(0f, 0.5f), new Keyframe(1f, 0.5f)));
            Assert.True(additive.Play());
            // Additive mode adds the curve value to the scale of 1: 1 + 2 = 3 horizontally and 1 +
            // 0.5 = 1.5 vertically.
            Assert.Equal(new Vector3(3f, 1.5f, 1f), additive.transform.localScale);
            // Stop ends the tween early and restores the scale to one.
            additive.Stop();
            Assert.Equal(Vector3.one, additive.transform.localScale);

            additive.gameObject.SetActive(false);
            // Play on an inactive GameObject refuses and returns false.
            Assert.False(additive.Play());
        }

        [Fact]
        public void RotateUISpinsAboutZAtItsRateInScaledTime()
        {
            var spinner = new GameObject("spinner").AddComponent<RotateUI>();
            // Thirty frames at the 30 frames per second that one second implies;
            // localEulerAngles.z reads 310, and DeltaAngle turns that into -50 for the range
            // check.
            Engine.Run(30);                                  // one second at -50 deg/s
            Assert.InRange(Mathf.DeltaAngle(0f, spinner.transform.localEulerAngles.z), -50.1f, -49.9f);
            Time.timeScale = 0f;
            // Rotation uses scaled time, so with timeScale at 0 these ten frames leave the angle
            // at -50.
            Engine.Run(10);
            Assert.InRange(Mathf.DeltaAngle(0f, spinner.transform.localEulerAngles.z), -50.1f, -49.9f);
        }

        [Fact]
        public void PulseUIPulsesToMaxScaleTheSetNumberOfTimesInUnscaledTime()
        {
            // Each pulse grows for 0.1 s, holds at the maximum for 0.1 s and shrinks for 0.1 s,
            // twice over.
            var pulse = new GameObject("pulse").AddComponent<EtPulseUI>();
            Set(pulse, "_maxScale", 2f);
            Set(pulse, "_growDuration", 0.1f);
            Set(pulse, "_waitDuration", 0.1f);
            Set(pulse, "_shrinkDuration", 0.1f);
            Set(pulse, "_pulseCount", 2);
            int done = 0, peaks = 0;
            bool atMax = false;
            pulse.OnDone.AddListener(() => done++);
            Time.timeScale = 0f;                             // paused game: the pulse still plays

            pulse.Play();
            // At most 60 frames, two seconds; the loop stops as soon as OnDone fires.
            for (int i = 0; i < 60 && done == 0; i++)
            {
                Engine.Step();
                float s = pulse.transform.localScale.x;
                // The scale never goes below 1 or above _maxScale of 2.
                Assert.InRange(s, 1f, 2f);
                // A peak is counted only when the scale reaches 2 from below, so frames spent
                // holding at 2 during the wait add nothing.
                if (s == 2f && !atMax) peaks++;
                atMax = s == 2f;
            }
            Assert.Equal(1, done);
            Assert.Equal(2, peaks);
            Assert.Equal(Vector3.one, pulse.transform.localScale);
        }

        [Fact]
        public void ActivationTweenShowsExactlyOneStagePerProgressionSlice()
        {
            // Exactly one stage is active after each update, and the others are turned off.
            var tween = new GameObject("tween").AddComponent<EtGameObjectActivationTween>();
            var stages = Enumerable.Range(0, 4).Select(i => new GameObject("stage" + i)).ToArray();
            Set(tween, "_stages", stages);
            Func<int[]> active = () => Enumerable.Range(0, 4).Where(i => stages[i].activeSelf).ToArray();

            // The three expectations fit floor(progress * 4) kept within the last index: 0.5 * 4 =
            // 2, 1 * 4 = 4 kept to 3, and 0.2 * 4 = 0.8, which floors to 0.
            tween.UpdateAnimation(0.5f);
            Assert.Equal(new[] { 2 }, active());
            tween.UpdateAnimation(1f);
            Assert.Equal(new[] { 3 }, active());
            tween.UpdateAnimation(0.2f);
            Assert.Equal(new[] { 0 }, active());
        }

        #endregion

        #region EtEnumUtility

        [Fact]
        public void EnumUtilityStepsThroughValuesAndWrapsAround()
        {
            // Running comes first and Done last, with Paused right after Running; Next from the
            // last value wraps to the first, and Previous from the first wraps to the last.
            Assert.Equal(E_EtCoroutineState.Paused, E_EtCoroutineState.Running.Next<E_EtCoroutineState>());
            Assert.Equal(E_EtCoroutineState.Running, E_EtCoroutineState.Done.Next<E_EtCoroutineState>());
            Assert.Equal(E_EtCoroutineState.Done, E_EtCoroutineState.Running.Previous<E_EtCoroutineState>());
            Assert.Equal(E_EtCoroutineState.Running, E_EtCoroutineState.Paused.Previous<E_EtCoroutineState>());
        }

        #endregion

        #region EtPlaylist

        [Fact]
        public void PlaylistDrawsEveryItemOnceAndNeverRepeatsAcrossARefill()
        {
            // Drawing five times empties the pool, so PlaylistCount is 0 at the end of every round
            // and each item came up once.
            var playlist = new EtPlaylist<int>(new[] { 1, 2, 3, 4, 5 });
            int last = 0;
            for (int round = 0; round < 30; round++)
            {
                var drawn = Enumerable.Range(0, 5).Select(_ => playlist.Next()).ToList();
                Assert.Equal(new[] { 1, 2, 3, 4, 5 }, drawn.OrderBy(x => x));
                // The first draw after a refill differs from the last draw before it; last starts
                // at 0, which is not in the list, so round one passes this check trivially.
                Assert.NotEqual(last, drawn[0]);
                last = drawn[4];
                Assert.Equal(0, playlist.PlaylistCount);
            }

            // With a single item the no-repeat rule cannot hold, and the same item comes back each
            // time.
            var single = new EtPlaylist<string>(new List<string> { "only" });
            Assert.Equal("only", single.Next());
            Assert.Equal("only", single.Next());
        }

        [Fact]
        public void PlaylistSkipsExcludedItemsAndAddedItemsWaitForTheRefill()
        {
            var playlist = new EtPlaylist<int>(new[] { 1, 2, 3, 4 });
            for (int i = 0; i < 40; i++)
                Assert.DoesNotContain(playlist.NextBut(new[] { 1, 2 }), new[] { 1, 2 });

            // Reset refills the pool to all four items.
            playlist.Reset();
            Assert.Equal(4, playlist.PlaylistCount);
            playlist.RemoveAt(0);                            // item 1 leaves the list and the pool
            playlist.Add(9);                                 // joins the list, drawn only after the refill
            Assert.Equal(new[] { 2, 3, 4, 9 }, Enumerable.Range(0, playlist.Count).Select(i => playlist[i]));
            // Item 9 is in the list but not yet in the pool, so the first three draws are exactly
            // 2, 3 and 4.
            var beforeRefill = Enumerable.Range(0, 3).Select(_ => playlist.Next()).ToList();
            Assert.Equal(new[] { 2, 3, 4 }, beforeRefill.OrderBy(x => x));
            // Once the pool is empty, the refill takes the current list, 9 included.
            var afterRefill = Enumerable.Range(0, 4).Select(_ => playlist.Next()).ToList();
            Assert.Equal(new[] { 2, 3, 4, 9 }, afterRefill.OrderBy(x => x));
        }

        #endregion

        #region EtRandomComparer

        [Fact]
        public void RandomComparerShufflesAListThroughSortWithoutLosingItems_AndPutsEachItemFirstAlike()
        {
            var original = Enumerable.Range(0, 20).ToList();
            // A fixed seed makes the shuffles repeat from run to run.
            UnityEngine.Random.InitState(20);
            bool reordered = false;
            for (int i = 0; i < 5; i++)
            {
                var list = new List<int>(original);
                list.Sort(new EtRandomComparer<int>());
                // Sorting with the comparer may reorder items, but it keeps every one of them, so
                // the sorted copy equals the original.
                Assert.Equal(original, list.OrderBy(x => x));
                reordered |= !list.SequenceEqual(original);
            }
            // At least one of the five sorts has to differ from the original order.
            Assert.True(reordered);

            var firsts = new int[3];
            for (int i = 0; i < 3000; i++)
            {
                var three = new List<int> { 0, 1, 2 };
                three.Sort(new EtRandomComparer<int>());
                firsts[three[0]]++;
            }
            // 3000 sorts of three items: each item should come first about 1000 times, and 900 to
            // 1100 leaves room for chance.
            Assert.All(firsts, count => Assert.InRange(count, 900, 1100));
        }

        #endregion

        #region Et2DArray / EtPoint

        [Fact]
        public void Et2DArrayStoresRowByRowCheckingOnlyTheFlatBounds()
        {
            // Width 3 and height 2 give six cells, stored at x + y * 3.
            var grid = new Et2DArray<int>(3, 2);
            grid[2, 1] = 5;
            grid[0, 1] = 7;
            Assert.Equal(5, grid[2, 1]);
            // [0, 1] is cell 0 + 1 * 3 = 3, and [3, 0] is also cell 3, so it reads the 7 stored
            // there.
            Assert.Equal(7, grid[3, 0]);                     // x == width wraps to the next row
            // [0, 2] is cell 6, past the six cells, so the flat array throws.
            Assert.Throws<IndexOutOfRangeException>(() => grid[0, 2]);
        }

        [Fact]
        public void EtPointTruncatesVectorsAndAddsToBothAxes()
        {
            // Each component is truncated toward zero: 1.9 becomes 1 and -1.9 becomes -1.
            var p = new EtPoint(new Vector2(1.9f, -1.9f));
            Assert.Equal(new EtPoint(1, -1), p);
            // Adding an int adds it to both axes, giving (4, 2); multiplying scales both, giving
            // (2, -2).
            Assert.Equal(new EtPoint(4, 2), p + 3);
            Assert.Equal(new EtPoint(2, -2), p * 2);
            Assert.True(p != new EtPoint(1, 1));
            Assert.False(p.Equals("(1, -1)"));
            // (269 * 47 + 1) * 47 + 2 = 12644 * 47 + 2 = 594270.
            Assert.Equal((269 * 47 + 1) * 47 + 2, new EtPoint(1, 2).GetHashCode());
        }

        #endregion

        #region EtPinchInput / EtMeshExtension

        /// <summary>
        /// Counts the hooks, and calls the base for begin and end; Pinch only records its delta.
        /// </summary>
        class PinchProbe : EtPinchInput
        {
            public int begins, ends;
            public readonly List<float> deltas = new List<float>();
            protected override void BeginPinch() { base.BeginPinch(); begins++; }
            protected override void Pinch(float pDelta) { deltas.Add(pDelta); }
            protected override void EndPinch() { base.EndPinch(); ends++; }
        }

        [Fact]
        public void PinchInputReportsTheDistanceChangeUntilTheFingersLift()
        {
            var pinch = new GameObject("pinch").AddComponent<PinchProbe>();
            // The fingers close from 200 px apart to 180 px.
            Input.touches.Add(new Touch { fingerId = 0, position = new Vector2(10f, 0f), deltaPosition = new Vector2(10f, 0f) });
            Input.touches.Add(new Touch { fingerId = 1, position = new Vector2(190f, 0f), deltaPosition = new Vector2(-10f, 0f) });
            // Each finger's previous position is position minus deltaPosition, 0 and 200, so the
            // distance drops from 200 to 180 and the delta is 20. The touches stay the same on
            // both frames, so 20 is reported twice, but the pinch begins only once.
            Engine.Run(2);
            Assert.Equal(1, pinch.begins);
            Assert.Equal(new[] { 20f, 20f }, pinch.deltas);

            Input.touches.RemoveAt(1);                       // one finger: neither pinching nor ended
            Engine.Run(1);
            Assert.Equal(0, pinch.ends);
            // EndPinch runs only once no fingers are left, and it runs once over the two frames;
            // no further deltas are reported.
            Input.touches.Clear();
            Engine.Run(2);
            Assert.Equal(1, pinch.ends);
            Assert.Equal(2, pinch.deltas.Count);
        }

        [Fact]
        public void MeshUpdateUvsWritesTheQuadCornersAtTheIndex()
        {
            // Eight uvs all at (-1, -1), so it shows which entries are written.
            var mesh = new Mesh { uv = Enumerable.Repeat(new Vector2(-1f, -1f), 8).ToArray() };
            mesh.UpdateUvs(4, 0.25f, 0.5f, 0.25f, 0.5f);
            var uv = mesh.uv;
            Assert.All(uv.Take(4), v => Assert.Equal(new Vector2(-1f, -1f), v));
            // Index 4 writes entries 4 to 7 and leaves 0 to 3 alone; the corners span u 0.25 to
            // 0.5 and v 0.5 to 1, in the order bottom-left, bottom-right, top-left, top-right.
            Assert.Equal(new[] { new Vector2(0.25f, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(0.25f, 1f), new Vector2(0.5f, 1f) }, uv.Skip(4));
        }

        #endregion
    }
}
