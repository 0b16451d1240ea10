/*
 * Scripted hand for a demo slam: StartDrag marks it as dragging, and Slam ends the drag, slams at
 * the set position and strength, then destroys the hand.
 */
using UnityEngine;
using System.Collections;

public class DemoHand : MonoBehaviour
{
	public bool IsDragging{ get; private set; }
	public Vector3 SlamPosition;
	public float SlamStrength;

	public Vector3 DragPosition
	{
		get{ return transform.position; }
	}

	public void StartDrag()
	{
		IsDragging = true;
	}

	public void Slam()
	{
		IsDragging = false;
        	PogsManager.Instance.Slam (SlamPosition, SlamStrength);
		StartCoroutine ( DelayDestroy(1f) );
	}

    	private IEnumerator DelayDestroy(float delay)
    	{
        	// Multiplying by timeScale makes the wait last about delay real seconds: at timeScale
        	// 0.5, WaitForSeconds(0.5) in scaled time takes 1 real second.
        	yield return new WaitForSeconds(delay * Time.timeScale);
        	Destroy(gameObject);
    	}
}
