/*
 * Hiding or showing this hero's mesh also stops or plays its particles.
 */
using UnityEngine;

public class ClientWraith2 : ClientHero {

    protected override void HideMesh()
    {
        _doShowMesh(false);
        StopParticle();
    }

    protected override void ShowMesh()
    {
        _doShowMesh(true);
        PlayParticle();
    }
	
}
