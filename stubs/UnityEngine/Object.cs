// Engine stand-in: objects, components, behaviours, coroutines and the frame loop that the host runs.
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Defines no == operator, so a destroyed object never equals null as it does in Unity; only
    /// the destroyed flag shows it.
    /// </summary>
    public class Object
    {
        public string name;

        public static void Destroy(Object obj) {
            // Accepts only GameObjects and marks them at once, while Unity's Destroy also takes
            // components and delays destruction until after the current Update loop.
            GameObject gameObject = (GameObject)obj;
            gameObject.destroyed = true;
            Engine.routines.RemoveAll(r => r.owner.gameObject == gameObject);
        }

        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation) {
            GameObject copy = new GameObject(original.name);
            copy.activeSelf = original.activeSelf;
            copy.transform.position = position;
            foreach (Component component in original.components) {
                // MemberwiseClone is shallow: fields pointing at the original's components still
                // point there until code such as Block's Awake resets them, whereas Unity remaps
                // them to the copy.
                Component clone = (Component)component.MemberwiseClone();
                if (clone is MonoBehaviour behaviour) {
                    behaviour.awoken = behaviour.started = false;
                }
                clone.Cloned();
                copy.Attach(clone);
            }
            copy.WakeAll();
            return copy;
        }
    }

    public class GameObject : Object
    {
        public Transform transform;
        public bool activeSelf = true;
        public bool destroyed { get; internal set; }
        internal List<Component> components = new List<Component>();

        public GameObject(string name) {
            this.name = name;
            transform = new Transform { gameObject = this };
        }

        public T AddComponent<T>() where T : Component, new() {
            T component = new T();
            Attach(component);
            WakeAll();
            return component;
        }

        internal void Attach(Component component) {
            component.gameObject = this;
            components.Add(component);
            if (component is MonoBehaviour behaviour) {
                Engine.behaviours.Add(behaviour);
            }
        }

        internal void WakeAll() {
            foreach (Component component in components) {
                if (activeSelf && component is MonoBehaviour behaviour && !behaviour.awoken) {
                    behaviour.awoken = true;
                    behaviour.Call("Awake");
                }
            }
        }

        public T GetComponent<T>() where T : Component {
            foreach (Component component in components) {
                if (component is T found) {
                    return found;
                }
            }
            return null;
        }

        public void SetActive(bool value) {
            activeSelf = value;
            WakeAll();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject;
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() where T : Component {
            return gameObject.GetComponent<T>();
        }

        internal virtual void Cloned() { }
    }

    public class Transform : Component
    {
        public Vector3 position;
    }

    public class MonoBehaviour : Component
    {
        internal bool awoken, started;

        internal bool live => awoken && gameObject.activeSelf && !gameObject.destroyed;

        internal object Call(string method) {
            MethodInfo info = GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            return info?.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null);
        }

        public void StartCoroutine(string methodName) {
            Engine.Step(new Engine.Routine { owner = this, name = methodName, body = (IEnumerator)Call(methodName) });
        }

        public void StopCoroutine(string methodName) {
            Engine.routines.RemoveAll(r => r.owner == this && r.name == methodName);
        }
    }

    public static class Engine
    {
        internal class Routine
        {
            public MonoBehaviour owner;
            public string name;
            public IEnumerator body;
            public double due;
        }

        internal static List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static List<Routine> routines = new List<Routine>();
        public static double time;
        public static float deltaTime;

        public static void Reset() {
            behaviours.Clear();
            routines.Clear();
            time = 0;
            Input.mouseHeld = Input.wasHeld = false;
            Application.quitRequested = false;
        }

        public static void Frame(float seconds) {
            time += seconds;
            deltaTime = seconds;
            foreach (MonoBehaviour behaviour in behaviours.ToArray()) {
                if (behaviour.live && !behaviour.started) {
                    behaviour.started = true;
                    behaviour.Call("Start");
                }
            }
            foreach (MonoBehaviour behaviour in behaviours.ToArray()) {
                if (behaviour.live && behaviour.started) {
                    behaviour.Call("Update");
                }
            }
            foreach (Routine routine in routines.ToArray()) {
                if (routines.Contains(routine) && time >= routine.due - 1e-9) {
                    routines.Remove(routine);
                    Step(routine);
                }
            }
            behaviours.RemoveAll(b => b.gameObject.destroyed);
            Input.wasHeld = Input.mouseHeld;
        }

        internal static void Step(Routine routine) {
            if (routine.body.MoveNext()) {
                // A yield other than WaitForSeconds is due at once, so a coroutine started in
                // Update steps again in that frame's routine pass; Unity resumes it next frame.
                routine.due = time + ((routine.body.Current as WaitForSeconds)?.seconds ?? 0);
                routines.Add(routine);
            }
        }
    }
}
