/*
 * Drives the main camera between named locations. Start copies each location camera's background
 * color and field of view and snaps the main camera to the default location. ChangeLocation sets a
 * target, Update blends position, rotation, background and field of view along a curve chosen for
 * that pair, and CompleteTransition makes the target current and loads its tilt ranges. Every
 * frame also adds Perlin-noise shake and a slow-motion zoom before the gyro tilt is applied.
 * Update and ChangeLocation rely on Start having set CurrentLocation.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

public class CameraMovement : MonoBehaviour {
	public CameraLocation[] CameraLocations;
	public string DefaultLocation;

	public TransitionCurve[] TransitionCurves;
	public TransitionCurve DefaultTransitionCurve;

	public CameraLocation CurrentLocation { get; private set; }
	public CameraLocation NewLocation { get; private set; }
	/// <summary>
	/// Reference comparison: true from ChangeLocation until CompleteTransition sets CurrentLocation
	/// to the target.
	/// </summary>
	public bool IsMoving { get { return NewLocation != CurrentLocation; } }

	public float ShakingFrequency;
	public float ShakingPower;
	private Vector3 shaking;

	public Vignette Vignette;

	public static CameraMovement Instance;

	/// <summary>
	/// Transition progress, reset to 0 by ChangeLocation and raised by deltaTime / Speed each
	/// frame; the transition ends at 1 or more, so Speed 2 takes about two seconds at normal time
	/// scale.
	/// </summary>
	private float transitionTime = 0f;

	public bool enableGyroTilt = false;
	/// <summary>
	/// Degrees taken off the field of view; it grows 10 per unscaled second in slow motion, then
	/// shrinks 5 per second and is clamped at 0.
	/// </summary>
	private float fovZoom = 0f;
	private GyroTilt gyroTilt = new GyroTilt();

	[Serializable]
	public class CameraLocation {
		public string Id;
		public Transform Location;

		[HideInInspector]
		public Color BackgroundColor;
		[HideInInspector]
		public float FoV;

		public Transition[] Transitions;

		public float MinYaw = -5f;
		public float MaxYaw = 5f;
		public float MinPitch = -3f;
		public float MaxPitch = 3f;
		public float MinRoll = -5f;
		public float MaxRoll = 5f;

		public UnityEvent OnStartTransitionIn;
		public UnityEvent OnFinishTransitionIn;

		public UnityEvent OnStartTransitionOut;
		public UnityEvent OnFinishTransitionOut;
	}

	[Serializable]
	public struct Transition {
		public string TargetId;
		public string CurveId;
	}

	[Serializable]
	public struct TransitionCurve {
		public string Id;
		public float Speed;
		public AnimationCurve Curve;
	}

	private void Start () {
		foreach (CameraLocation location in CameraLocations) {
			var camera = location.Location.GetComponent<Camera>();

			location.BackgroundColor = camera.backgroundColor;
			location.FoV = camera.fieldOfView;
			location.Location = camera.transform;

			// The location whose Id equals DefaultLocation becomes current; if several match, the
			// last one in the array wins.
			if (location.Id == DefaultLocation) {
				CurrentLocation = location;
				NewLocation = CurrentLocation;

				Camera.main.transform.position = CurrentLocation.Location.position;
				Camera.main.transform.rotation = CurrentLocation.Location.rotation;
				Camera.main.backgroundColor = CurrentLocation.BackgroundColor;
				Camera.main.fieldOfView = CurrentLocation.FoV;


				// initialize parallax offset ranges
				this.gyroTilt.MinYaw   = CurrentLocation.MinYaw;
				this.gyroTilt.MaxYaw   = CurrentLocation.MaxYaw;
				this.gyroTilt.MinPitch = CurrentLocation.MinPitch;
				this.gyroTilt.MaxPitch = CurrentLocation.MaxPitch;
				this.gyroTilt.MinRoll  = CurrentLocation.MinRoll;
				this.gyroTilt.MaxRoll  = CurrentLocation.MaxRoll;
			}
		}
	}

	private void Awake() {
		Instance = this;
	}

	public void ChangeLocation (string locationId) {
		// An unfinished transition is completed first, firing its finish events and making its
		// target current, so the new blend starts from that target; an unknown id stops here with
		// no new target.
		if (this.IsMoving) {
			CompleteTransition();
		}

		foreach (CameraLocation location in CameraLocations) {
			if (location.Id == locationId) {
				this.NewLocation = location;
				this.transitionTime = 0f;

				this.CurrentLocation.OnStartTransitionOut.Invoke();
				this.NewLocation.OnStartTransitionIn.Invoke();
				return;
			}
		}
	}
	public bool IsAlreadyAtOrMovingTo(string location)
	{
		// True as soon as the location is the target, even while the camera is still on its way.
		return this.NewLocation.Id == location || (!this.IsMoving && this.CurrentLocation.Id == location);
	}

	private TransitionCurve GetTransitionCurve (string curveId) {
		foreach (TransitionCurve curve in TransitionCurves) {
			if (curve.Id == curveId) {
				return curve;
			}
		}
		return DefaultTransitionCurve;
	}

	/// <summary>
	/// Lookup order: an entry on the source pointing at the target's id, then an entry on the
	/// target marked "_ANY_", then the default; a curve id not found by id also yields the default.
	/// </summary>
	private TransitionCurve GetTransitionCurve (CameraLocation from, CameraLocation to) {
		foreach (Transition transition in from.Transitions) {
			if (transition.TargetId == to.Id) {
				return GetTransitionCurve(transition.CurveId);
			}
		}

		foreach (Transition transition in to.Transitions) {
			if (transition.TargetId == "_ANY_") {
				return GetTransitionCurve(transition.CurveId);
			}
		}

		return DefaultTransitionCurve;
	}

	private bool CanTiltCamera()
	{
		// Tilt is allowed only when enabled and no slammer exists or it is not dragging.
		return this.enableGyroTilt && (PogSlammer.Instance == null || !PogSlammer.Instance.IsDragging);
	}

	private void Update() {
		// Sampling three rows of the same noise (y = 0, 0.5, 1) gives three differing offsets per
		// frame for the position and Euler angles.
		float seed = Time.time * ShakingFrequency;
		shaking = new Vector3(
			PerlinNoiseRange(seed, 0f, ShakingPower),
			PerlinNoiseRange(seed, 0.5f, ShakingPower),
			PerlinNoiseRange(seed, 1f, ShakingPower)
		);
		Quaternion shakeRotation = Quaternion.Euler(shaking.x, shaking.y, shaking.z);

		// no shaking and a zoom-in while time is slowed down
		if (Time.timeScale < 1f && Time.timeScale > 0f) {
			shaking = Vector3.zero;
			shakeRotation = Quaternion.identity;
			this.fovZoom += Time.unscaledDeltaTime * 10f;
		} else if (this.fovZoom > 0f) {
			this.fovZoom -= Time.unscaledDeltaTime * 5f;
			this.fovZoom = Mathf.Clamp(this.fovZoom, 0f, float.MaxValue);
		}

		if (NewLocation == CurrentLocation) {
			Camera.main.transform.position = CurrentLocation.Location.position + shaking;
			Camera.main.transform.rotation = CurrentLocation.Location.rotation * shakeRotation;
			Camera.main.fieldOfView = CurrentLocation.FoV - this.fovZoom;

			gyroTilt.ApplyTiltToTransform(Camera.main.transform, !CanTiltCamera());

			return;
		}

		TransitionCurve transitionCurve = GetTransitionCurve(this.CurrentLocation, this.NewLocation);

		// The tiny addend keeps a Speed of 0 from dividing by zero, making such a transition
		// finish almost immediately.
		transitionTime += (Time.deltaTime / (transitionCurve.Speed + 0.0001f));

		float t = transitionCurve.Curve.Evaluate(transitionTime);

		Vector3 position = Vector3.Lerp(CurrentLocation.Location.position, NewLocation.Location.position, t);
		Quaternion rotation = Quaternion.Lerp(CurrentLocation.Location.rotation, NewLocation.Location.rotation, t);
		Color background = Color.Lerp(CurrentLocation.BackgroundColor, NewLocation.BackgroundColor, t);
		float fov = Mathf.Lerp(CurrentLocation.FoV, NewLocation.FoV, t);

		Camera.main.transform.position = position + shaking;
		Camera.main.transform.rotation = rotation * shakeRotation;
		Camera.main.backgroundColor = background;
		Camera.main.fieldOfView = fov - this.fovZoom;

		// The vignette gets raw progress and the curve with id "Vignette", or the default curve
		// when none has that id.
		this.Vignette.UpdateAlpha(this.transitionTime, GetTransitionCurve("Vignette").Curve);

		// Completion is checked after this frame's blend is applied, so the final frame still uses
		// the curve value at progress 1 or above.
		if (transitionTime >= 1f) {
			CompleteTransition();
		}

		gyroTilt.ApplyTiltToTransform(Camera.main.transform, true);
	}

	private void CompleteTransition () {
		CurrentLocation.OnFinishTransitionOut.Invoke();
		NewLocation.OnFinishTransitionIn.Invoke();

		// From here IsMoving is false and the next Update takes the stationary branch.
		CurrentLocation = NewLocation;

		// offset ranges
		this.gyroTilt.MinYaw   = CurrentLocation.MinYaw;
		this.gyroTilt.MaxYaw   = CurrentLocation.MaxYaw;
		this.gyroTilt.MinPitch = CurrentLocation.MinPitch;
		this.gyroTilt.MaxPitch = CurrentLocation.MaxPitch;
		this.gyroTilt.MinRoll  = CurrentLocation.MinRoll;
		this.gyroTilt.MaxRoll  = CurrentLocation.MaxRoll;
	}

	private float PerlinNoiseRange (float x, float y, float pow) {
		// Maps noise of about 0 to 1 onto about pow to -pow; for noise 0.25 and pow 2, (0.5 -
		// 0.25) * 2 * 2 = 1.
		return (0.5f - Mathf.PerlinNoise(x, y)) * 2f * pow;
	}
}
