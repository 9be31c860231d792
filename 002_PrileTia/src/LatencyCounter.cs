/*
 * Shows the Photon client's round-trip time every frame during non-local games. Otherwise the
 * label keeps its last text.
 */
using UnityEngine;
using PrileTia.Nornelia.Net;

public class LatencyCounter : MonoBehaviour {
	public UILabel LatencyLabel;
	
	void Update(){
		if(!GameManager.IsGameTypeLocal() && LatencyLabel != null && ServerManager.Instance != null){
			LatencyLabel.text = ServerManager.Instance.PhotonClient.RoundTripTime.ToString();
		}
	}
}
