/*
 * Blends mainCamera between preset cameras, one per Spaces value. When displayUI is set, the OnGUI
 * buttons make the current space the source, choose a new target and reset the clock. Update then
 * advances the clock and, until it passes transitionDuration, interpolates pose, field of view and
 * background colour from source to target.
 */
using UnityEngine;

public class CameraSpacesRig : MonoBehaviour {

    public enum Spaces { singleplayer, multiplayer, selection, kiosk, splash};

    public Camera mainCamera;
    /// <summary>
    /// Indexed by the Spaces enum cast to int, so it needs at least five cameras in enum order:
    /// singleplayer, multiplayer, selection, kiosk, splash.
    /// </summary>
    public Camera[] cameraSpaces;
    public float transitionDuration;
    public AnimationCurve transitionCurve;
    float transitionClock;
    public bool displayUI;

    /// <summary>
    /// Both start at splash and the clock starts at zero, so for the first transitionDuration
    /// seconds mainCamera is held on the splash camera.
    /// </summary>
    Spaces activeSpace = Spaces.splash;
    Spaces oldSpace = Spaces.splash;

	// Use this for initialization
	void Start () {
		
	}

    void OnGUI()
    {
        if(displayUI)
        {
            if (GUI.Button(new Rect(10, 10, 100, 25), "singleplayer"))
            {
                oldSpace = activeSpace;
                activeSpace = Spaces.singleplayer;
                transitionClock = 0.0f;
            }

            if (GUI.Button(new Rect(10, 40, 100, 25), "selection"))
            {
                oldSpace = activeSpace;
                activeSpace = Spaces.selection;
                transitionClock = 0.0f;
            }

            if (GUI.Button(new Rect(10, 70, 100, 25), "multiplayer"))
            {
                oldSpace = activeSpace;
                activeSpace = Spaces.multiplayer;
                transitionClock = 0.0f;
            }

            if (GUI.Button(new Rect(10, 100, 100, 25), "kiosk"))
            {
                oldSpace = activeSpace;
                activeSpace = Spaces.kiosk;
                transitionClock = 0.0f;
            }
        }
    }

    // Update is called once per frame
    void Update()
    {
        if(transitionClock <= transitionDuration)
        {
            transitionClock += Time.deltaTime;
            // For example, a 2 s duration with 1 s elapsed evaluates the curve at 0.5. Each Lerp
            // clamps t to [0,1].
            cameraLerp(cameraSpaces[(int)oldSpace], cameraSpaces[(int)activeSpace], transitionCurve.Evaluate(transitionClock / transitionDuration));
        }
    }

    void cameraLerp(Camera sourceCamera, Camera destinationCamera, float t)
    {
        mainCamera.transform.position = Vector3.Lerp(sourceCamera.transform.position, destinationCamera.transform.position, t);
        mainCamera.transform.rotation = Quaternion.Lerp(sourceCamera.transform.rotation, destinationCamera.transform.rotation, t);
        mainCamera.fieldOfView = Mathf.Lerp(sourceCamera.fieldOfView, destinationCamera.fieldOfView, t);
        mainCamera.backgroundColor = Color.Lerp(sourceCamera.backgroundColor, destinationCamera.backgroundColor, t);
    }
}
