// Stand-in for Unity's GameObject: hierarchy membership, components, activation, tags, layers, Find.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public sealed class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> comps = new List<Component>();
        [NonSerialized] internal bool _active = true, registered;
        [NonSerialized] internal SceneData sceneData;
        [NonSerialized] Transform _transform;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, Type.EmptyTypes) { }
        public GameObject(string name, params Type[] components)
        {
            _name = name;
            SetTransform(components.Any(t => typeof(RectTransform).IsAssignableFrom(t)) ? new RectTransform() : new Transform());
            EngineCore.Register(this);
            foreach (var t in components)
                if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }
        internal GameObject(string name, bool rect)
        {
            _name = name;
            SetTransform(rect ? new RectTransform() : new Transform());
        }
        internal void SetTransform(Transform t)
        {
            t.go = this;
            if (comps.Count > 0) comps[0] = t; else comps.Add(t);
            _transform = t;
        }

        public Transform transform => _transform;
        public GameObject gameObject => this;
        /// <summary>
        /// Any int is stored here, whereas Unity accepts only layers 0 to 31 and logs an error for
        /// other values.
        /// </summary>
        public int layer { get; set; }
        /// <summary>
        /// Any string is accepted here, whereas Unity throws when the tag is not defined in the
        /// project.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public bool activeSelf => _active;
        public bool activeInHierarchy => _active && !destroyed && (_transform._parent == null || _transform._parent.gameObject.activeInHierarchy);
        public Scene scene => new Scene(_transform.root.gameObject.sceneData);
        /// <summary>
        /// This is only a string comparison, whereas Unity reports an error for a tag that is not
        /// defined.
        /// </summary>
        public bool CompareTag(string t) => tag == t;

        public void SetActive(bool value)
        {
            if (_active == value) return;
            _active = value;
            EngineCore.Sync(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type) => EngineCore.AddComponent(this, type);

        internal IEnumerable<Component> Own(Type t) => comps.Where(c => !c.destroyed && t.IsInstanceOfType(c));
        internal IEnumerable<GameObject> Down(bool inactive)
        {
            if (!inactive && !activeInHierarchy) yield break;
            yield return this;
            foreach (var ch in _transform.children.ToArray())
                foreach (var g in ch.gameObject.Down(inactive)) yield return g;
        }
        internal IEnumerable<GameObject> Up(bool inactive)
        {
            for (var t = _transform; t != null; t = t._parent)
                if (inactive || t.gameObject.activeInHierarchy) yield return t.gameObject;
        }

        public Component GetComponent(Type type) => Own(type).FirstOrDefault();
        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component[] GetComponents(Type type) => Own(type).ToArray();
        public T[] GetComponents<T>() => Own(typeof(T)).Cast<T>().ToArray();
        public void GetComponents<T>(List<T> results) { results.Clear(); results.AddRange(GetComponents<T>()); }
        public Component GetComponentInChildren(Type type, bool includeInactive = false) => Down(includeInactive).SelectMany(g => g.Own(type)).FirstOrDefault();
        public T GetComponentInChildren<T>(bool includeInactive = false) => (T)(object)GetComponentInChildren(typeof(T), includeInactive);
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) => Down(includeInactive).SelectMany(g => g.Own(type)).ToArray();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray();
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) { results.Clear(); results.AddRange(GetComponentsInChildren<T>(includeInactive)); }
        public Component GetComponentInParent(Type type, bool includeInactive = false) => Up(includeInactive).SelectMany(g => g.Own(type)).FirstOrDefault();
        public T GetComponentInParent<T>(bool includeInactive = false) => (T)(object)GetComponentInParent(typeof(T), includeInactive);
        public T[] GetComponentsInParent<T>(bool includeInactive = false) => Up(includeInactive).SelectMany(g => g.Own(typeof(T))).Cast<T>().ToArray();

        public void BroadcastMessage(string methodName, object parameter = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
            => Send(Down(false).ToList(), methodName, parameter, options);
        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
            => Send(new List<GameObject> { this }, methodName, value, options);
        static void Send(List<GameObject> gos, string methodName, object arg, SendMessageOptions options)
        {
            bool any = false;
            foreach (var g in gos)
                foreach (var c in g.comps.ToArray())
                    if (!c.destroyed) any |= EngineCore.SendMessageTo(c, methodName, arg);
            if (!any && options == SendMessageOptions.RequireReceiver) Debug.LogError($"SendMessage {methodName} has no receiver!");
        }
        public void BroadcastMessage(string methodName, SendMessageOptions options) => BroadcastMessage(methodName, null, options);

        public static GameObject Find(string name)
        {
            var parts = name.Trim('/').Split('/');
            foreach (var g in EngineCore.gameObjects.ToArray())
            {
                if (!Alive(g) || !g.activeInHierarchy || g._name != parts[parts.Length - 1]) continue;
                var t = g._transform; int i = parts.Length - 1;
                while (i > 0 && t._parent != null && t._parent.gameObject._name == parts[i - 1]) { t = t._parent; i--; }
                if (i == 0 && (!name.StartsWith("/") || t._parent == null)) return g;
            }
            return null;
        }
    }
}
