using UnityEngine;

/// <summary>
/// Hides owner at start and shows it Timing seconds later.
/// </summary>
public class SimpleTurnMesh : MonoBehaviour {

	public float Timing;
	public GameObject owner;
	// Use this for initialization
	void Start ()
	{
		owner.SetActive (false);
	}
	
	// Update is called once per frame
	void Update ()
	{
		// Runs every frame, so a new delayed call is queued each frame; the first fires Timing
		// seconds after the first Update.
		Invoke("TurnMesh", Timing);
	}

	void TurnMesh()
	{
		owner.SetActive (true);
	}
}
