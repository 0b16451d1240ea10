// Stand-in for the Unity engine (UnityEngine): physics values only; nothing moves or collides.
using System;

namespace UnityEngine
{
    public enum ForceMode
    {
        VelocityChange = 2
    }

    public struct Ray
    {
        private Vector3 originValue;

        internal Ray(Vector3 origin)
        {
            originValue = origin;
        }

        public Vector3 origin
        {
            get { return originValue; }
            set { originValue = value; }
        }
    }

    public struct RaycastHit
    {
    }

    public class Rigidbody : Component
    {
        private bool detectCollisionsValue = true;
        private bool isKinematicValue;
        private float massValue = 1f;

        public bool detectCollisions
        {
            get { return detectCollisionsValue; }
            set { detectCollisionsValue = value; }
        }

        public bool isKinematic
        {
            get { return isKinematicValue; }
            set { isKinematicValue = value; }
        }

        public float mass
        {
            get { return massValue; }
            set { massValue = value; }
        }

        /// <summary>
        /// Does nothing here, unlike Unity, where AddForce and AddTorque change the body's motion
        /// in the physics simulation; Sleep is empty too.
        /// </summary>
        public void AddForce(Vector3 force, ForceMode mode)
        {
        }

        public void AddTorque(Vector3 torque, ForceMode mode)
        {
        }

        public void Sleep()
        {
        }
    }

    public class Collider : Component
    {
        // No physics: a ray never hits.
        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = new RaycastHit();
            return false;
        }
    }

    public class BoxCollider : Collider
    {
    }

    public class Collision
    {
        private readonly GameObject gameObjectValue;
        private readonly Vector3 impulseValue;

        internal Collision(GameObject gameObject, Vector3 impulse)
        {
            gameObjectValue = gameObject;
            impulseValue = impulse;
        }

        public GameObject gameObject { get { return gameObjectValue; } }

        public Vector3 impulse { get { return impulseValue; } }
    }
}
