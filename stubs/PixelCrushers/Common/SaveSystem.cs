// Stand-in for Pixel Crushers' SaveSystem: saver registry, saved game data, slots on disk, scene changes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace PixelCrushers
{
    // Data of every saver by key, and the scene it was saved in.
    [Serializable]
    public class SavedGameData
    {
        public string sceneName;
        public Dictionary<string, string> dict = new Dictionary<string, string>();

        public string GetData(string key)
        {
            return key != null && dict.TryGetValue(key, out var s) ? s : null;
        }

        /// <summary>
        /// This stub ignores sceneIndex and stores only the data under the key, unlike the Pixel
        /// Crushers SavedGameData, which keeps the scene index with each saver's record.
        /// </summary>
        public void SetData(string key, int sceneIndex, string data)
        {
            if (key != null) dict[key] = data;
        }
    }

    // Keeps each slot as a JSON file under Application.persistentDataPath.
    public class SavedGameDataStorer
    {
        /// <summary>
        /// Here every slot is a JSON file. In the Pixel Crushers asset, SavedGameDataStorer is
        /// abstract, and a storer component such as the PlayerPrefs or disk storer decides where
        /// slots go.
        /// </summary>
        private static string GetSaveGameFilename(int slot)
        {
            return Path.Combine(Application.persistentDataPath, "save" + slot + ".json");
        }

        public bool HasDataInSlot(int slot)
        {
            return File.Exists(GetSaveGameFilename(slot));
        }

        public void StoreSavedGameData(int slot, SavedGameData data)
        {
            string path = GetSaveGameFilename(slot);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, SaveSystem.Serialize(data));
        }

        public SavedGameData RetrieveSavedGameData(int slot)
        {
            return HasDataInSlot(slot) ? SaveSystem.Deserialize<SavedGameData>(File.ReadAllText(GetSaveGameFilename(slot))) ?? new SavedGameData() : new SavedGameData();
        }

        public void DeleteSavedGameData(int slot)
        {
            if (HasDataInSlot(slot)) File.Delete(GetSaveGameFilename(slot));
        }
    }

    public class SaveSystem : MonoBehaviour
    {
        private static SaveSystem s_instance;
        private static readonly List<Saver> s_savers = new List<Saver>();
        private static SavedGameData s_data = new SavedGameData();
        private static SavedGameDataStorer s_storer;

        // True from the start of a scene change until the new scene is loaded: savers then being
        // disabled or destroyed are leaving with their scene.
        internal static bool changingScene;

        // When true, LoadFromSlot loads the scene the game was saved in before applying its data;
        // when false the data is applied at once in the current scene.
        public static bool saveCurrentScene = true;

        public static event Action saveDataApplied;

        public static SavedGameData currentSavedGameData
        {
            get { return s_data; }
            set { s_data = value ?? new SavedGameData(); }
        }

        public static AsyncOperation currentAsyncOperation { get; private set; }

        public static SavedGameDataStorer storer => s_storer ??= new SavedGameDataStorer();

        // Runs the scene-change coroutines on its own object, kept across scene loads.
        private static SaveSystem instance
        {
            get
            {
                if (s_instance == null)
                {
                    var go = new GameObject("Save System");
                    DontDestroyOnLoad(go);
                    s_instance = go.AddComponent<SaveSystem>();
                }
                return s_instance;
            }
        }

        internal static void RegisterSaver(Saver saver)
        {
            if (saver != null && !s_savers.Contains(saver)) s_savers.Add(saver);
        }

        internal static void UnregisterSaver(Saver saver)
        {
            s_savers.Remove(saver);
        }

        // Live savers, in registration order; a copy so savers may register or leave meanwhile.
        private static List<Saver> Savers()
        {
            s_savers.RemoveAll(s => s == null);
            return new List<Saver>(s_savers);
        }

        private static SavedGameData RecordSavedGameData()
        {
            foreach (var saver in Savers())
            {
                s_data.SetData(saver.key, -1, saver.RecordData());
            }
            s_data.sceneName = SceneManager.GetActiveScene().name;
            return s_data;
        }

        private static void ApplySavedGameData(SavedGameData data)
        {
            currentSavedGameData = data;
            foreach (var saver in Savers())
            {
                if (saver != null) saver.ApplyData(s_data.GetData(saver.key));
            }
            saveDataApplied?.Invoke();
        }

        public static void SaveToSlot(int slot)
        {
            storer.StoreSavedGameData(slot, RecordSavedGameData());
        }

        public static void LoadFromSlot(int slot)
        {
            if (!HasSavedGameInSlot(slot))
            {
                Debug.LogWarning("Save System: no saved game in slot " + slot);
                return;
            }
            var data = storer.RetrieveSavedGameData(slot);
            if (saveCurrentScene && !string.IsNullOrEmpty(data.sceneName))
            {
                currentSavedGameData = data;
                StartSceneLoad(data.sceneName);
            }
            else
            {
                ApplySavedGameData(data);
            }
        }

        public static bool HasSavedGameInSlot(int slot)
        {
            return storer.HasDataInSlot(slot);
        }

        public static void DeleteSavedGameInSlot(int slot)
        {
            storer.DeleteSavedGameData(slot);
        }

        public static void ResetGameState()
        {
            currentSavedGameData = new SavedGameData();
        }

        // Records the current savers, tells them their scene is being left, loads the scene and
        // applies the data there.
        public static void LoadScene(string sceneName)
        {
            RecordSavedGameData();
            foreach (var saver in Savers())
            {
                saver.OnBeforeSceneChange();
            }
            StartSceneLoad(sceneName);
        }

        public static void RestartGame(string startingSceneName)
        {
            ResetGameState();
            foreach (var saver in Savers())
            {
                saver.OnRestartGame();
                saver.OnBeforeSceneChange();
            }
            StartSceneLoad(startingSceneName);
        }

        private static void StartSceneLoad(string sceneName)
        {
            changingScene = true;
            currentAsyncOperation = SceneManager.LoadSceneAsync(sceneName);
            instance.StartCoroutine(FinishSceneLoad(currentAsyncOperation));
        }

        // After the load, one frame lets the new scene's objects wake and start; then the data
        // is applied to every saver registered by then.
        private static IEnumerator FinishSceneLoad(AsyncOperation operation)
        {
            yield return operation;
            changingScene = false;
            yield return null;
            ApplySavedGameData(s_data);
        }

        public static string Serialize(object data)
        {
            // This stub always serializes with Newtonsoft.Json and its own field rules. The Pixel
            // Crushers SaveSystem passes serialization to its DataSerializer component, which uses
            // Unity's JsonUtility by default.
            return JsonConvert.SerializeObject(data, JsonSettings);
        }

        public static T Deserialize<T>(string s, T data = default)
        {
            if (string.IsNullOrEmpty(s)) return default;
            try
            {
                if (data == null) return JsonConvert.DeserializeObject<T>(s, JsonSettings);
                JsonConvert.PopulateObject(s, data, JsonSettings);
                return data;
            }
            catch (JsonException)
            {
                return default;
            }
        }

        internal static void Reset()
        {
            s_savers.Clear();
            s_data = new SavedGameData();
            s_storer = null;
            s_instance = null;
            changingScene = false;
            saveCurrentScene = true;
            saveDataApplied = null;
            currentAsyncOperation = null;
        }

        // Unity's serializer: fields only (public, or marked [SerializeField]), lists replaced on overwrite.
        private static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings
        {
            ContractResolver = new FieldsOnlyResolver(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
        };

        private class FieldsOnlyResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                var members = new List<MemberInfo>();
                for (var t = objectType; t != null && t != typeof(object); t = t.BaseType)
                {
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (f.IsInitOnly || f.IsNotSerialized || typeof(UnityEngine.Object).IsAssignableFrom(f.FieldType)) continue;
                        if (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) members.Add(f);
                    }
                }
                return members;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var p = base.CreateProperty(member, memberSerialization);
                p.Readable = p.Writable = true;
                return p;
            }
        }
    }
}
