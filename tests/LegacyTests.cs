/*
 * Runs the earlier viewer, MireVio.Legacy, with its 2D and display windows and checks start-up,
 * import, model switching, animation control, the light, camera orbit and zoom, the 3D cursor and
 * post-processing. Each test starts the player in legacy mode and waits for the display window
 * before importing. Most asserts read both windows, because every control in the 2D window must
 * also act on the display window.
 */
using System.Linq;
using TMPro;
using TriLibCore.Extensions;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.UI;
using Xunit;

namespace MireVio.Tests
{
    /// <summary>
    /// The earlier viewer (MireVio.Legacy), its 2D and display windows loaded together: start,
    /// import, switching models, animations, and light, orbit, cursor and post-processing.
    /// </summary>
    public class LegacyTests : PlayerTest
    {
        /// <summary>
        /// The Animation component on the named object in the given window.
        /// </summary>
        static Animation Anim(string model, int window) => Object(model, window).GetComponent<Animation>();

        /// <summary>
        /// Looks up the state of the current clip by name through the Animation indexer, which
        /// gives access to its time and speed.
        /// </summary>
        static AnimationState Playing(string model, int window)
        {
            Animation anim = Anim(model, window);
            return anim[anim.clip.name];
        }

        /// <summary>
        /// The absolute 4D dot product of two quaternions. A result of 1 means the same rotation,
        /// and the absolute value is needed because q and -q describe the same rotation, so a sign
        /// flip still counts as equal.
        /// </summary>
        static float Dot(Quaternion a, Quaternion b) => System.Math.Abs(a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w);

        [Fact]
        public void StartWaitsForDisplayWindowThenReportsTheDisplayAndRuns()
        {
            Start(legacy: true);
            // Until the display window is ready, the loading text shows and import is disabled.
            Assert.True(Shown("LoadingLkgText"));
            Assert.False(Get<Button>("ImportButton").interactable);

            Run("wait 10");

            Assert.True(Get<Button>("ImportButton").interactable);
            Assert.False(Shown("LoadingPanel"));
            Assert.False(Shown("UnableToConnectPanel"));
            Assert.Contains(Logs, l => l.StartsWith("Analytics: data collection started"));

            Run("wait 120");
            // After 120 more frames the counter is parsed with the invariant culture, so a decimal
            // point reads the same on any system locale, and it must read about 60.
            float shown = float.Parse(Get<Text>("FPSText").text, System.Globalization.CultureInfo.InvariantCulture);
            Assert.InRange(shown, 59.5f, 60.5f);

            Stop();
            // After a restart with this variable set to "0", the unable-to-connect panel is
            // expected.
            System.Environment.SetEnvironmentVariable("MIREVIO_DISPLAYS", "0");
            Start(legacy: true);
            Run("wait 10");
            Assert.True(Shown("UnableToConnectPanel"));

            Run("click TroubleshootingButton");
            Assert.Contains("OpenURL: https://docs.mireviofactory.com/", Output.ToString());

            // The reload button starts a new display load, which the static flag shows going from
            // false to true.
            Assert.False(LKGDisplaySystem.IsLoading);
            Run("click TryReloadCalibrationButton");
            Assert.True(LKGDisplaySystem.IsLoading);
        }

        [Fact]
        public void ImportLoadsFittedCentredAnimatedModelInBothWindows()
        {
            Start(legacy: true);
            Run("wait 10", "click ImportButton", Model("animated.gltf"));
            Assert.True(Shown("LoadingModelText"));

            Run("wait 10");

            for (int window = 0; window < 2; window++)
            {
                Transform holder = Object("ModelHolder", window).transform;
                Assert.Equal(1, holder.childCount);
                GameObject model = holder.GetChild(0).gameObject;
                Assert.Equal("animated", model.name);
                Bounds bounds = model.CalculateBounds();
                // The same fit as the current viewer: an extents magnitude of about 10 and a
                // centre at the origin.
                Assert.InRange(bounds.extents.magnitude, 9.99f, 10.01f);
                Assert.InRange(bounds.center.magnitude, 0f, 1e-3f);
                Assert.NotNull(model.GetComponent<MireVio.Legacy.MV_AnimationManager>());
                Assert.Equal("Wave", Anim("animated", window).clip.name);
                Assert.True(Anim("animated", window).isPlaying);
            }
            Assert.False(Shown("LoadingPanel"));
            Assert.Equal(new[] { "animated" }, Get<TMP_Dropdown>("ModelsDropdown").options.Select(o => o.text));
            Assert.True(Shown("ModelEnvironmentPanel"));
            Assert.True(Shown("AnimationPanel"));

            // A failed import logs an error and leaves the loaded model as the only child of the
            // holder.
            Import(Model("broken.gltf"));
            Assert.Contains(Logs, l => l.StartsWith("An error occurred while loading your Model"));
            Assert.Equal(1, Object("ModelHolder", 1).transform.childCount);
        }

