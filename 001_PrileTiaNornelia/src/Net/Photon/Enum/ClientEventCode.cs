namespace PrileTia.Nornelia.Net.Photon.Enum
{
    /// <summary>
    /// Codes are bytes numbered from zero by position, and must match on client and server, so only
    /// append.
    /// </summary>
    public enum ClientEventCode : byte
    {
        UnknownReqestEvent,
        FindMatchEvent,
        PVPChallengeEvent,
        ProjectileFlyingEvent,
        ProjectileHitEvent,
        BattleReadyEvent,
        BattleStartEvent,
        BattleQuitEvent,
        BattleRoomJoinSucceedEvent,
        BattleRoomJoinFailedEvent,
        BattleHeroSpawnEvent,
        BattleHeroSpawnFailedEvent,
        BattleComboSpawnEvent,
        BattleEndEvent,
        BattleMatchUpdateEvent,
        BattleHeroUpdateEvent,
        BattleProjectileSpawnEvent,
        BattleProjectileUpdateEvent,
        BattleProjectileHitEvent,
        BattleObjectRemovedEvent,
        BattleEffectAppliedEvent,
        BattleEffectRemovedEvent,
        BattleArtifactHitEvent,
        IAPSuccessEvent,
        InvalidateUserDataEvent,
        BattleHeroStateChangeEvent,
        PvpAccepted,
        PvpRejected,
        BattleTrapUpdated,
        BattleTrapSpawned,
        ReceiveGiftEvent,
        BattleHeroHitEvent,
        BattleMatchPauseEvent,
        DuplicatedRegistration,
        ReLoginNewLobby,
        BattleHeroPlayerIndexChanged
    }
}
