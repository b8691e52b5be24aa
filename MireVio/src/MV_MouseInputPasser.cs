/*
 * Forwards mouse and touch input from the process where isLkg is false to the LKG process. Each
 * frame the sending side packs its input state into a MessageInputData, wraps it as JSON in an
 * MV_LoadModel.MessageObject and sends it. The LKG side unwraps the message and writes the values
 * into the static OrbitControl.Input, so orbit control there reads input that came from the other
 * process.
 */
using System;
using MireVio;
using UnityEngine;
using UnityEngine.EventSystems;

public class MV_MouseInputPasser : MonoBehaviour
{
    public InterProcessCommunicator ipc;
    public bool isLkg;
    public OrbitControl orbitControl;

    /// <summary>
    /// Starts true so input is forwarded before any pointer event arrives; the two methods below
    /// take BaseEventData, the argument type of event-system pointer callbacks.
    /// </summary>
    bool isOverPanel = true;

    public void OnPointerEnter(BaseEventData data) => isOverPanel = true;
    public void OnPointerExit(BaseEventData data) => isOverPanel = false;

    void Start()
    {
        if (isLkg)
        {
            // Only the receiving side subscribes; OnDestroy removes the same handler under the
            // same condition.
            ipc.OnMessageReceived += MessageReceived;
        }
    }

    void OnDestroy()
    {
        if (isLkg)
        {
            ipc.OnMessageReceived -= MessageReceived;
        }
    }

    void Update()
    {
        if (!isLkg)
        {
            MessageInputData data = new MessageInputData();
            // Over the panel every field is filled. Elsewhere, scroll and button-down stay at
            // their defaults, so no new press or scroll starts outside the panel, while held
            // buttons and releases still pass and a drag begun on the panel can finish.
            if (isOverPanel)
            {
                data._mousePosition = Input.mousePosition;
                data._touchCount = Input.touchCount;
                data._mouseScrollChange = Input.GetAxis("Mouse ScrollWheel");
                // Five slots cover mouse buttons 0 to 4 and the first five touches; slots beyond
                // touchCount are left unset.
                for (int i = 0; i < 5; i++)
                {
                    data._mouseButton[i] = Input.GetMouseButton(i);
                    data._mouseButtonDown[i] = Input.GetMouseButtonDown(i);
                    data._mouseButtonUp[i] = Input.GetMouseButtonUp(i);
                    if (Input.touchCount > i)
                    {
                        var touch = Input.GetTouch(i);
                        data._touches[i] = new MessageInputData.Touch();
                        data._touches[i].position = touch.position;
                        data._touches[i].phase = touch.phase;
                    }
                }
            }
            else
            {
                data._mousePosition = Input.mousePosition;
                data._touchCount = Input.touchCount;
                for (int i = 0; i < 5; i++)
                {
                    data._mouseButton[i] = Input.GetMouseButton(i);
                    data._mouseButtonUp[i] = Input.GetMouseButtonUp(i);
                    if (Input.touchCount > i)
                    {
                        var touch = Input.GetTouch(i);
                        data._touches[i] = new MessageInputData.Touch();
                        data._touches[i].position = touch.position;
                        data._touches[i].phase = touch.phase;
                    }
                }
            }
            // A message is sent every frame, even when nothing changed.
            ipc.SendData(data.AsMessageObjectString());
        }
    }

    void MessageReceived(string message)
    {
        // Text that is not this JSON form, or that fails to deserialize, is dropped by the empty
        // catch.
        try
        {
            MV_LoadModel.MessageObject messageObject = JsonUtility.FromJson<MV_LoadModel.MessageObject>(message);
            // The type field tells this payload apart from other wrapped messages; data holds the
            // inner JSON.
            if (messageObject.type == MessageInputData.typeName)
            {
                MessageInputData data = JsonUtility.FromJson<MessageInputData>(messageObject.data);
                OrbitControl.Input._mousePosition = data._mousePosition;
                OrbitControl.Input._touchCount = data._touchCount;
                OrbitControl.Input._mouseScrollChange = data._mouseScrollChange;
                for (int i = 0; i < 5; i++)
                {
                    OrbitControl.Input._mouseButton[i] = data._mouseButton[i];
                    OrbitControl.Input._mouseButtonDown[i] = data._mouseButtonDown[i];
                    OrbitControl.Input._mouseButtonUp[i] = data._mouseButtonUp[i];
                    // Each received touch becomes a new UnityEngine.Touch with only position and
                    // phase set.
                    OrbitControl.Input._touches[i] = new UnityEngine.Touch { position = data._touches[i].position, phase = data._touches[i].phase };
                }
            }
        }
        catch
        {

        }
    }

    /// <summary>
    /// The payload is serialized to JSON and then nested as a string inside MessageObject, which is
    /// serialized again. The arrays are sized 5 to match the loops that fill and read them.
    /// </summary>
    public class MessageInputData
    {
        public const string typeName = "MessageInputData";
        public string AsMessageObjectString()
        {
            MV_LoadModel.MessageObject messageObject = new MV_LoadModel.MessageObject();
            messageObject.type = typeName;
            messageObject.data = JsonUtility.ToJson(this);

            return JsonUtility.ToJson(messageObject);
        }

        public Vector3 _mousePosition;
        public bool[] _mouseButton = new bool[5];
        public bool[] _mouseButtonDown = new bool[5];
        public bool[] _mouseButtonUp = new bool[5];
        public float _mouseScrollChange;
        public int _touchCount;
        public Touch[] _touches = new Touch[5];

        /// <summary>
        /// Marked Serializable so JsonUtility includes the touch entries of the array.
        /// </summary>
        [Serializable]
        public class Touch
        {
            public Vector2 position;
            public TouchPhase phase;
        }
    }
}
