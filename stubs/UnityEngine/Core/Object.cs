// Stand-in for the Unity engine (UnityEngine): objects, their lifetime and cloning.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        private string objectName = "";
        private static int lastInstanceId;
        private readonly int instanceId = System.Threading.Interlocked.Increment(ref lastInstanceId);

        public int GetInstanceID()
        {
            return instanceId;
        }

        public virtual string name
        {
            get { return objectName; }
            set { objectName = value; }
        }

        public static implicit operator bool(Object exists)
        {
            return !IsNull(exists);
        }

        public static bool operator ==(Object x, Object y)
        {
            bool xNull = IsNull(x);
            bool yNull = IsNull(y);
            if (xNull || yNull)
            {
                return xNull && yNull;
            }
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y)
        {
            return !(x == y);
        }

        public override bool Equals(object other)
        {
            return other == null ? IsNull(this) : other is Object && this == (Object)other;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }

        private static bool IsNull(Object o)
        {
            return ReferenceEquals(o, null) || o.destroyed;
        }

        /// <summary>
        /// Only the form without a delay; Unity also has Destroy(obj, t) and DestroyImmediate.
        /// </summary>
        public static void Destroy(Object obj)
        {
            Engine.Destroy(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target is Component ? ((Component)target).gameObject : target as GameObject;
            if (go != null)
            {
                // Called on a child, this keeps the child's whole root; Unity applies
                // DontDestroyOnLoad only to root objects and warns for a child.
                go.transform.root.gameObject.keepOnLoad = true;
            }
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            List<T> found = new List<T>();
            foreach (GameObject go in Engine.Objects.Where(o => o.activeInHierarchy))
            {
                if (go is T)
                {
                    found.Add(go as T);
                }
                found.AddRange(go.components.OfType<T>());
            }
            return found.ToArray();
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Clone(original);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            T clone = (T)Clone(original);
            Transform t = clone is GameObject ? ((GameObject)(Object)clone).transform : clone is Component ? ((Component)(Object)clone).transform : null;
            if (t != null)
            {
                t.position = position;
                t.rotation = rotation;
            }
            return clone;
        }

        private static Object Clone(Object original)
        {
            if (IsNull(original))
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject source = original is Component ? ((Component)original).gameObject : original as GameObject;
            if (source == null)
            {
                // Every field is copied shallowly, the instance id too, so the copy shares
                // collections and GetInstanceID with the original; Unity copies through
                // serialization and gives the copy its own id.
                Object copy = (Object)original.MemberwiseClone();
                copy.name = original.name + "(Clone)";
                return copy;
            }
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            List<Component> pairs = new List<Component>();
            GameObject root = CloneTree(source, null, map, pairs);
            root.name = source.name + "(Clone)";
            for (int i = 0; i < pairs.Count; i += 2)
            {
                CopyFields(pairs[i], pairs[i + 1], map);
            }
            Engine.Activate(root);
            return map[original];
        }

        private static GameObject CloneTree(GameObject source, Transform parent, Dictionary<Object, Object> map, List<Component> pairs)
        {
            GameObject clone = new GameObject(source.name);
            clone.activeSelfValue = source.activeSelfValue;
            clone.tagValue = source.tagValue;
            if (parent != null)
            {
                clone.transform.SetParent(parent, false);
            }
            map[source] = clone;
            foreach (Component c in source.components)
            {
                Component d = c is Transform ? clone.transform : (Component)Activator.CreateInstance(c.GetType(), true);
                if (!(c is Transform))
                {
                    d.owner = clone;
                    clone.components.Add(d);
                }
                map[c] = d;
                pairs.Add(c);
                pairs.Add(d);
            }
            foreach (Transform child in source.transform.children.ToList())
            {
                CloneTree(child.gameObject, clone.transform, map, pairs);
            }
            return clone;
        }

        // Unity copies a component's serialized fields; engine components keep all their state.
        private static void CopyFields(object source, object target, Dictionary<Object, Object> map, int depth = 0)
        {
            bool engineType = source.GetType().Assembly == typeof(Object).Assembly;
            for (Type t = source.GetType(); t != null && t != typeof(object); t = t.BaseType)
            {
                if (t == typeof(Transform) || t == typeof(Behaviour) || t == typeof(Component) || t == typeof(Object))
                {
                    break;
                }
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Listeners added at run time are not serialized: a clone's event starts empty.
                    if (typeof(UnityEventBase).IsAssignableFrom(f.FieldType) && IsSerialized(f) && !f.FieldType.IsAbstract && f.GetValue(target) == null)
                    {
                        f.SetValue(target, Activator.CreateInstance(f.FieldType, true));
                    }
                    if (typeof(UnityEventBase).IsAssignableFrom(f.FieldType) || !(engineType || IsSerialized(f)))
                    {
                        continue;
                    }
                    f.SetValue(target, CopyValue(f.GetValue(source), map, depth));
                }
            }
            if (source is Behaviour)
            {
                ((Behaviour)target).enabledValue = ((Behaviour)source).enabledValue;
            }
            if (source is Transform)
            {
                Transform s = (Transform)source;
                Transform d = (Transform)target;
                d.localPos = s.localPos;
                d.localRot = s.localRot;
                d.localScl = s.localScl;
            }
        }

        internal static bool IsSerialized(FieldInfo f)
        {
            return !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false) && !typeof(Delegate).IsAssignableFrom(f.FieldType)
                && (f.IsPublic || f.IsDefined(typeof(SerializeField), false));
        }

        private static object CopyValue(object value, Dictionary<Object, Object> map, int depth)
        {
            // A serializable struct of the project's is copied field by field, as a class is, so that
            // its references to the original's objects go to the clone's.
            Type valueType = value == null ? null : value.GetType();
            if (value == null || value is string || (valueType.IsValueType && (valueType.IsPrimitive || valueType.IsEnum
                || valueType.Assembly == typeof(object).Assembly || valueType.Assembly == typeof(Object).Assembly)) || value is Delegate)
            {
                return value;
            }
            if (value is Object)
            {
                Object mapped;
                return map.TryGetValue((Object)value, out mapped) ? mapped : value;
            }
            Type type = value.GetType();
            if (value is Array)
            {
                Array source = (Array)value;
                Array copy = Array.CreateInstance(type.GetElementType(), source.Length);
                for (int i = 0; i < source.Length; i++)
                {
                    copy.SetValue(CopyValue(source.GetValue(i), map, depth), i);
                }
                return copy;
            }
            // A script's dictionary field is copied here, though Unity does not serialize
            // dictionaries, so in Unity a clone's dictionary field keeps what the class itself
            // gives it.
            if (value is IDictionary)
            {
                IDictionary copy = (IDictionary)Activator.CreateInstance(type);
                foreach (DictionaryEntry e in (IDictionary)value)
                {
                    copy[e.Key] = CopyValue(e.Value, map, depth);
                }
                return copy;
            }
            if (value is IList && type.IsGenericType)
            {
                IList copy = (IList)Activator.CreateInstance(type);
                foreach (object item in (IList)value)
                {
                    copy.Add(CopyValue(item, map, depth));
                }
                return copy;
            }
            // Nested serializable classes and structs are copied at most seven levels down, deeper
            // ones shared with the original; Unity's serializer goes ten levels deep.
            if (type.IsDefined(typeof(SerializableAttribute), false) && depth < 7 && (type.IsValueType || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null))
            {
                object copy = Activator.CreateInstance(type, true);
                CopyFields(value, copy, map, depth + 1);
                return copy;
            }
            return value;
        }
    }
}
