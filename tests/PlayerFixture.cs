using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MireVio.Player;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MireVio.Tests
{
    /// <summary>
    /// Runs the viewer in the player as a user would: typed commands, with PlayerPrefs in a file of
    /// the test's own. The player is one per process, so each test starts and stops its own.
    /// </summary>
    public abstract class PlayerTest : IDisposable
    {
        protected readonly StringWriter Output = new StringWriter();
        protected readonly List<string> Logs = new List<string>();
        protected readonly string PrefsFile = Path.Combine(Path.GetTempPath(), "mirevio-prefs-" + Guid.NewGuid().ToString("N"));

        readonly TextWriter consoleOut = Console.Out;
        readonly TextReader consoleIn = Console.In;

        protected PlayerTest()
        {
            Environment.SetEnvironmentVariable("UNITY_PLAYERPREFS", PrefsFile);
            Environment.SetEnvironmentVariable("MIREVIO_DISPLAYS", null);
            Console.SetOut(Output);
            Application.logMessageReceived += OnLog;
        }

        protected static string Model(string name) => Path.Combine(AppContext.BaseDirectory, "Data", name);

        void OnLog(string condition, string stackTrace, LogType type) => Logs.Add(condition);

        protected void Start(bool legacy = false)
        {
            Viewer.Start(legacy);
        }

        protected void Stop()
        {
            Viewer.Stop();
        }

        /// <summary>Types the lines, as on standard input; the file picker reads from them too.</summary>
        protected void Run(params string[] lines)
        {
            Console.SetIn(new StringReader(string.Join("\n", lines)));
            Viewer.Run(Console.In, Output);
        }

        protected void Import(string model, int frames = 10) => Run("click ImportButton", model, "wait " + frames);

        /// <summary>The object of that name in the 2D window (scene 0) or the display window (scene 1).</summary>
        protected static GameObject Object(string name, int window = 0)
        {
            Scene scene = SceneManager.GetSceneAt(window);
            GameObject found = scene.GetRootGameObjects().SelectMany(All).FirstOrDefault(go => go.name == name);
            Assert.True(found != null, $"no object {name} in {scene.name}");
            return found;
        }

        protected static T Get<T>(string name, int window = 0) where T : Component => Object(name, window).GetComponent<T>();

        static IEnumerable<GameObject> All(GameObject go)
        {
            yield return go;
            foreach (Transform child in go.transform)
                foreach (GameObject below in All(child.gameObject))
                    yield return below;
        }

        protected static bool Shown(string name, int window = 0) => Object(name, window).activeInHierarchy;

        public void Dispose()
        {
            Viewer.Stop();
            Application.logMessageReceived -= OnLog;
            Console.SetOut(consoleOut);
            Console.SetIn(consoleIn);
            Environment.SetEnvironmentVariable("UNITY_PLAYERPREFS", null);
            Environment.SetEnvironmentVariable("MIREVIO_DISPLAYS", null);
            File.Delete(PrefsFile);
        }
    }
}
