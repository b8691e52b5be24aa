/*
 * Mirrors the LKG side's orbit pivot onto the 2D side. Where isLkg is true, Update sends this
 * transform's rotation and position plus the hologram camera size every frame. Where isLkg is
 * false, MessageReceived applies those values and places the first child so the 2D view frames the
 * same size. MV_Environment.LateUpdate reads the stored size on the 2D side.
 */
using MireVio;
using UnityEngine;

public class MV_OrbitSync : MonoBehaviour
{
    public InterProcessCommunicator ipc;
    public bool isLkg;
    public Camera camera2D;
    public float size;

    void Start()
    {
        if (!isLkg)
        {
            ipc.OnMessageReceived += MessageReceived;
        }
    }

    void OnDestroy()
    {
        if (!isLkg)
        {
            ipc.OnMessageReceived -= MessageReceived;
        }
    }

    void Update()
    {
        if (isLkg)
        {
            MessageOrbitSync orbitSync = new MessageOrbitSync();
            orbitSync.rotation = transform.rotation;
            orbitSync.position = transform.position;
            orbitSync.size = HologramCamera.Instance.CameraProperties.Size;
            ipc.SendData(orbitSync.AsMessageObjectString());
        }
    }

    void MessageReceived(string message)
    {
        try
        {
            if (!isLkg)
            {
                MV_LoadModel.MessageObject messageObject = JsonUtility.FromJson<MV_LoadModel.MessageObject>(message);
                if (messageObject.type == MessageOrbitSync.typeName)
                {
                    MessageOrbitSync orbitSync = JsonUtility.FromJson<MessageOrbitSync>(messageObject.data);
                    transform.position = orbitSync.position;
                    transform.rotation = orbitSync.rotation;
                    size = orbitSync.size;

                    // Distance at which half the vertical field of view spans size. With a size of
                    // 5 and a 60 degree field of view, this is 5 / tan 30° ≈ 8.66.
                    float dist = orbitSync.size / Mathf.Tan(0.5f * camera2D.fieldOfView * Mathf.Deg2Rad);
                    // The first child is moved back along local Z by that distance, so this
                    // transform must have at least one child.
                    transform.GetChild(0).localPosition = Vector3.back * dist;
                }
            }
        }
        catch
        {

        }
    }

    public class MessageOrbitSync
    {
        public const string typeName = "MessageOrbitSync";
        public string AsMessageObjectString()
        {
            MV_LoadModel.MessageObject messageObject = new MV_LoadModel.MessageObject();
            messageObject.type = typeName;
            messageObject.data = JsonUtility.ToJson(this);

            return JsonUtility.ToJson(messageObject);
        }

        public Quaternion rotation;
        public Vector3 position;
        public float size;
    }
}
