// Stand-in for the Unity engine's object model and player loop: not the engine. It keeps the scene's
// objects, calls Start, Update and OnDestroy by name, runs coroutines, and destroys and loads at the
// end of a frame, as the engine does; a host registers the scene builder and runs the frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }

    /// <summary>
    /// Unlike Unity's Object, == is not overridden here, so a destroyed object still compares
    /// unequal to null.
    /// </summary>
    public class Object
    {
        public virtual string name { get; set; }
        internal bool destroyed;

        // Copies the object with its children and components; references to parts of the original
        // point at the copy's own parts.
        public static GameObject Instantiate(GameObject original)
        {
            var map = new Dictionary<Object, Object>();
            var copy = EngineLoop.Copy(original, null, map);
            copy.name = original.name + "(Clone)";
            copy.transform.localPosition = original.transform.position;
            copy.transform.localRotation = original.transform.rotation;
            foreach (var c in map.Values.OfType<Component>())
                for (var t = c.GetType(); t != typeof(Component); t = t.BaseType)
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (f.GetValue(c) is Object o && map.TryGetValue(o, out var own)) f.SetValue(c, own);
            return copy;
        }

        /// <summary>The components of type T on active objects.</summary>
        public static T[] FindObjectsOfType<T>() =>
            EngineLoop.objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<T>()).ToArray();

        // Takes effect at the end of the frame.
        public static void Destroy(Object obj)
        {
            // Only game objects are queued, so destroying a component does nothing here, whereas
            // Unity removes the component.
            if (obj is GameObject g) EngineLoop.destroyQueue.Add(g);
        }
    }

    public class GameObject : Object
    {
        public string tag = "Untagged";
        public Transform transform { get; }
        internal readonly List<Component> components = new List<Component>();
        bool active = true;

        public GameObject(string name = "GameObject")
        {
            this.name = name;
            transform = (Transform)Add(new Transform());
            EngineLoop.objects.Add(this);
        }

        public bool activeSelf => active;
        public bool activeInHierarchy => active && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public void SetActive(bool value) => active = value;
        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T AddComponent<T>() where T : Component, new() => (T)Add(new T());

        internal Component Add(Component c)
        {
            c.gameObject = this;
            components.Add(c);
            return c;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public string tag => gameObject.tag;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        internal virtual Component Copy() => (Component)MemberwiseClone();
    }

    public class Transform : Component
    {
        Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;

        // Setting the parent keeps the world position and rotation.
        public Transform parent
        {
            get => parentTransform;
            set
            {
                var p = position;
                var r = rotation;
                SetParent(value);
                position = p;
                rotation = r;
            }
        }

        internal void SetParent(Transform value)
        {
            parentTransform?.children.Remove(this);
            parentTransform = value;
            value?.children.Add(this);
        }

        public Vector3 position
        {
            get => parent == null ? localPosition : parent.position + parent.rotation * localPosition;
            set => localPosition = parent == null ? value : Quaternion.Inverse(parent.rotation) * (value - parent.position);
        }

        public Quaternion rotation
        {
            get => parent == null ? localRotation : parent.rotation * localRotation;
            set => localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value;
        }

        // Moves along the transform's own axes.
        public void Translate(float x, float y, float z) => position += rotation * new Vector3(x, y, z);
        public void LookAt(Transform target) => rotation = Quaternion.LookRotation(target.position - position);
        internal IEnumerable<Transform> Tree() => children.SelectMany(c => c.Tree()).Prepend(this);
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        internal override Component Copy()
        {
            var copy = (MonoBehaviour)base.Copy();
            copy.started = false;
            return copy;
        }

        // The first step runs at once.
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var c = new Coroutine { owner = this, routine = routine };
            c.Step();
            if (!c.done) EngineLoop.coroutines.Add(c);
            return c;
        }

        public void StopCoroutine(Coroutine routine) => routine.done = true;

        internal void Call(string method)
        {
            try
            {
                GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.Log(e.InnerException);
            }
        }
    }

    public class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal bool done;
        float resumeAt;
        int frame;

        // WaitForSeconds resumes after that much game time; null and WaitForEndOfFrame on the next frame.
        internal bool Due => EngineLoop.frameCount > frame && Time.time >= resumeAt;

        internal void Step()
        {
            try
            {
                done = !routine.MoveNext();
            }
            catch (Exception e)
            {
                Debug.Log(e);
                done = true;
            }
            frame = EngineLoop.frameCount;
            resumeAt = routine.Current is WaitForSeconds w ? Time.time + w.seconds : 0;
        }
    }

    public class WaitForSeconds
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class WaitForEndOfFrame { }

    public static class Time
    {
        /// <summary>
        /// Fixed at 60 frames a second, and time counts frames rather than real time; in Unity,
        /// deltaTime follows the real frame time.
        /// </summary>
        public static float deltaTime => 1f / 60f;
        public static float time => (float)(EngineLoop.frameCount / 60.0);
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }

    public static class Application
    {
        public static event Action quitting;
        /// <summary>
        /// Raises quitting at once and does nothing else, whereas a Unity player also closes the
        /// application.
        /// </summary>
        public static void Quit() => quitting?.Invoke();
    }

    /// <summary>The engine's player loop, which the host drives one frame at a time.</summary>
    public static class EngineLoop
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<GameObject> destroyQueue = new List<GameObject>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static int frameCount;
        internal static string sceneToLoad;
        internal static string sceneName = "";
        /// <summary>Builds the named scene's objects; the host registers it.</summary>
        public static Action<string> BuildScene;

        internal static GameObject Copy(GameObject original, Transform parent, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(original.name) { tag = original.tag };
            copy.SetActive(original.activeSelf);
            map[original] = copy;
            map[original.transform] = copy.transform;
            copy.transform.SetParent(parent);
            copy.transform.localPosition = original.transform.localPosition;
            copy.transform.localRotation = original.transform.localRotation;
            foreach (var c in original.components.Where(c => !(c is Transform)))
                map[c] = copy.Add(c.Copy());
            foreach (var child in original.transform.children.ToList())
                Copy(child.gameObject, copy.transform, map);
            return copy;
        }

        static IEnumerable<MonoBehaviour> Running() => Object.FindObjectsOfType<MonoBehaviour>().Where(b => b.enabled);

        /// <summary>Start for the new, Update for the active, the coroutines that are due, then the
        /// end-of-frame destroys and scene load.</summary>
        public static void Frame()
        {
            frameCount++;
            // Only Start, Update and OnDestroy are ever called here; Unity also calls Awake,
            // OnEnable, OnDisable, LateUpdate and more.
            foreach (var b in Running().Where(b => !b.started))
            {
                b.started = true;
                b.Call("Start");
            }
            foreach (var b in Running().Where(b => b.started))
                if (b.gameObject.activeInHierarchy) b.Call("Update");
            foreach (var c in coroutines.ToList())
                if (!c.done && !c.owner.gameObject.destroyed && c.Due) c.Step();
            Input.pressedButton = -1;
            Input.pressedKey = null;
            foreach (var g in destroyQueue.ToList()) DestroyNow(g);
            destroyQueue.Clear();
            if (sceneToLoad != null)
            {
                foreach (var g in objects.Where(g => g.transform.parent == null).ToList()) DestroyNow(g);
                sceneName = sceneToLoad;
                sceneToLoad = null;
                BuildScene(sceneName);
            }
            coroutines.RemoveAll(c => c.done || c.owner.gameObject.destroyed);
        }

        static void DestroyNow(GameObject g)
        {
            if (g.destroyed) return;
            var tree = g.transform.Tree().Select(t => t.gameObject).ToList();
            foreach (var b in tree.SelectMany(o => o.components.OfType<MonoBehaviour>()).Where(b => b.started).ToList())
                b.Call("OnDestroy");
            g.transform.SetParent(null);
            foreach (var o in tree)
            {
                o.destroyed = true;
                objects.Remove(o);
            }
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name;
    }

    public static class SceneManager
    {
        // At the end of the frame every object of the scene is destroyed and the named scene is built.
        public static void LoadScene(string sceneName) => EngineLoop.sceneToLoad = sceneName;
        public static Scene GetActiveScene() => new Scene { name = EngineLoop.sceneName };
    }
}
