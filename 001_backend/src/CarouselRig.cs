/*
 * Every frame, in edit mode as well, turns this object's position into six world points: the
 * position is treated as a screen point whose depth is set to distanseBeforeCamera, spread left
 * and right by half CarouselWidth and pushed deeper in CarouselDepth steps; gizmos draw them as
 * red spheres.
 */
using UnityEngine;

[ExecuteInEditMode]
public class CarouselRig : MonoBehaviour {
	
	public Vector3[] points;

	public Camera cam;

    public float distanseBeforeCamera;


    public float CarouselWidth;
    public float CarouselDepth;
    public float CarouselJump;
    public AnimationCurve Movement;
    public AnimationCurve Rotation;
    public float CarouselFlightTime;
    public float CarouselTimeOffset;

    private Vector3 manPos;

    void Start () 
    {
        cam = Camera.main;

        manPos = transform.position;
        manPos.z = distanseBeforeCamera;

		points = RigPoints(manPos);
	}

	void Update () 
    {
        manPos = transform.position;
        manPos.z = distanseBeforeCamera;

		points = RigPoints(manPos);
	}

    void OnDrawGizmos()
    {
        // cam is set only in Start, so gizmos are skipped until then.
        if (cam == null)
		{
            return;
		}

		points = RigPoints(manPos);


        Gizmos.color = Color.red;
        foreach (Vector3 v in points)
        {
            Gizmos.DrawSphere(v, 1.0f);
        }
    }

    /// <summary>
    /// Points run far-left, mid-left, left, right, mid-right, far-right; with width 200 the left
    /// column sits 100 pixels left of the position, and depth values add to the z distance from the
    /// camera.
    /// </summary>
    Vector3[] RigPoints(Vector3 canvasRigPos)
    {
        Vector3 w = new Vector3(CarouselWidth / 2.0f, 0);
        Vector3 d = new Vector3(0, 0, CarouselDepth);

        Vector3 LP = canvasRigPos - w;
        Vector3 RP = canvasRigPos + w;

        return new Vector3[] 
        {   cam.ScreenToWorldPoint(LP + 2.0f*d),
            cam.ScreenToWorldPoint(LP+d), 
            cam.ScreenToWorldPoint(LP),
            cam.ScreenToWorldPoint(RP),
            cam.ScreenToWorldPoint(RP + d),
            cam.ScreenToWorldPoint(RP + 2.0f*d)
        };
    }
}
