/// <summary>
/// Unless physics is ignored, a removal where the final hit has a force is left entirely to the
/// base class. Otherwise it stops coroutines, removes child on-hit effects and hides the HUD, then
/// destroys the object after RemoveDelay seconds.
/// </summary>
public class ClientImp2Minion : ClientHero
{
	public float RemoveDelay;

    public override void ServerRemove()
    {
        if (!IgnorePhysics && FinalHit.HitForce != null)
        {
            base.ServerRemove();
            return;
        }

        StopAllCoroutines();
        var ofxs = gameObject.GetComponentsInChildren<OnHitFx>();
        foreach (var ofx in ofxs)
        {
            ofx.Remove();
        }
        if (Hud != null)
        {
            Hud.gameObject.SetActive(false);
        }
        Destroy(gameObject, RemoveDelay);
    }
}
