// Stand-in for Unity's UI, events and event system: the widgets src/ uses, shown and worked by
// the text player in Player.cs.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase
    {
        internal abstract UnityEventBase Clone();
    }

    public class UnityEvent : UnityEventBase
    {
        List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) => listeners.Add(call);
        public void RemoveAllListeners() => listeners.Clear();
        public void Invoke() { foreach (var call in listeners.ToList()) call(); }
        internal override UnityEventBase Clone() { var e = (UnityEvent)MemberwiseClone(); e.listeners = listeners.ToList(); return e; }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => listeners.Add(call);
        public void RemoveAllListeners() => listeners.Clear();
        public void Invoke(T0 arg0) { foreach (var call in listeners.ToList()) call(arg0); }
        internal override UnityEventBase Clone() { var e = (UnityEvent<T0>)MemberwiseClone(); e.listeners = listeners.ToList(); return e; }
    }
}

namespace UnityEngine.EventSystems
{
    /// <summary>
    /// This stub's constructor takes no event system, unlike Unity, whose BaseEventData constructor
    /// needs one.
    /// </summary>
    public class BaseEventData { }

    /// <summary>
    /// This stub has only Select, unlike Unity's EventTriggerType, which lists every pointer, drag
    /// and selection event.
    /// </summary>
    public enum EventTriggerType { Select }

    public class EventTrigger : MonoBehaviour
    {
        public class TriggerEvent : UnityEvent<BaseEventData> { }

        public class Entry
        {
            public EventTriggerType eventID;
            public TriggerEvent callback = new TriggerEvent();
        }

        public List<Entry> triggers = new List<Entry>();
    }
}

namespace UnityEngine.UI
{
    public class Text : Behaviour
    {
        public string text = "";
    }

    public class Image : Behaviour
    {
        public Color color = new Color(1, 1, 1);
        public Sprite sprite;
    }

    public class Button : Behaviour
    {
        public bool interactable = true;
        public UnityEvent onClick = new UnityEvent();
    }

    public class Scrollbar : Behaviour
    {
        /// <summary>
        /// In this stub value is a plain field, unlike Unity's Scrollbar, whose setter clamps it to
        /// 0..1 and raises onValueChanged.
        /// </summary>
        public float value;
    }

    public class ScrollRect : Behaviour
    {
        public Scrollbar verticalScrollbar;
    }

    public class InputField : Behaviour
    {
        internal static InputField selected;
        public string text = "";

        // Becomes the selected field and raises Select on the EventTrigger entries of its object.
        public void Select()
        {
            selected = this;
            foreach (var trigger in gameObject.components.OfType<EventTrigger>().ToList())
                foreach (var entry in trigger.triggers.Where(e => e.eventID == EventTriggerType.Select).ToList())
                    entry.callback.Invoke(new BaseEventData());
        }
    }

    public class Slider : Behaviour
    {
        public UnityEvent<float> onValueChanged = new UnityEvent<float>();
        public bool wholeNumbers;
        float min, max = 1, current;

        public float minValue { get => min; set { min = value; Set(current); } }
        public float maxValue { get => max; set { max = value; Set(current); } }
        public float value { get => current; set => Set(value); }

        // Clamped to the range and rounded for whole numbers; listeners hear of every change.
        void Set(float input)
        {
            float v = Mathf.Clamp(input, min, max);
            if (wholeNumbers) v = (float)System.Math.Round(v, System.MidpointRounding.ToEven);
            if (v == current) return;
            current = v;
            onValueChanged.Invoke(v);
        }
    }
}
