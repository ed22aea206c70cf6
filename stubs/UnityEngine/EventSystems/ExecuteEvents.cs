// Stand-in for Unity's UnityEngine.EventSystems.ExecuteEvents: sends an event to the handlers on one
// GameObject, as Unity does (components of the handler type that are active and enabled).
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        public static T ValidateEventData<T>(BaseEventData data) where T : class => data as T;

        public static EventFunction<IPointerClickHandler> pointerClickHandler { get; } = (h, d) => h.OnPointerClick(ValidateEventData<PointerEventData>(d));
        public static EventFunction<ISelectHandler> selectHandler { get; } = (h, d) => h.OnSelect(d);
        public static EventFunction<IDeselectHandler> deselectHandler { get; } = (h, d) => h.OnDeselect(d);

        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            if (target == null) return false;
            var handlers = new List<T>();
            foreach (var component in target.GetComponents<Component>())
                if (component is T handler && (!(component is Behaviour b) || b.isActiveAndEnabled))
                    handlers.Add(handler);
            foreach (var handler in handlers) functor(handler, eventData);
            return handlers.Count > 0;
        }
    }
}
