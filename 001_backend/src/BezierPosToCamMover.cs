/*
 * Moves this transform along a six-point Bezier curve as the public progress value changes, with
 * progress remapped through easingCurve. The first point is the start position and the second is
 * lifted by startImpulse. Points 2 to 5 come from refCurve, which needs at least six points, and
 * are read each frame. Points 2 and 3 get offsets from Rnd.V3RndPow that are drawn once in Start.
 */
using UnityEngine;

public class BezierPosToCamMover : MonoBehaviour {

    public float progress;
    public AnimationCurve easingCurve;
	public BezierCurve refCurve;
	public float startImpulse;
    public float rndPower;
	Vector3 initialPos, InitialPosPlusImpulse;
	Vector3 randomForPos0, randomForPos1, randomForPos2;

	void Start()
	{
		initialPos = transform.position;
		InitialPosPlusImpulse = new Vector3(initialPos.x, initialPos.y + startImpulse, initialPos.z);
		randomForPos0 = Rnd.V3RndPow(rndPower);
		randomForPos1 = Rnd.V3RndPow(rndPower);
		randomForPos2 = Rnd.V3RndPow(rndPower);
	}
	void Update()
    {
		// Because the offsets are fixed in Start, repeated frames give a steady path instead of
		// jitter.
		transform.position = Bezier.GetPoint(initialPos,InitialPosPlusImpulse + randomForPos0, refCurve.points[2] + randomForPos1, refCurve.points[3] + randomForPos2, refCurve.points[4], refCurve.points[5], easingCurve.Evaluate(progress));
    }

    [HideInInspector]
    public GameObject EndingAnimatedObject;

    [HideInInspector]
    public string AnimationTrigger;

    /// <summary>
    /// Requires EndingAnimatedObject to carry an Animator; both hidden fields must be set by code
    /// before this runs.
    /// </summary>
    public virtual void EndingEvents() {
		Animator animator = EndingAnimatedObject.GetComponent<Animator>();
        animator.SetTrigger(AnimationTrigger);
    }
}
