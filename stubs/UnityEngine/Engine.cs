// Stand-in for the Unity engine's scene objects and player loop, not the engine: the host (example/)
// hands it a scene builder and runs frames; it follows the engine's rules for Awake, Start, Update,
// coroutines and level loads that the game's scripts rely on.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// The player loop: loads levels through the host's builder and runs frames.
    /// </summary>
    public static class Engine
    {
        internal static readonly List<GameObject> Objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> Behaviours = new List<MonoBehaviour>();
        internal static bool Loading;
        internal static int PendingLevel = -1;

        /// <summary>
        /// The host's part: makes the objects of a level.
        /// </summary>
        public static Action<int> Builder { get; set; }

        public static bool Running { get; internal set; } = true;

        /// <summary>
        /// Destroys the loaded scene, builds the level, then wakes what is active, in the order added.
        /// </summary>
        public static void Load(int level)
        {
            foreach (var behaviour in Behaviours.ToArray())
            {
                if (behaviour.Awoken)
                {
                    behaviour.Call("OnDestroy");
                }
            }
            Objects.Clear();
            Behaviours.Clear();
            Loading = true;
            Builder(level);
            Loading = false;
            Console.WriteLine("[Engine] level " + level + " loaded");
            WakeActive(null);
        }

        /// <summary>
        /// Wakes the components under root (all when null) that are active for the first time.
        /// </summary>
        internal static void WakeActive(GameObject root)
        {
            foreach (var behaviour in Behaviours.ToArray())
            {
                if (!behaviour.Awoken && behaviour.gameObject.activeInHierarchy && (root == null || behaviour.transform.IsChildOf(root.transform)))
                {
                    behaviour.Awoken = true;
                    behaviour.Call("Awake");
                }
            }
        }

        /// <summary>
        /// One frame: Start where due, Update, coroutines, then a level load asked for meanwhile.
        /// </summary>
        public static void Frame(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            Time.frameCount++;
            var live = Behaviours.Where(b => b.Awoken && b.enabled && b.gameObject.activeInHierarchy).ToArray();
            foreach (var behaviour in live.Where(b => !b.Started))
            {
                behaviour.Started = true;
                behaviour.Call("Start");
            }
            foreach (var behaviour in live)
            {
                behaviour.Call("Update");
            }
            foreach (var behaviour in Behaviours.ToArray())
            {
                if (behaviour.gameObject.activeInHierarchy)
                {
                    behaviour.StepCoroutines();
                }
            }
            if (PendingLevel >= 0)
            {
                var level = PendingLevel;
                PendingLevel = -1;
                Load(level);
            }
        }
    }

    public class Object
    {
        private string ownName;

        public virtual string name { get { return ownName; } set { ownName = value; } }

        public static T FindObjectOfType<T>() where T : Object
        {
            return FindObjectsOfType<T>().FirstOrDefault();
        }

        /// <summary>
        /// Components of the loaded scene's active objects, in the order the objects were made.
        /// </summary>
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return Engine.Objects.Where(o => o.activeInHierarchy).SelectMany(o => o.Components).OfType<T>().ToArray();
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> Components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            activeSelf = true;
            transform = AddComponent<Transform>();
            Engine.Objects.Add(this);
        }

        public Transform transform { get; private set; }

        public bool activeSelf { get; private set; }

        public bool activeInHierarchy
        {
            get { return activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        /// <summary>
        /// Activating wakes the components that become active for the first time, as the engine does.
        /// </summary>
        public void SetActive(bool value)
        {
            activeSelf = value;
            if (value && !Engine.Loading)
            {
                Engine.WakeActive(this);
            }
        }

        public T GetComponent<T>() where T : class
        {
            return Components.OfType<T>().FirstOrDefault();
        }

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T();
            component.gameObject = this;
            Components.Add(component);
            var behaviour = component as MonoBehaviour;
            if (behaviour != null)
            {
                Engine.Behaviours.Add(behaviour);
                if (!Engine.Loading)
                {
                    Engine.WakeActive(this);
                }
            }
            return component;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform { get { return gameObject.transform; } }

        public override string name { get { return gameObject.name; } set { gameObject.name = value; } }

        public T GetComponent<T>() where T : class
        {
            return gameObject.GetComponent<T>();
        }
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        private readonly List<Coroutine> Coroutines = new List<Coroutine>();

        internal bool Awoken;
        internal bool Started;

        /// <summary>
        /// Runs the routine to its first yield at once, as the engine does.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine { Routine = routine };
            Coroutines.Add(coroutine);
            Step(coroutine);
            return coroutine;
        }

        /// <summary>
        /// Stops the coroutine running this very enumerator; a new one from the same method matches none.
        /// </summary>
        public void StopCoroutine(IEnumerator routine)
        {
            Coroutines.RemoveAll(c => c.Routine == routine);
        }

        internal void StepCoroutines()
        {
            foreach (var coroutine in Coroutines.ToArray())
            {
                if (Time.frameCount >= coroutine.ResumeFrame && Time.time >= coroutine.ResumeTime)
                {
                    Step(coroutine);
                }
            }
        }

        private void Step(Coroutine coroutine)
        {
            bool more;
            try
            {
                more = coroutine.Routine.MoveNext();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
                more = false;
            }
            if (!more)
            {
                Coroutines.Remove(coroutine);
                return;
            }
            var wait = coroutine.Routine.Current as WaitForSeconds;
            coroutine.ResumeFrame = Time.frameCount + 1;
            coroutine.ResumeTime = wait != null ? Time.time + wait.Seconds : 0f;
        }

        /// <summary>
        /// Calls a message method (Awake, Start, Update, OnDestroy) if the script has one; an exception
        /// is printed and the loop goes on, as in the engine's console.
        /// </summary>
        internal void Call(string message)
        {
            var method = GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            if (method == null)
            {
                return;
            }
            try
            {
                method.Invoke(this, null);
            }
            catch (TargetInvocationException e)
            {
                Console.Error.WriteLine(e.InnerException);
            }
        }
    }

    public class Coroutine
    {
        internal IEnumerator Routine;
        internal int ResumeFrame;
        internal float ResumeTime;
    }

    public class Transform : Component
    {
        private readonly List<Transform> Children = new List<Transform>();
        private Transform parentTransform;

        public Transform parent
        {
            get { return parentTransform; }
            set
            {
                if (parentTransform != null)
                {
                    parentTransform.Children.Remove(this);
                }
                parentTransform = value;
                if (value != null)
                {
                    value.Children.Add(this);
                }
            }
        }

        public int childCount { get { return Children.Count; } }

        public Vector3 localScale { get; set; } = new Vector3(1f, 1f, 1f);

        /// <summary>
        /// True for this transform and those under parent.
        /// </summary>
        public bool IsChildOf(Transform parent)
        {
            return this == parent || (parentTransform != null && parentTransform.IsChildOf(parent));
        }

        public Transform GetChild(int index)
        {
            return Children[index];
        }

        /// <summary>
        /// A direct child by name, or null.
        /// </summary>
        public Transform FindChild(string name)
        {
            return Children.FirstOrDefault(c => c.name == name);
        }
    }
}
