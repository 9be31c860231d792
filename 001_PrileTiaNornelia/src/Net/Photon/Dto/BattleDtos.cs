/*
 * Payloads of the battle operations over Photon. A client reports ready, spawns a hero or combo
 * from a deck slot into a lane, or quits, and each of these responses is empty. The server pushes
 * events that each wrap one engine event-args object. A spectator joining late receives
 * BattleSyncRespondMsg instead.
 */
using PrileTia.Nornelia.BattleLogic;
using PrileTia.Nornelia.Domain;

namespace PrileTia.Nornelia.Net.Photon.Dto
{
    #region Request
    public class BattleReadyRequestMsg : BaseRequestMsg
    {
        /// <summary>
        /// The index is a byte, so it allows 0 to 255.
        /// </summary>
        public byte PlayerIndex;
    }

    /// <summary>
    /// Spawns the hero (or, with IsCombo, the combo) of a deck slot in a lane.
    /// </summary>
    public class BattleSpawnRequestMsg : BaseRequestMsg
    {
        /// <summary>
        /// Slot and lane are bytes, so each index runs from 0 to 255.
        /// </summary>
        public byte SlotIndex;
        public byte LaneIndex;
        public byte PlayerIndex;
        public bool IsCombo;
        /// <summary>
        /// Vector3D is a struct, so the message holds its own copy of the position.
        /// </summary>
        public Vector3D WorldPos;
    }

    /// <summary>
    /// Has no fields; the operation itself says the player quits.
    /// </summary>
    public class BattleQuitRequestMsg : BaseRequestMsg
    {
    }
    #endregion

    #region Response
    public class BattleReadyResponseMsg : BaseResponseMsg
    {
    }

    public class BattleSpawnResponseMsg : BaseResponseMsg
    {
    }

    public class BattleQuitResponseMsg : BaseResponseMsg
    {
    }

    /// <summary>
    /// The whole battle state, for a spectator joining a running match.
    /// </summary>
    public class BattleSyncRespondMsg : BaseResponseMsg
    {
        /// <summary>
        /// The engine's full match snapshot, so a late joiner can build its view in one step.
        /// </summary>
        public MatchSyncDataArgs SyncData;
    }
    #endregion

    #region Event
    // Each battle event carries the engine's event arguments.
    public class BattleReadyEventMsg : BaseEventMsg { public BattleReadyEventArgs Args; }
    public class BattleStartEventMsg : BaseEventMsg { public BattleStartedEventArgs Args; }
    /// <summary>
    /// Success and failure of a spawn are separate message types, so a client tells the outcome
    /// from the type, not from a field.
    /// </summary>
    public class BattleHeroSpawnedSucceedEventMsg : BaseEventMsg { public BattleHeroSpawnSucceedEventArgs Args; }
    public class BattleHeroSpawnedFailedEventMsg : BaseEventMsg { public BattleHeroSpawnFailedEventArgs Args; }
    public class BattleEndEventMsg : BaseEventMsg { public BattleEndedEventArgs Args; }
    public class BattleMatchUpdateEventMsg : BaseEventMsg { public BattleMatchUpdateEventArgs Args; }
    public class BattleHeroUpdateEventMsg : BaseEventMsg { public BattleHeroUpdateEventArgs Args; }
    /// <summary>
    /// Projectiles get spawn, update and hit messages, and removal arrives as the separate
    /// BattleObjectRemovedEventMsg.
    /// </summary>
    public class BattleProjectileSpawnEventMsg : BaseEventMsg { public BattleProjectileSpawnedEventArgs Args; }
    public class BattleProjectileUpdateEventMsg : BaseEventMsg { public BattleProjectileUpdateEventArgs Args; }
    public class BattleProjectileHitEventMsg : BaseEventMsg { public BattleProjectileHitEventArgs Args; }
    public class BattleObjectRemovedEventMsg : BaseEventMsg { public BattleObjectRemovedEventArgs Args; }
    /// <summary>
    /// Applying and removing an effect are paired messages, so a client tracking effects needs both
    /// to stay in step.
    /// </summary>
    public class BattleEffectAppliedEventMsg : BaseEventMsg { public BattleEffectAppliedEventArgs Args; }
    public class BattleEffectRemoveEventMsg : BaseEventMsg { public BattleEffectRemovedEventArgs Args; }
    public class BattleHeroStateChangeEventMsg : BaseEventMsg { public BattleHeroStateChangeEventArgs Args; }
    public class BattleTrapUpdateEventMsg : BaseEventMsg { public BattleTrapUpdateEventArgs Args; }
    public class BattleTrapSpawnEventMsg : BaseEventMsg { public BattleTrapSpawnedEventArgs Args; }
    public class BattleHeroHitEventMsg : BaseEventMsg { public BattleHeroHitEventArgs Args; }
    public class BattlePauseEventMsg : BaseEventMsg { public BattlePausedEventArgs Args; }
    public class BattleArtifactHitEventMsg : BaseEventMsg { public BattleArtifactHitEventArgs Args; }
    public class BattleHeroPlayerIndexChangedMsg : BaseEventMsg { public BattleHeroPlayerIndexChangedArgs Args; }
    #endregion
}
