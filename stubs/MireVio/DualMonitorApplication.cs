// Stand-in for the display maker's dual-window SDK (InterProcessCommunicator, DualMonitorApplicationBaseIPC, DualMonitorApplicationManager): the second process is a scene in the same player.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace MireVio
{
    /// <summary>
    /// SendData reaches, on the next frame, OnMessageReceived of the communicator in the other
    /// window's scene; with no other window the message is dropped.
    /// </summary>
    public class InterProcessCommunicator : MonoBehaviour
    {
        static readonly List<InterProcessCommunicator> live = new List<InterProcessCommunicator>();

        readonly Queue<(int frame, string message)> inbox = new Queue<(int, string)>();

        public event Action<string> OnMessageReceived;

        void Awake() => live.Add(this);

        void OnDestroy() => live.Remove(this);

        public void SendData(string data)
        {
            InterProcessCommunicator other = live.FirstOrDefault(c => c != null && c.gameObject.scene != gameObject.scene);
            if (other != null)
                other.inbox.Enqueue((Time.frameCount, data));
        }

        void Update()
        {
            while (inbox.Count > 0 && inbox.Peek().frame < Time.frameCount)
            {
                string message = inbox.Dequeue().message;
                foreach (Action<string> handler in OnMessageReceived?.GetInvocationList() ?? new Delegate[0])
                {
                    try
                    {
                        handler(message);
                    }
                    catch (Exception ex)
                    {
                        Debug.LogException(ex);
                    }
                }
            }
        }
    }
}

namespace MireVio.DualMonitorApplication
{
    public enum DualMonitorApplicationDisplay
    {
        Window2D,
        LKG
    }

    /// <summary>Says which window its scene is and holds that window's communicator.</summary>
    public class DualMonitorApplicationBaseIPC : MonoBehaviour
    {
        public DualMonitorApplicationDisplay display;
        public InterProcessCommunicator ipc;

        public bool IsLKG => display == DualMonitorApplicationDisplay.LKG;
        public bool Is2D => display == DualMonitorApplicationDisplay.Window2D;

        public static DualMonitorApplicationBaseIPC GetInCurrentScene(Scene scene)
        {
            foreach (GameObject go in scene.GetRootGameObjects())
            {
                DualMonitorApplicationBaseIPC found = go.GetComponentInChildren<DualMonitorApplicationBaseIPC>();
                if (found != null)
                    return found;
            }
            return null;
        }
    }

    /// <summary>
    /// StartProcess loads the display window's scene into the running player, standing in for the
    /// second process; CloseProcess unloads it.
    /// </summary>
    public class DualMonitorApplicationManager : MonoBehaviour
    {
        public string displaySceneName;

        Scene displayScene;

        public void StartProcess()
        {
            if (displayScene.isLoaded)
                return;
            SceneManager.LoadScene(displaySceneName, LoadSceneMode.Additive);
            displayScene = SceneManager.GetSceneByName(displaySceneName);
        }

        public void CloseProcess()
        {
            if (displayScene.isLoaded)
                SceneManager.UnloadSceneAsync(displayScene);
        }
    }
}
