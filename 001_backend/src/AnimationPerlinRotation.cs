/*
 * Each frame sets the local rotation to a yaw from Rnd.PerlinNoiseRange over scaled game time,
 * with X and Z kept at zero.
 */
using UnityEngine;

public class AnimationPerlinRotation : MonoBehaviour
{
	public float TimeSpeed;
	public float Pow;
    public float randomisation;

	void Start ()
	{
	}
	
	void Update ()
	{
		float time = Time.time * TimeSpeed;
        Vector3 euler = new Vector3(0,
			Rnd.PerlinNoiseRange(time,randomisation+0.3f,Pow),
			0);
        transform.localRotation = Quaternion.Euler(euler);
	}
}
