/*
 * Small data holders: a serializable pairing of attack index with animation name, and a final
 * hit's attacker position and force.
 */
using PrileTia.Nornelia.Domain.HeroInfo;
using UnityEngine;
[System.Serializable]
public class AnimNamePair
{
    public int AttackIndex;
    public string AnimName;
}
public class FinalHitData
{
    public Vector3 AttackerPosition { get; set; }
    public HitForce HitForce { get; set; }
}
