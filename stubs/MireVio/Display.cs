// Stand-in for the display maker's SDK (LKGDisplaySystem, HologramCamera, Cursor3D, OrbitControl): the device and its renderer are not rebuilt.
using System;
using System.Threading.Tasks;
using UnityEngine;

namespace MireVio
{
    /// <summary>
    /// Calibrations load over the first frames of the player; the number of connected displays
    /// comes from the MIREVIO_DISPLAYS setting (1 when unset).
    /// </summary>
    public static class LKGDisplaySystem
    {
        const int LoadFrames = 3;
        static int readyAtFrame = LoadFrames;

        public static bool IsLoading => Time.frameCount < readyAtFrame;

        public static int LKGDisplayCount
        {
            get
            {
                if (IsLoading)
                    return 0;
                string setting = Environment.GetEnvironmentVariable("MIREVIO_DISPLAYS");
                return int.TryParse(setting, out int count) ? Math.Max(count, 0) : 1;
            }
        }

        public static async Task WaitForCalibrations()
        {
            while (IsLoading)
                await Task.Yield();
        }

        /// <summary>Loads the calibrations again.</summary>
        public static Task Reconnect()
        {
            readyAtFrame = Time.frameCount + LoadFrames;
            return WaitForCalibrations();
        }

        internal static void Reset() => readyAtFrame = LoadFrames;
    }

    public class HologramCameraProperties
    {
        public float Size { get; set; } = 5f;
        public float FocalPlane { get; set; } = 10f;
        public CameraClearFlags ClearFlags { get; set; } = CameraClearFlags.SolidColor;
    }

    public struct DisplayCalibration
    {
        public float ScreenAspect;
    }

    /// <summary>The camera that renders to the display; Instance is the enabled one.</summary>
    public class HologramCamera : MonoBehaviour
    {
        /// <summary>The aspect of the stood-in display's screen.</summary>
        public const float ConnectedScreenAspect = 1.6f;

        public static HologramCamera Instance { get; private set; }

        public HologramCameraProperties CameraProperties { get; } = new HologramCameraProperties();
        public DisplayCalibration Calibration => new DisplayCalibration { ScreenAspect = ConnectedScreenAspect };

        void OnEnable() => Instance = this;

        void OnDisable()
        {
            if (Instance == this)
                Instance = null;
        }
    }

    public class Cursor3D : MonoBehaviour
    {
        public GameObject cursorGameObject;
    }

    /// <summary>
    /// Orbits its object (the HologramCamera's) from the static Input: a drag that starts on button
    /// 0's down and goes on while it is held turns it, scrolling changes the HologramCamera's size.
    /// </summary>
    public class OrbitControl : MonoBehaviour
    {
        public class RemoteInput
        {
            public Vector3 _mousePosition;
            public bool[] _mouseButton = new bool[5];
            public bool[] _mouseButtonDown = new bool[5];
            public bool[] _mouseButtonUp = new bool[5];
            public float _mouseScrollChange;
            public int _touchCount;
            public Touch[] _touches = new Touch[5];
        }

        public static RemoteInput Input = new RemoteInput();

        public float degreesPerPixel = 0.25f;

        bool dragging;
        Vector3 lastMousePosition;

        void Update()
        {
            RemoteInput input = Input;
            if (input._mouseButtonDown[0])
            {
                dragging = true;
            }
            else if (dragging && input._mouseButton[0])
            {
                Vector3 delta = input._mousePosition - lastMousePosition;
                Quaternion yaw = Quaternion.AngleAxis(delta.x * degreesPerPixel, Vector3.up);
                Quaternion pitch = Quaternion.AngleAxis(-delta.y * degreesPerPixel, new Vector3(1f, 0f, 0f));
                transform.rotation = yaw * transform.rotation * pitch;
            }
            else
            {
                dragging = false;
            }
            lastMousePosition = input._mousePosition;

            HologramCamera hologramCamera = GetComponent<HologramCamera>();
            if (input._mouseScrollChange != 0f && hologramCamera != null)
            {
                hologramCamera.CameraProperties.Size *= MathF.Exp(-input._mouseScrollChange);
                input._mouseScrollChange = 0f;
            }
        }
    }
}
