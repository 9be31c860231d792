/*
 * Clips a particle system to the nearest ancestor UIScrollView by passing the panel's screen
 * rectangle to the renderer's material as _ClipRectN. Start walks up the parents, takes the first
 * scroll view it finds, and disables the component if either piece is missing. Update calls Start
 * again each frame until setup finishes. This covers the case where Start returned early because
 * no UI camera was current yet.
 */
using UnityEngine;

public class ParticleInNGUIScrollView : MonoBehaviour
{
	private ParticleSystemRenderer mRenderer;
	private UIScrollView mScrollView;
	private bool _inited = false;
	
	private void Start()
	{
		if (UICamera.currentCamera == null)
		{
			return;
		}

		// The mScrollView == null test stops the walk at the nearest ancestor that has a
		// UIScrollView.
		for(Transform t = transform.parent; t != null && mScrollView == null; t = t.parent)
		{
			UIScrollView parentScrollview = t.GetComponent<UIScrollView>();
			
			mScrollView = parentScrollview;
		}

		mRenderer = GetComponent<ParticleSystemRenderer>();
		enabled = mScrollView != null && mRenderer != null;
		if (mScrollView == null || mRenderer == null) return;

		Vector3 bottomLeft	= UICamera.currentCamera.WorldToScreenPoint(mScrollView.GetComponent<UIPanel>().worldCorners[0]);
		Vector3 topRight	= UICamera.currentCamera.WorldToScreenPoint(mScrollView.GetComponent<UIPanel>().worldCorners[2]);
		// x,y hold the screen position of panel corner 0 (bottom-left) and z,w that of corner 2
		// (top-right).
		Vector4 v4 = new Vector4(bottomLeft.x, bottomLeft.y, topRight.x, topRight.y);

		mRenderer.material.SetVector(Shader.PropertyToID("_ClipRectN"), v4);
		
		// Set only after the material has received the rectangle, so Update stops calling Start
		// from here on.
		_inited = true;
	}

	private void Update()
	{
		if( !_inited )
			Start();
	}
}
