// Stand-in for the Unity engine: scene objects, components, the frame step and coroutines. It is
// not the engine; it holds just what the game's scripts and the example host call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public virtual string name { get; set; }

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();

        public static T[] FindObjectsOfType<T>() where T : Object =>
            GameObject.scene.SelectMany(g => g.components).OfType<T>().ToArray();
    }

    public class GameObject : Object
    {
        internal static List<GameObject> scene = new List<GameObject>();
        internal List<Component> components = new List<Component>();
        public int layer;
        public Transform transform { get; }

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            scene.Add(this);
        }

        public T AddComponent<T>() where T : Component, new()
        {
            // Unlike Unity, adding a component calls no Awake or OnEnable here. Its Start waits
            // for the next Engine.Step.
            T component = new T { gameObject = this };
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() where T : Component => components.OfType<T>().FirstOrDefault();

        public T GetComponentInParent<T>() where T : Component =>
            GetComponent<T>() ?? transform.parent?.gameObject.GetComponentInParent<T>();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        /// <summary>
        /// This returns nothing, unlike Unity's StartCoroutine, which returns a Coroutine that
        /// StopCoroutine can take.
        /// </summary>
        public void StartCoroutine(IEnumerator routine) => Engine.Run(routine);
    }

    /// <summary>A position and a z rotation, relative to the parent; no scale.</summary>
    public class Transform : Component
    {
        Vector3 localPosition;
        float localAngle;
        Transform parentTransform;

        public Transform parent
        {
            get => parentTransform;
            set
            {
                Vector3 p = position;
                float a = angle;
                parentTransform = value;
                position = p;
                angle = a;
            }
        }

        float angle
        {
            get => (parentTransform?.angle ?? 0) + localAngle;
            set => localAngle = value - (parentTransform?.angle ?? 0);
        }

        public Vector3 position
        {
            get => parentTransform == null ? localPosition : parentTransform.position + Rotate(localPosition, parentTransform.angle);
            set => localPosition = parentTransform == null ? value : parentTransform.InverseTransformPoint(value);
        }

        public Vector3 eulerAngles
        {
            get => new Vector3(0, 0, (angle % 360 + 360) % 360);
            set => angle = value.z;
        }

        public Vector3 up => Rotate(new Vector3(0, 1, 0), angle);

        public Vector3 InverseTransformPoint(Vector3 point) => Rotate(point - position, -angle);

        static Vector3 Rotate(Vector3 v, float degrees)
        {
            float c = Mathf.Cos(degrees * Mathf.Deg2Rad), s = Mathf.Sin(degrees * Mathf.Deg2Rad);
            return new Vector3(v.x * c - v.y * s, v.x * s + v.y * c, v.z);
        }
    }

    public class WaitForSeconds
    {
        internal float seconds;

        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class WaitForEndOfFrame { }

    /// <summary>The host's side: builds and clears the scene, sets serialized fields, steps frames.</summary>
    public static class Engine
    {
        class Routine
        {
            public IEnumerator iterator;
            public double until;
            public int yieldFrame, endFrame;
        }

        static List<Routine> routines = new List<Routine>();
        static int frame;
        static bool atEndOfFrame;
        internal static double time;

        public static void Reset()
        {
            GameObject.scene.Clear();
            routines.Clear();
            time = 0;
            Time.timeScale = 1;
            Input.Hold();
            Input.NextFrame();
            PlayerPrefs.ints.Clear();
            SceneManagement.SceneManager.active = default;
        }

        public static void Set(object target, string field, object value) =>
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);

        /// <summary>One frame: physics, triggers, Start, Update, then the coroutines that are due.</summary>
        public static void Step(float frameTime)
        {
            frame++;
            Time.deltaTime = frameTime * Time.timeScale;
            time += Time.deltaTime;
            Input.NextFrame();
            Physics2D.Step(Time.deltaTime);

            MonoBehaviour[] behaviours = Object.FindObjectsOfType<MonoBehaviour>().Where(b => b.enabled).ToArray();
            foreach (MonoBehaviour b in behaviours.Where(b => !b.started))
            {
                b.started = true;
                Send(b, "Start");
            }
            foreach (MonoBehaviour b in behaviours)
            {
                Send(b, "Update");
            }

            foreach (Routine r in routines.ToArray().Where(r => r.endFrame < 0 && r.yieldFrame < frame && time >= r.until))
            {
                Resume(r);
            }
            atEndOfFrame = true;
            foreach (Routine r in routines.ToArray().Where(r => r.endFrame == frame))
            {
                Resume(r);
            }
            atEndOfFrame = false;
        }

        internal static void Send(MonoBehaviour target, string message, params object[] args) =>
            target.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                ?.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null);

        internal static void Run(IEnumerator iterator)
        {
            Routine r = new Routine { iterator = iterator };
            routines.Add(r);
            Resume(r);
        }

        static void Resume(Routine r)
        {
            if (!r.iterator.MoveNext())
            {
                routines.Remove(r);
                return;
            }
            object wait = r.iterator.Current;
            r.yieldFrame = frame;
            r.endFrame = wait is WaitForEndOfFrame ? (atEndOfFrame ? frame + 1 : frame) : -1;
            r.until = time + (wait is WaitForSeconds w ? w.seconds : 0);
        }
    }
}
