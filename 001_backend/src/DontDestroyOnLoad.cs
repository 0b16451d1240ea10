using UnityEngine;
public class DontDestroyOnLoad : MonoBehaviour {

	// Use this for initialization
	void Start ()
	{
		// This runs in Start, so the object survives only loads that happen after its Start.
		DontDestroyOnLoad(this.gameObject);
	}
}
