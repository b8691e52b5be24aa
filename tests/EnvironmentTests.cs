/*
 * Tests the environment settings and the view in both windows, window 0 being the 2D window and 1
 * the display window. Each test starts the player, often imports a static model after 10 frames,
 * then drives sliders, dropdowns, toggles and the pointer through Run commands or sends IPC
 * messages directly. Lights, backgrounds and camera transforms are checked against numbers worked
 * out from those inputs. Box geometry is checked through wall mesh vertices: local space to
 * compare the windows, world space to check that walls meet.
 */
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.UI;
using Xunit;

namespace MireVio.Tests
{
    /// <summary>
    /// The environment and the view in both windows: light, backgrounds, depth, the box, orbit
    /// sync, the cursor and post-processing toggles, and the messages and geometry they rest on.
    /// </summary>
    public class EnvironmentTests : PlayerTest
    {
        /// <summary>
        /// The back wall's expected half-height is Size - Border = 4.95 and its half-width Size ×
        /// aspect - Border.
        /// </summary>
        const float Size = 5f;
        const float Border = 0.05f;

        void StartWithModel()
        {
            Start();
            Run("wait 10");
            Import(Model("static.gltf"));
        }

        /// <summary>
        /// Compares by distance, so the whole vector error, not each component, must stay under the
        /// tolerance, 1e-3 by default.
        /// </summary>
        static void Near(Vector3 expected, Vector3 actual, float tolerance = 1e-3f)
        {
            Assert.True((expected - actual).magnitude < tolerance, $"expected {expected}, got {actual}");
        }

        static Vector3[] WorldVertices(Transform box, string wall)
        {
            Transform t = Child(box, wall);
            return t.GetComponent<MeshFilter>().mesh.vertices.Select(v => t.TransformPoint(v)).ToArray();
        }

        /// <summary>
        /// Enumerating a Transform yields only its direct children; First throws if none has the
        /// name.
        /// </summary>
        static Transform Child(Transform parent, string name) => parent.Cast<Transform>().First(t => t.name == name);

        /// <summary>
        /// Exact match on red, green and blue with alpha ignored, telling white slider parts from
        /// any other colour.
        /// </summary>
        static bool White(string depthSliderImage)
        {
            Color c = Child(Object("DepthSlider").transform, depthSliderImage).GetComponent<Image>().color;
            return c.r == 1f && c.g == 1f && c.b == 1f;
        }

        static Vector3[] LocalVertices(string wall, int window) => Get<MeshFilter>(wall, window).mesh.vertices;

        static void AllNear(Vector3[] expected, Vector3[] actual)
        {
            Assert.Equal(expected.Length, actual.Length);
            for (int i = 0; i < expected.Length; i++)
            {
                Near(expected[i], actual[i]);
            }
        }

        /// <summary>The far vertices of the side walls, floor and ceiling sit on the back wall's edges.</summary>
        static void AssertWallsMeetBackWall(Transform box)
        {
            // With indices up to 8 the pairs assume a three-by-three back wall: 0, 3, 6 its left
            // edge, 2, 5, 8 its right, 0 to 2 its bottom, 6 to 8 its top; the left wall's 2, 5, 8,
            // the right's 0, 3, 6, the floor's 6 to 8 and the ceiling's 0 to 2 must lie on them.
            Vector3[] back = WorldVertices(box, "BackWall");
            Vector3[] left = WorldVertices(box, "LeftWall");
            Vector3[] right = WorldVertices(box, "RightWall");
            Vector3[] floor = WorldVertices(box, "Floor");
            Vector3[] ceiling = WorldVertices(box, "Ceiling");
            foreach ((int wall, int backIndex) in new[] { (2, 0), (5, 3), (8, 6) })
            {
                Near(back[backIndex], left[wall]);
            }
            foreach ((int wall, int backIndex) in new[] { (0, 2), (3, 5), (6, 8) })
            {
                Near(back[backIndex], right[wall]);
            }
            for (int i = 0; i < 3; i++)
            {
                Near(back[i], floor[6 + i]);
                Near(back[6 + i], ceiling[i]);
            }
        }

        [Fact]
        public void LightSliderSetsSpotlightIntensityInBothWindows()
        {
            StartWithModel();

            // Here slider 60 gives intensity 3 in both windows, while the label keeps the raw 60.
            Run("set LightIntensitySlider 60", "wait 1");

            Assert.Equal(3f, Get<Light>("Spotlight", 0).intensity, 3);
            Assert.Equal(3f, Get<Light>("Spotlight", 1).intensity, 3);
            Assert.Equal("60", Get<TMP_Text>("LightIntensityNumber").text);
        }

