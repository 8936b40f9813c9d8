// A plain stand-in for the Unity engine, not the engine itself: its object model as the game's
// scripts use it (objects, components, the transform tree, activation, messages, Instantiate and
// Destroy). Only the members that the scripts, the iTween replacement and the host call.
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

        /// <summary>
        /// Copies the object, its children and their components. A field that pointed inside the
        /// original points at the matching part of the copy. The copy is active under parent.
        /// </summary>
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation, Transform parent)
        {
            var copies = new Dictionary<Object, Object>();
            GameObject copy = Copy(original, copies);
            foreach (var component in copies.Values.OfType<Component>())
            {
                for (var type = component.GetType(); type != typeof(Component); type = type.BaseType)
                {
                    foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (field.GetValue(component) is Object value && copies.TryGetValue(value, out var mapped))
                        {
                            field.SetValue(component, mapped);
                        }
                    }
                }
            }
            copy.name = original.name + "(Clone)";
            copy.transform.parent = parent;
            copy.transform.position = position;
            copy.transform.localRotation = rotation;
            // The copy is always activated. Unity's Instantiate keeps the original's active state,
            // so an inactive prefab gives an inactive clone there.
            copy.SetActive(true);
            return copy;
        }

        static GameObject Copy(GameObject original, Dictionary<Object, Object> copies)
        {
            var copy = new GameObject(original.name) { tag = original.tag, activeSelf = false };
            copies[original] = copy;
            copies[original.transform] = copy.transform;
            copy.transform.localScale = original.transform.localScale;
            copy.transform.localEulerAngles = original.transform.localEulerAngles;
            foreach (var component in original.components.Skip(1))
            {
                // Every field is copied shallowly, private ones too; Unity's Instantiate copies
                // only serialized fields.
                var clone = (Component)component.MemberwiseCopy();
                clone.go = copy;
                if (clone is MonoBehaviour behaviour)
                {
                    behaviour.awake = false;
                }
                copy.components.Add(clone);
                copies[component] = clone;
            }
            foreach (var child in original.transform.children)
            {
                var childCopy = Copy(child.gameObject, copies);
                childCopy.activeSelf = child.gameObject.activeSelf;
                childCopy.transform.parent = copy.transform;
                childCopy.transform.localPosition = child.localPosition;
            }
            return copy;
        }

        internal object MemberwiseCopy() => MemberwiseClone();

        /// <summary>
        /// Takes effect at once. Unity destroys at the end of the frame and calls OnDisable and
        /// OnDestroy, which this stub never calls.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj is Component component)
            {
                component.go.components.Remove(component);
                return;
            }
            var go = (GameObject)obj;
            go.SetActive(false);
            go.transform.parent = null;
            Host.Stop(go, true);
            Forget(go.transform);
        }

        static void Forget(Transform transform)
        {
            GameObject.all.Remove(transform.gameObject);
            foreach (var child in transform.children)
            {
                Forget(child);
            }
        }
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelf = true;
        /// <summary>
        /// Any string is accepted; Unity throws when a tag that is not defined in the project is
        /// assigned.
        /// </summary>
        public string tag;

        public GameObject(string name)
        {
            this.name = name;
            components.Add(new Transform { go = this });
            all.Add(this);
        }

        public Transform transform => (Transform)components[0];

        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { go = this };
            components.Add(component);
            if (activeInHierarchy && component is MonoBehaviour behaviour)
            {
                behaviour.Enable();
            }
            return component;
        }

        public T GetComponent<T>() where T : Component => components.OfType<T>().FirstOrDefault();

        public void SetActive(bool value)
        {
            bool was = activeInHierarchy;
            activeSelf = value;
            Activated(was);
        }

        /// <summary>Wakes or stops what lies under this object when its activeInHierarchy changed.</summary>
        internal void Activated(bool was)
        {
            if (was && !activeInHierarchy)
            {
                Host.Stop(this, false);
            }
            else if (!was && activeInHierarchy)
            {
                Wake();
            }
        }

        void Wake()
        {
            foreach (var behaviour in components.OfType<MonoBehaviour>().ToList())
            {
                if (!activeInHierarchy)
                {
                    return;
                }
                behaviour.Enable();
            }
            foreach (var child in transform.children.ToList())
            {
                if (activeInHierarchy && child.gameObject.activeSelf)
                {
                    child.gameObject.Wake();
                }
            }
        }

        /// <summary>Calls the method of that name, private too, on every behaviour of this object.</summary>
        public void SendMessage(string methodName) => Send(methodName, null);

        /// <summary>
        /// A method name that no behaviour has is skipped silently; Unity's SendMessage logs an
        /// error when no receiver is found.
        /// </summary>
        internal void Send(string methodName, object value)
        {
            foreach (var behaviour in components.OfType<MonoBehaviour>().ToList())
            {
                behaviour.Call(methodName, value);
            }
        }
    }

    public class Component : Object
    {
        internal GameObject go;
        public GameObject gameObject => go;
        public Transform transform => go.transform;
        public override string name { get => go.name; set => go.name = value; }
        public T GetComponent<T>() where T : Component => go.GetComponent<T>();
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// A plain field: changing it calls neither OnEnable nor OnDisable, unlike Unity, which
        /// calls them.
        /// </summary>
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        internal bool awake;

        /// <summary>
        /// Only Awake and OnEnable are called; Unity also calls Start before a behaviour's first
        /// Update.
        /// </summary>
        internal void Enable()
        {
            if (!awake)
            {
                awake = true;
                Call("Awake", null);
            }
            if (enabled)
            {
                Call("OnEnable", null);
            }
        }

        /// <summary>Calls a method by name; one that returns IEnumerator runs as a coroutine.</summary>
        internal void Call(string methodName, object value)
        {
            var key = (GetType(), methodName);
            if (!methods.TryGetValue(key, out var method))
            {
                methods[key] = method = GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            }
            if (method == null)
            {
                return;
            }
            var args = method.GetParameters().Length == 0 ? null : new[] { value };
            if (method.Invoke(this, BindingFlags.DoNotWrapExceptions, null, args, null) is IEnumerator routine)
            {
                StartCoroutine(routine);
            }
        }

        public void StartCoroutine(IEnumerator routine) => Host.Resume(new Host.Timer { owner = this, routine = routine });

        public void Invoke(string methodName, float time) => Host.timers.Add(new Host.Timer { owner = this, method = methodName, at = Host.now + time - 1e-5 });

        public void CancelInvoke(string methodName) => Host.timers.RemoveAll(t => t.owner == this && t.method == methodName);
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        Transform parentTransform;
        public Vector3 localPosition, localEulerAngles;
        public Vector3 localScale = Vector3.one;
        public Quaternion localRotation = Quaternion.identity;

        public Vector3 eulerAngles { get => localEulerAngles; set => localEulerAngles = value; }

        /// <summary>World position: the parent's plus localPosition; rotation and scale are not applied.</summary>
        public Vector3 position
        {
            get => parentTransform == null ? localPosition : parentTransform.position + localPosition;
            set => localPosition = parentTransform == null ? value : value - parentTransform.position;
        }

        /// <summary>Keeps the world position and makes this the new parent's last child.</summary>
        public Transform parent
        {
            get => parentTransform;
            set
            {
                Vector3 world = position;
                bool was = gameObject.activeInHierarchy;
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
                position = world;
                gameObject.Activated(was);
            }
        }

        public int childCount => children.Count;

        public Transform GetChild(int index) => children[index];

        internal bool IsUnder(Transform other) => this == other || (parentTransform != null && parentTransform.IsUnder(other));
    }
}
