// Stand-in for the game engine (Unity): objects, game objects, components and behaviours.
// Written from the game scripts' calls; the loop that drives them is Runner.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
    public enum HideFlags { DontSave }

    public class Object {
        static int lastId;
        readonly int id = ++lastId;
        internal bool destroyed;
        string objectName;

        public virtual string name { get { return objectName; } set { objectName = value; } }
        public HideFlags hideFlags { get; set; }

        public int GetInstanceID() { return id; }

        static bool Alive(Object o) { return !ReferenceEquals(o, null) && !o.destroyed; }

        /// <summary>
        /// A destroyed object compares equal to null.
        /// </summary>
        public static bool operator ==(Object a, Object b) {
            if (!Alive(a) || !Alive(b)) return !Alive(a) && !Alive(b);
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return Alive(o); }
        /// <summary>
        /// Here a destroyed object's Equals(null) is false; in Unity Equals uses the same null
        /// check as ==.
        /// </summary>
        public override bool Equals(object o) { return ReferenceEquals(this, o); }
        public override int GetHashCode() { return id; }

        /// <summary>
        /// Only a GameObject can be cloned here; Unity also clones from a component and returns the
        /// clone's component.
        /// </summary>
        public static Object Instantiate(Object original, Transform parent) { return Runner.Clone((GameObject)original, parent, false, Vector3.zero, Quaternion.identity); }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Runner.Clone((GameObject)original, null, true, position, rotation); }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) { return Runner.Clone((GameObject)original, parent, true, position, rotation); }

        /// <summary>
        /// The scripts of that type on active objects of the loaded scenes.
        /// </summary>
        public static T[] FindObjectsOfType<T>() where T : Component { return Runner.Live<T>().ToArray(); }

        /// <summary>
        /// Takes effect at the end of the frame.
        /// </summary>
        public static void Destroy(Object obj) { Runner.Destroy(obj); }

        public static void DontDestroyOnLoad(Object obj) {
            GameObject go = obj as GameObject ?? ((Component)obj).gameObject;
            go.transform.root.gameObject.keep = true;
        }
    }

    public sealed class GameObject : Object {
        internal readonly List<Component> components = new List<Component>();
        internal bool self = true;
        internal bool keep;
        internal bool asset;
        /// <summary>
        /// Any tag string is accepted here; Unity throws when setting a tag not defined in the
        /// project.
        /// </summary>
        public string tag = "Untagged";

        public GameObject() : this("New Game Object") {
        }

        public GameObject(string name) {
            this.name = name;
            transform = new Transform();
            transform.Attach(this);
            Runner.objects.Add(this);
        }

        public Transform transform { get; private set; }
        public bool activeSelf { get { return self; } }
        public bool activeInHierarchy { get { return self && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }

        /// <summary>
        /// In a loaded scene rather than a prefab asset, and not destroyed.
        /// </summary>
        internal bool live { get { return !destroyed && !transform.root.gameObject.asset; } }

        public void SetActive(bool value) {
            self = value;
            if (value) Runner.Activate(this);
            else Runner.Deactivate(this);
        }

        public static GameObject Find(string name) {
            return Runner.objects.FirstOrDefault(g => g.name == name && g.live && g.activeInHierarchy);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type type) {
            Component c = (Component)Activator.CreateInstance(type);
            Runner.SerializedDefaults(c);
            c.Attach(this);
            if (live && activeInHierarchy) Runner.Activate(this);
            return c;
        }

        public T GetComponent<T>() {
            foreach (Component c in components) {
                if (c is T t && !c.destroyed) return t;
            }
            return default(T);
        }

        public T[] GetComponents<T>() { return components.Where(c => !c.destroyed).OfType<T>().ToArray(); }

        public T GetComponentInParent<T>() {
            for (Transform t = transform; t != null; t = t.parent) {
                T found = t.gameObject.GetComponent<T>();
                if (found != null) return found;
            }
            return default(T);
        }

        public T[] GetComponentsInChildren<T>() {
            return transform.Subtree().SelectMany(t => t.gameObject.GetComponents<T>()).ToArray();
        }
    }

    public class Component : Object {
        GameObject owner;
        internal bool awoken, started, onEnabled;

        /// <summary>
        /// Not a behaviour, or an enabled one.
        /// </summary>
        internal bool isOn { get { Behaviour b = this as Behaviour; return ReferenceEquals(b, null) || b.enabled; } }

        internal void Attach(GameObject go) {
            owner = go;
            go.components.Add(this);
        }

        public GameObject gameObject { get { return owner; } }
        public Transform transform { get { return owner.transform; } }
        public override string name { get { return owner.name; } set { owner.name = value; } }

        public T GetComponent<T>() { return owner.GetComponent<T>(); }
        public T[] GetComponents<T>() { return owner.GetComponents<T>(); }
        public T GetComponentInParent<T>() { return owner.GetComponentInParent<T>(); }
        public T[] GetComponentsInChildren<T>() { return owner.GetComponentsInChildren<T>(); }
    }

    public class Behaviour : Component {
        bool isEnabled = true;

        public bool enabled {
            get { return isEnabled; }
            set {
                isEnabled = value;
                if (value) Runner.Activate(gameObject);
                else onEnabled = false;
            }
        }
    }

    public class MonoBehaviour : Behaviour {
        public Coroutine StartCoroutine(IEnumerator routine) {
            Coroutine c = new Coroutine { routine = routine, owner = this };
            Runner.coroutines.Add(c);
            Runner.StepCoroutine(c);
            return c;
        }

        public void StopCoroutine(Coroutine routine) {
            if (routine != null) routine.done = true;
        }
    }

    public class YieldInstruction {
    }

    public sealed class Coroutine : YieldInstruction {
        internal IEnumerator routine;
        internal MonoBehaviour owner;
        internal float wakeAt;
        internal bool done;
    }

    public sealed class WaitForSeconds : YieldInstruction {
        internal float seconds;

        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute {
        /// <summary>
        /// The type is ignored, so AddComponent adds no required component; Unity adds it
        /// automatically.
        /// </summary>
        public RequireComponent(Type type) { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : Attribute {
        public RangeAttribute(float min, float max) { }
    }
}
