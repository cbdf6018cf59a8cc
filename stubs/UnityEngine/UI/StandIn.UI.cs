// Stand-in for the mouse, keyboard text and the UI input module: clicking, pointing, submitting and typing.
using System.Collections.Generic;
using TMPro;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public static partial class StandIn
    {
        private static GameObject hovered;

        // Pointer down, up and click on go (each to the first object up its hierarchy that handles it). As
        // with a mouse, pressing where nothing selectable is clears the selection.
        public static void Click(GameObject go)
        {
            if (go == null || !go.activeInHierarchy) return; // no pointer events reach inactive objects
            EventSystem es = EventSystem.current;
            var data = new PointerEventData(es);
            if (es != null && UIEvents.Handler<ISelectHandler>(go) != es.currentSelectedGameObject)
                es.SetSelectedGameObject(null, data);
            UIEvents.SendUp<IPointerDownHandler>(go, h => h.OnPointerDown(data));
            UIEvents.SendUp<IPointerUpHandler>(go, h => h.OnPointerUp(data));
            UIEvents.SendUp<IPointerClickHandler>(go, h => h.OnPointerClick(data));
        }

        // The pointer moves onto go (null: onto nothing): exit on the objects it leaves, enter on those it
        // reaches, counting parents.
        public static void PointAt(GameObject go)
        {
            if (go != null && !go.activeInHierarchy) return;
            var data = new PointerEventData(EventSystem.current);
            List<GameObject> before = Chain(hovered), after = Chain(go);
            hovered = go;
            foreach (GameObject o in before)
                if (!after.Contains(o))
                    UIEvents.Send<IPointerExitHandler>(o, h => h.OnPointerExit(data));
            foreach (GameObject o in after)
                if (!before.Contains(o))
                    UIEvents.Send<IPointerEnterHandler>(o, h => h.OnPointerEnter(data));
        }

        private static List<GameObject> Chain(GameObject go)
        {
            var list = new List<GameObject>();
            for (Transform t = go == null ? null : go.transform; t != null; t = t.parent)
                list.Add(t.gameObject);
            return list;
        }

        // The submit button (Enter, gamepad south) on the current selection.
        public static void Submit()
        {
            EventSystem es = EventSystem.current;
            if (es != null)
                UIEvents.Send<ISubmitHandler>(es.currentSelectedGameObject, h => h.OnSubmit(new BaseEventData(es)));
        }

        // Characters typed on the keyboard: its text events, and the focused input field on the current selection.
        public static void Type(string chars)
        {
            InputSystem.Keyboard.current.SendText(chars);
            GameObject go = EventSystem.current == null ? null : EventSystem.current.currentSelectedGameObject;
            TMP_InputField field = go == null ? null : go.GetComponent<TMP_InputField>();
            if (field != null && field.focused && field.isActiveAndEnabled)
                foreach (char c in chars)
                    field.Type(c);
        }

        // A listener as the editor sets it on a scene's or prefab's event (a persistent call), so Instantiate's copy calls its own target.
        public static void AddPersistentListener(UnityEngine.Events.UnityEventBase unityEvent, System.Delegate call) => unityEvent.AddPersistent(call);

        static partial void ResetUI()
        {
            EventSystem.ResetAll();
            hovered = null;
        }
    }
}
