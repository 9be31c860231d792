using UnityEngine;

/// <summary>
/// Rotates by RotationSpeed in degrees per second on each axis.
/// </summary>
public class SimpleRotate : MonoBehaviour {

	public Vector3 RotationSpeed;
	
	// Update is called once per frame
	private void Update () {
	    transform.Rotate(RotationSpeed*Time.deltaTime);
	}
}
