/*
 * Tests the model viewer's animation features. Each test starts the player through PlayerTest's
 * helpers and imports an animated glTF model after 10 frames. It then changes clips or playback
 * through script commands or direct calls, and reads the Animation state in both windows. The
 * expected times treat "wait N" as N frames of 1/60 s, the stub's fixed deltaTime, so each
 * expected clip time is a frame count divided by 60.
 */
using System.Linq;
using MireVio.Dev;
using MireVio.DualMonitorApplication;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace MireVio.Tests
{
    /// <summary>
    /// Playing a model's clips from the animation dropdown in both windows, the timeline and
    /// play/pause, and AnimationClipPlayback on a plain object.
    /// </summary>
    public class AnimationTests : PlayerTest
    {
        static Animation Anim(int window) => Get<Animation>("animated", window);

        /// <summary>
        /// Reads the state of the clip currently set, so it only works while a clip is assigned;
        /// after choosing None the clip is null and this would throw.
        /// </summary>
        static AnimationState Current(int window) => Anim(window)[Anim(window).clip.name];

        void StartWithAnimatedModel()
        {
            Start();
            Run("wait 10");
            Import(Model("animated.gltf"));
        }

        [Fact]
        public void ChoosingClipPlaysItAndNoneRestoresTheLoadPoseInBothWindows()
        {
            StartWithAnimatedModel();

            // Option 2 is the clip named Spin; one frame of 1/60 s puts its time near 0.017,
            // inside the 0.01 to 0.1 window.
            Run("set AnimationDropdown 2", "wait 1");

            for (int w = 0; w < 2; w++)
            {
                Assert.Equal("Spin", Anim(w).clip.name);
                Assert.True(Anim(w).isPlaying);
                Assert.InRange(Current(w).time, 0.01f, 0.1f);
            }

            Transform[][] bones = new Transform[2][];
            Vector3[][] positions = new Vector3[2][];
            Quaternion[][] rotations = new Quaternion[2][];
            for (int w = 0; w < 2; w++)
            {
                bones[w] = Get<MV_AnimationManager>("animated", w).bones;
                Assert.Equal(new[] { "Bone", "Bone2" }, bones[w].Select(b => b.name).ToArray());
                positions[w] = bones[w].Select(b => b.localPosition).ToArray();
                rotations[w] = bones[w].Select(b => b.localRotation).ToArray();
                foreach (Transform bone in bones[w])
                {
                    // Every bone is moved and turned away from its pose, so the None option has
                    // something to undo; matching the recorded values shows the load pose comes
                    // back, not just a stopped clip.
                    bone.localPosition += new Vector3(0.5f, 1f, -2f);
                    bone.localRotation = Quaternion.Euler(30f, 60f, 10f);
                }
            }

            Run("set AnimationDropdown 0", "wait 1");

            for (int w = 0; w < 2; w++)
            {
                Assert.False(Anim(w).isPlaying);
                Assert.Null(Anim(w).clip);
                for (int i = 0; i < bones[w].Length; i++)
                {
                    Assert.True((bones[w][i].localPosition - positions[w][i]).magnitude < 1e-4f, bones[w][i].name);
                    Assert.True(bones[w][i].localRotation == rotations[w][i], bones[w][i].name);
                }
            }
        }

        [Fact]
        public void UnknownClipNameIsLoggedInBothWindowsAndPlaysNothingNew()
        {
            StartWithAnimatedModel();
            float before = Current(0).time;

            // Asks the 2D window's loader for a name no clip has; the log is expected once per
            // window, while Wave, already playing, keeps running and no state is added for the
            // unknown name.
            Get<MV_LoadModel>("ModelViewer", 0).ActiveAnimations.PlayAnimation("NoSuchClip", Get<InterProcessCommunicator>("IPC", 0), false);
            Run("wait 2");

            Assert.Equal(2, Logs.Count(l => l == "Couldn't find anim NoSuchClip"));
            for (int w = 0; w < 2; w++)
            {
                Assert.Equal("Wave", Anim(w).clip.name);
                Assert.True(Anim(w).isPlaying);
                Assert.True(Current(w).time > before);
                Assert.Null(Anim(w)["NoSuchClip"]);
            }
        }

        [Fact]
        public void TimelineShowsTotalRoundedUpAndCurrentRoundedDownWrappingAsClipLoops()
        {
            StartWithAnimatedModel();
            Slider timeline = Get<Slider>("AnimationTimeline");

            // Spin is 1.5 s long, so the total rounds up to 00:02 and the timeline maximum is 1.5;
            // 71 frames give about 71/60 = 1.18 s, shown rounded down as 00:01.
            Run("set AnimationDropdown 2", "wait 71");

            Assert.Equal("00:02", Get<TMP_Text>("AnimationTotalTime").text);
            Assert.Equal(1.5f, timeline.maxValue);
            Assert.InRange(Current(0).time, 1.18f, 1.22f);
            Assert.Equal("00:01", Get<TMP_Text>("AnimationCurrentTime").text);
            Assert.InRange(timeline.value, 1.15f, 1.22f);

            // 48 more frames take the state's own time to about 1.98 s, unwrapped, while the
            // display wraps past 1.5: 1.98 - 1.5 = 0.48, so 00:00 and a timeline near 0.48.
            Run("wait 48");

            Assert.InRange(Current(0).time, 1.98f, 2.02f);
            Assert.Equal("00:00", Get<TMP_Text>("AnimationCurrentTime").text);
            Assert.InRange(timeline.value, 0.45f, 0.52f);
        }

        [Fact]
        public void PlayPauseButtonPausesAndResumesBothWindowsAndItsIconFollows()
        {
            StartWithAnimatedModel();
            Image icon = Get<Button>("PlayPauseButton").image;
            Assert.Equal("PauseIcon", icon.sprite.name);

            // The time is read one frame after the click, so the next 10 frames at speed 0 must
            // leave it exactly unchanged.
            Run("click PlayPauseButton", "wait 1");
            float[] paused = { Current(0).time, Current(1).time };
            Run("wait 10");

            Assert.Equal("PlayIcon", icon.sprite.name);
            for (int w = 0; w < 2; w++)
            {
                Assert.Equal(0f, Current(w).speed);
                Assert.Equal(paused[w], Current(w).time);
            }

            // After resuming, 10 frames add about 10/60 = 0.167 s at speed 1.
            Run("click PlayPauseButton", "wait 10");

            Assert.Equal("PauseIcon", icon.sprite.name);
            for (int w = 0; w < 2; w++)
            {
                Assert.Equal(1f, Current(w).speed);
                Assert.InRange(Current(w).time - paused[w], 0.15f, 0.2f);
            }
        }

        [Fact]
        public void AnimationClipPlaybackAdvancesPausesResetsAndRestartsOnNewClip()
        {
            Start();
            Run("wait 1");
            // A bare component with no clip is not playing; assigning a 2 s clip starts it, so 30
            // frames give 0.5 s, and after the pause, 6 more frames add 0.1 s.
            AnimationClipPlayback playback = new GameObject("Playback").AddComponent<AnimationClipPlayback>();
            Assert.False(playback.IsPlaying);

            playback.Clip = new AnimationClip { name = "X", length = 2f };
            Run("wait 30");

            Assert.True(playback.IsPlaying);
            Assert.InRange(playback.Time, 0.49f, 0.51f);

            playback.Pause();
            Run("wait 10");
            Assert.False(playback.IsPlaying);
            Assert.InRange(playback.Time, 0.49f, 0.51f);

            playback.Play();
            Run("wait 6");
            Assert.InRange(playback.Time, 0.59f, 0.61f);

            // Reset stops playback at time 0 and it stays there across frames.
            playback.ResetAnimation();
            Run("wait 10");
            Assert.False(playback.IsPlaying);
            Assert.Equal(0f, playback.Time);

            // A new clip restarts at 0 and plays at once, before any frame runs; 12 frames then
            // give 0.2 s.
            playback.Clip = new AnimationClip { name = "Y", length = 1f };
            Assert.True(playback.IsPlaying);
            Assert.Equal(0f, playback.Time);
            Run("wait 12");
            Assert.InRange(playback.Time, 0.19f, 0.21f);
        }
    }
}
