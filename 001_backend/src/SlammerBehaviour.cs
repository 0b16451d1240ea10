/*
 * Networked slammer that registers with PogSlammer on pure clients, unregisters when destroyed,
 * and passes physics collisions on through two UnityEvents.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking; // required for [SyncVar]

[System.Serializable]
public class CollisionEvent : UnityEvent<SlammerBehaviour, Collision>
{
}

public class SlammerBehaviour : NetworkBehaviour
{
	[SyncVar] public string PlayerId;
	[SyncVar] public string SlammerId;
	
	public UnityEvent OnSetSlammer;
	public Transform Geometry;
	
	public override void OnStartClient()
	{
		base.OnStartClient();
		
		// Skipped on a host, where the object is both server and client.
		if (!isServer && isClient)
		{
			PogSlammer.Instance.AddSlammer(PlayerId, transform);
		}
	}
	
	void OnDestroy()
	{
		if (PogSlammer.Instance != null && !string.IsNullOrEmpty(PlayerId))
		{
			PogSlammer.Instance.RemoveSlammer(PlayerId, transform);
		}
	}
	
	public CollisionEvent OnCollided = new CollisionEvent();
	public CollisionEvent OnFirstCollideWithPog = new CollisionEvent();
	
	void OnCollisionEnter(Collision collision)
	{
		// OnFirstCollideWithPog fires only for objects with a PogBehaviour and only while
		// PogSlammer reports no earlier collision. OnCollided fires for every collision.
		if (!PogSlammer.Instance.IsAlreadyCollided)
		{
			if (collision.gameObject.GetComponent<PogBehaviour>() != null)
			{
				OnFirstCollideWithPog.Invoke(this, collision);
			}
		}
		
		OnCollided.Invoke(this, collision);
	}
}
