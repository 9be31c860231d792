using System;
using System.Collections.Generic;
using PrileTia.Nornelia.BattleLogic.Heroes;
using PrileTia.Nornelia.BattleLogic.Skills;
using PrileTia.Nornelia.Domain.Enum;

namespace PrileTia.Nornelia.BattleLogic.States
{
    /// <summary>
    /// Holds one skill per entry of the owner's skill list (classes named in BattleLogic.Skills,
    /// GenericAttack when empty). Scan picks the first skill that can and wants to run; Enter
    /// starts it and Simulate drives it until it hands control back to the owner.
    /// </summary>
    public class Attack : IState
    {
        public const string SkillNamespace = "PrileTia.Nornelia.BattleLogic.Skills.";

        private IHero _owner;
        private readonly List<ISkill> _skills = new List<ISkill>();
        private ISkill _next;
        private ISkill _running;

        /// <summary>
        /// Index of the skill chosen by the last successful Scan.
        /// </summary>
        public byte SkillIndex { get; private set; }

        public void Setup(IHero owner)
        {
            _owner = owner;

            // Every skill is set up here, so passive skills hook their owner's events at hero Init.
            for (int i = 0; i < owner.Stats.Skills.Count; i++)
            {
                string className = owner.Stats.Skills[i].ClassName;
                ISkill skill = (ISkill)Activator.CreateInstance(Type.GetType(SkillNamespace + (string.IsNullOrEmpty(className) ? "GenericAttack" : className)));
                skill.Setup((byte)i, owner.Stats.Skills[i], owner);
                _skills.Add(skill);
            }
        }

        public bool Scan()
        {
            int index = ScanWithoutPlay();
            if (index < 0) return false;

            _next = _skills[index];
            SkillIndex = (byte)index;
            return true;
        }

        /// <summary>
        /// Index of the first skill that can and wants to run, or -1; nothing is chosen.
        /// </summary>
        public int ScanWithoutPlay()
        {
            for (int i = 0; i < _skills.Count; i++)
            {
                if (_skills[i].CanExecute() && _skills[i].WantsExecute()) return i;
            }

            return -1;
        }

        public void Enter()
        {
            // Entered without a Scan (e.g. as a death state): pick now.
            if (_next == null) Scan();

            _running = _next;
            _next = null;
            if (_running != null) _running.Enter();
        }

        public void Simulate(float deltaTime)
        {
            if (_running != null) _running.Simulate(deltaTime);
            else if (_owner.CurrentState == HeroStatus.Dead) _owner.WantsRemove = true;
            else _owner.GotoNextState();
        }

        public void Exit()
        {
            if (_running != null) _running.Exit();
            _running = null;
        }

        public void Destroy()
        {
            foreach (ISkill skill in _skills)
            {
                skill.Destroy();
            }

            // A removed hero can still be sent to its next state (a trap taking back its effect):
            // it then finds no skill to run.
            _skills.Clear();
        }
    }
}
