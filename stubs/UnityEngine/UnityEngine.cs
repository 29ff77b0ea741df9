// Stand-in for the Unity engine: the members the game's scripts call, and Engine, the host's hook that runs the frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class Engine
    {
        public static List<GameObject> objects = new();
        public static List<GameObject> destroyed = new();
        public static List<Coroutine> coroutines = new();

        public static void Frame(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            Time.frameCount++;
            // Frame sends no Awake or OnEnable, which Unity calls before Start.
            foreach (var b in Behaviours().Where(b => !b.started))
            {
                b.started = true;
                Call(b, "Start");
            }
            Send("Update");
            foreach (var c in coroutines.ToList())
            {
                // An inactive owner only pauses its coroutine here, and a destroyed owner keeps it
                // running; Unity stops coroutines when their object is deactivated or destroyed.
                if (c.owner.gameObject.activeInHierarchy && Time.frameCount > c.frame && !((c.routine.Current as CustomYieldInstruction)?.keepWaiting() ?? false)) c.Next();
            }
            Send("LateUpdate");
            for (; destroyed.Count > 0; destroyed.RemoveAt(0)) Remove(destroyed[0]);
        }

        public static List<string> DrawGUI()
        {
            GUILayout.labels.Clear();
            Send("OnGUI");
            return GUILayout.labels;
        }

        public static void Send(string message, params object[] args)
        {
            Behaviours().ForEach(b => Call(b, message, args));
        }

        public static IEnumerable<T> Active<T>() => objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components).OfType<T>();
        static List<MonoBehaviour> Behaviours() => Active<MonoBehaviour>().Where(b => b.enabled).ToList();

        static void Call(Component c, string message, params object[] args)
        {
            try
            {
                c.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(c, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.Log(e.InnerException);
            }
        }

        static void Remove(GameObject g)
        {
            if (!objects.Remove(g)) return;
            g.components.ForEach(c => Call(c, "OnDestroy"));
            g.transform.children.ToList().ForEach(t => Remove(t.gameObject));
            g.transform.parent = null;
        }
    }

    public class GameObject
    {
        public string name;
        public string tag = "Untagged";
        public bool activeSelf = true;
        public Transform transform;
        public List<Component> components = new();

        public GameObject(string name, params Type[] types)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            Engine.objects.Add(this);
            foreach (var t in types) Add((Component)Activator.CreateInstance(t));
        }

        public void Add(Component c)
        {
            c.gameObject = this;
            components.Add(c);
        }

        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public void SetActive(bool value) => activeSelf = value;
        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        /// <summary>
        /// A tag that is not defined gives an empty array here, unlike Unity, which throws.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag) => Engine.objects.Where(o => o.tag == tag && o.activeInHierarchy).ToArray();
    }

    public class Transform
    {
        public GameObject gameObject;
        public Vector3 position;
        public Quaternion rotation = Quaternion.identity;
        public List<Transform> children = new();
        Transform parentTransform;

        public Transform parent
        {
            get { return parentTransform; }
            set
            {
                parentTransform?.children.Remove(this);
                parentTransform = value;
                parentTransform?.children.Add(this);
            }
        }

        public void Translate(Vector3 translation) => position = position + rotation * translation;
        public IEnumerable<Transform> SelfAndDescendants() => children.SelectMany(t => t.SelfAndDescendants()).Prepend(this);
    }

    public class Component
    {
        public GameObject gameObject;
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponentsInChildren<T>() => transform.SelfAndDescendants().SelectMany(t => t.gameObject.components.OfType<T>()).ToArray();
        public static T FindObjectOfType<T>() => Engine.Active<T>().FirstOrDefault();
        public static void Destroy(GameObject obj) => Engine.destroyed.Add(obj);
        public static void print(object message) => Debug.Log(message);

        // Inactive objects serve as prefabs: the clone comes out active.
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation, Transform parent)
        {
            var clone = new GameObject(original.name + "(Clone)") { tag = original.tag };
            // Unity clones children too and gives an inactive original an inactive clone; here
            // only this object's own components are copied, as shallow MemberwiseClone copies.
            original.components.ForEach(c => clone.Add((Component)c.MemberwiseClone()));
            clone.transform.position = position;
            clone.transform.rotation = rotation;
            clone.transform.parent = parent;
            return clone;
        }
    }

    public class MonoBehaviour : Component
    {
        public bool enabled = true;
        public bool started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var c = new Coroutine { owner = this, routine = routine };
            Engine.coroutines.Add(c);
            c.Next();
            return c;
        }
    }

    public class Coroutine
    {
        public MonoBehaviour owner;
        public IEnumerator routine;
        public int frame;

        public void Next()
        {
            frame = Time.frameCount;
            try
            {
                if (routine.MoveNext()) return;
            }
            catch (Exception e)
            {
                Debug.Log(e);
            }
            Engine.coroutines.Remove(this);
        }
    }

    public class CustomYieldInstruction
    {
        public Func<bool> keepWaiting;
    }

    public class WaitForSeconds : CustomYieldInstruction
    {
        public WaitForSeconds(float seconds)
        {
            float end = Time.time + seconds;
            keepWaiting = () => Time.time < end;
        }
    }

    public class WaitUntil : CustomYieldInstruction
    {
        public WaitUntil(Func<bool> predicate) => keepWaiting = () => !predicate();
    }

    public class Camera : Component
    {
        public float orthographicSize = 5f;
        public static Camera main => GameObject.FindGameObjectsWithTag("MainCamera").FirstOrDefault()?.GetComponent<Camera>();
        public Vector3 ScreenToViewportPoint(Vector3 p) => new Vector3(p.x / Screen.width, p.y / Screen.height, p.z);
    }

    public static class Screen
    {
        public static int width = 800, height = 600;
    }

    public static class Input
    {
        public static Vector3 mousePosition;
        public static Vector2 mouseScrollDelta;
        public static bool leftButtonDown, leftButton;
        /// <summary>
        /// Only button 0 is ever down here; Unity also reports buttons 1 and 2.
        /// </summary>
        public static bool GetMouseButtonDown(int button) => button == 0 && leftButtonDown;
        public static bool GetMouseButton(int button) => button == 0 && leftButton;
    }

    public static class Time
    {
        public static float deltaTime, time;
        public static int frameCount;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }

    public static class Random
    {
        static System.Random random = new();
        public static int Range(int min, int max) => random.Next(min, max);
    }

    public static class JsonUtility
    {
        public static T FromJson<T>(string json) => JsonConvert.DeserializeObject<T>(json);
    }

    public static class Mathf
    {
        static System.Random shuffle = new(0);
        static int[] permutation = Enumerable.Range(0, 256).OrderBy(i => shuffle.Next()).ToArray();

        /// <summary>
        /// Math.Clamp throws when min exceeds max; Unity's Mathf.Clamp does not.
        /// </summary>
        public static float Clamp(float value, float min, float max) => Math.Clamp(value, min, max);
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp(t, 0f, 1f);
        public static int FloorToInt(float f) => (int)Math.Floor(f);
        public static int Abs(int value) => Math.Abs(value);

        // 2D gradient noise: a gradient at each lattice corner, blended by a smooth fade, scaled into 0..1.
        public static float PerlinNoise(float x, float y)
        {
            // Output differs from Unity's PerlinNoise, though the fixed shuffle seed keeps it the
            // same across runs; at whole-number inputs fx and fy are 0, so the result is exactly
            // 0.5.
            int cellX = FloorToInt(x), cellY = FloorToInt(y);
            float fx = x - cellX, fy = y - cellY;
            float Corner(int i, int j)
            {
                int h = permutation[(permutation[(cellX + i) & 255] + cellY + j) & 255];
                return ((h & 1) == 0 ? fx - i : i - fx) + ((h & 2) == 0 ? fy - j : j - fy);
            }
            float u = Fade(fx), v = Fade(fy);
            return (Lerp(Lerp(Corner(0, 0), Corner(1, 0), u), Lerp(Corner(0, 1), Corner(1, 1), u), v) + 1f) / 2f;
        }

        static float Fade(float t) => t * t * t * (t * (t * 6f - 15f) + 10f);
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) => (this.x, this.y) = (x, y);
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) => (this.x, this.y, this.z) = (x, y, z);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => a + b * -1f;
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 Cross(Vector3 a, Vector3 b) => new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
    }

    public struct Quaternion
    {
        public float x, y, z, w;
        public Quaternion(float x, float y, float z, float w) => (this.x, this.y, this.z, this.w) = (x, y, z, w);
        public static Quaternion identity => new Quaternion(0f, 0f, 0f, 1f);

        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            var axis = new Vector3(q.x, q.y, q.z);
            var t = Vector3.Cross(axis, v) * 2f;
            return v + t * q.w + Vector3.Cross(axis, t);
        }
    }

    public struct Color
    {
        public float r, g, b, a;
        public static Color black => new Color { a = 1f };
    }

    public class GUIStyleState
    {
        public Color textColor;
    }

    public class GUIStyle
    {
        public GUIStyleState normal = new();
    }

    public static class GUILayout
    {
        public static List<string> labels = new();
        /// <summary>
        /// Only the text is kept for DrawGUI and the style is ignored; Unity draws the label.
        /// </summary>
        public static void Label(string text, GUIStyle style) => labels.Add(text);
    }

    public class Material { }

    public struct RaycastHit { }
}

