/*
 * On init, swaps the material arrays of child skinned meshes for the array that matches the
 * running platform.
 */
using UnityEngine;

public class UIActionMaterialChooser : UIAction 
{
	public Material[] PCMat;
	public Material[] AndroidMat;
	public Material[] IOSMat;
	private SkinnedMeshRenderer[] skinnedMesh;
	public bool SkipPCCheck = true;
	public bool SkipAndroidCheck;
	public bool SkipIOSCheck;
	protected override void _onAwake ()
	{
		// Collected once on awake, so renderers added later are not affected.
		skinnedMesh = GetComponentsInChildren<SkinnedMeshRenderer>();
	}
	protected override bool _onInit (object parm)
	{
		if(!base._onInit(parm))
			return false;
		
		if(Helper.IsAndroid && !SkipAndroidCheck)
		{
			for(int i = 0;i<skinnedMesh.Length;i++)
			{
				// A mesh is only changed when its material count equals the array length, so its
				// slot count stays the same.
				if(skinnedMesh[i].materials.Length == AndroidMat.Length)
				{
					skinnedMesh[i].materials = AndroidMat;
				}
			}
		}
		if(Helper.IsIOS && !SkipIOSCheck)
		{
			for(int i = 0;i<skinnedMesh.Length;i++)
			{
				if(skinnedMesh[i].materials.Length == IOSMat.Length)
				{
					skinnedMesh[i].materials = IOSMat;
				}
			}
		}
		// The PC branch covers every non-mobile platform and is skipped by default.
		if(!Helper.IsMobile && !SkipPCCheck)
		{
			for(int i = 0;i<skinnedMesh.Length;i++)
			{
				if(skinnedMesh[i].materials.Length == PCMat.Length)
				{
					skinnedMesh[i].materials = PCMat;
				}
			}
		}

		
		_doneInit = true;
		return true;
	}
}
