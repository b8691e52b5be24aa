/*
 * Keeps the scene environment (spotlight, reflection probe, backgrounds and skybox) in step across
 * two processes, one rendering through the hologram camera and the other through a 2D camera,
 * which dma.IsLKG tells apart. Start hooks IPC messages and model loads, then waits for
 * LKGDisplaySystem to finish loading before it sizes the spotlight. On the LKG side it also sends
 * its hologram camera settings to the other side. Each LateUpdate follows the camera pivot and
 * scales the environment by the current camera size, taken from the hologram camera or from
 * MV_OrbitSync. Colon-separated text messages switch backgrounds, set light intensity and
 * background depth, or reset the camera.
 */
using System.Collections;
using UnityEngine;
using MireVio.ModelViewer;
using MireVio;
using MireVio.DualMonitorApplication;

public class MV_Environment : MonoBehaviour
{
    public DynamicBox DynamicBox => dynamicBox;

    [SerializeField]
    private Transform cameraPivot; // link to 2D camera pivot
    [SerializeField]
    private Transform camera2D;

    [SerializeField]
    private HologramCamera hologramCamera; // Link to Mirevio HG camera

    [SerializeField]
    private Light spotLight;

    [SerializeField]
    private MV_OrbitSync orbitSync;

    /// <summary>
    /// Camera size at which the environment has scale 1; LateUpdate divides the live size by it, so
    /// it must not be zero.
    /// </summary>
    [SerializeField]
    private float startingSize = 1f;

    [SerializeField]
    private GameObject simpleBackground;

    [SerializeField]
    private GameObject curvedBackground;

    [SerializeField]
    private GameObject boxBackground;

    [SerializeField]
    private Material hdriSkyboxMaterial;

    [SerializeField]
    private DynamicBox dynamicBox;

    /// <summary>
    /// Degrees added to the spot angle at full landscape aspect; SetSpotlightFromAspect scales this
    /// by how far the aspect lies between portrait and landscape.
    /// </summary>
    [SerializeField]
    private float landscapeSpotLightWidenAmount = 7.0f;
    /// <summary>
    /// World X offset applied to the spotlight at full landscape aspect, scaled the same way as the
    /// widen amount.
    /// </summary>
    [SerializeField]
    private float landscapeSpotlightXPosShift = -11.5f;

    /// <summary>
    /// The LKG side reads these from the hologram camera and sends them; the 2D side fills them by
    /// parsing the HGCameraSettings message.
    /// </summary>
    [SerializeField]
    private float hgCameraSize;
    [SerializeField]
    private float hgCameraAspect;
    [SerializeField]
    private float hgFocalPlane;
    private IModelViewer modelViewer;
    private DualMonitorApplicationBaseIPC dma;
    private InterProcessCommunicator ipc;
    /// <summary>
    /// Captured once in Start before any scaling, so LateUpdate and SetSpotlightFromAspect work
    /// from the unscaled values each time instead of compounding.
    /// </summary>
    private float spotLightInitialRange;
    private float initialSpotAngle;

    private ReflectionProbe reflectionProbe;
    private Vector3 initialReflectionProbeSize;

    /// <summary>
    /// Runs as a coroutine so it can yield frames until the display system has finished loading.
    /// </summary>
    IEnumerator Start()
    {
        dma = DualMonitorApplicationBaseIPC.GetInCurrentScene(gameObject.scene);
        // With no DualMonitorApplicationBaseIPC in the scene there is no IPC channel, and no
        // message handler is added.
        ipc = (dma == null) ? null : dma.ipc;
        if (ipc != null)
        {
            dma.ipc.OnMessageReceived += ReceiveMessage;
        }

        modelViewer = ServiceLocator.Default.GetSystemInCurrentScene<IModelViewer>(gameObject.scene);
        modelViewer.onModelLoaded += OnModelLoaded;

        if (spotLight != null)
        {
            spotLightInitialRange = spotLight.range;
            initialSpotAngle = spotLight.spotAngle;
            // Runs once at start, after the display system has loaded, because
            // SetSpotlightFromAspect returns early while it is still loading.
            while (LKGDisplaySystem.IsLoading)
            {
                yield return null;
            }
            SetSpotlightFromAspect();
        }

        // Locate Reflection Probe
        reflectionProbe = GetComponentInChildren<ReflectionProbe>();
        if (reflectionProbe != null)
        {
            // Stored once so LateUpdate can scale from the original probe size every frame.
            initialReflectionProbeSize = reflectionProbe.size;
        }
        else
        {
            Debug.LogWarning("No reflection probe was found.");
        }

        // Send HG Camera Settings after LKG Calibration Process
        if (hologramCamera != null && dma.IsLKG)
        {
            // Waits again because this branch can be reached without the spotlight loop above
            // having run.
            while (LKGDisplaySystem.IsLoading)
            {
                yield return null;
            }
            hgCameraSize = hologramCamera.CameraProperties.Size;
            hgCameraAspect = hologramCamera.Calibration.ScreenAspect;
            hgFocalPlane = hologramCamera.CameraProperties.FocalPlane;

            // Sent as colon-separated text; ReceiveMessage on the 2D side splits it and reads the
            // three floats in this order.
            string toSend = string.Format("HGCameraSettings:{0}:{1}:{2}", hgCameraSize, hgCameraAspect, hgFocalPlane);
            ipc.SendData(toSend);
        }
    }