        [Fact]
        public void BackgroundDropdownShowsChosenBackgroundAndDisablesDepthForNoneAndQuilt()
        {
            StartWithModel();
            string[] backgrounds = { "BoxBackground", "CurvedBackground", "SimpleBackground" };

            // Options 0, 1 and 2 show the box, curved and simple backgrounds alone; option 3 shows
            // none.
            foreach (int option in new[] { 1, 2, 3, 0 })
            {
                Run("set BackgroundDropdown " + option, "wait 1");
                for (int window = 0; window < 2; window++)
                {
                    for (int i = 0; i < backgrounds.Length; i++)
                    {
                        Assert.True(Shown(backgrounds[i], window) == (i == option), $"{backgrounds[i]} in window {window} for option {option}");
                    }
                }
                // Only option 3 of these disables depth, greying fill and handle; the background
                // image stays white.
                bool enabled = option != 3;
                Assert.Equal(enabled, Get<Slider>("DepthSlider").interactable);
                Assert.Equal(enabled, White("Fill"));
                Assert.Equal(enabled, White("Handle"));
                Assert.True(White("Background"));
            }

            // Option 4 also disables depth, checked with no wait after the set.
            Run("set BackgroundDropdown 4");
            Assert.False(Get<Slider>("DepthSlider").interactable);
            Assert.False(White("Fill"));
        }

        [Fact]
        public void DepthSliderMovesEachBackgroundInBothWindowsAndBoxWallsFollow()
        {
            StartWithModel();

            // Each background has its own mapping: 80 puts the back wall at z 7, 25 scales the
            // curved background to 29.5 in y, 50 moves the simple one to z 15.
            Run("set DepthSlider 80", "wait 1");
            for (int window = 0; window < 2; window++)
            {
                Assert.Equal(7f, Object("BackWall", window).transform.localPosition.z, 3);
                AssertWallsMeetBackWall(Object("BoxBackground", window).transform);
            }
            Assert.Equal("80", Get<TMP_Text>("DepthNumber").text);

            Run("set BackgroundDropdown 1", "set DepthSlider 25", "wait 1");
            Assert.Equal(29.5f, Object("CurvedBackground", 0).transform.localScale.y, 3);
            Assert.Equal(29.5f, Object("CurvedBackground", 1).transform.localScale.y, 3);

            Run("set BackgroundDropdown 2", "set DepthSlider 50", "wait 1");
            Assert.Equal(15f, Object("SimpleBackground", 0).transform.localPosition.z, 3);
            Assert.Equal(15f, Object("SimpleBackground", 1).transform.localPosition.z, 3);
            Assert.Equal("50", Get<TMP_Text>("DepthNumber").text);
        }

        [Fact]
        public void DisplayBuildsBoxFromCameraSizeAndAspectAnd2DWindowBuildsTheSame()
        {
            Start();
            Assert.Equal(0, Object("BoxBackground").transform.childCount);

            Run("wait 10");

            // For an aspect of 1.5 this gives half-width 7.45 and half-height 4.95, with the back
            // wall at local z 1.
            float halfWidth = Size * HologramCamera.ConnectedScreenAspect - Border;
            float halfHeight = Size - Border;
            Vector3[] display = LocalVertices("BackWall", 1);
            Near(new Vector3(-halfWidth, -halfHeight, 1f), display[0]);
            Near(new Vector3(halfWidth, halfHeight, 1f), display[8]);
            AllNear(display, LocalVertices("BackWall", 0));
        }

