namespace PrileTia.Nornelia.Domain.Battle
{
    /// <summary>
    /// One trap type; an empty ClassName falls back to Trap. The trap is active from Delay to
    /// Delay + Duration. WorldOffset is given for an owner facing +Z.
    /// </summary>
    public class TrapInfo
    {
        public int TrapId;
        public string ClassName;
        public float CollisionRadius;
        public float Delay;
        public float Duration;
        public float SpawnOffsetFromOwner;
        public bool UseWorldOffset;
        public Vector3D WorldOffset;
        public bool Invisible;
        public object Extra;
    }
}
