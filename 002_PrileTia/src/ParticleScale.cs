/*
 * Keeps child particle sizes proportional to this transform's world scale. Start records base
 * sizes and the starting lossy-scale magnitude. Update rescales startSize by how far that
 * magnitude has moved since Start.
 */
using UnityEngine;

public class ParticleScale : MonoBehaviour {
	
	float[] initialSizes;
	ParticleSystem[] _particles;
	float initialScale;
	public float DefaultLossyScale = 0;
	
	// Use this for initialization
	void Start () {
		_particles = gameObject.GetComponentsInChildren<ParticleSystem>();
		initialScale = transform.lossyScale.magnitude;
		
		if (_particles.Length > 0) {
			initialSizes = new float[_particles.Length];

			// With DefaultLossyScale 2 and a starting magnitude of 4, the ratio is 2, so each
			// stored size is double the authored startSize; a value of 0 leaves sizes unchanged.
			float lossyRatio = DefaultLossyScale != 0 ? initialScale / DefaultLossyScale : 1;
			for (int i = 0; i < _particles.Length; i++) {
				initialSizes[i] = _particles[i].startSize * lossyRatio;
			}
		}
	}
	
	// Update is called once per frame
	void Update () {
		if (initialSizes != null) {
			for (int i = 0; i < _particles.Length; i++) {
				ParticleSystem p = _particles[i];
				// If the magnitude grows from 4 to 6, a stored size of 2 becomes 2 * 6 / 4 = 3.
				float newSize = initialSizes[i] * transform.lossyScale.magnitude / initialScale;
				
				if (newSize != p.startSize) {
					p.startSize = newSize;
					// Clear discards particles already emitted at the old size before the system
					// replays.
					p.Clear();
					p.Play();
				}
			}
		}
	}
}
