using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Summary:
/// Decides if the object has to be affected by physics or not.
/// Properties:None.
/// Extra Info: Currently used on client to enable\disable physics on objects as collisions are not handled on client.
/// </summary>
public class NetworkPhysicObject : NetworkBehaviour
{
    private Rigidbody rb;
    private ObjectMovement movement;
    // Start is called before the first frame update
    void Start()
    {
        rb = GetComponent<Rigidbody>();
        movement = GetComponent<ObjectMovement>();
    }

    public override void OnStartClient()
    {
        base.OnStartClient();
        // A host is both server and client and keeps physics. Only pure clients turn it off.
        if (!isServer && isClient)
        {
            EnablePhysic(false);
        }
    }

    public void EnablePhysic(bool enable)
    {
        // EnablePhysic can run from OnStartClient before Start, so the components are fetched here
        // when missing.
        if (rb == null || movement == null)
        {
            rb = GetComponent<Rigidbody>();
            movement = GetComponent<ObjectMovement>();
        }

        // While the object is moving, the physics state is handed to ObjectMovement instead of
        // being set on the rigidbody here.
        if (movement.IsMoving)
        {
            movement.SetObjectPhysicState(enable, !enable);
            return;
        }

        rb.detectCollisions = enable;
        rb.isKinematic = !enable;

        if (enable)
        {
            // Re-enabled bodies start asleep and stay still until something wakes them.
            rb.Sleep();
        }
    }
}
