/*
 * Survives scene loads. When Escape is pressed, it calls FB.ShareLink with test title and
 * description text if the user is logged in to Facebook; otherwise it only logs.
 */
using UnityEngine;
using Facebook.Unity;

public class TestFBShare : MonoBehaviour {

	// Use this for initialization
	void Awake ()
    {
        DontDestroyOnLoad(this.gameObject);	
	}

    void Start()
    {

    }

    private void ShareToTimeline()
    {
        Debug.Log("Sharing to facebook...");

        if (!FB.IsLoggedIn)
        {
            Debug.Log("FB is not logged in");
            return;
        }

        FB.ShareLink(null, "Test", "Test desc", null, null);
    }

	// Update is called once per frame
	void Update ()
    {
		if(Input.GetKeyDown(KeyCode.Escape))
        {
            ShareToTimeline();
        }
	}
}
