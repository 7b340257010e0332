// Stand-in for Unity's animation types: Animator, AnimatorStateInfo, StateMachineBehaviour, Animation and
// RuntimeAnimatorController. No controller asset or clip exists here (scenes and prefabs are not written), so an
// Animator has no states: what it is told to play it completes at once. Play(state) and SetTrigger(name) each make
// the animator pass through one state bearing that name: the animator's state machine behaviours get OnStateEnter,
// OnStateUpdate (normalizedTime 1: the state has played through) and OnStateExit for it, and it stays the current
// state. A trigger is taken to lead to the state of its own name; IsName matches it with spaces and case ignored,
// as a controller's trigger usually bears its state's name in another form ("TransitionIn" -> "Transition In").
// States carry no tag. Bools and floats are held as set.
// Timing: as in Unity, requests are taken up in the animator's own update, after the scripts' Update and
// coroutines of the frame (here in its LateUpdate, called by the player loop), never inside the call that made
// them; so a caller finishes its set-up (flags set after SetTrigger, callbackScript assignments) before any
// callback runs. A request made from a callback waits for the next frame's update, as a transition would. A
// disabled or inactive animator keeps its requests until it runs again; ResetTrigger withdraws a pending trigger.
// GetBehaviours<T>() gives the behaviours a controller's states would carry: one instance of T (non-abstract) is
// made on the first call and the same ones are returned and called back from then on.
// A controller asset (m_Controller, e.g. "Animations/Crate" in a prefab) holds a plain state graph instead: states
// with a name, a tag and transitions { trigger, to } (trigger "" = on exit, once the state has played), and a
// default state. With one, the animator enters the default state on its first update, then one state per update:
// the last Play(state) naming a state of the graph, else the current state's first transition whose trigger is
// set (a trigger stays set until a transition takes it or ResetTrigger clears it) or that leaves on exit. Each
// state entered gets the behaviours' enter, update (normalizedTime 1) and exit at once; IsName and IsTag match it
// as written. Play of a state the graph lacks does nothing (Unity warns that it cannot be found).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        internal string m_Name, m_Tag;
        internal float m_NormalizedTime;
        internal bool m_Exact;
        internal static string Key(string name) { return new string((name ?? "").Where(c => !char.IsWhiteSpace(c)).ToArray()).ToLowerInvariant(); }
        public bool IsName(string name) { return m_Name != null && (m_Exact ? m_Name == name : Key(m_Name) == Key(name)); }
        public bool IsTag(string tag) { return m_Tag != null && m_Tag == tag; }
        public float normalizedTime { get { return m_NormalizedTime; } }
    }

    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }

    public class RuntimeAnimatorController : Object
    {
        [SerializeField] internal AnimationClip[] m_AnimationClips = new AnimationClip[0];
        public AnimationClip[] animationClips { get { return (AnimationClip[])m_AnimationClips.Clone(); } }
        [SerializeField] internal string m_DefaultState;
        [SerializeField] internal State[] m_States = new State[0];
        [Serializable] internal class State { public string name, tag; public Transition[] transitions = new Transition[0]; }
        [Serializable] internal class Transition { public string trigger = "", to; }
        internal State Find(string name) { return m_States.FirstOrDefault(s => s.name == name); }
    }

    public class Animator : Behaviour
    {
        [SerializeField] internal RuntimeAnimatorController m_Controller;
        readonly Dictionary<string, object> m_parameters = new Dictionary<string, object>();
        readonly List<KeyValuePair<string, bool>> m_pending = new List<KeyValuePair<string, bool>>();
        readonly List<StateMachineBehaviour> m_behaviours = new List<StateMachineBehaviour>();
        AnimatorStateInfo m_current;
        RuntimeAnimatorController.State m_state;

        public RuntimeAnimatorController runtimeAnimatorController { get { return m_Controller; } set { m_Controller = value; } }
        public bool isInitialized { get { return m_awoken; } }

        public void Play(string stateName) { Play(stateName, -1, float.NegativeInfinity); }
        public void Play(string stateName, int layer, float normalizedTime) { m_pending.Add(new KeyValuePair<string, bool>(stateName, false)); }

        public void SetTrigger(string name)
        {
            m_parameters[name] = true;
            if (!m_pending.Any(p => p.Value && p.Key == name)) m_pending.Add(new KeyValuePair<string, bool>(name, true));
        }
        public void ResetTrigger(string name)
        {
            m_parameters[name] = false;
            m_pending.RemoveAll(p => p.Value && p.Key == name);
        }
        public void SetBool(string name, bool value) { m_parameters[name] = value; }
        public bool GetBool(string name) { return m_parameters.TryGetValue(name, out var v) && v is bool b && b; }
        public void SetFloat(string name, float value) { m_parameters[name] = value; }
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return m_current; }
        /// <summary>Stops playback: requests not yet taken up are dropped.</summary>
        public void Stop() { m_pending.Clear(); }

        public T[] GetBehaviours<T>() where T : StateMachineBehaviour
        {
            if (!typeof(T).IsAbstract && !m_behaviours.Any(b => b.GetType() == typeof(T)))
                m_behaviours.Add(ScriptableObject.CreateInstance<T>());
            return m_behaviours.OfType<T>().ToArray();
        }

        // As in Unity 5.6, an animator turned off starts again from its default state when turned back on.
        void OnDisable() { m_state = null; }

        // The animator's update in the player loop: takes up the requests made before it, in order.
        void LateUpdate()
        {
            if (m_Controller != null) { ControllerUpdate(); return; }
            var requests = m_pending.ToArray();
            m_pending.Clear();
            foreach (var r in requests)
            {
                if (r.Value)
                {
                    if (!(m_parameters.TryGetValue(r.Key, out var set) && set is bool b && b)) continue;
                    m_parameters[r.Key] = false;
                }
                m_current = new AnimatorStateInfo { m_Name = r.Key, m_NormalizedTime = 0f };
                Notify((s, i) => s.OnStateEnter(this, i, 0));
                m_current.m_NormalizedTime = 1f;
                Notify((s, i) => s.OnStateUpdate(this, i, 0));
                Notify((s, i) => s.OnStateExit(this, i, 0));
            }
        }

        void ControllerUpdate()
        {
            var played = m_pending.Where(p => !p.Value).Select(p => m_Controller.Find(p.Key)).LastOrDefault(st => st != null);
            m_pending.Clear();
            var next = played;
            if (next == null && m_state == null) next = m_Controller.Find(m_Controller.m_DefaultState);
            if (next == null && m_state != null)
            {
                var t = m_state.transitions.FirstOrDefault(x => string.IsNullOrEmpty(x.trigger) || GetBool(x.trigger));
                if (t == null) return;
                if (!string.IsNullOrEmpty(t.trigger)) m_parameters[t.trigger] = false;
                next = m_Controller.Find(t.to);
            }
            if (next == null) return;
            m_state = next;
            m_current = new AnimatorStateInfo { m_Name = next.name, m_Tag = next.tag, m_Exact = true, m_NormalizedTime = 0f };
            Notify((s, i) => s.OnStateEnter(this, i, 0));
            m_current.m_NormalizedTime = 1f;
            Notify((s, i) => s.OnStateUpdate(this, i, 0));
            Notify((s, i) => s.OnStateExit(this, i, 0));
        }

        void Notify(Action<StateMachineBehaviour, AnimatorStateInfo> callback)
        {
            var info = m_current;
            foreach (var s in m_behaviours.ToArray())
            {
                if (m_destroyed) return;
                try { callback(s, info); } catch (Exception e) { Debug.LogException(e); }
            }
        }
    }

    public sealed class Animation : Behaviour
    {
        /// <summary>Plays the clip of that name; no clip is ever added here (no scene), so there is none to play.</summary>
        public bool Play(string animation) { return false; }
    }
}
