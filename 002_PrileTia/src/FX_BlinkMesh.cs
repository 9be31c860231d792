using System.Collections;

/// <summary>
/// Hit flash of a hero mesh; ClientHero runs the coroutine "DamageFlash" by name.
/// </summary>
public class FX_BlinkMesh : MeshFlash
{
	public IEnumerator DamageFlash(float duration)
	{
		FlashDuration = duration;
		Flash();
		yield break;
	}
}
