using UnityEngine;

/// <summary>
/// Frame animation on a plane. Its frames are art, which is not shipped: the client's callers only start and stop it.
/// </summary>
public class FX_PlaneSpriteAnim : MonoBehaviour
{
	public void Play()
	{
	}

	public void Stop()
	{
	}
}
