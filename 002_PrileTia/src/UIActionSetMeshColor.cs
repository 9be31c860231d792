/*
 * Sets one colour on every material of the listed skinned and plain meshes through a named shader
 * property, and on the listed UITextures directly.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIActionSetMeshColor : UIAction
{
	public Color Color;
	public string PropertyName = "_Color";
	public List<SkinnedMeshRenderer> SkinnedMesh = new List<SkinnedMeshRenderer>();	
	public List<MeshRenderer> Mesh = new List<MeshRenderer>();
	public List<UITexture> UITexture = new List<UITexture>();
			
	protected override bool _onInit (object parm)
	{
		for(int i = 0; i < SkinnedMesh.Count; ++i)
		{
			for(int j = 0; j < SkinnedMesh[i].materials.Length; ++j)
			{
				// Reading materials rather than sharedMaterials gives this renderer its own
				// material instances, so other objects that share the material keep their colour.
				SkinnedMesh[i].materials[j].SetColor(PropertyName, Color);
			}
		}
		for(int i = 0; i < Mesh.Count; ++i)
		{
			for(int j = 0; j < Mesh[i].materials.Length; ++j)
			{
				Mesh[i].materials[j].SetColor(PropertyName, Color);
			}
		}
		for(int i = 0; i < this.UITexture.Count; ++i)
		{
			UITexture[i].color = Color;
		}
		return true;
	}
}
