// Stand-in for the Unity engine (UnityEngine), as an Android player: only the part that the game's scripts call,
// and the few things the engine does for them (scene objects, Awake/OnEnable/Start/Update, coroutines,
// PlayerPrefs, Resources). PlayerLoop does the engine's part for each frame. Nothing is rendered.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    #region Attributes
    public class ExecuteInEditMode : Attribute
    {
    }

    public class CreateAssetMenuAttribute : Attribute
    {
        public string fileName;
        public string menuName;
        public int order;
    }

    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header)
        {
        }
    }
    #endregion

    #region Objects
    public class Object
    {
        public static void Destroy(Object obj)
        {
            // Removes the object from the scene at once and calls no OnDestroy, unlike Unity,
            // which destroys after the current Update loop and calls OnDestroy. A component passed
            // here is not a GameObject, so nothing is removed.
            GameObject.scene.Remove(obj as GameObject);
        }

        // There is one scene: the object stays as it is.
        public static void DontDestroyOnLoad(Object target)
        {
        }
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> scene = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        public string name;
        public bool activeSelf = true;

        public GameObject(string name)
        {
            this.name = name;
            scene.Add(this);
        }

        public static GameObject Find(string name)
        {
            return scene.Find(gameObject => gameObject.activeSelf && gameObject.name == name);
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T();
            component.gameObject = this;
            components.Add(component);
            // Awake is sent even when the GameObject is inactive, unlike Unity, which waits until
            // the object is first activated.
            component.Send("Awake", null);
            if (activeSelf)
            {
                component.Send("OnEnable", null);
            }
            return component;
        }

        public T GetComponent<T>() where T : Component
        {
            return components.OfType<T>().FirstOrDefault();
        }

        public void SetActive(bool value)
        {
            bool wasActive = activeSelf;
            // Deactivating sends no OnDisable, unlike Unity.
            activeSelf = value;
            if (value && !wasActive)
            {
                SendMessage("OnEnable");
            }
        }

        public void SendMessage(string methodName, object value = null)
        {
            foreach (Component component in components.ToList())
            {
                component.Send(methodName, value);
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public T GetComponent<T>() where T : Component
        {
            return gameObject.GetComponent<T>();
        }

        internal void Send(string methodName, object value)
        {
            MethodInfo method = GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (method != null)
            {
                object[] parameters = method.GetParameters().Length == 0 ? null : new[] { value };
                method.Invoke(this, BindingFlags.DoNotWrapExceptions, null, parameters, null);
            }
        }
    }

    public class MonoBehaviour : Component
    {
        internal bool started;

        public void StartCoroutine(IEnumerator routine)
        {
            if (routine.MoveNext())
            {
                PlayerLoop.coroutines.Add(routine);
            }
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            return (T)Activator.CreateInstance(typeof(T), true);
        }
    }

    public class WaitForSeconds
    {
        internal float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    // The engine's part of each frame, shared by the start program and the tests.
    public static class PlayerLoop
    {
        public const float frameTime = 1f / 30;
        internal static readonly List<IEnumerator> coroutines = new List<IEnumerator>();

        // Start once for each component, then Update of every active component, then the coroutines.
        public static void Frame()
        {
            foreach (MonoBehaviour behaviour in ActiveBehaviours().Where(behaviour => !behaviour.started))
            {
                behaviour.started = true;
                behaviour.Send("Start", null);
            }
            foreach (MonoBehaviour behaviour in ActiveBehaviours())
            {
                // Every MonoBehaviour on an active object gets Update, because there is no
                // per-component enabled flag as there is in Unity.
                behaviour.Send("Update", null);
            }
            foreach (IEnumerator routine in coroutines.ToList())
            {
                WaitForSeconds wait = routine.Current as WaitForSeconds;
                if (wait != null && (wait.seconds -= frameTime * Time.timeScale) > 0)
                {
                    continue;
                }
                if (!routine.MoveNext())
                {
                    coroutines.Remove(routine);
                }
            }
            Input.keyUp = null;
        }

        // What the engine does when the application quits.
        public static void Quit()
        {
            foreach (GameObject gameObject in GameObject.scene.ToList())
            {
                gameObject.SendMessage("OnApplicationQuit");
            }
            PlayerPrefs.Save();
        }

        private static List<MonoBehaviour> ActiveBehaviours()
        {
            return GameObject.scene.Where(gameObject => gameObject.activeSelf).SelectMany(gameObject => gameObject.components.OfType<MonoBehaviour>()).ToList();
        }
    }
    #endregion

    #region Services
    public static class Resources
    {
        // Loads Resources/NAME.json beside the build into a new object of the ScriptableObject class NAME.
        public static Object Load(string path)
        {
            string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".json");
            Type type = AppDomain.CurrentDomain.GetAssemblies().Select(assembly => assembly.GetType(path)).FirstOrDefault(found => found != null);
            if (type == null || !File.Exists(file))
            {
                return null;
            }
            Object asset = (Object)Activator.CreateInstance(type, true);
            JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };
            foreach (JsonProperty property in JsonDocument.Parse(File.ReadAllText(file)).RootElement.EnumerateObject())
            {
                FieldInfo field = type.GetField(property.Name);
                field.SetValue(asset, property.Value.Deserialize(field.FieldType, options));
            }
            return asset;
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }
    }

    public static class Time
    {
        public static float timeScale = 1;
    }

    public enum RuntimePlatform
    {
        Android,
        IPhonePlayer,
    }

    public static class Application
    {
        public static readonly RuntimePlatform platform = RuntimePlatform.Android;
        public static bool isPlaying = true;
        private static string dataPath = "persistentData";

        public static string persistentDataPath
        {
            get
            {
                Directory.CreateDirectory(dataPath);
                return dataPath;
            }
            // Unity's persistentDataPath is read-only. The setter, and the directory creation on
            // each get, exist only in this stub.
            set
            {
                dataPath = value;
            }
        }

        public static void Quit()
        {
            // Only clears isPlaying, unlike a Unity player, which quits and sends
            // OnApplicationQuit. Here PlayerLoop.Quit does that once the start program's loop sees
            // isPlaying false.
            Debug.Log("Application.Quit");
            isPlaying = false;
        }
    }

    public enum KeyCode
    {
        Escape,
    }

    public static class Input
    {
        // The key that the player let go in this frame.
        public static KeyCode? keyUp;

        public static bool GetKeyUp(KeyCode key)
        {
            return keyUp == key;
        }
    }

    public static class AudioListener
    {
        public static bool pause;
    }

    // Kept in persistentDataPath/PlayerPrefs.json: read at first use, written by Save and at quit.
    public static class PlayerPrefs
    {
        private static Dictionary<string, string> values;

        private static string FilePath
        {
            get
            {
                return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
            }
        }

        private static Dictionary<string, string> Values
        {
            get
            {
                if (values == null)
                {
                    values = File.Exists(FilePath) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath)) : new Dictionary<string, string>();
                }
                return values;
            }
        }

        public static bool HasKey(string key)
        {
            return Values.ContainsKey(key);
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            return HasKey(key) ? int.Parse(Values[key]) : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            Values[key] = value.ToString();
        }

        public static string GetString(string key, string defaultValue = "")
        {
            return HasKey(key) ? Values[key] : defaultValue;
        }

        public static void SetString(string key, string value)
        {
            Values[key] = value;
        }

        public static void DeleteAll()
        {
            Values.Clear();
        }

        public static void Save()
        {
            File.WriteAllText(FilePath, JsonSerializer.Serialize(Values));
        }
    }
    #endregion

    #region Geometry
    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static implicit operator Vector2(Vector3 vector)
        {
            return new Vector2(vector.x, vector.y);
        }
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }
    }

    public struct Rect
    {
        public float width;
        public float height;
    }

    public class RectTransform : Component
    {
        public Vector2 sizeDelta;

        public Rect rect
        {
            get
            {
                // The rect is the sizeDelta alone, unlike Unity, where it also depends on the
                // anchors and the parent's size.
                return new Rect { width = sizeDelta.x, height = sizeDelta.y };
            }
        }
    }
    #endregion
}

namespace UnityEngine.UI
{
    public class RawImage : MonoBehaviour
    {
        public RectTransform rectTransform
        {
            get
            {
                return GetComponent<RectTransform>();
            }
        }
    }
}

// Nothing of it is called: the namespace that the scripts import.
namespace UnityEngine.EventSystems
{
    internal static class EventSystem
    {
    }
}
