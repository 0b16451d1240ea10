/*
 * Moves a GameObject from its current transform to a target pose over a set time, in fixed steps,
 * then fires a one-shot callback. SetMovement records the start and end poses, the start delay and
 * the motion type, and takes over any Rigidbody. FixedUpdate waits out the delay, advances
 * normalized progress, and samples the position and rotation function for the motion type. On
 * finishing, or on ClearMovement, the Rigidbody settings saved by SetMovement are put back.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

public class ObjectMovement : MonoBehaviour
{
    private Vector3 startPosition, endPosition;
    private Quaternion startRotation, endRotation;
    private float travelTime, currentTravelTime;
    private bool collisionEnabled, isKinematic;
    private bool reverseCarousel;
    public UnityEvent OnFinishMovement;

    public AnimationCurve Easing;
    public float MinStartDelay = 0.2f;
    public float MaxStartDelay = 0.75f;
    float currentStartDelay;

    Vector3[] v3RndOffset = new Vector3[6];

    MotionType currentMotionType;
    float jumpRandom = 0f;
    public AnimationCurve DefaultAnimationCurve = AnimationCurve.Linear(0, 0, 1, 1);

    public CarouselRig CarouselRig
    {
        get
        {
            return MainSceneUIManager.Instance.carouselRig;
        }
    }

    /// <summary>
    /// True while progress is below 1, which includes the start delay. Awake sets progress to 1, so
    /// a new component starts idle.
    /// </summary>
    public bool IsMoving
    {
        get
        {
            return currentTravelTime < 1f;
        }
    }

    void Awake()
    {
        currentTravelTime = 1f;
    }

    /// <summary>
    /// Stops a running movement without invoking OnFinishMovement, drops its listeners and restores
    /// the Rigidbody. The object stays where it is.
    /// </summary>
    public void ClearMovement()
    {
        if (!IsMoving)
            return;

        currentTravelTime = 1f;
        OnFinishMovement.RemoveAllListeners();
        RestoreRigidbodySettings();
    }

    private void RestoreRigidbodySettings()
    {
        Rigidbody myRigidbody = GetComponent<Rigidbody>();

        if (myRigidbody == null)
            return;

        myRigidbody.detectCollisions = collisionEnabled;
        myRigidbody.isKinematic = isKinematic;
        if (myRigidbody.detectCollisions && !isKinematic)
            myRigidbody.Sleep();
    }

    void FixedUpdate()
    {
        if (currentTravelTime >= 1f)
            return;

        if (currentStartDelay > 0)
        {
            currentStartDelay -= Time.fixedDeltaTime;
            return;
        }

        // The small epsilon keeps a zero duration from dividing by zero, so such a move finishes
        // on its first step. Example: a duration of 0.5 with a 0.02 fixed step adds 0.04 per step
        // and reaches 1 after 25 steps.
        currentTravelTime += Time.fixedDeltaTime / (travelTime + 0.0001f);
        float t = Mathf.Clamp(currentTravelTime,0f,1f);
        Vector3 pos;
        Quaternion rot;

        switch (currentMotionType)
        {
            case MotionType.Carousel:
                pos = carousel(startPosition, endPosition, t);
                rot = carousel(startRotation, endRotation, t);
                break;
            case MotionType.Parabola:
                pos = parabolaJump(startPosition, endPosition, t);
                rot = Quaternion.Lerp(startRotation, endRotation, t);
                break;
            case MotionType.ZigZag:
                pos = zigZagJump(startPosition, endPosition, t);
                rot = Quaternion.Lerp(startRotation, endRotation, t);
                break;
            // The default case applies DefaultAnimationCurve to both position and rotation, while
            // Parabola and ZigZag ease only position, through Easing.
            default:
                pos = Vector3.Lerp(startPosition, endPosition, DefaultAnimationCurve.Evaluate(t));
                rot = Quaternion.Lerp(startRotation, endRotation, DefaultAnimationCurve.Evaluate(t));
                break;
        }

        transform.position = pos;
        transform.rotation = rot;

        if (currentTravelTime < 1f)
            return;

        transform.position = endPosition;
        transform.rotation = endRotation;
        OnFinishMovement.Invoke();
        OnFinishMovement.RemoveAllListeners();
        RestoreRigidbodySettings();
    }

    /// <summary>
    /// SetMovement overwrites these values from the Rigidbody when one exists. To change what is
    /// restored at the end, call this after SetMovement.
    /// </summary>
    public void SetObjectPhysicState(bool enableCollision, bool kinematic)
    {
        collisionEnabled = enableCollision;
        isKinematic = kinematic;
    }

    public void SetMovement(Vector3 targetPosition, Quaternion targetRotation, float duration,float startDelay = 0.0f, bool enableRandomStartDelay = false, MotionType motion = MotionType.Default, bool _reverseCarousel = false)
    {
        reverseCarousel = _reverseCarousel;

        startPosition = transform.position;
        startRotation = transform.rotation;
        endPosition = targetPosition;
        endRotation = targetRotation;
        jumpRandom = UnityEngine.Random.Range(20, 20);

        travelTime = duration;
        currentTravelTime = 0f;
        currentStartDelay = startDelay;

        if(motion == MotionType.Carousel)
        {
            resetV3RndOffset(1f, 3f, 5f);
        }

        currentMotionType = motion;

        if (enableRandomStartDelay)
            currentStartDelay = UnityEngine.Random.Range(MinStartDelay, MaxStartDelay);

        Rigidbody myRigidbody = GetComponent<Rigidbody>();

        if (myRigidbody == null)
            return;

        // The body's settings are saved for RestoreRigidbodySettings. It is then made kinematic
        // and collision-free, so physics does not move it against the scripted transform.
        collisionEnabled = myRigidbody.detectCollisions;
        isKinematic = myRigidbody.isKinematic;
        myRigidbody.detectCollisions = false;
        myRigidbody.isKinematic = true;
    }


    /// <summary>
    /// Both inner control points sit jumpRandom above the start and the end, so the path arcs
    /// upward. Easing shapes progress along it.
    /// </summary>
    Vector3 parabolaJump(Vector3 startPosition, Vector3 endPosition, float t)
    {   
        return Bezier.GetPoint(
            startPosition,
            new Vector3(startPosition.x, startPosition.y + jumpRandom, startPosition.z),
            new Vector3(endPosition.x, endPosition.y + jumpRandom, endPosition.z),
            endPosition,
            Easing.Evaluate(t));
    }

    /// <summary>
    /// Unlike parabolaJump, the second control point lies jumpRandom below the end, which gives an
    /// S-shaped vertical path.
    /// </summary>
    Vector3 zigZagJump(Vector3 startPosition, Vector3 endPosition, float t)
    {
        return Bezier.GetPoint(
            startPosition,
            new Vector3(startPosition.x, startPosition.y + jumpRandom, startPosition.z),
            new Vector3(endPosition.x, endPosition.y - jumpRandom, endPosition.z),
            endPosition,
            Easing.Evaluate(t));
    }

    Vector3 carousel(Vector3 startPosition, Vector3 endPosition, float t)
    {
        // The Movement curve value is scaled by 3 to pick one of three four-point Bezier segments
        // and the local parameter within it. For example, 1.5 selects the middle segment at 0.5.
        float indepTime = CarouselRig.Movement.Evaluate(t) * 3;

        Vector3 p;
        Vector3[] pts = new Vector3[10];
        pts[0] = startPosition;
        pts[1] = startPosition + new Vector3(0, CarouselRig.CarouselJump,0);
        pts[2] = CarouselRig.points[0];
        // Segments share pts[3] and pts[6], so the path stays continuous. Random offsets shift the
        // middle rig points, and the outer two offsets are scaled to a quarter.
        pts[3] = CarouselRig.points[1] + v3RndOffset[1]*0.25f;
        pts[4] = CarouselRig.points[2] + v3RndOffset[2];
        pts[5] = CarouselRig.points[3] + v3RndOffset[3];
        pts[6] = CarouselRig.points[4] + v3RndOffset[4]*0.25f;
        pts[7] = CarouselRig.points[5];

        pts[8] = endPosition + new Vector3(0, CarouselRig.CarouselJump, 0);
        pts[9] = endPosition;

        if (reverseCarousel)
        {
            // Reversing walks the rig points backward. The ends are then rewritten, so the path
            // still starts at the start position and finishes at the target.
            Array.Reverse(pts);
            pts[0] = startPosition;
            pts[1] = startPosition + new Vector3(0, CarouselRig.CarouselJump, 0);
            pts[8] = endPosition + new Vector3(0, CarouselRig.CarouselJump, 0);
            pts[9] = endPosition;
        }
        

        if (indepTime < 1)
        {
            p = Bezier.GetPoint(
            pts[0],
            pts[1],
            pts[2],
            pts[3],
            indepTime);
        }
        else if (indepTime < 1f + 1f)
        {
            p = Bezier.GetPoint(                
            pts[3],
            pts[4],
            pts[5],
            pts[6],
            indepTime - 1f);
        }
        else
        {
            p = Bezier.GetPoint(
            pts[6],
            pts[7],
            pts[8],
            pts[9],
            indepTime - 1f - 1f);
        }


        return p;
    }

    Quaternion carousel(Quaternion startRotation, Quaternion endRotation, float t)
    {
        float indepTime = CarouselRig.Rotation.Evaluate(t) * 3;

        Quaternion q;
        // The look-at rotation is recomputed each step from the object's current position toward
        // the rig camera, then tilted -90 degrees about the left axis.
        Vector3 vecFromCamToCube = CarouselRig.cam.transform.position - transform.position;
        Quaternion lookAtRotation = Quaternion.LookRotation(vecFromCamToCube, Vector3.up) * Quaternion.AngleAxis(-90, Vector3.left);

        // On the Rotation curve, the first third turns from the start rotation to face the camera,
        // the middle third holds that facing, and the last third turns to the end rotation.
        if (indepTime < 1)
        {
            q = Quaternion.Lerp(startRotation, lookAtRotation, indepTime);
        }else if (indepTime< 1 + 1)
        {
            q = Quaternion.Lerp(
                lookAtRotation, 
                lookAtRotation,
                indepTime - 1);
        }else
        {
            q = Quaternion.Lerp(
                lookAtRotation, 
                endRotation,
                indepTime - 1 - 1);
        }


        return q;
    }

    void resetV3RndOffset(float rangeX, float rangeY, float rangeZ)
    {
        for(int i = 0;i<v3RndOffset.Length; ++i)
        {
            // Each component is uniform within plus or minus its range. SetMovement passes 1, 3
            // and 5 for x, y and z.
            v3RndOffset[i] = new Vector3(UnityEngine.Random.Range(-rangeX, rangeX),UnityEngine.Random.Range(-rangeY, rangeY), UnityEngine.Random.Range(-rangeZ,rangeZ));
        }
    }
}
