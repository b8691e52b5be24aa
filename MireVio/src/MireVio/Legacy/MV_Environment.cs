/*
 * Makes this object follow the camera pivot's position and rotation every frame and scales it with
 * the view size. The size comes from the hologram camera in the LKG window, or from the orbit
 * controller otherwise. It also sets the spotlight intensity when a "SetLightIntensity:<value>"
 * message arrives.
 */
using UnityEngine;
using MireVio;
namespace MireVio.Legacy;

public class MV_Environment : MonoBehaviour
{
    public bool isLkg;
    public Transform cameraPivot;
    public Transform camera2D;
    public HologramCamera hologramCamera;
    public Light spotLight;
    public MV_OrbitSync orbitSync;
    public InterProcessCommunicator ipc;
    public float startingSize = 1f;

    void Start()
    {
        if (ipc != null)
        {
            ipc.OnMessageReceived += ReceiveMessage;
        }
    }

    void LateUpdate()
    {
        this.transform.position = cameraPivot.position;
        this.transform.rotation = cameraPivot.rotation;
        // For example, size 2 with startingSize 1 gives scale 2; dividing by startingSize keeps
        // the scale at 1 while the size is at its starting value.
        this.transform.localScale = Vector3.one * (isLkg ? hologramCamera.CameraProperties.Size : orbitSync.size) / startingSize;
    }

    void ReceiveMessage(string message)
    {
        if (message.StartsWith("SetLightIntensity:"))
        {
            string[] parts = message.Split(':');
            if (parts.Length == 2)
            {
                if (float.TryParse(parts[1], out float f))
                {
                    SetLightIntensity(f);
                }
            }
        }
    }

    public void SetLightIntensity(float intensity)
    {
        if (spotLight != null)
        {
            spotLight.intensity = intensity;
        }
    }
}
