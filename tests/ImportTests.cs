/*
 * Drives the player through scripted steps to check model import in both windows of the current
 * viewer. A picked glTF file is fitted and centred under ModelHolder in window 0 and window 1.
 * Each later import joins the list and becomes the only active model, and choosing a
 * ModelsDropdown entry switches models, refills AnimationDropdown and resets the display camera.
 * Missing paths, empty picker answers and unreadable files must leave the imported models as they
 * were. The last three tests call the extension helpers directly on TriLibModelAssetLoader and a
 * fake loader, without starting the player.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using MireVio.ModelViewer;
using TMPro;
using TriLibCore.Extensions;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace MireVio.Tests
{
    /// <summary>
    /// Importing models with the file picker into both windows, switching between them, the load
    /// failures, and the extension rules the picker and the loader choice rest on.
    /// </summary>
    public class ImportTests : PlayerTest
    {
        /// <summary>
        /// Loader whose extension list is whatever the constructor is given, so the extension
        /// helpers can be tested with chosen lists, duplicates and case mixes.
        /// </summary>
        sealed class FakeLoader : IModelAssetLoader
        {
            public FakeLoader(params string[] extensions) => SupportedFileExtensions = extensions;

            public string[] SupportedFileExtensions { get; }

            /// <summary>
            /// Loading throws, so the fake is only good for the extension checks; no test here
            /// loads a model through it.
            /// </summary>
            public Task<ModelLoadResults> LoadModel(string filePath, ModelLoadContext context) => throw new NotSupportedException();
        }

        /// <summary>
        /// The viewer component in the given window (0 or 1), so every loop below checks both
        /// windows the same way.
        /// </summary>
        static MV_LoadModel Viewer(int window) => Get<MV_LoadModel>("ModelViewer", window);

        static string[] Options(string dropdown) => Get<TMP_Dropdown>(dropdown).options.Select(o => o.text).ToArray();

        [Fact]
        public void ImportWithPickerLoadsFittedModelInBothWindowsAndShowsItsPanels()
        {
            Start();
            // The model path follows the click as the answer to the file picker.
            Run("wait 10", "click ImportButton", Model("animated.gltf"));

            // The prompt lists the offered extensions without their leading dots.
            Assert.Contains("Select a 3D Model [fbx, obj, gltf, glb, stl, ply, 3mf, dae, zip]:", Output.ToString());
            Assert.True(Shown("LoadingModelText"));
            Assert.False(Shown("LoadingLkgText"));
            // The model is not counted yet at this point; only the loading text shows until the
            // next frames have run.
            Assert.Equal(0, Viewer(0).ImportedModelCount);

            Run("wait 10");

            for (int w = 0; w < 2; w++)
            {
                Assert.Equal(1, Viewer(w).ImportedModelCount);
                GameObject model = Viewer(w).ActiveModel;
                Assert.Equal("animated", model.name);
                Assert.Equal("ModelHolder", model.transform.parent.name);
                Bounds bounds = model.CalculateBounds();
                // An extents magnitude of 10 and a centre at the origin, each within a small
                // tolerance, show that the loaded model was scaled and moved to a fixed fit.
                Assert.InRange(bounds.extents.magnitude, 9.99f, 10.01f);
                Assert.InRange(bounds.center.magnitude, 0f, 1e-3f);
                Animation animation = model.GetComponent<Animation>();
                Assert.Equal("Wave", animation.clip.name);
                Assert.True(animation.isPlaying);
            }
            Assert.False(Shown("LoadingPanel"));
            Assert.True(Get<Button>("ImportButton").interactable);
            Assert.Equal(new[] { "animated" }, Options("ModelsDropdown"));
            Assert.Equal(0, Get<TMP_Dropdown>("ModelsDropdown").value);
            Assert.True(Shown("ModelEnvironmentPanel"));
            Assert.True(Shown("AnimationPanel"));
            Assert.Equal(new[] { "None", "Wave", "Spin" }, Options("AnimationDropdown"));
            // Value 1 is "Wave", the first entry after "None", which matches the clip already
            // playing.
            Assert.Equal(1, Get<TMP_Dropdown>("AnimationDropdown").value);
        }

        [Fact]
        public void SecondImportListsBothAndShowsOnlyTheNewOneInBothWindows()
        {
            Start();
            Run("wait 10");
            Import(Model("animated.gltf"));
            Import(Model("static.gltf"));

            for (int w = 0; w < 2; w++)
            {
                Assert.Equal(2, Viewer(w).ImportedModelCount);
                // Index 0 is the first import, now hidden; only the newest model stays active.
                Assert.False(Viewer(w).GetImportedModel(0).activeSelf);
                Assert.Equal("static", Viewer(w).ActiveModel.name);
                Assert.True(Viewer(w).ActiveModel.activeSelf);
            }
            Assert.Equal(new[] { "animated", "static" }, Options("ModelsDropdown"));
            Assert.Equal(1, Get<TMP_Dropdown>("ModelsDropdown").value);
            Assert.False(Shown("AnimationPanel"));
        }

        [Fact]
        public void SwitchingModelShowsItRefillsAnimationsAndResetsDisplayCamera()
        {
            Start();
            Run("wait 10");
            Import(Model("animated.gltf"));
            Import(Model("static.gltf"));
            HologramCamera hologram = Get<HologramCamera>("HologramCamera", 1);
            // The display camera is moved, turned and resized away from its defaults, so the
            // asserts after the switch can only pass if switching resets it.
            hologram.transform.position = new Vector3(1f, 2f, 3f);
            hologram.transform.rotation = Quaternion.Euler(0f, 40f, 0f);
            hologram.CameraProperties.Size = 4f;

            Run("set ModelsDropdown 0", "wait 1");

            for (int w = 0; w < 2; w++)
            {
                Assert.Equal("animated", Viewer(w).ActiveModel.name);
                Assert.True(Viewer(w).ActiveModel.activeSelf);
                Assert.False(Viewer(w).GetImportedModel(1).activeSelf);
            }
            Assert.True(Shown("AnimationPanel"));
            Assert.Equal(new[] { "None", "Wave", "Spin" }, Options("AnimationDropdown"));
            // A switch returns the display camera to the origin, with no rotation and size 10.
            Assert.Equal(Vector3.zero, hologram.transform.position);
            Assert.Equal(Quaternion.identity, hologram.transform.rotation);
            Assert.Equal(10f, hologram.CameraProperties.Size);

            // A model without an animation manager offers only "None".
            new GameObject("plain").transform.SetParent(Object("ModelHolder").transform, false);
            // After the two imports the added child is expected at index 2, so activating it shows
            // the case of a model with no animation manager.
            Viewer(0).SetModelActive(2);
            Assert.False(Shown("AnimationPanel"));
            Assert.Equal(new[] { "None" }, Options("AnimationDropdown"));
        }

        [Fact]
        public void MissingPathOrEmptyPickerAnswerIsLoggedAndChangesNothing()
        {
            Start();
            Run("wait 10");
            Import(Model("animated.gltf"));
            // The random Guid makes the file name unique, so the path does not exist.
            string missing = Path.Combine(Path.GetTempPath(), "mirevio-missing-" + Guid.NewGuid().ToString("N") + ".gltf");

            Import(missing, 5);
            Import("", 5);

            // Two lines with the same prefix are expected: one for the missing path and one for
            // the empty answer, so an empty answer is handled like a path that does not exist.
            Assert.Equal(2, Logs.Count(l => l.StartsWith("tried to load model at path that doesn't exist")));
            Assert.Contains(Logs, l => l.Contains(missing));
            for (int w = 0; w < 2; w++)
            {
                Assert.Equal(1, Viewer(w).ImportedModelCount);
                Assert.True(Viewer(w).ActiveModel.activeSelf);
            }
            Assert.Equal(new[] { "animated" }, Options("ModelsDropdown"));
            Assert.False(Shown("LoadingPanel"));
            Assert.False(Shown("LoadModelFailedScreen"));
            Assert.True(Get<Button>("ImportButton").interactable);
        }

        [Fact]
        public void UnreadableFileShowsLoadFailedScreenWithErrorAndReenablesImport()
        {
            // Each run gets its own temporary directory, which the finally block removes together
            // with its files.
            string dir = Path.Combine(Path.GetTempPath(), "mirevio-import-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string fbx = Path.Combine(dir, "cube.fbx");
            string txt = Path.Combine(dir, "cube.txt");
            // The .fbx file holds only a one-line text header, so the load fails even though the
            // extension is offered.
            File.WriteAllText(fbx, "; FBX 7.4.0 project file");
            File.WriteAllText(txt, "not a model");
            Start();
            Run("wait 10");

            try
            {
                // Each case pairs a file with a regex for the failure text; the first and last
                // only require some exception type name followed by a message.
                string[][] cases =
                {
                    new[] { Model("broken.gltf"), @"^\w+Exception: \S" },
                    new[] { fbx, @"^NotSupportedException: This importer reads only glTF files \(\.gltf, \.glb\), not '\.fbx'\.$" },
                    new[] { txt, @"^\w+Exception: \S" },
                };
                foreach (string[] failure in cases)
                {
                    Import(failure[0]);

                    // The file path is passed as the assert message so a failing case can be told
                    // apart.
                    Assert.True(Shown("ImportFailedScreen") && Shown("LoadModelFailedScreen"), failure[0]);
                    Assert.Matches(failure[1], Get<TMP_Text>("LoadModelFailedReasonText").text);
                    Assert.False(Shown("LoadingPanel"));
                    Assert.True(Get<Button>("ImportButton").interactable);
                    Assert.Equal(0, Viewer(0).ImportedModelCount);
                    Assert.Equal(0, Viewer(1).ImportedModelCount);

                    // Closing between cases matters because a screen left open would let the next
                    // case pass its visibility check without failing itself.
                    Run("click CloseButton");
                    Assert.False(Shown("ImportFailedScreen") || Shown("LoadModelFailedScreen"));
                }
            }
            finally
            {
                // The recursive delete also removes the two files written above.
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void SupportsFileExtensionIgnoresCaseButComparesTheDot()
        {
            IModelAssetLoader loader = new TriLibModelAssetLoader();

            // Case does not matter: ".GLTF" and ".Fbx" match.
            Assert.True(loader.SupportsFileExtension(".glb"));
            Assert.True(loader.SupportsFileExtension(".GLTF"));
            Assert.True(loader.SupportsFileExtension(".Fbx"));
            // The match is exact on the whole string, dot included: no dot, a shorter prefix
            // (".gl") or a longer name (".glbx") all fail, and so does an empty string.
            Assert.False(loader.SupportsFileExtension("glb"));
            Assert.False(loader.SupportsFileExtension(".gl"));
            Assert.False(loader.SupportsFileExtension(".glbx"));
            Assert.False(loader.SupportsFileExtension(""));
            // A loader with no extensions supports nothing.
            Assert.False(new FakeLoader().SupportsFileExtension(".glb"));
        }

        [Fact]
        public void AllSupportedExtensionsMergeInFirstSeenOrderWithCaseSensitiveDuplicates()
        {
            IModelAssetLoader[] loaders =
            {
                new FakeLoader(".obj", ".gltf"),
                new FakeLoader(".gltf", ".OBJ", ".ply", ".obj"),
            };

            // Worked merge: the first loader gives ".obj" and ".gltf"; the second loader's ".gltf"
            // and ".obj" are skipped as seen, while ".OBJ" is kept because comparison is
            // case-sensitive, then ".ply" is added.
            Assert.Equal(new[] { ".obj", ".gltf", ".OBJ", ".ply" }, loaders.GetAllFileSupportedExtensions());
            Assert.Empty(new IModelAssetLoader[0].GetAllFileSupportedExtensions());
            // Adding ".glb" and ".fbx" changes nothing, so the TriLib list already holds both in
            // that exact case and order of first appearance.
            Assert.Equal(new TriLibModelAssetLoader().SupportedFileExtensions,
                new IModelAssetLoader[] { new TriLibModelAssetLoader(), new FakeLoader(".glb", ".fbx") }.GetAllFileSupportedExtensions());
        }

        [Fact]
        public void OSFileFilterDropsTheLeadingDotAndHasNoName()
        {
            // Each extension loses its leading dot and keeps its case, and the filter gets an
            // empty name.
            Crosstales.FB.ExtensionFilter filter = new[] { ".glb", ".FBX", ".3mf" }.GetOSFileFilter();

            Assert.Equal("", filter.Name);
            Assert.Equal(new[] { "glb", "FBX", "3mf" }, filter.Extensions);
            Assert.Empty(new string[0].GetOSFileFilter().Extensions);
        }
    }
}
