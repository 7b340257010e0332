// Stand-in for Unity's coroutines: YieldInstruction, Coroutine, the wait classes, CustomYieldInstruction and
// AsyncOperation, resumed by UnityStandIn.Engine each frame as Unity's player loop does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityStandIn;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_owner;
        internal IEnumerator m_routine;
        internal string m_methodName;
        internal readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
        internal bool m_done, m_endOfFrame;
        internal int m_resumeFrame;
        internal float m_resumeTime;
        internal Coroutine m_waitCoroutine;
        internal AsyncOperation m_waitOperation;
        internal Coroutine() { }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    /// <summary>
    /// WaitForFixedUpdate matches no case in Coroutines.Advance, so it falls to the default and
    /// resumes next frame like a null yield, unlike Unity, which resumes the coroutine after the
    /// next FixedUpdate.
    /// </summary>
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public void Reset() { }
    }
    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        readonly float m_WaitUntilTime;
        public WaitForSecondsRealtime(float time) { m_WaitUntilTime = Time.realtimeSinceStartup + time; }
        public override bool keepWaiting { get { return Time.realtimeSinceStartup < m_WaitUntilTime; } }
    }
    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;
        public WaitUntil(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting { get { return !m_Predicate(); } }
    }
    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;
        public WaitWhile(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting { get { return m_Predicate(); } }
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        public float progress { get { return isDone ? 1f : m_progress; } }
        internal float m_progress;
        public int priority { get; set; }
        /// <summary>
        /// A handler added after Complete has run is never called in this stub, unlike Unity, which
        /// calls a handler added to an already finished operation at once.
        /// </summary>
        public event Action<AsyncOperation> completed;
        internal void Complete()
        {
            if (isDone) return;
            isDone = true;
            completed?.Invoke(this);
        }
    }
}

namespace UnityStandIn
{
    using UnityEngine;

    /// <summary>The coroutine and Invoke scheduler behind MonoBehaviour.</summary>
    static class Coroutines
    {
        internal static readonly List<Coroutine> s_running = new List<Coroutine>();
        sealed class Invocation { public MonoBehaviour owner; public string method; public float time, repeat; public bool cancelled; }
        static readonly List<Invocation> s_invokes = new List<Invocation>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            var c = new Coroutine { m_owner = owner, m_routine = routine, m_methodName = methodName };
            c.m_stack.Push(routine);
            s_running.Add(c);
            Advance(c);
            return c;
        }

        internal static void Stop(MonoBehaviour owner, Func<Coroutine, bool> which)
        {
            foreach (var c in s_running.Where(c => c.m_owner == (object)owner && !c.m_done && which(c)).ToArray()) Finish(c);
        }

        static void Finish(Coroutine c)
        {
            c.m_done = true;
            c.m_stack.Clear();
            s_running.Remove(c);
        }

        static bool Ready(Coroutine c, bool endOfFrame)
        {
            if (c.m_done || c.m_endOfFrame != endOfFrame) return false;
            if (c.m_waitCoroutine != null) return c.m_waitCoroutine.m_done;
            if (c.m_waitOperation != null) return c.m_waitOperation.isDone;
            return Engine.frameCount >= c.m_resumeFrame && Time.time >= c.m_resumeTime;
        }

        internal static void Resume(bool endOfFrame)
        {
            foreach (var c in s_running.ToArray())
            {
                if (c.m_done) continue;
                if ((object)c.m_owner != null && (c.m_owner.m_destroyed || !c.m_owner.gameObject.activeInHierarchy)) { Finish(c); continue; }
                if (Ready(c, endOfFrame)) Advance(c);
            }
        }

        internal static void StopFor(GameObject go)
        {
            foreach (var c in s_running.Where(c => (object)c.m_owner != null && c.m_owner.gameObject == (object)go).ToArray()) Finish(c);
        }

        static void Advance(Coroutine c)
        {
            c.m_waitCoroutine = null;
            c.m_waitOperation = null;
            c.m_endOfFrame = false;
            c.m_resumeTime = 0f;
            c.m_resumeFrame = Engine.frameCount + 1;
            while (!c.m_done)
            {
                var top = c.m_stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); Finish(c); return; }
                if (c.m_done) return;
                if (!moved)
                {
                    c.m_stack.Pop();
                    if (c.m_stack.Count == 0) Finish(c);
                    continue;
                }
                switch (top.Current)
                {
                    case WaitForSeconds w: c.m_resumeTime = Time.time + w.m_Seconds; return;
                    // m_resumeFrame was set to the next frame just above and Ready still checks
                    // it, so this resumes at the end of the next frame rather than at the end of
                    // the current one as in Unity.
                    case WaitForEndOfFrame _: c.m_endOfFrame = true; return;
                    case Coroutine other:
                        if (other.m_done) continue;
                        c.m_waitCoroutine = other; return;
                    case AsyncOperation op:
                        if (op.isDone) continue;
                        c.m_waitOperation = op; return;
                    case IEnumerator nested: c.m_stack.Push(nested); continue;
                    default: return;
                }
            }
        }

        internal static void Invoke(MonoBehaviour owner, string method, float time, float repeat)
        {
            s_invokes.Add(new Invocation { owner = owner, method = method, time = Time.time + time, repeat = repeat });
        }
        internal static void CancelInvoke(MonoBehaviour owner, string method)
        {
            foreach (var i in s_invokes.Where(i => i.owner == (object)owner && (method == null || i.method == method))) i.cancelled = true;
            s_invokes.RemoveAll(i => i.cancelled);
        }
        internal static bool IsInvoking(MonoBehaviour owner, string method)
        {
            return s_invokes.Any(i => !i.cancelled && i.owner == (object)owner && (method == null || i.method == method));
        }
        internal static void RunInvokes()
        {
            foreach (var i in s_invokes.ToArray())
            {
                if (i.cancelled || Time.time < i.time) continue;
                if (i.owner.m_destroyed) { i.cancelled = true; continue; }
                if (i.repeat > 0f) i.time += i.repeat; else i.cancelled = true;
                if (i.owner.isActiveAndEnabled || i.repeat <= 0f) Engine.CallByName(i.owner, i.method, null);
            }
            s_invokes.RemoveAll(i => i.cancelled);
        }

        internal static void Clear() { s_running.Clear(); s_invokes.Clear(); }
    }
}
