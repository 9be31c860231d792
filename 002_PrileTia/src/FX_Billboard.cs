/*
 * Each frame, turns this object using the target's up vector. It either matches the target's
 * facing direction or points at the target's position. It does nothing while FaceTarget is null.
 */
using UnityEngine;

public class FX_Billboard : MonoBehaviour
{
	public Transform FaceTarget;
	public bool FollowTargetFacing = true;
	
	private Transform _transform;
	
	
	void Awake()
	{
		_transform = transform;
	}
	
	
	void Update()
	{
		if(FaceTarget == null)
		{
			return;
		}
		
		if(FollowTargetFacing)
		{
			// Looks along the target's forward direction, so the object stays parallel to the
			// target rather than pointing at it.
			_transform.LookAt(_transform.position + FaceTarget.rotation * Vector3.forward, 
				FaceTarget.rotation * Vector3.up);
		}
		else
		{
			_transform.LookAt(FaceTarget.position, 
				FaceTarget.rotation * Vector3.up);
		}
	}
	
}
