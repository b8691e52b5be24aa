// Stand-in for the Unity player itself: registers scene builders, runs frames and takes pointer input.
using System;
using System.Threading;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.SceneManagement;

namespace UnityStandIn
{
    /// <summary>
    /// One player per process: Boot starts it afresh, Frame runs one frame of the player loop,
    /// Shutdown unloads every scene.
    /// </summary>
    public static class Player
    {
        /// <summary>Registers the function that builds a scene, as a scene asset in the build settings.</summary>
        public static void RegisterScene(string name, Action build) => SceneManager.builders[name] = build;

        public static void Boot()
        {
            Shutdown();
            Lifecycle.Reset();
            GraphData.Live.Clear();
            Time.frameCount = 0;
            Application.targetFrameRate = 60;
            Screen.Reset();
            Input.Reset();
            PlayerPrefs.Reset();
            RenderSettings.skybox = null;
            MireVio.LKGDisplaySystem.Reset();
            MireVio.OrbitControl.Input = new MireVio.OrbitControl.RemoteInput();
            Unity.Services.Core.UnityServices.State = Unity.Services.Core.ServicesInitializationState.Uninitialized;
            SynchronizationContext.SetSynchronizationContext(PlayerSynchronizationContext.Instance);
        }

        public static void Frame()
        {
            Time.frameCount++;
            Lifecycle.Frame();
            GraphData.Tick();
            Input.EndFrame();
        }

        public static void Frames(int count)
        {
            for (int i = 0; i < count; i++)
                Frame();
        }

        public static void Shutdown()
        {
            SceneManager.Reset();
            PlayerSynchronizationContext.Instance.Clear();
        }

        public static void MoveMouse(float x, float y) => Input.mousePosition = new Vector3(x, y, 0f);

        public static void PressMouse(int button)
        {
            Input.held[button] = true;
            Input.down[button] = true;
        }

        public static void ReleaseMouse(int button)
        {
            Input.held[button] = false;
            Input.up[button] = true;
        }

        public static void Scroll(float delta) => Input.scroll += delta;
    }
}
