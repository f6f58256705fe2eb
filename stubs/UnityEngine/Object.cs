// Stand-in for the Unity engine (UnityEngine): objects, components, game objects and transforms.
// A plain replacement with only the members that this project calls; the host program builds the
// scene in code and sends the engine's messages (Awake, Update, FixedUpdate, ...) itself.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        static int nextInstanceID;
        readonly int instanceID = ++nextInstanceID;
        bool destroyed;

        public virtual string name { get; set; }

        public int GetInstanceID() => instanceID;

        /// <summary>
        /// Destroys the object at once; a destroyed object compares equal to null, as in Unity.
        /// </summary>
        public static void Destroy(Object obj) => obj.MarkDestroyed();

        internal virtual void MarkDestroyed() => destroyed = true;

        static bool IsNull(Object obj) => ReferenceEquals(obj, null) || obj.destroyed;

        public static implicit operator bool(Object obj) => !IsNull(obj);
        public static bool operator ==(Object a, Object b) => IsNull(a) ? IsNull(b) : !IsNull(b) && ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        /// <summary>
        /// Compares references only; Unity's Equals, like its == operator, also treats a destroyed
        /// object as equal to null.
        /// </summary>
        public override bool Equals(object other) => ReferenceEquals(this, other);
        public override int GetHashCode() => instanceID;
        /// <summary>
        /// Gives only the name, while Unity's ToString adds the type name in parentheses after it.
        /// </summary>
        public override string ToString() => name;
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public T[] GetComponentsInChildren<T>(bool includeInactive) =>
            gameObject.SelfAndChildren(includeInactive).SelectMany(child => child.components.OfType<T>()).ToArray();
    }

    public class MonoBehaviour : Component
    {
    }

    public sealed class GameObject : Object
    {
        static readonly List<GameObject> live = new List<GameObject>();
        static readonly Dictionary<(Type, string), MethodInfo> messageMethods = new Dictionary<(Type, string), MethodInfo>();

        internal readonly List<Component> components = new List<Component>();
        bool active = true;

        public int layer;
        public string tag = "Untagged";

        public GameObject(string name)
        {
            this.name = name;
            transform = Add(new Transform());
            live.Add(this);
        }

        public Transform transform { get; }
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// Only flips the flag: unlike Unity, no OnEnable or OnDisable is sent to the object's
        /// scripts.
        /// </summary>
        public void SetActive(bool value) => active = value;

        public T AddComponent<T>() where T : Component, new() => Add(new T());

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        /// <summary>
        /// Calls the method of that name, public or private, on every script of an active object.
        /// </summary>
        public void SendMessage(string methodName, object value = null)
        {
            if (!activeInHierarchy)
            {
                return;
            }

            foreach (var behaviour in components.OfType<MonoBehaviour>().ToArray())
            {
                var key = (behaviour.GetType(), methodName);
                if (!messageMethods.TryGetValue(key, out var method))
                {
                    method = messageMethods[key] = key.Item1.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                }

                method?.Invoke(behaviour, method.GetParameters().Length == 0 ? null : new[] { value });
            }
        }

        /// <summary>
        /// The components of type T on every live object that is active in the hierarchy.
        /// </summary>
        internal static IEnumerable<T> Live<T>() => live.Where(go => go.activeInHierarchy).SelectMany(go => go.components.OfType<T>()).ToArray();

        internal IEnumerable<GameObject> SelfAndChildren(bool includeInactive)
        {
            if (!includeInactive && !active)
            {
                return Enumerable.Empty<GameObject>();
            }

            return new[] { this }.Concat(transform.children.SelectMany(child => child.gameObject.SelfAndChildren(includeInactive)));
        }

        internal override void MarkDestroyed()
        {
            base.MarkDestroyed();
            live.Remove(this);
            foreach (var component in components)
            {
                component.MarkDestroyed();
            }
            foreach (var child in transform.children)
            {
                child.gameObject.MarkDestroyed();
            }
        }

        T Add<T>(T component) where T : Component
        {
            component.gameObject = this;
            components.Add(component);
            return component;
        }
    }

    public sealed class Transform : Component
    {
        Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        /// <summary>
        /// Setting the parent keeps the world position and rotation.
        /// </summary>
        public Transform parent
        {
            get => parentTransform;
            set
            {
                var (worldPosition, worldRotation) = (position, rotation);
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
                SetPositionAndRotation(worldPosition, worldRotation);
            }
        }

        public Vector3 position
        {
            // The parent's scale plays no part here, unlike Unity, where a parent's scale also
            // scales the child's local position.
            get => parent == null ? localPosition : parent.position + parent.rotation * localPosition;
            set => localPosition = parent == null ? value : Quaternion.Inverse(parent.rotation) * (value - parent.position);
        }

        public Quaternion rotation
        {
            get => parent == null ? localRotation : parent.rotation * localRotation;
            set => localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value;
        }

        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 right => rotation * Vector3.right;

        public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
        {
            this.position = position;
            this.rotation = rotation;
        }

        public void LookAt(Transform target) => rotation = Quaternion.LookRotation(target.position - position);
    }
}
