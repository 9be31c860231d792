/*
 * Enables or disables a camera based on the layer of the topmost popup. When a popup opens, or
 * closes while another remains, that popup's layer is matched against LayerCamDepth. A match whose
 * depth exceeds HideThreshold enables Cam at that depth, and anything else disables it.
 */
using UnityEngine;
using System.Collections.Generic;

public class FX_UIBlurCam : MonoBehaviour {
	public Camera Cam;
	public int HideThreshold;
	 
	public List<UIBlurCamLayer> LayerCamDepth = new List<UIBlurCamLayer>();
	
	void Start () {
	
	}
	
	void OnEnable(){
		// The handlers are attached only if Cam was set when the component was enabled.
		if(Cam!=null){
			UIPopup.NewPopupEvent += _onNewPopup;
			UIPopup.PopupClosedEvent += _onPopupClose;
		}
	}
	
	void OnDisable(){
		if(Cam!=null){
			UIPopup.NewPopupEvent -= _onNewPopup;
			UIPopup.PopupClosedEvent -= _onPopupClose;
		}
	}
	
	void _onNewPopup(params object[] parm){
		if(parm !=null){
			UIPopup popup = (UIPopup)parm[0];
			// Layer entries are compared as bit masks, so layer 8 matches an entry of 256.
			int layer = 1 << popup.gameObject.layer;
			for (int i=0; i<LayerCamDepth.Count; i++) {
				if(LayerCamDepth[i].Layer == layer){
					if(LayerCamDepth[i].CamDepth > HideThreshold){
						Cam.enabled = true;
						Cam.depth = LayerCamDepth[i].CamDepth;
						return;
					}
				}
			}
		}
		
		Cam.enabled = false;
	}
	
	void _onPopupClose(params object[] parm){
		if(UIPopup.TopMostPopup!=null){
			
			
			int layer = 1 << UIPopup.TopMostPopup.gameObject.layer;
			
			for (int i=0; i<LayerCamDepth.Count; i++) {
				if(LayerCamDepth[i].Layer == layer){
					if(LayerCamDepth[i].CamDepth > HideThreshold){
						Cam.enabled = true;
						Cam.depth = LayerCamDepth[i].CamDepth;
						return;
					}
				}
			}
		}
		
		Cam.enabled = false;
	}
	
	
}
