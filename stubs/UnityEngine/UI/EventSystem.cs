// Stand-in for Unity's EventSystem: the current event system, the selection with its select and deselect
// handlers, the event data and the handler interfaces that pointer and submit events are sent through.
using System;
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class UIBehaviour : MonoBehaviour
    {
    }

    public interface IEventSystemHandler { }
    public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
    public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }
    public interface ISubmitHandler : IEventSystemHandler { void OnSubmit(BaseEventData eventData); }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IScrollHandler : IEventSystemHandler { void OnScroll(PointerEventData eventData); }

    public abstract class AbstractEventData
    {
    }

    public class BaseEventData : AbstractEventData
    {
        /// <summary>
        /// The event system argument is ignored in this stub, unlike Unity's BaseEventData, which
        /// keeps it and exposes the input module and the selected object through it.
        /// </summary>
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public Vector2 scrollDelta;

        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
    }

    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> live = new List<EventSystem>();
        private GameObject selected;
        internal bool selecting;

        // The most recently enabled event system that is still enabled.
        public static EventSystem current => live.Count > 0 ? live[live.Count - 1] : null;

        public GameObject currentSelectedGameObject => selected;

        public void SetSelectedGameObject(GameObject selected) => SetSelectedGameObject(selected, new BaseEventData(this));

        public void SetSelectedGameObject(GameObject go, BaseEventData eventData)
        {
            if (selecting)
            {
                Debug.LogError("SetSelectedGameObject(" + go + ") refused: called from inside a selection change.");
                return;
            }
            selecting = true;
            try
            {
                if (go == selected)
                    return;
                UIEvents.Send<IDeselectHandler>(selected, h => h.OnDeselect(eventData));
                selected = go;
                UIEvents.Send<ISelectHandler>(go, h => h.OnSelect(eventData));
            }
            finally
            {
                selecting = false;
            }
        }

        protected virtual void OnEnable()
        {
            // Moving this system to the end makes it current as soon as it is enabled; Unity also
            // appends on enable but returns the first enabled system from current, so an earlier
            // system stays current there.
            live.Remove(this);
            live.Add(this);
        }

        protected virtual void OnDisable() => live.Remove(this);

        internal static void ResetAll()
        {
            foreach (EventSystem e in live)
                e.selected = null;
            live.Clear();
        }
    }

    // How Unity's ExecuteEvents delivers an event: to every active and enabled component of an object
    // that implements the handler, or to the first object up the hierarchy that has one; a handler's
    // exception is logged and the others still run.
    internal static class UIEvents
    {
        internal static bool Send<T>(GameObject go, Action<T> call) where T : class
        {
            if (go == null)
                return false;
            var handlers = new List<T>();
            foreach (Component c in go.GetComponents<Component>())
                if (c is T h && (!(c is Behaviour b) || b.isActiveAndEnabled))
                    handlers.Add(h);
            foreach (T h in handlers)
                try
                {
                    call(h);
                }
                catch (Exception e)
                {
                    EngineCore.Report(e);
                }
            return handlers.Count > 0;
        }

        internal static GameObject Handler<T>(GameObject go) where T : class
        {
            for (Transform t = go == null ? null : go.transform; t != null; t = t.parent)
                foreach (Component c in t.GetComponents<Component>())
                    if (c is T && (!(c is Behaviour b) || b.isActiveAndEnabled))
                        return t.gameObject;
            return null;
        }

        internal static GameObject SendUp<T>(GameObject go, Action<T> call) where T : class
        {
            GameObject target = Handler<T>(go);
            Send(target, call);
            return target;
        }
    }
}
