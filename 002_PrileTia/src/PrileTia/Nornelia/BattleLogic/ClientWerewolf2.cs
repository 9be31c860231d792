/*
 * Switches this hero between a human look and a wolf look by raising UI events when its attack
 * skill changes. Spawn raises the human event. ChangeState raises the wolf event on entering an
 * attack with WolfFormSkillIndex. It raises the human event when a later attack uses another
 * index, or when the hero leaves Attacking after a wolf attack.
 */
namespace PrileTia.Nornelia.BattleLogic
{
    using UnityEngine;

    public class ClientWerewolf2 : ClientHero
    {
        public int WolfFormSkillIndex;
        public int HumanFormEventId;
        public int WolfFormEventId;

        private int _previousAtkIndex;

        public override void Spawn(BattleHeroSpawnSucceedEventArgs arg)
        {
            base.Spawn(arg);
            UIRaiseEvent.RaiseEventByID(HumanFormEventId, gameObject);
            _previousAtkIndex = -1;
        }

        public override void ChangeState(BattleHeroStateChangeEventArgs args)
        {
            // Repeated attacks with the same skill index raise no event.
            if (args.CurrentState == PrileTia.Nornelia.Domain.Enum.HeroStatus.Attacking && _previousAtkIndex != args.AttackIndex)
            {
                if (args.AttackIndex == WolfFormSkillIndex)
                {
                    UIRaiseEvent.RaiseEventByID(WolfFormEventId, gameObject);
                }
                else if (_previousAtkIndex == WolfFormSkillIndex )
                {
                    UIRaiseEvent.RaiseEventByID(HumanFormEventId, gameObject);
                }

                _previousAtkIndex = args.AttackIndex;
            }
            else if(args.CurrentState != PrileTia.Nornelia.Domain.Enum.HeroStatus.Attacking && _state == PrileTia.Nornelia.Domain.Enum.HeroStatus.Attacking && _previousAtkIndex == WolfFormSkillIndex)
            {
                UIRaiseEvent.RaiseEventByID(HumanFormEventId, gameObject);
            }

            base.ChangeState(args);
        }
    }
}
