/*
 * Creates a Camera on a new GameObject during Init, set up from the inspector fields and parented
 * under this transform or one of its ancestors. The static OwnerWithCam list records the owners
 * that have a spawned camera; with OnlyOneCam set, a second spawn for the same Owner is refused.
 * DestroyCam removes the owner entry and destroys the camera object. It runs on destroy, and also
 * on disable when DestroyOnDisable is set.
 */
using UnityEngine;
using System.Collections.Generic;

public class UISpawnCamera : UINode
{
	//input param
	public bool InitOnStart = false;
	public bool IsOrthographic = false;
	public LayerMask CullingMasks;
	public float CamDepth;
	public CameraClearFlags ClearFlag = CameraClearFlags.Depth|CameraClearFlags.Skybox;
	public int ParentTransformLevel = 0;
	//used by input param
	private Transform _camTransform;
	private Camera _cam;
	public float FOV = 60.0f;
	public float OrthoSize = 1.0f;
	public float NearClip = 1.0f;
	public float FarClip = 1000.0f;

	public bool DestroyOnDisable = true;
	public bool SetCullingMaskToParentLayer = true;
	//--------------

	public bool OnlyOneCam = true;
	/// <summary>
	/// Static, so it is shared by every instance.
	/// </summary>
	public static List<GameObject> OwnerWithCam = new List<GameObject>();

	protected override void _onStart ()
	{
		if(InitOnStart)
			Init(InputParameter);	
	}

	protected override void _onDisable ()
	{
		if(DestroyOnDisable)
			DestroyCam();
	}
	
	protected override bool _onInit (object parm)
	{
		if(Owner != null && OnlyOneCam && OwnerWithCam.Contains(Owner))
		{
			return false;
		}

		if(SetCullingMaskToParentLayer)
			CullingMasks = (1 << _transform.parent.gameObject.layer);

		GameObject camObj = new GameObject();
		camObj.name = this.name + "_cam";
		_camTransform = camObj.transform;
		_cam = camObj.AddComponent<Camera>();
			
		_cam.orthographic = IsOrthographic;
		// The orthographic size is set only for an orthographic camera, while the field of view is
		// set in both cases.
		if(_cam.orthographic)
		{
			_cam.orthographicSize = OrthoSize;
		}

		_cam.clearFlags = ClearFlag;
		_cam.cullingMask = CullingMasks.value;	
		_cam.depth = CamDepth;

		_cam.nearClipPlane = NearClip;
		_cam.farClipPlane = FarClip;	
		_cam.fieldOfView = FOV; //remember to scale properly when placing


		Transform parentTrans = transform;

		// The camera is first zeroed under this transform. Reparenting below keeps its world pose,
		// so it stays where this object is while hanging under the ancestor.
		_camTransform.parent = parentTrans;
		_camTransform.localPosition = Vector3.zero;
		_camTransform.localRotation = Quaternion.identity;
		_camTransform.localScale = Vector3.one;

		if(ParentTransformLevel > 0)
		{
			for(int i=0; i<ParentTransformLevel; ++i)
			{
				// With level 2, the camera goes under the grandparent. If the hierarchy runs out
				// first, parentTrans becomes null and the camera is moved to the scene root.
				parentTrans = parentTrans.parent;
				if(parentTrans == null)
					break;
			}
			_camTransform.parent = parentTrans;
		}

		if(Owner != null)
			OwnerWithCam.Add(Owner);

		return true;
	}
	
	protected override void _onDestroy ()
	{
		DestroyCam();
	}
	
	/// <summary>
	/// Unity's Destroy removes the object at the end of the frame. _camTransform is not cleared
	/// here.
	/// </summary>
	public void DestroyCam()
	{
		if(_camTransform != null)
		{
			if(Owner != null && OwnerWithCam.Contains(Owner))
				OwnerWithCam.Remove(Owner);

			Destroy(_camTransform.gameObject);
		}
	}
}
