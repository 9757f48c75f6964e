// Stand-in for the Unity engine's UI, events and event system (not Unity): the widgets keep the
// values the scripts and the host set, and raise the events the scripts listen to.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 Arg0);

    public abstract class UnityEventBase
    {
        internal List<Delegate> Listeners = new List<Delegate>();

        /// <summary>A copy whose listeners on objects of a copied tree call the copies.</summary>
        internal UnityEventBase CloneWith(Func<object, object> Remap)
        {
            var Copy = (UnityEventBase)MemberwiseClone();
            // Unlike Unity, whose Instantiate keeps only the listeners saved with the object and
            // drops those added by AddListener, this stub copies every runtime listener, with its
            // target object and any compiler-made closure swapped for the copy.
            Copy.Listeners = Listeners.Select(Listener => (Delegate)Retarget(Listener, Remap)).ToList();
            return Copy;
        }

        /// <summary>Follows delegates and the closures they capture down to the objects they call.</summary>
        static object Retarget(object Target, Func<object, object> Remap)
        {
            if (Target is Object) return Remap(Target);
            if (Target is Delegate Call)
                return Call.Target == null ? Call : Delegate.CreateDelegate(Call.GetType(), Retarget(Call.Target, Remap), Call.Method);
            if (Target == null || !Target.GetType().IsDefined(typeof(System.Runtime.CompilerServices.CompilerGeneratedAttribute), false)) return Target;
            var Closure = typeof(object).GetMethod("MemberwiseClone", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(Target, null);
            foreach (var Field in Closure.GetType().GetFields())
                Field.SetValue(Closure, Retarget(Field.GetValue(Closure), Remap));
            return Closure;
        }
    }

    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction Call) { Listeners.Add(Call); }
        public void Invoke() { foreach (UnityAction Call in Listeners.ToArray()) Call(); }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> Call) { Listeners.Add(Call); }
        public void Invoke(T0 Arg0) { foreach (UnityAction<T0> Call in Listeners.ToArray()) Call(Arg0); }
    }
}

namespace UnityEngine.EventSystems
{
    public class BaseEventData
    {
    }

    public class PointerEventData : BaseEventData
    {
    }

    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData EventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData EventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData EventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData EventData); }

    public enum EventTriggerType { PointerEnter, PointerExit, PointerDown, PointerUp, EndDrag }

    public class EventTrigger : MonoBehaviour
    {
        public class TriggerEvent : UnityEvent<BaseEventData> { }

        public class Entry
        {
            public EventTriggerType eventID;
            public TriggerEvent callback = new TriggerEvent();
        }

        public List<Entry> triggers = new List<Entry>();

        internal override void AfterClone(Func<object, object> Remap)
        {
            triggers = triggers.Select(E => new Entry { eventID = E.eventID, callback = (TriggerEvent)E.callback.CloneWith(Remap) }).ToList();
        }
    }

    public class EventSystem : MonoBehaviour
    {
        /// <summary>
        /// Unity points current at the active event system in the scene; here it is a single
        /// instance created once and shared.
        /// </summary>
        public static EventSystem current = new EventSystem();
        /// <summary>Set by the host while its pointer is on a UI object.</summary>
        public bool PointerOverUI;
        /// <summary>
        /// Unity answers this by raycasting under the pointer; here it only returns the host's
        /// flag.
        /// </summary>
        public bool IsPointerOverGameObject() { return PointerOverUI; }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
    }

    public class Text : Graphic
    {
        public string text = "";
    }

    public class Image : Graphic
    {
        public Sprite sprite;
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable = true;
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        internal override void AfterClone(Func<object, object> Remap)
        {
            onClick = (ButtonClickedEvent)onClick.CloneWith(Remap);
        }
    }

    public class InputField : Selectable
    {
        public class SubmitEvent : UnityEvent<string> { }
        public string text = "";
        /// <summary>Raised by the host when typing into the field ends.</summary>
        public SubmitEvent onEndEdit = new SubmitEvent();
    }

    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float> { }
        float Min, Max = 1, Value;
        public SliderEvent onValueChanged = new SliderEvent();

        public float minValue { get { return Min; } set { Min = value; Set(Value); } }
        public float maxValue { get { return Max; } set { Max = value; Set(Value); } }
        public float value { get { return Value; } set { Set(value); } }

        /// <summary>Clamps to min..max; onValueChanged fires when the value changes.</summary>
        void Set(float NewValue)
        {
            NewValue = Math.Max(Min, Math.Min(Max, NewValue));
            if (NewValue == Value) return;
            Value = NewValue;
            onValueChanged.Invoke(Value);
        }
    }

    public class ScrollRect : MonoBehaviour
    {
        public Vector2 velocity;
        public float verticalNormalizedPosition = 1;
    }

    public class GridLayoutGroup : MonoBehaviour
    {
        public Vector2 spacing, cellSize = new Vector2(100, 100);
    }
}
