/*
 * Orbits this transform around a target. The scroll wheel narrows or widens Cam's field of view,
 * and dragging with the left mouse button adds yaw and pitch velocity that fades out over time.
 * Each LateUpdate rebuilds the rotation from the accumulated angles and places the transform at
 * the orbit distance behind the target. When DoLineCast is set, the transform is moved in to the
 * first hit.
 */
using UnityEngine;

public class UIOrbitCam : MonoBehaviour {
	
	public Camera Cam;
	
	public Transform target;
	public float distance = 5.0f;
	public float xSpeed = 120.0f;
	public float ySpeed = 120.0f;
	public float yMinLimit = -20.0f;
	public float yMaxLimit = 80.0f;
	public float distanceMin = 0.5f;
	public float distanceMax = 15f;
	public float minFOV = 10f;
	public float maxFOV = 60f;
	public float ScaleFactor = 1f;
	public float ScrollSpeed = 5f;
	public float smoothTime = 2f;
	
	private float rotationYAxis = 0.0f;
	private float rotationXAxis = 0.0f;
	private float velocityX = 0.0f;
	private float velocityY = 0.0f;
	private Vector3 forward = Vector3.forward;
	private Vector3 moveVec = Vector3.zero;
    private float deltaTime = 0.0f;
    private float maxPanDist;

	private float lerpT = 1f;
	float fovRange;
	public bool DoLineCast;
	
	void Start () {
		
		// Starting from the current angles avoids a jump on the first frame.
		Vector3 angles = transform.eulerAngles;
		rotationYAxis = angles.y;
		rotationXAxis = angles.x;
		
		fovRange = maxFOV - minFOV;
		
		// Make the rigid body not change rotation
		if (GetComponent<Rigidbody>())
			GetComponent<Rigidbody>().freezeRotation = true;
	}

	void LateUpdate () {

		if (target) {
			Cam.fieldOfView = Mathf.Clamp(Cam.fieldOfView - Input.GetAxis("Mouse ScrollWheel") * ScrollSpeed, minFOV, maxFOV);
			
			// 0 at minFOV and 1 at maxFOV. Speed is multiplied by Lerp(1, ScaleFactor, lerpT), so
			// ScaleFactor 2 at a mid field of view gives 1.5. Yaw speed also grows with distance.
			lerpT = (Cam.fieldOfView - minFOV) / fovRange;
			
			if (Input.GetMouseButton(0)) {
				// add a velocity if orbit is to be done
				velocityX += xSpeed * Input.GetAxis("Mouse X") * distance * 0.02f * Mathf.Lerp(1f, ScaleFactor, lerpT);
				velocityY += ySpeed * Input.GetAxis("Mouse Y") * 0.02f * Mathf.Lerp(1f, ScaleFactor, lerpT);
			}

			forward = Vector3.Cross(Cam.transform.right, Vector3.up);
			// Rotate according to velocity
			rotationYAxis += velocityX;
			rotationXAxis -= velocityY;
			// Pitch is held between yMinLimit and yMaxLimit so the orbit cannot flip over the top.
			rotationXAxis = ClampAngle(rotationXAxis, yMinLimit, yMaxLimit);
			
			Quaternion fromRotation = Quaternion.Euler(transform.rotation.eulerAngles.x, transform.rotation.eulerAngles.y, 0);
			Quaternion toRotation = Quaternion.Euler(rotationXAxis, rotationYAxis, 0);
			Quaternion rotation = toRotation;
			RaycastHit hit;
			float camDistance = distance;
			if (DoLineCast && Physics.Linecast(target.position, rotation * new Vector3(0.0f, 0.0f, -distance) + target.position, out hit)) {
				// The camera is placed at the hit point for this frame only; distance itself is kept.
				camDistance = hit.distance;
			}
			Vector3 negDistance = new Vector3(0.0f, 0.0f, -camDistance);
			Vector3 position = rotation * negDistance + target.position;
			transform.rotation = rotation;
			transform.position = position;
			
            // Velocity decays toward zero. At smoothTime 2 and 60 fps, each frame keeps about
            // 96.7%.
            velocityX = Mathf.Lerp(velocityX, 0, Time.deltaTime * smoothTime);
            velocityY = Mathf.Lerp(velocityY, 0, Time.deltaTime * smoothTime);
		}
	}
	
	/// <summary>
	/// Wraps the angle by 360 at most once and then clamps it; 370 becomes 10 before the clamp.
	/// </summary>
	public static float ClampAngle(float angle, float min, float max) {
		if (angle < -360F)
			angle += 360F;
		if (angle > 360F)
			angle -= 360F;
		return Mathf.Clamp(angle, min, max);
	}
}