        [Fact]
        public void DragAndScrollOrbitDisplayCameraAnd2DViewFollows()
        {
            StartWithModel();

            // A drag 60 pixels right and 20 up yields 15° about up and -5° about x, a quarter
            // degree a pixel.
            Run("mouse 400 100", "press 0", "mouse 460 120", "release 0", "wait 3");

            Transform hologram = Object("HologramCamera", 1).transform;
            Quaternion expected = Quaternion.AngleAxis(15f, Vector3.up) * Quaternion.AngleAxis(-5f, new Vector3(1f, 0f, 0f));
            Assert.True(hologram.rotation == expected, $"display camera at {hologram.rotation}");
            Transform pivot = Object("CameraPivot").transform;
            Assert.True(pivot.rotation == hologram.rotation, $"2D pivot at {pivot.rotation}");
            Near(hologram.position, pivot.position);

            // Size goes from 10 to 10·e^-0.5 ≈ 6.065; the 2D camera sits at -size/tan 30° ≈
            // -10.505, spot range ≈ 181.96, probe ≈ 60.65.
            Run("scroll 0.5", "wait 3");

            float size = Get<HologramCamera>("HologramCamera", 1).CameraProperties.Size;
            Assert.Equal(10f * MathF.Exp(-0.5f), size, 3);
            Near(new Vector3(0f, 0f, -size / MathF.Tan(MathF.PI / 6f)), Object("Camera2D").transform.localPosition);
            for (int window = 0; window < 2; window++)
            {
                Transform environment = Object("Environment", window).transform;
                Assert.True(environment.rotation == hologram.rotation, $"environment in window {window}");
                Near(Vector3.one * size, environment.localScale);
                Assert.Equal(30f * size, Get<Light>("Spotlight", window).range, 2);
                Near(Vector3.one * 10f * size, Get<ReflectionProbe>("ReflectionProbe", window).size);
            }

            // p is 0 at aspect 0.5625 and 1 at 1.7778, setting angle 45 + 7p and x offset -11.5p.
            float p = (HologramCamera.ConnectedScreenAspect - 0.5625f) / (1.7778f - 0.5625f);
            Assert.Equal(45f + 7f * p, Get<Light>("Spotlight", 1).spotAngle, 3);
            Assert.Equal(-11.5f * p, Object("Spotlight", 1).transform.localPosition.x, 3);
            // The 2D window starts while calibrations load, and adapts once they have, its
            // environment then at size 5.
            float p2D = (1200f / 800f - 0.5625f) / (1.7778f - 0.5625f);
            // For 1.5, p ≈ 0.771: angle ≈ 50.40, offset -8.871 / 5 ≈ -1.774.
            Assert.Equal(45f + 7f * p2D, Get<Light>("Spotlight", 0).spotAngle, 3);
            Assert.Equal(-11.5f * p2D / Size, Object("Spotlight", 0).transform.localPosition.x, 3);
        }

        [Fact]
        public void DragAndScrollReachDisplayOnlyWhenTheyStartOverThe2DView()
        {
            StartWithModel();
            Transform hologram = Object("HologramCamera", 1).transform;

            // Starting at (100, 300), outside the 2D view, neither drag nor scroll reaches the
            // display: identity rotation, size 10.
            Run("mouse 100 300", "press 0", "mouse 160 320", "release 0", "scroll 0.5", "wait 3");
            Assert.True(hologram.rotation == Quaternion.identity, $"display camera at {hologram.rotation}");
            Assert.Equal(10f, Get<HologramCamera>("HologramCamera", 1).CameraProperties.Size, 3);

            // Started inside, the drag keeps turning after leaving the view: 360 pixels left gives
            // -90°; motion after release changes nothing.
            Run("mouse 400 300", "press 0", "mouse 100 300", "mouse 40 320", "release 0", "mouse 0 0", "wait 3");
            Quaternion expected = Quaternion.AngleAxis(-90f, Vector3.up) * Quaternion.AngleAxis(-5f, new Vector3(1f, 0f, 0f));
            Assert.True(hologram.rotation == expected, $"display camera at {hologram.rotation}");
        }

        [Fact]
        public void CursorAndPostProcessingTogglesSwitchDisplayWindow()
        {
            StartWithModel();
            Cursor3D cursor = Get<Cursor3D>("Cursor3D", 1);
            PostProcessLayer postProcess = Get<PostProcessLayer>("HologramCamera", 1);

            // The first clicks turn the cursor on and post-processing off, so both start the other
            // way.
            Run("click CursorToggle", "click PostProcessingToggle", "wait 1");
            Assert.True(cursor.enabled);
            Assert.True(cursor.cursorGameObject.activeSelf);
            Assert.False(postProcess.enabled);

            Run("click CursorToggle", "click PostProcessingToggle", "wait 1");
            Assert.False(cursor.enabled);
            Assert.False(cursor.cursorGameObject.activeSelf);
            Assert.True(postProcess.enabled);
        }

