// Stand-in for the Unity engine's object model, hierarchy and frame loop (UnityEngine), for building
// and running the plug-in without the engine. Nothing is drawn; objects live in plain lists.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private static int lastId;
        private readonly int id = ++lastId;
        internal bool destroyed;

        public virtual string name { get; set; }

        public int GetInstanceID() { return id; }

        // A destroyed object compares equal to null, as in the engine.
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = (object)a == null || a.destroyed, bNull = (object)b == null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public override bool Equals(object other) { return ReferenceEquals(this, other); }
        public override int GetHashCode() { return id; }
        public override string ToString() { return name; }

        internal virtual void OnDestroy() { destroyed = true; }

        public static void Destroy(Object target)
        {
            // Unlike Unity, which destroys an object only after the current frame's update loop,
            // this stub marks it destroyed at once, so it compares equal to null straight after
            // the call.
            if (target != null) target.OnDestroy();
        }

        /// <summary>
        /// A member-wise copy for ScriptableObjects; arrays and [Serializable] plain-class fields are
        /// copied too, so the copy owns them.
        /// </summary>
        public static T Instantiate<T>(T original) where T : Object
        {
            // Unlike Unity, the copy here never runs a constructor, so a copied GameObject is not
            // added to the object list and no find or frame step ever sees it, where Unity's clone
            // of a scene object is a live object in the scene.
            var copy = (T)Copy(original);
            copy.name = original.name + "(Clone)";
            return copy;
        }

        private static object Copy(object value)
        {
            object copy = value.GetType().GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(value, null);
            var copied = copy as Object;
            if (copied != null) typeof(Object).GetField("id", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(copied, ++lastId);
            for (Type type = value.GetType(); type != null; type = type.BaseType)
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    object member = field.GetValue(value);
                    if (member is Array) field.SetValue(copy, ((Array)member).Clone());
                    else if (member != null && !(member is Object) && field.FieldType.IsClass && field.FieldType.IsSerializable && !(member is string))
                        field.SetValue(copy, Copy(member));
                }
            return copy;
        }

        /// <summary>
        /// Live components of type T on active objects.
        /// </summary>
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return GameObject.all.Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<T>().ToArray();
        }
    }

    public class ScriptableObject : Object
    {
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        private bool activeSelf = true;

        public GameObject(string name)
        {
            this.name = name;
            var transform = new Transform();
            transform.gameObject = this;
            components.Add(transform);
            all.Add(this);
        }

        public Transform transform { get { return (Transform)components[0]; } }
        public bool activeInHierarchy { get { return activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }
        /// <summary>
        /// Only the flag changes: Unity sends OnEnable or OnDisable to the object's behaviours, and
        /// this stub sends neither.
        /// </summary>
        public void SetActive(bool value) { activeSelf = value; }

        /// <summary>
        /// Awake runs at once, before AddComponent returns, as in the engine.
        /// </summary>
        public T AddComponent<T>() where T : Component
        {
            var component = (T)Activator.CreateInstance(typeof(T), true);
            component.gameObject = this;
            components.Add(component);
            // Unity also sends OnEnable right after Awake, and Start before the behaviour's first
            // Update; this stub sends only Awake here, and its frame step never sends OnEnable or
            // Start.
            Engine.Send(component, "Awake");
            return component;
        }

        public T GetComponent<T>() { return components.OfType<T>().FirstOrDefault(); }

        internal override void OnDestroy()
        {
            base.OnDestroy();
            foreach (Transform child in transform.children.ToArray()) Destroy(child.gameObject);
            // Unity sends OnDestroy to each destroyed behaviour; here the components are only
            // flagged as destroyed, and no OnDestroy message is sent.
            foreach (Component component in components) component.destroyed = true;
            if (transform.parent != null) transform.parent.children.Remove(transform);
            all.Remove(this);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public override string name { get { return gameObject.name; } set { gameObject.name = value; } }

        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
        public T[] GetComponents<T>() { return gameObject.components.OfType<T>().ToArray(); }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var found = new List<T>();
            Collect(transform, includeInactive, found);
            return found.ToArray();
        }

        private static void Collect<T>(Transform at, bool includeInactive, List<T> found)
        {
            if (!includeInactive && !at.gameObject.activeInHierarchy) return;
            found.AddRange(at.gameObject.components.OfType<T>());
            foreach (Transform child in at.children) Collect(child, includeInactive, found);
        }

        public T GetComponentInParent<T>()
        {
            for (Transform at = transform; at != null; at = at.parent)
            {
                T found = at.GetComponent<T>();
                if (found != null) return found;
            }
            return default(T);
        }

        internal override void OnDestroy()
        {
            base.OnDestroy();
            gameObject.components.Remove(this);
        }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
        public bool isActiveAndEnabled { get { return this != null && enabled && gameObject.activeInHierarchy; } }
    }

    public class MonoBehaviour : Behaviour
    {
    }

    public sealed class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        private Transform parentTransform;
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        internal Transform() { }

        public Transform parent { get { return parentTransform; } set { SetParent(value, true); } }
        public int childCount { get { return children.Count; } }
        public Transform GetChild(int index) { return children[index]; }

        public Vector3 position
        {
            get { return parent == null ? localPosition : parent.TransformPoint(localPosition); }
            set { localPosition = parent == null ? value : parent.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return parent == null ? localRotation : parent.rotation * localRotation; }
            set { localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value; }
        }

        public Vector3 lossyScale { get { return parent == null ? localScale : Vector3.Scale(parent.lossyScale, localScale); } }

        public Vector3 TransformPoint(Vector3 point)
        {
            Vector3 inParent = localPosition + localRotation * Vector3.Scale(localScale, point);
            return parent == null ? inParent : parent.TransformPoint(inParent);
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 inParent = parent == null ? point : parent.InverseTransformPoint(point);
            Vector3 local = Quaternion.Inverse(localRotation) * (inParent - localPosition);
            return new Vector3(local.x / localScale.x, local.y / localScale.y, local.z / localScale.z);
        }

        public void SetParent(Transform value, bool worldPositionStays)
        {
            Vector3 worldPosition = position, worldScale = lossyScale;
            Quaternion worldRotation = rotation;
            if (parentTransform != null) parentTransform.children.Remove(this);
            parentTransform = value;
            if (value != null) value.children.Add(this);
            if (!worldPositionStays) return;
            position = worldPosition;
            rotation = worldRotation;
            Vector3 parentScale = value == null ? Vector3.one : value.lossyScale;
            localScale = new Vector3(worldScale.x / parentScale.x, worldScale.y / parentScale.y, worldScale.z / parentScale.z);
        }

        /// <summary>
        /// Finds a descendant by a path of child names such as "Rigidbodies/Head".
        /// </summary>
        public Transform Find(string path)
        {
            Transform at = this;
            foreach (string part in path.Split('/'))
            {
                at = at.children.FirstOrDefault(c => c.name == part);
                if (at == null) return null;
            }
            return at;
        }

        public bool IsChildOf(Transform other)
        {
            for (Transform at = this; at != null; at = at.parent)
                if (at == other) return true;
            return false;
        }
    }

    public static class Time
    {
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static int frameCount { get; private set; }

        internal static void Advance(float seconds)
        {
            frameCount++;
            unscaledDeltaTime = seconds;
            unscaledTime += seconds;
        }
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
        public static void LogWarning(object message) { Console.WriteLine(message); }
        public static void LogError(object message) { Console.WriteLine(message); }
    }

    public sealed class Camera : Behaviour
    {
        /// <summary>
        /// Unity returns the first enabled camera tagged MainCamera; this stub has no tags and
        /// takes the first enabled camera on an active object, in the order the objects were made.
        /// </summary>
        public static Camera main { get { return FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled); } }
    }

    /// <summary>
    /// The engine's frame loop: the one call a host makes to run frames.
    /// </summary>
    public static class Engine
    {
        /// <summary>
        /// Runs one frame of the given length: Update, then LateUpdate, on each live enabled behaviour
        /// of an active object, then OnGUI for a Layout and a Repaint event.
        /// </summary>
        public static void Step(float seconds)
        {
            Time.Advance(seconds);
            // Unlike Unity's frame, no Start, FixedUpdate or physics step runs here, only these
            // two messages and the OnGUI passes below.
            foreach (string message in new[] { "Update", "LateUpdate" })
                foreach (Behaviour behaviour in Object.FindObjectsOfType<Behaviour>())
                    if (behaviour.isActiveAndEnabled) Send(behaviour, message);
            foreach (EventType type in new[] { EventType.Layout, EventType.Repaint })
            {
                Event.current = new Event { type = type };
                foreach (Behaviour behaviour in Object.FindObjectsOfType<Behaviour>())
                    if (behaviour.isActiveAndEnabled) Send(behaviour, "OnGUI");
            }
            Event.current = null;
        }

        /// <summary>
        /// Destroys every object, for a host that starts a new game in the same process.
        /// </summary>
        public static void Reset()
        {
            foreach (GameObject gameObject in GameObject.all.ToArray()) Object.Destroy(gameObject);
        }

        /// <summary>
        /// Calls a message method found by name, private ones included. Like the engine, an exception
        /// is logged and the frame goes on.
        /// </summary>
        internal static void Send(Component target, string message)
        {
            for (Type type = target.GetType(); type != null; type = type.BaseType)
            {
                MethodInfo method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (method == null) continue;
                try
                {
                    method.Invoke(target, null);
                }
                catch (TargetInvocationException e)
                {
                    Debug.LogError(e.InnerException);
                }
                return;
            }
        }
    }
}
