// Stand-in for Pixel Crushers' Saver components: keyed savers that register with the SaveSystem while enabled.
using System;
using UnityEngine;

namespace PixelCrushers
{
    public abstract class Saver : MonoBehaviour
    {
        [SerializeField] private string m_key;
        public bool appendSaverTypeToKey;

        // Empty key: the object's name, plus the saver's type name when appendSaverTypeToKey is set.
        public virtual string key
        {
            get
            {
                if (string.IsNullOrEmpty(m_key)) m_key = appendSaverTypeToKey ? name + GetType().Name : name;
                return m_key;
            }
            set { m_key = value; }
        }

        public virtual void Awake() { }
        public virtual void Start() { }
        public virtual void OnEnable() { SaveSystem.RegisterSaver(this); }
        public virtual void OnDisable() { SaveSystem.UnregisterSaver(this); }
        public virtual void OnDestroy() { }

        public abstract string RecordData();
        public abstract void ApplyData(string s);

        // Called before the saver's scene (or the part of it holding the saver) is left.
        public virtual void OnBeforeSceneChange() { }
        public virtual void OnRestartGame() { }
    }

    // Saves the transform's position and rotation.
    public class PositionSaver : Saver
    {
        [Serializable]
        public class PositionData
        {
            public Vector3 position;
            public Quaternion rotation;
        }

        protected PositionData m_data;

        public override string RecordData()
        {
            if (m_data == null) m_data = new PositionData();
            m_data.position = transform.position;
            m_data.rotation = transform.rotation;
            return SaveSystem.Serialize(m_data);
        }

        public override void ApplyData(string s)
        {
            var data = SaveSystem.Deserialize(s, m_data);
            if (data == null) return;
            m_data = data;
            transform.position = data.position;
            transform.rotation = data.rotation;
        }
    }

    // Records the object as destroyed when it is disabled or destroyed during play (not when its
    // scene is left), and removes it again when that record is applied.
    public class DestructibleSaver : Saver
    {
        [Serializable]
        public class DestructibleData
        {
            public bool destroyed;
        }

        private bool m_destroyed;
        private bool m_ignoreOnDisable;

        public override void OnEnable()
        {
            m_ignoreOnDisable = false;
            base.OnEnable();
        }

        public override void OnBeforeSceneChange()
        {
            m_ignoreOnDisable = true;
        }

        private void OnApplicationQuit()
        {
            m_ignoreOnDisable = true;
        }

        public override void OnDisable()
        {
            base.OnDisable();
            if (m_ignoreOnDisable || SaveSystem.changingScene) return;
            m_destroyed = true;
            SaveSystem.currentSavedGameData.SetData(key, -1, RecordData());
        }

        public override string RecordData()
        {
            return SaveSystem.Serialize(new DestructibleData { destroyed = m_destroyed });
        }

        public override void ApplyData(string s)
        {
            var data = SaveSystem.Deserialize<DestructibleData>(s);
            if (data == null || !data.destroyed) return;
            m_destroyed = true;
            m_ignoreOnDisable = true;
            Destroy(gameObject);
        }
    }
}
