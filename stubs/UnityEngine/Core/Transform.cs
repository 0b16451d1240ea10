// Stand-in for the Unity engine (UnityEngine): the transform hierarchy, positions as plain values.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform parentT;
        internal readonly List<Transform> children = new List<Transform>();
        internal Vector3 localPos;
        internal Quaternion localRot = Quaternion.identity;
        internal Vector3 localScl = Vector3.one;

        public Transform parent
        {
            get { return parentT; }
            set { SetParent(value); }
        }

        /// <summary>
        /// Internal here, whereas Unity's Transform.root is public.
        /// </summary>
        internal Transform root { get { return parentT == null ? this : parentT.root; } }

        public int childCount { get { return children.Count; } }

        public Vector3 localPosition
        {
            get { return localPos; }
            set { localPos = value; }
        }

        public Quaternion localRotation
        {
            get { return localRot; }
            set { localRot = value; }
        }

        public Vector3 localScale
        {
            get { return localScl; }
            set { localScl = value; }
        }

        public Vector3 position
        {
            get { return parentT == null ? localPos : parentT.TransformPoint(localPos); }
            set { localPos = parentT == null ? value : parentT.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return parentT == null ? localRot : parentT.rotation * localRot; }
            set { localRot = parentT == null ? value : Quaternion.Inverse(parentT.rotation) * value; }
        }

        public Vector3 TransformPoint(Vector3 position)
        {
            Vector3 p = localPos + localRot.Rotate(Vector3.Scale(localScl, position));
            return parentT == null ? p : parentT.TransformPoint(p);
        }

        /// <summary>
        /// Internal here, whereas Unity's Transform.InverseTransformPoint is public.
        /// </summary>
        internal Vector3 InverseTransformPoint(Vector3 position)
        {
            Vector3 p = parentT == null ? position : parentT.InverseTransformPoint(position);
            Vector3 r = Quaternion.Inverse(localRot).Rotate(p - localPos);
            return new Vector3(r.x / localScl.x, r.y / localScl.y, r.z / localScl.z);
        }

        public void SetParent(Transform parent)
        {
            SetParent(parent, true);
        }

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            Vector3 worldPos = position;
            Quaternion worldRot = rotation;
            GameObject go = gameObject;
            bool wasActive = go.activeInHierarchy;
            if (parentT != null)
            {
                parentT.children.Remove(this);
            }
            parentT = parent;
            if (parent != null)
            {
                parent.children.Add(this);
            }
            // Only world position and rotation are restored and local scale is left as it was,
            // while Unity's SetParent with worldPositionStays true also adjusts local scale to
            // keep the world scale.
            if (worldPositionStays)
            {
                position = worldPos;
                rotation = worldRot;
            }
            if (wasActive != go.activeInHierarchy)
            {
                Engine.ActiveChanged(go, !wasActive);
            }
        }

        public Transform GetChild(int index)
        {
            return children[index];
        }

        public Transform Find(string n)
        {
            Transform t = this;
            foreach (string part in n.Split('/'))
            {
                t = t.children.FirstOrDefault(c => c.name == part);
                if (t == null)
                {
                    return null;
                }
            }
            return t;
        }

        public Transform FindChild(string n)
        {
            return Find(n);
        }

        public void SetAsFirstSibling()
        {
            if (parentT != null)
            {
                parentT.children.Remove(this);
                parentT.children.Insert(0, this);
            }
        }

        public bool IsChildOf(Transform parent)
        {
            for (Transform t = this; t != null; t = t.parentT)
            {
                if (t == parent)
                {
                    return true;
                }
            }
            return false;
        }

        public IEnumerator GetEnumerator()
        {
            return children.ToList().GetEnumerator();
        }
    }

    /// <summary>
    /// Adds nothing to Transform, unlike Unity's RectTransform with its anchors, pivot, sizeDelta
    /// and rect.
    /// </summary>
    public class RectTransform : Transform
    {
    }
}
