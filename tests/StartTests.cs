/*
 * Each test drives the viewer through PlayerTest: it sets MIREVIO_DISPLAYS before Start where it
 * needs a display count, types commands with Run, then checks objects by name in scene 0 or the
 * display window's scene 1. The base constructor clears MIREVIO_DISPLAYS, so a test that sets it
 * affects only itself. The analytics test stops and restarts the player inside one test, so the
 * second start reads the PlayerPrefs file the first one wrote.
 */
using System.IO;
using System.Linq;
using MireVio.ModelViewer;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace MireVio.Tests
{
    /// <summary>
    /// The viewer's start: the display window's launch, no display, relaunch, the analytics choice
    /// and the frame rate.
    /// </summary>
    public class StartTests : PlayerTest
    {
        [Fact]
        public void WithDisplayLaunchesDisplayWindowThenEnablesImport()
        {
            Start();
            Assert.True(Shown("LoadingLkgText"));
            Assert.False(Get<Button>("ImportButton").interactable);

            // The asserts below expect the display window to be open as scene 1 after these
            // frames.
            Run("wait 10");

            Assert.Equal(2, SceneManager.sceneCount);
            Assert.NotNull(Get<HologramCamera>("HologramCamera", 1));
            Assert.False(Shown("LoadingPanel"));
            Assert.True(Get<Button>("ImportButton").interactable);
            Assert.True(Shown("OptOutPanel"));
            Assert.False(Shown("UnableToConnectPanel"));
        }

        [Fact]
        public void WithoutDisplayShowsUnableToConnectAndRetryChecksAgain()
        {
            // Set before Start, so the first check already sees no display.
            System.Environment.SetEnvironmentVariable("MIREVIO_DISPLAYS", "0");
            Start();
            Run("wait 10");

            Assert.Equal(1, SceneManager.sceneCount);
            Assert.True(Shown("UnableToConnectPanel"));
            Assert.False(Shown("LoadingPanel"));

            Run("click TroubleshootingButton");
            Assert.Contains("OpenURL: http://www.docs.vendor.example/mv-no-lkg", Output.ToString());

            // Changed before the retry click, so the check run by that click finds a display and
            // hides the panel.
            System.Environment.SetEnvironmentVariable("MIREVIO_DISPLAYS", "1");
            Run("click TryReloadCalibrationButton");
            Assert.False(Shown("UnableToConnectPanel"));
        }

        [Fact]
        public void RelaunchClosesDisplayWindowAndLaunchesItAgain()
        {
            Start();
            Run("wait 10");
            HologramCamera first = Get<HologramCamera>("HologramCamera", 1);

            Run("click RelaunchButton");

            // Unity's == treats a destroyed object as null, so this passes once the first camera
            // is destroyed, which Assert.Null would not detect.
            Assert.True(first == null);
            Assert.True(Shown("LoadingLkgText"));
            // Counted straight after the click, before any frames have run.
            Assert.Equal(2, ServiceLocator.Default.GetSystems<IModelViewer>().Count());

            Run("wait 3");
            Assert.False(Shown("LoadingPanel"));
            Assert.NotNull(HologramCamera.Instance);
            Assert.NotSame(first, HologramCamera.Instance);
        }

        [Theory]
        [InlineData("OptInButton", "1")]
        [InlineData("OptOutButton", "0")]
        public void AnalyticsChoiceIsStoredAndDecidesTheNextStart(string button, string stored)
        {
            Start();
            Run("wait 10", "click PrivacyPolicyButton", "click TermsOfServiceButton", "click " + button, "wait 2");

            // Trim drops the trailing line break; the file is expected to hold only this key.
            Assert.Equal("OptInStatus=" + stored, File.ReadAllText(PrefsFile).Trim());
            Assert.False(Shown("OptOutPanel"));
            Assert.Contains("OpenURL: https://vendor.example/privacy-policy", Output.ToString());
            Assert.Contains("OpenURL: https://vendor.example/terms-and-conditions", Output.ToString());
            bool optedIn = stored == "1";
            Assert.Equal(optedIn, Logs.Any(l => l.StartsWith("Analytics: data collection started")));

            // PrefsFile survives Stop, so the next Start reads the stored choice; clearing Logs
            // keeps only the second start's lines.
            Stop();
            Logs.Clear();
            Start();
            Run("wait 10");

            Assert.False(Shown("OptOutPanel"));
            Assert.Equal(optedIn, Logs.Any(l => l.StartsWith("Sentry: initialized, enabled True")));
            Assert.Equal(optedIn, Logs.Any(l => l.StartsWith("Analytics: data collection started")));
        }

        [Fact]
        public void FpsTextShowsSmoothedFrameRate()
        {
            Start();
            // 120 frames let the smoothed rate settle within half a frame of 60.
            Run("wait 120");

            // InvariantCulture makes the decimal point parse the same under any machine locale.
            float shown = float.Parse(Get<Text>("FPSText").text, System.Globalization.CultureInfo.InvariantCulture);
            Assert.InRange(shown, 59.5f, 60.5f);
        }
    }
}
