/*
 * Forwards pointer input from the control window to the display window. Each frame the control
 * side (isLkg false) samples mouse buttons, position, scroll and up to five touches into a
 * MessageInputData, wraps it in MV_LoadModel's type/data envelope and sends it over the IPC. The
 * display side subscribes in Start, unwraps messages of this type and copies every field into
 * OrbitControl.Input. isOverPanel, set by the two pointer handlers, decides whether presses and
 * scroll are captured. Other message types are ignored, and parse failures are only logged.
 */
using System;
using MireVio;
using UnityEngine;
using UnityEngine.EventSystems;
namespace MireVio.Legacy;

/// <summary>
/// Control window sends its mouse and touch state every frame; the display window feeds it into
/// OrbitControl's input.
/// </summary>
public class MV_MouseInputPasser : MonoBehaviour
{
    /// <summary>
    /// Starts true, so until the first pointer exit every frame captures presses and scroll in
    /// full.
    /// </summary>
    bool isOverPanel = true;
    public InterProcessCommunicator ipc;
    public bool isLkg;
    public OrbitControl orbitControl;

    public class MessageInputData
    {
        public Vector3 _mousePosition;
        /// <summary>
        /// Fixed five slots for mouse buttons and touches; both sides loop over exactly five.
        /// </summary>
        public bool[] _mouseButton = new bool[5];
        public bool[] _mouseButtonDown = new bool[5];
        public bool[] _mouseButtonUp = new bool[5];
        /// <summary>
        /// Stays zero whenever the pointer is off the panel, because only the over-panel branch
        /// reads the scroll axis.
        /// </summary>
        public float _mouseScrollChange;
        /// <summary>
        /// Raw Input.touchCount, which can exceed five even though only the first five touches are
        /// copied into the slots.
        /// </summary>
        public int _touchCount;
        /// <summary>
        /// Slots past the touch count stay null here but may come back as default objects after
        /// JSON.
        /// </summary>
        public Touch[] _touches = new Touch[5];

        /// <summary>
        /// Marked serializable so JsonUtility writes the touch slots; Unity's own Touch struct is
        /// rebuilt from these two fields on the receiving side.
        /// </summary>
        [Serializable]
        public class Touch
        {
            public Vector2 position;
            public TouchPhase phase;
        }
        public const string typeName = "MessageInputData";
        public string AsMessageObjectString() { return JsonUtility.ToJson(new MV_LoadModel.MessageObject() { type = typeName, data = JsonUtility.ToJson(this) }); }
    }

    public void OnPointerEnter(BaseEventData data)
    {
        isOverPanel = true;
        Debug.Log("POINTER ENTER");
    }

    public void OnPointerExit(BaseEventData data)
    {
        isOverPanel = false;
        Debug.Log("POINTER EXIT");
    }

    void Start()
    {
        if (isLkg)
        {
            ipc.OnMessageReceived += MessageReceived;
        }
    }

    private void OnDestroy()
    {
        if (isLkg)
        {
            ipc.OnMessageReceived -= MessageReceived;
        }
    }

    private void Update()
    {
        if (!isLkg)
        {
            MessageInputData messageInputData = new MessageInputData();
            // Over the panel, all three button states, scroll and touches are captured; off it,
            // button-down and scroll stay at their defaults.
            if (isOverPanel)
            {
                messageInputData._mousePosition = Input.mousePosition;
                messageInputData._touchCount = Input.touchCount;
                messageInputData._mouseScrollChange = Input.GetAxis("Mouse ScrollWheel");
                for (int i = 0; i < 5; i++)
                {
                    messageInputData._mouseButton[i] = Input.GetMouseButton(i);
                    messageInputData._mouseButtonDown[i] = Input.GetMouseButtonDown(i);
                    messageInputData._mouseButtonUp[i] = Input.GetMouseButtonUp(i);

                    // Slot i is filled only while i is below the touch count; for example, two
                    // touches fill slots 0 and 1 and leave slots 2 to 4 null.
                    if (Input.touchCount > i)
                    {
                        var touch = Input.GetTouch(i);
                        messageInputData._touches[i] = new MessageInputData.Touch();
                        messageInputData._touches[i].position = touch.position;
                        messageInputData._touches[i].phase = touch.phase;
                    }
                }
            }
            else
            {
                messageInputData._mousePosition = Input.mousePosition;
                messageInputData._touchCount = Input.touchCount;
                //if wasn't over panel, only send up and normal, not down, since the panel handles it
                for (int i = 0; i < 5; i++)
                {
                    messageInputData._mouseButton[i] = Input.GetMouseButton(i);
                    messageInputData._mouseButtonUp[i] = Input.GetMouseButtonUp(i);

                    if (Input.touchCount > i)
                    {
                        var touch = Input.GetTouch(i);
                        messageInputData._touches[i] = new MessageInputData.Touch();
                        messageInputData._touches[i].position = touch.position;
                        messageInputData._touches[i].phase = touch.phase;
                    }
                }
            }
            // Sent every frame, even with no input, so the display side always holds the latest
            // state.
            ipc.SendData(messageInputData.AsMessageObjectString());
        }
    }

    void MessageReceived(string message)
    {
        try
        {
            MV_LoadModel.MessageObject messageObject = JsonUtility.FromJson<MV_LoadModel.MessageObject>(message);
            // Envelopes of other types arriving on the same channel fall through without touching
            // OrbitControl's input.
            if (messageObject.type == MessageInputData.typeName)
            {
                MessageInputData messageInputData = JsonUtility.FromJson<MessageInputData>(messageObject.data);
                // Overwrites OrbitControl's static input so orbit code reads the remote input as
                // its own.
                OrbitControl.Input._mousePosition = messageInputData._mousePosition;
                OrbitControl.Input._touchCount = messageInputData._touchCount;
                OrbitControl.Input._mouseScrollChange = messageInputData._mouseScrollChange;
                // Assumes each deserialized array holds five entries; a shorter one throws into
                // the catch below after the earlier slots are already written.
                for (int i = 0; i < 5; i++)
                {
                    OrbitControl.Input._mouseButton[i] = messageInputData._mouseButton[i];
                    OrbitControl.Input._mouseButtonDown[i] = messageInputData._mouseButtonDown[i];
                    OrbitControl.Input._mouseButtonUp[i] = messageInputData._mouseButtonUp[i];
                    // Each slot is rebuilt from position and phase only, so every other
                    // UnityEngine.Touch field keeps its default value.
                    OrbitControl.Input._touches[i] = new UnityEngine.Touch
                    {
                        position = messageInputData._touches[i].position,
                        phase = messageInputData._touches[i].phase
                    };
                }
            }
        }
        catch
        {
            Debug.Log("got a message in mouse input passer it couldn't parse");
        }
    }
}
