/*
 * Checks that Engine.Run calls a MonoBehaviour's Start once and Update every frame, runs a
 * coroutine across a WaitForSeconds, and that Object.Destroy makes the component compare equal to
 * null.
 */
using System.Collections;
using UnityEngine;
using UnityStandIn;
using Xunit;

namespace Tests
{
    public class EngineSmokeTests : GameTestBase
    {
        /// <summary>
        /// Start sets started and launches Run, Update counts frames, and Run bumps steps on each
        /// side of a 0.1 s wait.
        /// </summary>
        class Probe : MonoBehaviour
        {
            public int updates; public bool started; public int steps;
            void Start() { started = true; StartCoroutine(Run()); }
            void Update() { updates++; }
            IEnumerator Run() { steps++; yield return new WaitForSeconds(0.1f); steps++; }
        }

        [Fact]
        public void LifecycleAndCoroutinesRunWithFrames()
        {
            var p = new GameObject("p").AddComponent<Probe>();
            Engine.Run(10);
            Assert.True(p.started);
            Assert.Equal(10, p.updates);
            Assert.Equal(2, p.steps);
            Object.Destroy(p.gameObject);
            Assert.True(p == null);
        }
    }
}
