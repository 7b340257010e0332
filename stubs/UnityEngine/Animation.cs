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
// GetBehaviours<T>() gives the behaviours a controller's states would carry: with no controller, one instance of
// T (non-abstract) is made on the first call and the same ones are returned and called back from then on.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        internal string m_Name;
        internal float m_NormalizedTime;
        internal static string Key(string name) { return new string((name ?? "").Where(c => !char.IsWhiteSpace(c)).ToArray()).ToLowerInvariant(); }
        public bool IsName(string name) { return m_Name != null && Key(m_Name) == Key(name); }
        public bool IsTag(string tag) { return false; }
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
    }

    public class Animator : Behaviour
    {
        [SerializeField] internal RuntimeAnimatorController m_Controller;
        readonly Dictionary<string, object> m_parameters = new Dictionary<string, object>();
        readonly List<KeyValuePair<string, bool>> m_pending = new List<KeyValuePair<string, bool>>();
        readonly List<StateMachineBehaviour> m_behaviours = new List<StateMachineBehaviour>();
        AnimatorStateInfo m_current;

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

        // The animator's update in the player loop: takes up the requests made before it, in order.
        void LateUpdate()
        {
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
