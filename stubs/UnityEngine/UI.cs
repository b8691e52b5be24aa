// Stand-in for Unity's UI (UnityEvent, Text, Image, Button, Slider, Toggle), TextMesh Pro's TMP_Text and TMP_Dropdown, and EventSystems' BaseEventData and EventTrigger: state and events only.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    /// <summary>
    /// Persistent listeners stand for the calls a scene sets up in the inspector: they survive
    /// RemoveAllListeners, as in Unity; run-time listeners do not.
    /// </summary>
    public abstract class UnityEventBase
    {
        protected readonly List<Delegate> persistent = new List<Delegate>();
        protected readonly List<Delegate> runtime = new List<Delegate>();

        public void RemoveAllListeners() => runtime.Clear();

        protected IEnumerable<Delegate> Listeners()
        {
            foreach (Delegate d in persistent.ToArray())
                yield return d;
            foreach (Delegate d in runtime.ToArray())
                yield return d;
        }
    }

    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => runtime.Add(call);
        public void AddPersistentListener(UnityAction call) => persistent.Add(call);

        public void Invoke()
        {
            foreach (Delegate d in Listeners())
                ((UnityAction)d)();
        }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => runtime.Add(call);
        public void AddPersistentListener(UnityAction<T0> call) => persistent.Add(call);

        public void Invoke(T0 arg0)
        {
            foreach (Delegate d in Listeners())
                ((UnityAction<T0>)d)(arg0);
        }
    }
}

namespace UnityEngine.EventSystems
{
    using UnityEngine.Events;

    public class BaseEventData
    {
    }

    /// <summary>
    /// Sits on a UI object that covers screenRect (pixels from the bottom left, as mousePosition)
    /// and each frame reports the pointer entering or leaving it, as the EventSystem does.
    /// </summary>
    public class EventTrigger : MonoBehaviour
    {
        public Rect screenRect;
        public readonly UnityEvent<BaseEventData> pointerEnter = new UnityEvent<BaseEventData>();
        public readonly UnityEvent<BaseEventData> pointerExit = new UnityEvent<BaseEventData>();

        bool isPointerOver;

        void Update()
        {
            // The pointer counts as over whenever it lies inside screenRect, even under another UI
            // object drawn on top; in Unity the EventSystem's raycast sends enter and exit only to
            // the topmost object hit and its parents.
            if (screenRect.Contains(Input.mousePosition) != isPointerOver)
            {
                isPointerOver = !isPointerOver;
                (isPointerOver ? pointerEnter : pointerExit).Invoke(new BaseEventData());
            }
        }
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;

    public class Text : MonoBehaviour
    {
        public string text { get; set; } = "";
    }

    public class Image : MonoBehaviour
    {
        public Color color { get; set; } = Color.white;
        public Sprite sprite { get; set; }
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable { get; set; } = true;

        /// <summary>The target graphic, set by the scene.</summary>
        public Image image { get; set; }
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick { get; } = new ButtonClickedEvent();
    }

    public class Toggle : Selectable
    {
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        bool isOn0;

        public ToggleEvent onValueChanged { get; } = new ToggleEvent();

        public bool isOn
        {
            get => isOn0;
            set
            {
                if (value == isOn0)
                    return;
                isOn0 = value;
                onValueChanged.Invoke(value);
            }
        }

        public void SetIsOnWithoutNotify(bool value) => isOn0 = value;
    }

    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float>
        {
        }

        float value0;

        public SliderEvent onValueChanged { get; } = new SliderEvent();
        /// <summary>
        /// Setting minValue or maxValue here leaves the current value as it is, even outside the
        /// new range, and sends no event; Unity's Slider clamps the value again whenever either
        /// bound changes.
        /// </summary>
        public float minValue { get; set; }
        public float maxValue { get; set; } = 1f;

        /// <summary>Kept within min and max; listeners hear only a change.</summary>
        public float value
        {
            get => value0;
            set
            {
                float clamped = Mathf.Clamp(value, minValue, maxValue);
                if (clamped == value0)
                    return;
                value0 = clamped;
                onValueChanged.Invoke(clamped);
            }
        }

        public void SetValueWithoutNotify(float input) => value0 = Mathf.Clamp(input, minValue, maxValue);
    }
}

namespace TMPro
{
    using UnityEngine;
    using UnityEngine.Events;
    using UnityEngine.UI;

    public class TMP_Text : MonoBehaviour
    {
        public string text { get; set; } = "";
    }

    public class TMP_Dropdown : Selectable
    {
        public class OptionData
        {
            public OptionData(string text)
            {
                this.text = text;
            }

            public string text { get; set; }
        }

        public class DropdownEvent : UnityEvent<int>
        {
        }

        int value0;

        public List<OptionData> options { get; set; } = new List<OptionData>();
        public DropdownEvent onValueChanged { get; } = new DropdownEvent();

        /// <summary>The caption the dropdown shows, set by RefreshShownValue and by value changes.</summary>
        public string captionText { get; private set; } = "";

        /// <summary>Clamped to the options, as Unity clamps; listeners hear only a change.</summary>
        public int value
        {
            get => value0;
            set
            {
                int clamped = Mathf.Clamp(value, 0, options.Count - 1);
                if (options.Count == 0 || clamped == value0)
                    return;
                value0 = clamped;
                RefreshShownValue();
                onValueChanged.Invoke(clamped);
            }
        }

        public void SetValueWithoutNotify(int input)
        {
            value0 = Mathf.Clamp(input, 0, Math.Max(options.Count - 1, 0));
            RefreshShownValue();
        }

        public void RefreshShownValue() => captionText = value0 >= 0 && value0 < options.Count ? options[value0].text : "";

        public void ClearOptions()
        {
            options.Clear();
            value0 = 0;
            RefreshShownValue();
        }

        public void AddOptions(List<OptionData> newOptions)
        {
            options.AddRange(newOptions);
            RefreshShownValue();
        }
    }
}
