/*
 * Clips an ordinary renderer to the nearest ancestor UIScrollView. Start writes the panel's screen
 * rectangle into the material's _ClipRectN vector, with bottom-left in x,y and top-right in z,w.
 * The component disables itself when no scroll view or renderer is found.
 */
using UnityEngine;

public class UnlitInNGUIScrollView : MonoBehaviour
{
	private Renderer mRenderer;
	private UIScrollView mScrollView;

	private void Start()
	{
		// The walk ends at the first ancestor carrying a UIScrollView, or at the root.
		for(Transform t = transform.parent; t != null && mScrollView == null; t = t.parent)
		{
			UIScrollView parentScrollview = t.GetComponent<UIScrollView>();
			
			mScrollView = parentScrollview;
		}

		mRenderer = GetComponent<Renderer>();
		enabled = mScrollView != null && mRenderer != null;

		if (mScrollView == null || mRenderer == null) return;

		Vector3 bottomLeft	= UICamera.currentCamera.WorldToScreenPoint(mScrollView.GetComponent<UIPanel>().worldCorners[0]);
		Vector3 topRight	= UICamera.currentCamera.WorldToScreenPoint(mScrollView.GetComponent<UIPanel>().worldCorners[2]);
		Vector4 v4 = new Vector4(bottomLeft.x, bottomLeft.y, topRight.x, topRight.y);

		mRenderer.material.SetVector(Shader.PropertyToID("_ClipRectN"), v4);
	}
}