namespace UnityEngine.UI
{
    public class InputField : Component
    {
        public string text = "";
    }

    public class Toggle : Component
    {
        /// <summary>
        /// Setting isOn raises no onValueChanged here, unlike Unity UI's Toggle.
        /// </summary>
        public bool isOn;
    }
}

namespace UnityEngine.Networking
{
    public class WWWForm
    {
        public Dictionary<string, string> fields = new();
        /// <summary>
        /// A repeated field name replaces the earlier value here; Unity's WWWForm keeps both.
        /// </summary>
        public void AddField(string fieldName, string value) => fields[fieldName] = value;
    }

    // A real HTTP GET, or a POST of the form's fields; error is null on success.
    public class WWW : CustomYieldInstruction
    {
        static HttpClient client = new();
        public string text, error;

        public WWW(string url, WWWForm form = null)
        {
            var request = Task.Run(async () =>
            {
                try
                {
                    var response = form == null ? await client.GetAsync(url) : await client.PostAsync(url, new FormUrlEncodedContent(form.fields));
                    text = await response.Content.ReadAsStringAsync();
                    if (!response.IsSuccessStatusCode) error = (int)response.StatusCode + " " + response.ReasonPhrase;
                }
                catch (Exception e)
                {
                    error = e.Message;
                }
            });
            keepWaiting = () => !request.IsCompleted;
        }
    }
}