    private void OnDestroy()
    {
        if (ipc != null)
        {
            // Removes the handler added in Start so the communicator no longer calls into a
            // destroyed component.
            ipc.OnMessageReceived -= ReceiveMessage;
        }
    }

    private void LateUpdate()
    {
        // position camera to orbit pivot
        transform.position = cameraPivot.position;
        transform.rotation = cameraPivot.rotation;

        // Example: a size of 5 with startingSize 1 gives scale 5, so the spotlight range and probe
        // size below become five times their initial values.
        float size = dma.IsLKG ? hologramCamera.CameraProperties.Size : orbitSync.size;
        transform.localScale = Vector3.one * size / startingSize;

        // spotlight
        if (spotLight != null)
        {
            spotLight.range = spotLightInitialRange * transform.localScale.x;
        }

        if (reflectionProbe != null)
        {
            reflectionProbe.size = initialReflectionProbeSize * transform.localScale.x;
        }
    }

    /// <summary>
    /// Receives IPC messages from the other Unity process.
    /// </summary>
    /// <param name="message">The message that was received.</param>
    private void ReceiveMessage(string message)
    {
        // Each check below runs independently on the same text, and a message matching none of
        // them is ignored.
        if (message.StartsWith("SetLightIntensity:"))
        {
            string[] parts = message.Split(":");
            // A message with extra colon fields, or a value that does not parse, leaves the light
            // unchanged.
            if (parts.Length == 2 && float.TryParse(parts[1], out float value))
            {
                SetLightIntensity(value);
            }
        }

        if (message.StartsWith("BackgroundValue:"))
        {
            string[] parts = message.Split(":");
            // The integer selects a background through BackgroundHandler.
            if (parts.Length == 2 && int.TryParse(parts[1], out int value))
            {
                BackgroundHandler(value);
            }
        }

        //Receives LKG HG Camera settings into 2D mode
        if (message.StartsWith("HGCameraSettings:") && !dma.IsLKG)
        {
            // Only the 2D side acts on this message; it expects three numeric fields in the order
            // Start sends them, then rebuilds the dynamic box from the size and aspect.
            string[] parts = message.Split(":");
            hgCameraSize = float.Parse(parts[1]);
            hgCameraAspect = float.Parse(parts[2]);
            hgFocalPlane = float.Parse(parts[3]);

            dynamicBox.CreateBox(this.hgCameraSize, this.hgCameraAspect);
        }

        //Background Z Depth
        if (message.StartsWith("BackgroundDepthValue:") && dma.IsLKG)
        {
            // Expected form is BackgroundDepthValue:kind:depth and is handled only on the LKG
            // side; an unknown kind changes nothing.
            string[] parts = message.Split(":");

            if (parts.Length == 3)
            {
                float depth = float.Parse(parts[2]);
                switch (parts[1])
                {
                    case "Box":
                        dynamicBox.ChangeBackWallZ(depth);
                        break;
                    case "Curved":
                        ChangeCurvedBackgroundDepth(depth);
                        break;
                    case "Simple":
                        ChangeSimpleBackgroundDepth(depth);
                        break;
                    default:
                        break;
                }
            }
        }

        if (message == "ResetModelAndCameraPosition")
        {
            ResetModelAndCameraPosition();
        }
    }

    private void OnModelLoaded(ModelLoadResults model)
    {
        ResetModelAndCameraPosition();
    }

