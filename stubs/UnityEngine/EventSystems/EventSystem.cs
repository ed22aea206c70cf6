// Stand-in for Unity's UnityEngine.EventSystems.EventSystem: the current system and the selected object.
// Nothing is drawn, so no pointer is ever over a UI object.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> s_Systems = new List<EventSystem>();
        GameObject m_Selected;

        public static EventSystem current
        {
            get => s_Systems.Count > 0 ? s_Systems[0] : null;
            // A system not yet in the list is inserted at the front here, whereas Unity logs an
            // error for an unknown system and leaves current unchanged.
            set
            {
                if (value == null) return;
                s_Systems.Remove(value);
                s_Systems.Insert(0, value);
            }
        }

        public int pixelDragThreshold { get; set; } = 10;
        public bool alreadySelecting { get; private set; }
        public GameObject currentSelectedGameObject => m_Selected;

        protected override void OnEnable()
        {
            base.OnEnable();
            s_Systems.Add(this);
        }

        protected override void OnDisable()
        {
            s_Systems.Remove(this);
            base.OnDisable();
        }

        public void SetSelectedGameObject(GameObject selected) => SetSelectedGameObject(selected, new BaseEventData(this));

        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            // A nested call during a selection returns silently here, where Unity logs an error
            // first.
            if (alreadySelecting || selected == m_Selected) return;
            alreadySelecting = true;
            try
            {
                ExecuteEvents.Execute(m_Selected, pointer, ExecuteEvents.deselectHandler);
                m_Selected = selected;
                ExecuteEvents.Execute(m_Selected, pointer, ExecuteEvents.selectHandler);
            }
            finally { alreadySelecting = false; }
        }

        public bool IsPointerOverGameObject() => false;
        public bool IsPointerOverGameObject(int pointerId) => false;
    }
}
