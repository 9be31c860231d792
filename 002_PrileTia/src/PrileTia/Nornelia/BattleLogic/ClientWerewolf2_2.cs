/*
 * Raises human or wolf form UI events for this hero, using its attack skill and bit 0 of the state
 * flags. Spawn raises the human event and sets the stored bit to 0. ChangeState raises no form
 * event until that bit has changed once. After that, the wolf event needs the wolf skill with the
 * bit set, and the human event needs the bit clear after a wolf attack.
 */
namespace PrileTia.Nornelia.BattleLogic
{
    using UnityEngine;

    public class ClientWerewolf2_2 : ClientHero
    {
        public int WolfFormSkillIndex;
        public int HumanFormEventId;
        public int WolfFormEventId;

        private int _previousAtkIndex = -1;
        /// <summary>
        /// 99 can never equal a masked bit, so the first flags seen before Spawn always count as a
        /// change.
        /// </summary>
        private uint _previousStateFlag = 99u;
        private bool _switchForm = false;

        public override void Spawn(BattleHeroSpawnSucceedEventArgs arg)
        {
            base.Spawn(arg);
            UIRaiseEvent.RaiseEventByID(HumanFormEventId, gameObject);
            _previousStateFlag = 0u;
            _previousAtkIndex = -1;
        }

        public override void ChangeState(BattleHeroStateChangeEventArgs args)
        {
            // Only bit 0 matters, so flags of 5 give 1 and flags of 4 give 0.
            uint curStateFlag = args.Flags & 1u;

            if (curStateFlag != _previousStateFlag)
            {
                _previousStateFlag = curStateFlag;
                // Nothing here clears _switchForm, so after the first change of the bit every
                // later call goes through the form checks.
                _switchForm = true;
            }

            if (_switchForm)
            {
                if (args.CurrentState == PrileTia.Nornelia.Domain.Enum.HeroStatus.Attacking && _previousAtkIndex != args.AttackIndex)
                {
                    if (args.AttackIndex == WolfFormSkillIndex && curStateFlag == 1u )
                    {
                        UIRaiseEvent.RaiseEventByID(WolfFormEventId, gameObject);
                    }
                    else if (_previousAtkIndex == WolfFormSkillIndex && curStateFlag == 0u )
                    {
                        UIRaiseEvent.RaiseEventByID(HumanFormEventId, gameObject);
                    }

                    _previousAtkIndex = args.AttackIndex;
                }
                else if(args.CurrentState != PrileTia.Nornelia.Domain.Enum.HeroStatus.Attacking && _state == PrileTia.Nornelia.Domain.Enum.HeroStatus.Attacking && _previousAtkIndex == WolfFormSkillIndex && curStateFlag == 0u)
                {
                    UIRaiseEvent.RaiseEventByID(HumanFormEventId, gameObject);
                }
            }
            
            base.ChangeState(args);
        }
    }
}