    /// <summary>
    /// The aspect comes from the hologram calibration on the LKG side and from the 2D camera
    /// otherwise. It is clamped to the portrait-to-landscape range before use.
    /// </summary>
    private void SetSpotlightFromAspect()
    {
        if (LKGDisplaySystem.IsLoading)
        {
            return;
        }

        if (spotLight != null)
        {
            float currentAspect = (dma.IsLKG) ? HologramCamera.Instance.Calibration.ScreenAspect : camera2D.GetComponent<Camera>().aspect;
            const float portraitAspect = 0.5625f;
            const float landscapeAspect = 1.7778f;
            currentAspect = Mathf.Clamp(currentAspect, portraitAspect, landscapeAspect);

            // Progress from portrait (0) to landscape (1)
            float lerpProgress = (currentAspect - portraitAspect) / (landscapeAspect - portraitAspect);
            // Example: an aspect of 1.0 gives progress (1.0 - 0.5625) / 1.2153 ≈ 0.36, so about
            // 2.5 degrees are added and the light moves about -4.1 along X.
            float addedAngle = landscapeSpotLightWidenAmount * lerpProgress;
            float xPositionShift = landscapeSpotlightXPosShift * lerpProgress;
            spotLight.spotAngle = initialSpotAngle + addedAngle;
            // The shift is added to the light's current position rather than set, so each call
            // moves it further; Start makes the only call shown.
            spotLight.transform.position += new Vector3(xPositionShift, 0f, 0f);
        }
    }

    // Set on/off based on current background
    public void SetLightIntensity(float intensity)
    {
        if (spotLight != null)
        {
            spotLight.intensity = intensity;
        }
    }

    /// <summary>
    /// Checks activeSelf so objects already off are left alone, then also turns off the HDRI
    /// skybox.
    /// </summary>
    public void DisableAllBackgrounds()
    {
        if (curvedBackground.activeSelf)
        {
            curvedBackground.SetActive(false);
        }

        if (simpleBackground.activeSelf)
        {
            simpleBackground.SetActive(false);
        }

        if (boxBackground.activeSelf)
        {
            boxBackground.SetActive(false);
        }

        ToggleHDRI(false);
    }

    public void ToggleHDRI(bool value)
    {
        // Acts only when the skybox actually has to change, so repeated calls with the same value
        // leave the cameras alone. The clear flags go to whichever camera this process renders
        // with.
        if (value && RenderSettings.skybox != hdriSkyboxMaterial)
        {
            if (dma.IsLKG)
            {
                hologramCamera.CameraProperties.ClearFlags = CameraClearFlags.Skybox;
            }
            else
            {
                camera2D.gameObject.GetComponent<Camera>().clearFlags = CameraClearFlags.Skybox;
            }
            RenderSettings.skybox = hdriSkyboxMaterial;
        }
        else if (!value && RenderSettings.skybox == hdriSkyboxMaterial)
        {
            if (dma.IsLKG)
            {
                hologramCamera.CameraProperties.ClearFlags = CameraClearFlags.SolidColor;
            }
            else
            {
                camera2D.gameObject.GetComponent<Camera>().clearFlags = CameraClearFlags.SolidColor;
            }
            RenderSettings.skybox = null;
        }

        // Call this when the skybox material changes, like a window is enabled/disabled, to make realtime lighting reflect properly.
        // https://docs.unity3d.com/ScriptReference/DynamicGI.UpdateEnvironment.html
        DynamicGI.UpdateEnvironment();
    }

    /// <summary>
    /// Index 0 shows the box, 1 the curved and 2 the simple background; 3 or any other value leaves
    /// all of them off. The HDRI skybox is off in every case after DisableAllBackgrounds.
    /// </summary>
    public void BackgroundHandler(int index)
    {
        DisableAllBackgrounds();

        switch (index)
        {
            case 0:
                boxBackground.SetActive(true);
                break;
            case 1:
                curvedBackground.SetActive(true);
                break;
            case 2:
                simpleBackground.SetActive(true);
                break;
            case 3:
                break;
            default:
                break;

        }
    }

    public void ChangeCurvedBackgroundDepth(float value)
    {
        // Depth is applied as the local Y scale, keeping the current X and Z scale.
        curvedBackground.transform.localScale = new Vector3(curvedBackground.transform.localScale.x, value, curvedBackground.transform.localScale.z);
    }

    public void ChangeSimpleBackgroundDepth(float value)
    {
        // Sets the whole local position, so X and Y are put back to zero.
        simpleBackground.transform.localPosition = new Vector3(0f, 0f, value);
    }

    public void ResetModelAndCameraPosition()
    {
        // Called on every model load and on the ResetModelAndCameraPosition message; without a
        // hologram camera nothing changes.
        if (hologramCamera != null)
        {
            // if model imported in unity, is Y up, reset camera to look at it
            hologramCamera.gameObject.transform.position = Vector3.zero;
            hologramCamera.gameObject.transform.rotation = Quaternion.identity;
            hologramCamera.CameraProperties.Size = 10f;
        }
    }
}
