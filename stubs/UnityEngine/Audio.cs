// Stand-in for Unity's audio: AudioSource and UnityEngine.Audio's AudioMixer, AudioMixerGroup and
// AudioMixerSnapshot. Nothing is heard (audio output is inert); they hold what is set on them. A source plays
// from Play until Stop, on the unscaled clock as audio does: a looping clip plays on, a non-looping one ends
// after its length (a blank placeholder clip, of length 0, ends at once); without a clip Play plays nothing.
// A mixer keeps the exposed parameters set on it until cleared; a cleared or never set parameter is under the
// snapshots' control, whose values no mixer asset gives here, so GetFloat reports false for it.
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine
{
    public sealed class AudioSource : Behaviour
    {
        [SerializeField] internal AudioClip m_audioClip;
        [SerializeField] internal bool m_Loop;
        [SerializeField] internal AudioMixerGroup m_OutputAudioMixerGroup;
        bool m_playing;
        float m_startTime, m_time;

        public AudioClip clip { get { return m_audioClip; } set { m_audioClip = value; } }
        public bool loop { get { return m_Loop; } set { m_Loop = value; } }
        public AudioMixerGroup outputAudioMixerGroup { get { return m_OutputAudioMixerGroup; } set { m_OutputAudioMixerGroup = value; } }

        float Elapsed { get { return Time.unscaledTime - m_startTime; } }
        public bool isPlaying { get { return m_playing && clip != null && (loop || Elapsed < clip.length); } }
        /// <summary>The playback position in seconds (wrapped around the clip's length while looping).</summary>
        public float time
        {
            get
            {
                if (!m_playing || clip == null) return m_time;
                float t = Elapsed;
                return clip.length <= 0f ? 0f : loop ? t % clip.length : Mathf.Min(t, clip.length);
            }
            set { m_time = value; if (m_playing) m_startTime = Time.unscaledTime - value; }
        }

        public void Play()
        {
            if (clip == null) { m_playing = false; return; }
            m_playing = true;
            m_startTime = Time.unscaledTime - m_time;
        }
        public void Stop() { m_playing = false; m_time = 0f; }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> m_exposed = new Dictionary<string, float>();
        internal AudioMixer() { }
        public bool SetFloat(string name, float value) { m_exposed[name] = value; return true; }
        public bool ClearFloat(string name) { return m_exposed.Remove(name); }
        public bool GetFloat(string name, out float value) { return m_exposed.TryGetValue(name, out value); }
    }

    public class AudioMixerGroup : Object
    {
        internal AudioMixerGroup() { }
    }

    public class AudioMixerSnapshot : Object
    {
        internal AudioMixerSnapshot() { }
        /// <summary>Blends the mixer to this snapshot over timeToReach seconds; there is no output to blend here.</summary>
        public void TransitionTo(float timeToReach) { }
    }
}