        [Fact]
        public void ModelsDropdownShowsChosenModelInBothWindowsAndRefillsAnimations()
        {
            Start(legacy: true);
            Run("wait 10");
            Import(Model("animated.gltf"));
            Import(Model("static.gltf"));
            // Importing a second model hides the first one in the display window as well.
            Assert.False(Object("animated", 1).activeSelf);

            Run("set ModelsDropdown 0", "wait 2");

            for (int window = 0; window < 2; window++)
            {
                Assert.True(Object("animated", window).activeSelf);
                Assert.False(Object("static", window).activeSelf);
            }
            Assert.Equal(new[] { "None", "Wave", "Spin" }, Get<TMP_Dropdown>("AnimationDropdown").options.Select(o => o.text));
        }

        [Fact]
        public void AnimationDropdownPlaysClipPlayPauseTogglesAndNoneStopsInBothWindows()
        {
            Start(legacy: true);
            Run("wait 10");
            Import(Model("animated.gltf"));

            // Index 2 selects "Spin" from "None", "Wave", "Spin"; after 75 frames the total time
            // reads "00:02" and the current time "00:01".
            Run("set AnimationDropdown 2", "wait 75");

            Assert.Equal("Spin", Anim("animated", 0).clip.name);
            Assert.Equal("Spin", Anim("animated", 1).clip.name);
            Assert.Equal("00:02", Get<TMP_Text>("AnimationTotalTime").text);
            // The clip time is taken modulo 1.5, and the timeline slider must stay within 0.05 of
            // that value.
            float time = Playing("animated", 0).time % 1.5f;
            Assert.InRange(time, 1f, 1.5f);
            Assert.Equal("00:01", Get<TMP_Text>("AnimationCurrentTime").text);
            Assert.InRange(Get<Slider>("AnimationTimeline").value, time - 0.05f, time + 0.05f);

            // Play/pause sets the clip speed to 0 in both windows and shows the play icon; a
            // second click sets it back to 1 and shows the pause icon.
            Run("click PlayPauseButton", "wait 2");
            Assert.Equal(0f, Playing("animated", 0).speed);
            Assert.Equal(0f, Playing("animated", 1).speed);
            Assert.Equal("PlayIcon", Get<Button>("PlayPauseButton").image.sprite.name);

            Run("click PlayPauseButton", "wait 2");
            Assert.Equal(1f, Playing("animated", 0).speed);
            Assert.Equal(1f, Playing("animated", 1).speed);
            Assert.Equal("PauseIcon", Get<Button>("PlayPauseButton").image.sprite.name);

            // The first bone is turned and moved by hand in both windows, so choosing "None" has
            // to undo changes that did not come from the clip.
            var managers = new[] { 0, 1 }.Select(w => Object("animated", w).GetComponent<MireVio.Legacy.MV_AnimationManager>()).ToArray();
            foreach (var manager in managers)
            {
                manager.bones[0].localRotation = Quaternion.AngleAxis(45f, Vector3.up);
                manager.bones[0].localPosition += Vector3.one;
            }

            // Index 0 is "None": it clears the clip and must put every bone back to its stored
            // initial local position and rotation.
            Run("set AnimationDropdown 0", "wait 2");

            for (int window = 0; window < 2; window++)
            {
                Assert.Null(Anim("animated", window).clip);
                var manager = managers[window];
                for (int i = 0; i < manager.bones.Length; i++)
                {
                    // Positions must match within 1e-4 and rotations by the sign-free dot product
                    // within 1e-5.
                    Assert.True((manager.initialLocalPositions[i] - manager.bones[i].localPosition).magnitude < 1e-4f);
                    Assert.True(Dot(manager.initialLocalRotations[i], manager.bones[i].localRotation) > 1f - 1e-5f);
                }
            }
        }