        [Fact]
        public void EnvironmentMessagesIgnoreBadInputAndBadCameraSettingsAreLogged()
        {
            Start();
            Run("wait 10");
            InterProcessCommunicator from2D = Get<InterProcessCommunicator>("IPC", 0);
            Vector3[] box2D = LocalVertices("BackWall", 0);

            // Each is malformed: a non-number intensity, an extra field, a non-number background,
            // a depth message for Unknown.
            foreach (string message in new[] { "SetLightIntensity:abc", "SetLightIntensity:4:2", "BackgroundValue:x", "BackgroundDepthValue:Unknown:3" })
            {
                from2D.SendData(message);
            }
            Get<InterProcessCommunicator>("IPC", 1).SendData("HGCameraSettings:1");
            Run("wait 2");

            // Start values stay: intensity 1, box shown, back wall z 0, curved scale 53, simple z
            // 0; the 2D box keeps its nine parts, four borders and five walls.
            Assert.Equal(1f, Get<Light>("Spotlight", 1).intensity, 3);
            Assert.True(Shown("BoxBackground", 1));
            Assert.Equal(0f, Object("BackWall", 1).transform.localPosition.z, 3);
            Assert.Equal(53f, Object("CurvedBackground", 1).transform.localScale.y, 3);
            Assert.Equal(0f, Object("SimpleBackground", 1).transform.localPosition.z, 3);
            Assert.Contains(Logs, l => l.StartsWith("IndexOutOfRangeException"));
            Assert.Equal(9, Object("BoxBackground").transform.childCount);
            AllNear(box2D, LocalVertices("BackWall", 0));

            from2D.SendData("SetLightIntensity:2");
            from2D.SendData("BackgroundValue:2");
            Run("wait 2");
            Assert.Equal(2f, Get<Light>("Spotlight", 1).intensity, 3);
            Assert.True(Shown("SimpleBackground", 1));
            Assert.False(Shown("BoxBackground", 1));
        }

        [Fact]
        public void CreateBoxBuildsBorderStripsAndInsetWallsThatFollowBackWallEachFrame()
        {
            Start();
            DynamicBox box = new GameObject("TestBox").AddComponent<DynamicBox>();
            box.borderThickness = 0.1f;
            box.backWallDistance = 2f;

            // Outer half-extents are 1.5 in x and 1 in y; walls are inset by the 0.1 border to
            // ±1.4 by ±0.9, back wall at z 2.
            box.CreateBox(1f, 1.5f);

            void Extent(string name, Vector3 min, Vector3 max)
            {
                Vector3[] v = Child(box.transform, name).GetComponent<MeshFilter>().mesh.vertices;
                Near(min, new Vector3(v.Min(p => p.x), v.Min(p => p.y), v.Min(p => p.z)));
                Near(max, new Vector3(v.Max(p => p.x), v.Max(p => p.y), v.Max(p => p.z)));
            }
            Extent("LeftBorder", new Vector3(-1.5f, -0.9f, 0f), new Vector3(-1.4f, 0.9f, 0f));
            Extent("RightBorder", new Vector3(1.4f, -0.9f, 0f), new Vector3(1.5f, 0.9f, 0f));
            Extent("TopBorder", new Vector3(-1.5f, 0.9f, 0f), new Vector3(1.5f, 1f, 0f));
            Extent("BottomBorder", new Vector3(-1.5f, -1f, 0f), new Vector3(1.5f, -0.9f, 0f));
            Extent("BackWall", new Vector3(-1.4f, -0.9f, 2f), new Vector3(1.4f, 0.9f, 2f));
            Extent("LeftWall", new Vector3(-1.4f, -0.9f, 0f), new Vector3(-1.4f, 0.9f, 2f));
            Extent("RightWall", new Vector3(1.4f, -0.9f, 0f), new Vector3(1.4f, 0.9f, 2f));
            Extent("Floor", new Vector3(-1.4f, -0.9f, 0f), new Vector3(1.4f, -0.9f, 2f));
            Extent("Ceiling", new Vector3(-1.4f, 0.9f, 0f), new Vector3(1.4f, 0.9f, 2f));

            // The back wall's vertices, at local z 2, move to 5; one frame later the left wall
            // reaches z 5.
            box.backWall.transform.localPosition = new Vector3(0f, 0f, 3f);
            Run("wait 1");

            Extent("LeftWall", new Vector3(-1.4f, -0.9f, 0f), new Vector3(-1.4f, 0.9f, 5f));
            AssertWallsMeetBackWall(box.transform);
        }
    }
}
