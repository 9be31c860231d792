/*
 * Base for renderer components that recolor themselves. Static events broadcast color and part
 * changes to every enabled instance. OnEnable subscribes the virtual handlers and OnDisable
 * removes them, so disabled parts ignore changes. Subclasses override one handler and call
 * _setMaterialColor. The color events carry a Color as parm[0].
 */
using UnityEngine;
using System.Collections.Generic;


public class CustomPartBase : MonoBehaviour
{
	public delegate void CustomPartEventHandler(object[] parm);
	public static event CustomPartEventHandler HairColorChange;
	public static event CustomPartEventHandler SkinColorChange;
	public static event CustomPartEventHandler ColorChange;
	public static event CustomPartEventHandler PartChange;
	
	
	
	/// <summary>
	/// Renderer.materials returns per-renderer material instances, so tinting here affects only
	/// this object.
	/// </summary>
	protected List<Material> _materials = new List<Material>();
	
	
	
	private void Awake()
	{
		if(gameObject.GetComponent<Renderer>() != null)
		{
			_materials.AddRange(gameObject.GetComponent<Renderer>().materials);
		}
	}
	
	
	
	
	private void OnEnable()
	{
		HairColorChange+= _onHairColorChange;
		SkinColorChange+= _onSkinColorChange;
		ColorChange+= _onColorChange;
		_onEnable();
	}
	
	
	
	private void OnDisable()
	{
		HairColorChange-= _onHairColorChange;
		SkinColorChange-= _onSkinColorChange;
		ColorChange-= _onColorChange;
		_onDisable();
	}
	
	
	
	
	#region // To Override //
	protected virtual void _onEnable()
	{}
	
	
	
	protected virtual void _onDisable()
	{}
	
	
	
	protected virtual void _onHairColorChange(object[] parm)
	{}
	
	
	
	protected virtual void _onSkinColorChange(object[] parm)
	{}
	
	
	
	protected virtual void _onColorChange(object[] parm)
	{}
	
	#endregion
	
	
	
	
	#region // To Invoke //
	/// <summary>
	/// Each Raise method does nothing when no handler is subscribed.
	/// </summary>
	public static void RaiseHairColorChange(object[] parm)
	{
		if(HairColorChange != null)
		{
			HairColorChange(parm);
		}
	}
	
	
	
	public static void RaiseSkinColorChange(object[] parm)
	{
		if(SkinColorChange != null)
		{
			SkinColorChange(parm);
		}
	}
	
	
	
	public static void RaiseColorChange(object[] parm)
	{
		if(ColorChange != null)
		{
			ColorChange(parm);
		}
	}
	
	
	
	public static void RaisePartChange(object[] parm)
	{
		if(PartChange != null)
		{
			PartChange(parm);
		}
	}
	
	#endregion
	
	
	
	
	/// <summary>
	/// Sets the main color on every cached material; with no Renderer at Awake, the list is empty
	/// and nothing changes.
	/// </summary>
	protected void _setMaterialColor(Color clr)
	{
		for(int i = 0; i < _materials.Count; i++)
		{
			_materials[i].color = clr;
		}
	}
}
