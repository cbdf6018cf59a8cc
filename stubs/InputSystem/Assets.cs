// Stand-in for the Input System's action assets: InputActionAsset (Unity's .inputactions JSON form), maps, bindings, references.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    public struct InputBinding
    {
        public string name, path, overridePath, groups, action;
        public bool isComposite, isPartOfComposite;
        public string effectivePath => overridePath ?? path;
    }

    public sealed class InputActionMap
    {
        internal readonly List<InputAction> list = new List<InputAction>();
        internal InputActionMap(string name) => this.name = name;
        public string name { get; }
        public InputActionAsset asset { get; internal set; }
        public ReadOnlyArray<InputAction> actions => new ReadOnlyArray<InputAction>(list.ToArray());
        public bool enabled => list.Exists(a => a.enabled);
        public void Enable() => list.ForEach(a => a.Enable());
        public void Disable() => list.ForEach(a => a.Disable());

        // By name, or by id with or without braces.
        public InputAction FindAction(string nameOrId) => list.Find(a => string.Equals(a.name, nameOrId, StringComparison.OrdinalIgnoreCase)
            || Guid.TryParse(nameOrId, out Guid g) && a.id == g);
    }

    public class InputActionAsset : ScriptableObject
    {
        // The .inputactions JSON as read (by Resources.Load or FromJson); Awake builds the maps from it.
        [Serializable] internal class MapData { public string name; public List<ActionData> actions; public List<InputBinding> bindings; }
        [Serializable] internal class ActionData { public string name, type, id, interactions; }
        [Serializable] internal class SchemeData { public string name; public List<DeviceData> devices; }
        [Serializable] internal class DeviceData { public string devicePath; }
        [SerializeField] List<MapData> maps;
        [SerializeField] internal List<SchemeData> controlSchemes;

        internal readonly List<InputActionMap> mapList = new List<InputActionMap>();
        // The binding group that bindings must belong to (the current control scheme); null lets all through.
        internal string mask;

        public ReadOnlyArray<InputActionMap> actionMaps => new ReadOnlyArray<InputActionMap>(mapList.ToArray());

        /// <summary>
        /// Maps are matched by name only; the Input System's FindActionMap also takes a map id,
        /// which gives null or the exception here.
        /// </summary>
        public InputActionMap FindActionMap(string nameOrId, bool throwIfNotFound = false) =>
            mapList.Find(m => string.Equals(m.name, nameOrId, StringComparison.OrdinalIgnoreCase))
            ?? (throwIfNotFound ? throw new ArgumentException("No action map '" + nameOrId + "' in " + name) : null);

        // "Map/Action", an action name (first map that has it) or an action id.
        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            int k = actionNameOrId.IndexOf('/');
            InputAction a = k >= 0 ? FindActionMap(actionNameOrId.Substring(0, k))?.FindAction(actionNameOrId.Substring(k + 1))
                : mapList.Select(m => m.FindAction(actionNameOrId)).FirstOrDefault(x => x != null);
            return a ?? (throwIfNotFound ? throw new ArgumentException("No action '" + actionNameOrId + "' in " + name) : null);
        }

        public static InputActionAsset FromJson(string json)
        {
            var asset = CreateInstance<InputActionAsset>();
            JsonUtility.FromJsonOverwrite(json, asset);
            asset.name = (string)JObject.Parse(json)["name"];
            asset.Awake();
            return asset;
        }

        void Awake()
        {
            mapList.Clear();
            foreach (MapData m in maps ?? new List<MapData>())
            {
                var map = new InputActionMap(m.name) { asset = this };
                foreach (ActionData a in m.actions ?? new List<ActionData>())
                    map.list.Add(new InputAction(a.name, a.type, Guid.TryParse(a.id, out Guid id) ? id : Guid.NewGuid(), a.interactions) { actionMap = map });
                foreach (InputBinding b in m.bindings ?? new List<InputBinding>())
                    map.FindAction(b.action)?.b.Add(b);
                mapList.Add(map);
            }
        }

        // The scheme (preferably `prefer`) that takes all the given devices; null if none.
        internal string SchemeFor(string prefer, params InputDevice[] devices) => controlSchemes?
            .Where(s => devices.All(d => s.devices.Exists(x => string.Equals(x.devicePath, "<" + d.layout + ">", StringComparison.OrdinalIgnoreCase))))
            .Select(s => s.name).OrderBy(n => n != prefer).FirstOrDefault();
    }

    public class InputActionReference : ScriptableObject
    {
        [SerializeField] InputActionAsset m_Asset;
        [SerializeField] string m_ActionId;
        InputAction a;
        public InputAction action => a ??= m_Asset?.FindAction(m_ActionId);

        public static InputActionReference Create(InputAction action)
        {
            var r = CreateInstance<InputActionReference>();
            r.a = action;
            r.name = action.actionMap.name + "/" + action.name;
            return r;
        }
    }
}
