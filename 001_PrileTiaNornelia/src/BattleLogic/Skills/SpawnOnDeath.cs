/*
 * Spawns configured objects when its owner dies, and works only through the owner's state-change
 * event, never as an active skill state. Setup subscribes the handler. On death the handler checks
 * the use limit and the owner's removal flag. At the lane's end it also checks whether an opposing
 * artifact still stands in that lane. It then spawns once per lane or once overall.
 */
namespace PrileTia.Nornelia.BattleLogic.Skills
{
    using System.Collections.Generic;
    using PrileTia.Nornelia.BattleLogic.Heroes;
    using PrileTia.Nornelia.Domain;
    using PrileTia.Nornelia.Domain.Enum;
    using PrileTia.Nornelia.Domain.HeroInfo;
    using UnityEngine;

    public class SpawnOnDeath : ISkill
    {
        private HeroSkillStats _stats;
        private IHero _owner;
        private int _useCount;
        private byte _index;

        public void Setup(byte index, HeroSkillStats stats, IHero owner)
        {
            this._stats = stats;
            this._owner = owner;
            this._index = index;
          
            _owner.OnStateChange += OwnerOnStateChange;
        }

        private void OwnerOnStateChange(HeroStatus heroStatus)
        {
            if (heroStatus == HeroStatus.Dead)
            {
                if ((_stats.MaxUses == 0 || this._useCount < this._stats.MaxUses)
                    && !this._owner.WantsRemove)
                {
                    // A hero at the end of its lane (0.99999 or more) spawns only if the other
                    // player still has an artifact in the same lane.
                    if (_owner.LanePosition >= 0.99999f)
                    {
                        var nearestArtifactNotFound = true;
                        // Assumes player indices 0 and 1: player 0 looks for player 1's artifacts,
                        // and the reverse.
                        var otherPlayerIndex        = 1 - this._owner.PlayerIndex;
                        foreach (var artifact in this._owner.Match.Map.Artifacts)
                        {
                            if (artifact.PlayerIndex == otherPlayerIndex && artifact.LaneIndex == this._owner.LaneIndex)
                            {
                                nearestArtifactNotFound = false;
                                break; 
                            }
                        }

                        if (nearestArtifactNotFound) return;
                    }
                    
                    // The use is counted only after the artifact check, so a death with no
                    // artifact in the lane does not use up a charge.
                    this._useCount += 1;

                    switch (_stats.LaneFilterType)
                    {
                        case BattleTargetLaneFilter.None:
                        {
                            // With no lane filter, one spawn is made in every lane index from 0 to
                            // LaneCount − 1. Any other filter makes a single spawn with lane -1.
                            for (var i = 0; i < _owner.Match.Map.LaneCount; i++)
                            {
                                this._owner.Match.SpawnById(this._owner, this._index, _stats.SpawnType, _stats.SpawnId, i, null, default);
                            }
                            break;
                        }
                        default:
                        {
                            this._owner.Match.SpawnById(this._owner, this._index, _stats.SpawnType, _stats.SpawnId, -1, null, default);
                            break;
                        }
                    }
                }
            }
        }

        public bool CanExecute()
        {
            return true;
        }

        public bool WantsExecute()
        {
            // Returning false keeps this skill from being entered; its effect comes only from the
            // death handler.
            return false;
        }

        public List<IHero> FindTargets()
        {
            return null;
        }

        public void Enter()
        {
        }

        public void Simulate(float deltaTime)
        {
        }

        public void Exit()
        {
        }

        public void Destroy()
        {
            this._stats = null;
            this._owner = null;
        }
    }
}
