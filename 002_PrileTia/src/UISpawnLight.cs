/*
 * Creates a directional Light on a new GameObject during Init, set up from the inspector fields
 * and parented under this transform or one of its ancestors. If a light already exists, Init keeps
 * it, or replaces it when DestroyExistingLight is set. DestroyLight runs on destroy, and also on
 * disable when DestroyOnDisable is set. Because it clears the stored reference, the next Init
 * builds a new light.
 */
using UnityEngine;

public class UISpawnLight : UINode
{
	//input param
	public bool InitOnStart = false;
	public LightShadows ShadowType;
	public int ParentTransformLevel = 0;
	public bool DestroyExistingLight = false;
	public LayerMask CullingMasks;
	//used by input param
	private Transform _lightTransform;
	private Light _light;
	public float Intensity = 1.0f;
	public Color Color = Color.white;
	public float ShadowStrength = 1.0f;
	public float ShadowBias = 0.05f;

	public bool DestroyOnDisable = true;
	public bool SetCullingMaskToParentLayer = true;
	//--------------
	
	protected override void _onStart ()
	{
		if(InitOnStart)
			Init(InputParameter);	
	}
	
	protected override void _onDisable ()
	{
		if(DestroyOnDisable)
			DestroyLight();
	}
	
	protected override bool _onInit (object parm)
	{
		// With an existing light and no replacement wanted, Init reports success without changing
		// anything.
		if(_lightTransform != null)
		{
			if(!DestroyExistingLight)
			{
				return true;
			}
			else
			{
				DestroyLight();
			}
		}

		if(SetCullingMaskToParentLayer)
			CullingMasks = (1 << _transform.parent.gameObject.layer);

		GameObject lightObj = new GameObject();
		lightObj.name = this.name + "_light";
		_lightTransform = lightObj.transform;
		_light = lightObj.AddComponent<Light>();
		
		_light.type = LightType.Directional;
		_light.intensity = Intensity;
		_light.color = Color;
		_light.shadows = ShadowType;
		// The shadow strength and bias are applied only when shadows are on.
		if(ShadowType != LightShadows.None)
		{
			_light.shadowStrength = ShadowStrength;
			_light.shadowBias = ShadowBias;
		}	
		_light.cullingMask = CullingMasks.value;
		
		Transform parentTrans = transform;
		// The light is zeroed under this transform first, so it keeps this object's world pose
		// when moved under an ancestor.
		_lightTransform.parent = parentTrans;
		_lightTransform.localPosition = Vector3.zero;
		_lightTransform.localRotation = Quaternion.identity;
		_lightTransform.localScale = Vector3.one;

		if(ParentTransformLevel > 0)
		{
			for(int i=0; i<ParentTransformLevel; ++i)
			{
				// If the hierarchy is shorter than ParentTransformLevel, parentTrans becomes null
				// and the light is moved to the scene root.
				parentTrans = parentTrans.parent;
				if(parentTrans == null)
					break;
			}
			_lightTransform.parent = parentTrans;
		}

		return true;
	}
	
	protected override void _onDestroy ()
	{
		DestroyLight();
	}
	
	public void DestroyLight()
	{
		if(_lightTransform != null)
		{
			Destroy(_lightTransform.gameObject);
		}

		// Clearing the reference lets the next Init create a new light instead of returning early.
		_lightTransform = null;
	}
}
