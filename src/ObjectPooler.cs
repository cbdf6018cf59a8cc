/*
 * Declares a serializable Pool setting (tag, prefab, size) and a dictionary of GameObject queues
 * keyed by tag, which Awake creates empty.
 */
using System.Collections.Generic;
using UnityEngine;

public class ObjectPooler : MonoBehaviour
{
    [System.Serializable]
    public class Pool
    {
        public string tag;
        public GameObject prefab;
        public int size;
    }

    public Dictionary<string, Queue<GameObject>> poolDictionary;

    private void Awake() {
        poolDictionary = new Dictionary<string, Queue<GameObject>>();
    }
}
