using System.Collections.Generic;
using System.Linq;
using SoltaVex.Core;
using UnityEngine;
using UnityEngine.Audio;
using UnityStandIn;
using Xunit;

namespace Tests
{
    public class AnimationAudioTests : GameTestBase
    {
        // The audio object as the scene holds it: its mixer, one music trigger with intro and loop, one sound with one clip.
        static AudioManager CreateAudioManager()
        {
            var manager = new GameObject("Audio").AddComponent<AudioManager>();
            JsonUtility.FromJsonOverwrite(@"{ ""_masterMixer"": ""Audio/Master"",
                ""_musicTriggers"": [{ ""_name"": ""Plants"", ""_intro"": ""Audio/PlantsIntro"", ""_loop"": ""Audio/PlantsLoop"",
                                       ""_loopTrigger"": 1.0, ""_snapshot"": ""Audio/PlantsSnapshot"" }],
                ""_soundTriggers"": [{ ""_name"": ""ButtonTapped"", ""_cues"": [{ ""_clips"": [""Audio/Tap""] }] }] }", manager);
            return manager;
        }

        static AudioSource[] Playing(AudioManager manager) { return manager.GetComponents<AudioSource>().Where(s => s.isPlaying).ToArray(); }

        // Music plays its intro, then its loop after the loop trigger (real time); StopMusic silences it.
        [Fact]
        public void PlayMusicPlaysIntroThenLoopUntilStopped()
        {
            var manager = CreateAudioManager();
            manager.PlayMusic("Plants");
            Assert.True(manager.isPlaying("Plants"));
            Assert.DoesNotContain(Playing(manager), s => s.loop);

            Engine.RunSeconds(1.1f);
            var loop = Assert.Single(Playing(manager));
            Assert.True(loop.loop);
            Assert.Equal("PlantsLoop", loop.clip.name);

            manager.StopMusic();
            Assert.Empty(Playing(manager));
            Assert.False(manager.isPlaying("Plants"));
        }

        // An unknown music name throws, after the music that was playing has stopped.
        [Fact]
        public void PlayMusicOfUnknownNameThrowsAfterStoppingTheMusic()
        {
            var manager = CreateAudioManager();
            manager.PlayMusic("Plants");
            Engine.RunSeconds(1.1f);
            Assert.Throws<KeyNotFoundException>(() => manager.PlayMusic("Nope"));
            Assert.Empty(Playing(manager));
            Assert.False(manager.isPlaying("Plants"));
        }

        // Muting sets the mixer's exposed volume to -80 dB; unmuting hands it back to the snapshots.
        [Fact]
        public void MuteSetsMixerVolumeToMinus80AndUnMuteClearsIt()
        {
            var manager = CreateAudioManager();
            var mixer = Resources.Load<AudioMixer>("Audio/Master");
            manager.MuteMusic();
            manager.MuteSfx();
            Assert.True(mixer.GetFloat("musicVolume", out var music) && music == -80f);
            Assert.True(mixer.GetFloat("sfxVolume", out var sfx) && sfx == -80f);

            manager.UnMuteMusic();
            Assert.False(mixer.GetFloat("musicVolume", out _));
            Assert.True(mixer.GetFloat("sfxVolume", out _));
        }

        // A sound starts at most once a frame; its source goes back to the pool, which never shrinks.
        [Fact]
        public void PlaySoundStartsOncePerFrameAndReusesPooledSources()
        {
            var manager = CreateAudioManager();
            manager.PlaySound("ButtonTapped");
            manager.PlaySound("ButtonTapped");
            Engine.Run(3);
            Assert.Single(manager.GetComponents<AudioSource>());

            manager.PlaySound("ButtonTapped");
            Engine.Run(3);
            var source = Assert.Single(manager.GetComponents<AudioSource>());
            Assert.Equal("Tap", source.clip.name);
        }

        // A rect expands evenly around its centre and splits into equal pieces left to right.
        [Fact]
        public void RectExpandsAroundItsCentreAndSplitsEvenly()
        {
            var grown = new Rect(0, 0, 10, 10).Expand(4);
            Assert.Equal(new Rect(-2, -2, 14, 14), grown);
            var pieces = new Rect(5, 0, 90, 20).SplitX(3);
            Assert.Equal(new[] { 5f, 35f, 65f }, pieces.Select(p => p.x));
            Assert.All(pieces, p => Assert.Equal(30f, p.width));
        }
    }
}
