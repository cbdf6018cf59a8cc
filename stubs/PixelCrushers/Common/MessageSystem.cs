// Stand-in for Pixel Crushers' MessageSystem: listeners by message and parameter, messages sent to them.
using System.Collections.Generic;

namespace PixelCrushers
{
    public interface IMessageHandler
    {
        void OnMessage(MessageArgs messageArgs);
    }

    public class MessageArgs
    {
        public object sender;
        public object target;
        public string message;
        public string parameter;
        public object[] values;

        public MessageArgs(object sender, object target, string message, string parameter, object[] values)
        {
            this.sender = sender;
            this.target = target;
            this.message = message;
            this.parameter = parameter;
            this.values = values ?? new object[0];
        }
    }

    public static class MessageSystem
    {
        private class Listener
        {
            public IMessageHandler handler;
            public string message;
            public string parameter;
        }

        private static readonly List<Listener> s_listeners = new List<Listener>();

        // An empty parameter listens to the message with any parameter.
        public static void AddListener(IMessageHandler listener, string message, string parameter)
        {
            if (listener == null || s_listeners.Exists(l => l.handler == listener && l.message == message && l.parameter == parameter)) return;
            s_listeners.Add(new Listener { handler = listener, message = message, parameter = parameter });
        }

        public static void RemoveListener(IMessageHandler listener)
        {
            s_listeners.RemoveAll(l => l.handler == listener);
        }

        public static void RemoveListener(IMessageHandler listener, string message, string parameter)
        {
            s_listeners.RemoveAll(l => l.handler == listener && l.message == message && l.parameter == parameter);
        }

        public static void SendMessage(object sender, string message, string parameter, params object[] values)
        {
            SendMessageWithTarget(sender, null, message, parameter, values);
        }

        public static void SendMessage(object sender, StringField message, string parameter, params object[] values)
        {
            SendMessageWithTarget(sender, null, StringField.GetStringValue(message), parameter, values);
        }

        // Each matching handler is called once, even when several of its registrations match.
        public static void SendMessageWithTarget(object sender, object target, string message, string parameter, params object[] values)
        {
            var args = new MessageArgs(sender, target, message, parameter, values);
            var called = new HashSet<IMessageHandler>();
            foreach (var l in s_listeners.ToArray())
            {
                if (!s_listeners.Contains(l) || l.message != message) continue;
                if (!string.IsNullOrEmpty(l.parameter) && l.parameter != parameter) continue;
                if (target != null && !IsTarget(l.handler, target)) continue;
                if (l.handler is UnityEngine.Object o && o == null)
                {
                    s_listeners.Remove(l);
                    continue;
                }
                if (called.Add(l.handler)) l.handler.OnMessage(args);
            }
        }

        // The target is the handler itself, or a GameObject (or component of one) the handler sits on.
        private static bool IsTarget(IMessageHandler handler, object target)
        {
            if (ReferenceEquals(handler, target)) return true;
            var go = target as UnityEngine.GameObject ?? (target as UnityEngine.Component)?.gameObject;
            return go != null && handler is UnityEngine.Component c && c.gameObject == go;
        }

        internal static void Reset()
        {
            s_listeners.Clear();
        }
    }
}
