/*
 * Each frame, pins the last two control points of the BezierCurve on this object under a
 * screen-space aim object. The end point sits distanseBeforeCamera in front of the camera, and the
 * point before it sits brakingDistance farther away along the same screen ray. Start must cache
 * the curve before Update runs.
 */
using UnityEngine;

public class BezierConnectToCanvasAim : MonoBehaviour 
{
    public Camera cam;
    public GameObject canvasAim;
    public float distanseBeforeCamera, brakingDistance;
    BezierCurve curve;
    int bezierLength;

    void Start()
    {
        curve = GetComponent<BezierCurve>();
        bezierLength = curve.points.Length;
    }

    void Update()
    {
        Vector3 aim = canvasAim.transform.position;
        // The aim object's position is read as screen pixels, and the chosen distance becomes the
        // z depth, so the result lies on the camera ray through that pixel.
        curve.points[bezierLength -1] =  cam.ScreenToWorldPoint(new Vector3(aim.x, aim.y, distanseBeforeCamera));
        curve.points[bezierLength - 2] =  cam.ScreenToWorldPoint(new Vector3(aim.x, aim.y, distanseBeforeCamera + brakingDistance));
    }

    void OnDrawGizmos() {
        if (curve == null){
            return;
        }

        Gizmos.color = Color.yellow;
        // The curve is drawn as 50 straight segments, with t stepping by 0.02 from 0 to 1.
        for (int i = 0; i < 50; i++) {
            Gizmos.DrawLine(curve.GetPoint6((float)i / 50), curve.GetPoint6((float)(i+1) / 50));
        }
    }
}