        [Fact]
        public void LightOrbitScrollCursorAndPostProcessingReachBothWindows()
        {
            Start(legacy: true);
            Run("wait 10");
            Import(Model("static.gltf"));

            // The test expects a slider value of 60 to give intensity 3 in both windows.
            Run("set LightIntensitySlider 60", "wait 2");
            Assert.InRange(Get<Light>("Spotlight", 0).intensity, 2.999f, 3.001f);
            Assert.InRange(Get<Light>("Spotlight", 1).intensity, 2.999f, 3.001f);

            // This drag and scroll at (100, 300) leave the display camera unrotated at size 5, and
            // they log only one pointer enter and one pointer exit.
            Run("mouse 100 300", "press 0", "mouse 160 320", "release 0", "scroll 0.5", "wait 3");
            Assert.True(Object("HologramCamera", 1).transform.rotation == Quaternion.identity);
            Assert.Equal(5f, Get<HologramCamera>("HologramCamera", 1).CameraProperties.Size, 3);
            Assert.Equal(new[] { "POINTER ENTER", "POINTER EXIT" }, Logs.Where(l => l.StartsWith("POINTER")));

            // A drag starting at (400, 100) logs another pointer enter and rotates the display
            // camera away from identity, to the same rotation as CameraPivot in window 0.
            Run("mouse 400 100", "press 0", "mouse 460 120", "release 0", "wait 3");
            Assert.Equal(new[] { "POINTER ENTER", "POINTER EXIT", "POINTER ENTER" }, Logs.Where(l => l.StartsWith("POINTER")));
            Quaternion hologram = Object("HologramCamera", 1).transform.rotation;
            Assert.True(Dot(Quaternion.identity, hologram) < 0.9999f);
            Assert.True(Dot(hologram, Object("CameraPivot").transform.rotation) > 1f - 1e-5f);

            float size = Get<HologramCamera>("HologramCamera", 1).CameraProperties.Size;
            Run("scroll 0.5", "wait 3");
            float newSize = Get<HologramCamera>("HologramCamera", 1).CameraProperties.Size;
            Assert.True(System.Math.Abs(newSize - size) > 0.1f);
            // A second scroll changes the size by more than 0.1, and the environment's x scale
            // follows the new size within 1e-3.
            Assert.InRange(Object("Environment").transform.localScale.x, newSize - 1e-3f, newSize + 1e-3f);

            // Both toggles reach the display window: the 3D cursor turns on and the post-process
            // layer turns off.
            Run("click CursorToggle", "click PostProcessingToggle", "wait 2");
            Assert.True(Get<Cursor3D>("Cursor3D", 1).enabled);
            Assert.True(Shown("Cursor", 1));
            Assert.False(Get<PostProcessLayer>("HologramCamera", 1).enabled);
        }

        [Fact]
        public void CancelledPickerOrUnreadableFileLoadsNothingAndKeepsImportEnabled()
        {
            Start(legacy: true);
            // An empty answer to the picker is logged as a path that does not exist and loads
            // nothing into either window.
            Run("wait 10", "click ImportButton", "", "wait 5");

            Assert.Contains(Logs, l => l.StartsWith("tried to load model at path that doesn't exist"));
            Assert.True(Get<Button>("ImportButton").interactable);
            Assert.False(Shown("LoadingPanel"));
            Assert.False(Shown("ModelEnvironmentPanel"));
            Assert.Equal(0, Object("ModelHolder", 0).transform.childCount);
            Assert.Equal(0, Object("ModelHolder", 1).transform.childCount);

            Import(Model("broken.gltf"));
            Assert.Contains(Logs, l => l.StartsWith("An error occurred while loading your Model"));
            Assert.True(Get<Button>("ImportButton").interactable);
            Assert.False(Shown("LoadingPanel"));
            Assert.Equal(0, Object("ModelHolder", 0).transform.childCount);

            Import(Model("static.gltf"));
            // A good import still works after both failures.
            Assert.True(Shown("static", 1));
        }

        [Fact]
        public void ModelWithoutAnimationsAfterAnimatedHidesAnimationPanelAndOffersOnlyNone()
        {
            Start(legacy: true);
            Run("wait 10");
            Import(Model("animated.gltf"));
            Assert.True(Shown("AnimationPanel"));

            Import(Model("static.gltf"));

            Assert.True(Shown("static", 1));
            Assert.True(Shown("ModelEnvironmentPanel"));
            Assert.False(Shown("AnimationPanel"));
            Assert.Equal(new[] { "None" }, Get<TMP_Dropdown>("AnimationDropdown").options.Select(o => o.text));
            // The static model has an animation manager, but its bones are null because the model
            // has nothing to animate.
            Assert.Null(Get<MireVio.Legacy.MV_AnimationManager>("static").bones);
        }
    }
}
