// Stand-in for the Unity engine (UnityEngine): canvases and canvas groups as plain state; nothing is drawn.
using System;

namespace UnityEngine
{
    public class Canvas : Behaviour
    {
    }

    public class CanvasGroup : Behaviour
    {
        private float alphaValue = 1f;
        private bool interactableValue = true;
        private bool blocksRaycastsValue = true;
        private bool ignoreParentGroupsValue;

        public float alpha
        {
            get { return alphaValue; }
            set { alphaValue = Mathf.Clamp01(value); }
        }

        public bool interactable
        {
            get { return interactableValue; }
            set { interactableValue = value; }
        }

        public bool blocksRaycasts
        {
            get { return blocksRaycastsValue; }
            set { blocksRaycastsValue = value; }
        }

        public bool ignoreParentGroups
        {
            get { return ignoreParentGroupsValue; }
            set { ignoreParentGroupsValue = value; }
        }
    }

    public class CanvasRenderer : Component
    {
        /// <summary>
        /// Mesh and material are dropped here, whereas Unity's CanvasRenderer keeps them to draw
        /// the element.
        /// </summary>
        public void SetMesh(Mesh mesh)
        {
        }

        public void SetMaterial(Material material, Texture texture)
        {
        }
    }
}
