// Stand-in for the Unity engine (UnityEngine): game objects and their components.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfValue = true;
        internal bool isAsset;
        internal bool keepOnLoad;
        internal string tagValue = "Untagged";

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name)
        {
            this.name = name;
            // Every object starts with a RectTransform here; Unity gives a new GameObject a plain
            // Transform.
            RectTransform t = new RectTransform();
            t.owner = this;
            components.Add(t);
            Engine.Register(this);
        }

        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (Type type in components)
            {
                AddComponent(type);
            }
        }

        public Transform transform { get { return (Transform)components[0]; } }

        public GameObject gameObject { get { return this; } }

        public bool activeSelf { get { return activeSelfValue; } }

        public bool activeInHierarchy { get { return ActiveInTree && InScene; } }

        internal bool ActiveInTree
        {
            get { return activeSelfValue && (transform.parentT == null || transform.parentT.gameObject.ActiveInTree); }
        }

        internal bool InScene { get { return !destroyed && !transform.root.gameObject.isAsset; } }

        public void SetActive(bool value)
        {
            if (value == activeSelfValue)
            {
                return;
            }
            bool was = activeInHierarchy;
            activeSelfValue = value;
            if (was != activeInHierarchy)
            {
                Engine.ActiveChanged(this, !was);
            }
        }

        public bool CompareTag(string tag)
        {
            return tagValue == tag;
        }

        public static GameObject FindGameObjectWithTag(string tag)
        {
            // A tag that is not defined gives null in this stub, unlike Unity, which throws.
            return Engine.Objects.FirstOrDefault(o => o.activeInHierarchy && o.tagValue == tag);
        }

        public T GetComponent<T>()
        {
            return components.Where(c => !c.destroyed).OfType<T>().FirstOrDefault();
        }

        public T GetComponentInChildren<T>()
        {
            return transform.GetComponentsInChildren<T>(false).FirstOrDefault();
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        internal Component AddComponent(Type type)
        {
            Component c = (Component)Activator.CreateInstance(type, true);
            c.owner = this;
            components.Add(c);
            if (!Engine.Building)
            {
                FillPrefabFields(c);
            }
            Engine.Added(c);
            return c;
        }

        // Unity fills serialized references from scene and prefab files, which this project lacks:
        // each empty one gets the child named after the field, blank if there is none, holding that
        // component. In a scene being built this waits until the builder has set what it sets.
        internal void FillPrefabFields(Component c)
        {
            if (c.GetType().Assembly == typeof(Object).Assembly)
            {
                return;
            }
            HashSet<Type> ancestors = new HashSet<Type>();
            int depth = 0;
            for (Transform t = transform; t != null; t = t.parentT, depth++)
            {
                ancestors.UnionWith(t.gameObject.components.Where(x => !(x is Transform)).Select(x => x.GetType()));
            }
            // An object with four or more ancestors gets no fields filled.
            if (depth > 4)
            {
                return;
            }
            for (Type type = c.GetType(); type != typeof(MonoBehaviour) && type != null; type = type.BaseType)
            {
                foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    Type ft = f.FieldType;
                    if (IsSerialized(f) && f.GetValue(c) == null && !typeof(Object).IsAssignableFrom(ft))
                    {
                        f.SetValue(c, Blank(ft));
                        continue;
                    }
                    // A field typed as an abstract component, or as a component type already on
                    // this object or an ancestor, is left null, so a reference back up the tree
                    // makes no new child.
                    bool wanted = ft == typeof(GameObject) || (typeof(Component).IsAssignableFrom(ft) && !ft.IsAbstract && !ancestors.Contains(ft));
                    if (!wanted || !IsSerialized(f) || f.GetValue(c) != null)
                    {
                        continue;
                    }
                    Transform named = transform.Find(f.Name);
                    GameObject child = named != null ? named.gameObject : new GameObject(f.Name);
                    child.transform.SetParent(transform, false);
                    f.SetValue(c, ft == typeof(GameObject) ? (object)child
                        : typeof(Transform).IsAssignableFrom(ft) ? child.transform : child.components.FirstOrDefault(x => !x.destroyed && ft.IsInstanceOfType(x)) ?? child.AddComponent(ft));
                }
            }
        }
        // Unity never leaves a serialized string, array, list or serializable class null.
        private static object Blank(Type type)
        {
            if (type == typeof(string))
            {
                return "";
            }
            if (type.IsArray)
            {
                return Array.CreateInstance(type.GetElementType(), 0);
            }
            bool serializable = type.IsDefined(typeof(SerializableAttribute), false) || type.Assembly == typeof(Object).Assembly;
            if ((type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) || (serializable && !type.IsAbstract && !type.IsInterface))
            {
                return type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null
                    ? null : Activator.CreateInstance(type, true);
            }
            return null;
        }
    }

    public class Component : Object
    {
        internal GameObject owner;

        public GameObject gameObject { get { return owner; } }

        public Transform transform { get { return owner.transform; } }

        public override string name
        {
            get { return owner.name; }
            set { owner.name = value; }
        }

        public T GetComponent<T>()
        {
            return owner.GetComponent<T>();
        }

        public T GetComponentInChildren<T>()
        {
            return owner.GetComponentInChildren<T>();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> found = new List<T>();
            Collect(owner, includeInactive, found);
            return found.ToArray();
        }

        private static void Collect<T>(GameObject go, bool includeInactive, List<T> found)
        {
            if (!includeInactive && !go.ActiveInTree)
            {
                return;
            }
            found.AddRange(go.components.Where(c => !c.destroyed).OfType<T>());
            foreach (Transform child in go.transform.children)
            {
                Collect(child.gameObject, includeInactive, found);
            }
        }
    }

    public class Behaviour : Component
    {
        internal bool enabledValue = true;

        public bool enabled
        {
            get { return enabledValue; }
            set
            {
                if (value == enabledValue)
                {
                    return;
                }
                enabledValue = value;
                Engine.EnabledChanged(this);
            }
        }

        public bool isActiveAndEnabled { get { return enabledValue && owner.activeInHierarchy; } }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;
        internal bool started;

        /// <summary>
        /// Only these two coroutine calls exist here; Unity's MonoBehaviour also has StopCoroutine,
        /// a string form of StartCoroutine, and Invoke.
        /// </summary>
        public Coroutine StartCoroutine(System.Collections.IEnumerator routine)
        {
            return Engine.StartCoroutine(this, routine);
        }

        public void StopAllCoroutines()
        {
            Engine.StopCoroutines(this);
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            // No Awake or OnEnable is sent here, unlike Unity's CreateInstance, which sends both.
            return (T)Activator.CreateInstance(typeof(T), true);
        }
    }

    public class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }

        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }

        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }
    }
}
