using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace MireVio.Player
{
    /// <summary>
    /// Starts the viewer's scenes in the player and carries out the typed commands.
    /// </summary>
    public static class Viewer
    {
        /// <summary>
        /// Boots the player with the first part's 2D window, or with the second part's two windows.
        /// </summary>
        public static void Start(bool legacy)
        {
            // Both sets of scenes are registered, so either mode's names resolve when loaded.
            Scenes.Register();
            LegacyScenes.Register();
            UnityStandIn.Player.Boot();
            if (legacy)
            {
                SceneManager.LoadScene(LegacyScenes.Window2D, LoadSceneMode.Single);
                // Additive keeps the 2D window loaded, so Find and Show walk both scenes, 2D
                // window first.
                SceneManager.LoadScene(LegacyScenes.Display, LoadSceneMode.Additive);
            }
            else
            {
                SceneManager.LoadScene(Scenes.Window2D, LoadSceneMode.Single);
            }
            // One frame after loading, so the first command meets scenes that have already run a
            // frame.
            UnityStandIn.Player.Frame();
        }

        public static void Stop()
        {
            UnityStandIn.Player.Shutdown();
        }

        /// <summary>
        /// Runs commands, one a line, until quit or the end of input. The file picker reads its
        /// answer from the same input.
        /// </summary>
        public static void Run(TextReader input, TextWriter output)
        {
            string line;
            while ((line = input.ReadLine()) != null)
            {
                if (!Execute(line, output))
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Carries out one command; returns false on quit. Every command but show and quit is
        /// followed by a frame, and wait N lets N frames pass.
        /// </summary>
        public static bool Execute(string line, TextWriter output)
        {
            // At most three words, the last keeping any spaces: "mouse 10 20 30" gives "20 30" as
            // the third, which then fails to parse and is reported.
            string[] words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                return true;
            }
            try
            {
                switch (words[0])
                {
                    case "quit":
                        return false;
                    case "show":
                        output.Write(Show());
                        return true;
                    case "wait":
                        // Returns before the frame at the end, so wait N runs exactly N frames.
                        UnityStandIn.Player.Frames(int.Parse(words[1], CultureInfo.InvariantCulture));
                        return true;
                    case "click":
                        Click(words[1], output);
                        break;
                    case "set":
                        SetValue(words[1], words[2], output);
                        break;
                    case "mouse":
                        UnityStandIn.Player.MoveMouse(Number(words[1]), Number(words[2]));
                        break;
                    case "press":
                        UnityStandIn.Player.PressMouse(int.Parse(words[1], CultureInfo.InvariantCulture));
                        break;
                    case "release":
                        UnityStandIn.Player.ReleaseMouse(int.Parse(words[1], CultureInfo.InvariantCulture));
                        break;
                    case "scroll":
                        UnityStandIn.Player.Scroll(Number(words[1]));
                        break;
                    default:
                        // Unknown words, like unreadable input, run no frame.
                        output.WriteLine($"Unknown command '{words[0]}'. Commands: click, set, mouse, press, release, scroll, wait, show, quit.");
                        return true;
                }
            }
            catch (Exception ex) when (ex is IndexOutOfRangeException || ex is FormatException || ex is OverflowException)
            {
                output.WriteLine($"Could not read '{line.Trim()}': {ex.Message}");
                return true;
            }
            catch (Exception ex)
            {
                // As in Unity, an exception in a UI event's listener is logged and the player goes on.
                Debug.LogException(ex);
            }
            UnityStandIn.Player.Frame();
            return true;
        }

        /// <summary>
        /// Invariant culture, so "0.5" reads the same under any system locale.
        /// </summary>
        static float Number(string text) => float.Parse(text, CultureInfo.InvariantCulture);

        /// <summary>
        /// The first active object of that name in the loaded scenes that has a T.
        /// </summary>
        public static T Find<T>(string name) where T : Component
        {
            // Scenes in load order, then roots in order: with a name used twice, the earlier
            // scene's object wins.
            for (int i = 0; i < SceneManager.sceneCount; i++)
            {
                foreach (GameObject root in SceneManager.GetSceneAt(i).GetRootGameObjects())
                {
                    T found = root.GetComponentsInChildren<T>().FirstOrDefault(c => c.gameObject.name == name);
                    if (found != null)
                    {
                        return found;
                    }
                }
            }
            return null;
        }

        static void Click(string name, TextWriter output)
        {
            // A button is tried before a toggle of the same name; the cast gives ?? one type.
            Selectable target = (Selectable)Find<Button>(name) ?? Find<Toggle>(name);
            if (target == null)
            {
                output.WriteLine($"No active button or toggle named {name}.");
            }
            else if (!target.interactable)
            {
                output.WriteLine($"{name} is not interactable.");
            }
            else if (target is Button button)
            {
                // Invoking onClick runs the listeners without any pointer event.
                button.onClick.Invoke();
            }
            else
            {
                Toggle toggle = (Toggle)target;
                // Setting isOn runs the toggle's value-changed listeners, as a click would.
                toggle.isOn = !toggle.isOn;
            }
        }

        static void SetValue(string name, string value, TextWriter output)
        {
            // Slider, then dropdown, then toggle, when names collide.
            Selectable target = (Selectable)Find<Slider>(name) ?? (Selectable)Find<TMP_Dropdown>(name) ?? Find<Toggle>(name);
            if (target == null)
            {
                output.WriteLine($"No active slider, dropdown or toggle named {name}.");
            }
            else if (!target.interactable)
            {
                output.WriteLine($"{name} is not interactable.");
            }
            else if (target is Slider slider)
            {
                slider.value = Number(value);
            }
            else if (target is TMP_Dropdown dropdown)
            {
                dropdown.value = int.Parse(value, CultureInfo.InvariantCulture);
            }
            else
            {
                ((Toggle)target).isOn = bool.Parse(value);
            }
        }

        /// <summary>
        /// Each scene's active objects with the visible state of their components.
        /// </summary>
        public static string Show()
        {
            StringBuilder text = new StringBuilder();
            text.AppendLine($"== frame {Time.frameCount}");
            for (int i = 0; i < SceneManager.sceneCount; i++)
            {
                Scene scene = SceneManager.GetSceneAt(i);
                text.AppendLine($"[{scene.name}]");
                foreach (GameObject root in scene.GetRootGameObjects())
                {
                    ShowObject(root, 1, text);
                }
            }
            return text.ToString();
        }

        static void ShowObject(GameObject go, int depth, StringBuilder text)
        {
            // Returning here also hides every child, whatever its own active flag.
            if (!go.activeSelf)
            {
                return;
            }
            string state = string.Join(" ", go.GetComponents<Component>().Select(Describe).Where(s => s != null));
            Transform t = go.transform;
            // Transform values are shown only where they differ from the default.
            if (t.localPosition != Vector3.zero)
            {
                state += $" pos={t.localPosition}";
            }
            if (t.localRotation != Quaternion.identity)
            {
                state += $" rot={t.localRotation}";
            }
            if (t.localScale != Vector3.one)
            {
                state += $" scale={t.localScale}";
            }
            // Two spaces a level; scene roots are at depth 1, so they start indented by two.
            text.AppendLine($"{new string(' ', depth * 2)}{go.name}{(state.Length > 0 ? ": " + state.Trim() : "")}");
            foreach (Transform child in t)
            {
                ShowObject(child.gameObject, depth + 1, text);
            }
        }

        /// <summary>
        /// Up to three decimals with trailing zeros dropped: 20 prints as 20, 0.05 as 0.05, 1.23456
        /// as 1.235.
        /// </summary>
        static string F(float value) => value.ToString("0.###", CultureInfo.InvariantCulture);

        static string Describe(Component c)
        {
            switch (c)
            {
                case Button button:
                    return button.interactable ? "[button]" : "[button, disabled]";
                case Toggle toggle:
                    return $"[toggle {(toggle.isOn ? "on" : "off")}]";
                case Slider slider:
                    return $"[slider {F(slider.value)} of {F(slider.minValue)}..{F(slider.maxValue)}{(slider.interactable ? "" : ", disabled")}]";
                case TMP_Dropdown dropdown:
                    return $"[dropdown {dropdown.value}: {string.Join(" | ", dropdown.options.Select((o, i) => i == dropdown.value ? "*" + o.text + "*" : o.text))}]";
                case TMP_Text label:
                    return $"\"{label.text}\"";
                case Text label:
                    return $"\"{label.text}\"";
                case Image image:
                    // Colors are compared by their text, so an image with no sprite whose color
                    // prints as white is left out.
                    return image.sprite != null ? $"image {image.sprite.name}" : image.color.ToString() != Color.white.ToString() ? $"color {image.color}" : null;
                case Light light:
                    return $"light intensity={F(light.intensity)} range={F(light.range)} angle={F(light.spotAngle)}";
                case Camera camera:
                    return $"camera fov={F(camera.fieldOfView)} clear={camera.clearFlags}";
                case HologramCamera hologram:
                    return $"hologram-camera size={F(hologram.CameraProperties.Size)} clear={hologram.CameraProperties.ClearFlags}";
                case Cursor3D cursor:
                    return cursor.enabled ? "cursor on" : "cursor off";
                case UnityEngine.Rendering.PostProcessing.PostProcessLayer postProcess:
                    return postProcess.enabled ? "post-processing on" : "post-processing off";
                case MeshFilter filter:
                    // Null results are dropped in ShowObject, so a mesh filter with no mesh adds
                    // nothing.
                    return filter.mesh == null ? null : $"mesh {filter.mesh.vertexCount} vertices";
                case SkinnedMeshRenderer skinned:
                    return $"skinned mesh {skinned.sharedMesh?.vertexCount ?? 0} vertices, {skinned.bones.Length} bones";
                case Animation animation:
                    // Only the default clip's state is shown.
                    AnimationState state = animation.clip == null ? null : animation[animation.clip.name];
                    return state == null ? "animation (none)" : $"animation {state.name} {(animation.isPlaying ? "playing" : "stopped")} t={F(state.time)}/{F(state.length)} speed={F(state.speed)}";
                default:
                    return null;
            }
        }
    }
}
