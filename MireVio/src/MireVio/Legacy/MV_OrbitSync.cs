using UnityEngine;
using MireVio;
using System;
namespace MireVio.Legacy;

/*This scripts syncs holocams together so that they look like they are orbiting the exact same place*/
public class MV_OrbitSync : MonoBehaviour
{
    /*public variable to control script importation and sending/receieving messages between processes*/
    public InterProcessCommunicator ipc;
    
    /*public bool to determine if instance should only send messages or only perform orbit sync*/
    public bool isLkg;

    /* 2D Camera used to sync orbiting up with*/
    public Camera camera2D;

    /*Size of the rendered holocam*/
    public float size;
    
    /* Start is called before the first frame update starts*/
    void Start()
    {
        // Only the non-MireVio instance listens; the MireVio instance only sends, so
        // subscribing there would apply its own pose back onto itself.
        if (!isLkg)
        {
            /* registers the method that gets called when a message is sent over to receieve those messages*/
            ipc.OnMessageReceived += MessageReceived;
        }
    }

    /* Called on destroy */
    void OnDestroy()
    {
        // Must mirror the condition in Start so the handler is removed exactly when it was added.
        if (!isLkg)
        {
            /*de-registers the method receiveing those messages */
            ipc.OnMessageReceived -= MessageReceived;
        }
    }

    /*Called every frame to send the hologram camera's position, rotation and size to the other process*/
    void Update()
    {
        // Sends every frame with no change check, so the receiver always ends up on the latest
        // pose without any acknowledgement.
        if (isLkg)
        {
            /* creates a message object from this scripts message to send*/
            MessageOrbitSync message = new MessageOrbitSync()
            {
                rotation = transform.rotation,
                position = transform.position,
                size = HologramCamera.Instance.CameraProperties.Size
            };
            /* converts the message object to a message serialized string that can be sent*/
            string messageString = message.AsMessageObjectString();
            /*Sends the message serialized string to the other process*/
            ipc.SendData(messageString);
        }
        
    }


    /*Method that is called when a message is recieved and gets input it from the message recieved*/
    private void MessageReceived(string message)
    {
        try
        {
            /*creates a message object from the string (message) given*/
            if (!isLkg)
            {
                // The outer envelope is parsed first because the same channel also carries other
                // message types; plain strings such as "PlayPause" fail to parse here and end in
                // the catch below.
                MV_LoadModel.MessageObject recievedMessage = JsonUtility.FromJson<MV_LoadModel.MessageObject>(message);

                /*if the message is a messageorbitsync*/
                if (recievedMessage.type == MessageOrbitSync.typeName)
                {
                    // parses the jsonstring of the MessageOrbitSyng into the messageorbitsync object to be easily read.
                    MessageOrbitSync messageObject = JsonUtility.FromJson<MessageOrbitSync>(recievedMessage.data);
                    // Copying the root pose puts both cameras on the same orbit pivot; the child
                    // offset below sets the distance from it.
                    transform.position = messageObject.position;
                    transform.rotation = messageObject.rotation;
                    size = messageObject.size;

                    // get the camera distance assuming the plane is 1,1 at the target
                    float cameraDistance = messageObject.size / Mathf.Tan(0.5f * camera2D.fieldOfView * Mathf.Deg2Rad);

                    // Distance from the field of view: with size 1 and a 60 degree field of view,
                    // tan(30°) is about 0.577, so the child sits about 1.73 units behind the
                    // pivot. A field of view of 0 makes the tangent 0 and the distance infinite.
                    transform.GetChild(0).localPosition = Vector3.back * cameraDistance;
                }
            }

        }//if an error trying to read the message for some reason the message gets ignored
        catch { Debug.Log("got a orbit sync message that couldn't be parsed"); }
    }

    /*Message Object to be created before turning into a message objectstring that is sent between processes*/
    [Serializable]
    public class MessageOrbitSync
    {
        /// <summary>
        /// These field names form the JSON layout, so both processes must use the same definition
        /// of this class.
        /// </summary>
        public Quaternion rotation;
        public Vector3 position;
        public float size;

        public const string typeName = "MessageOrbitSync";

        /* converst the message object to a message serialized string that can be sent*/
        public string AsMessageObjectString()
        {
            /*creates a message object of type MessageOrbitSync from the messageobjects script*/
            MV_LoadModel.MessageObject message = new MV_LoadModel.MessageObject()
            {
                type = typeName,
                data = JsonUtility.ToJson(this)
            };
            /* converts the message object to a serializable json string*/
            return JsonUtility.ToJson(message);
        }
    }
}
