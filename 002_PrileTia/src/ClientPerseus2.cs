/// <summary>
/// After the base hit handling, it looks up the attacker's skill stats by hero id and attack index.
/// It plays the skill effect when that skill type is exactly HealthDamage or has the
/// AttackerSelfHeal flag set.
/// </summary>
public class ClientPerseus2 : ClientHero
{

	public override void OnHit(PrileTia.Nornelia.BattleLogic.BattleHeroHitEventArgs args)
	{
		base.OnHit(args);

		if (GameDataRepo.Repo_HeroStats.ContainsKey(args.AttackerHeroId))
		{
			PrileTia.Nornelia.Domain.HeroInfo.HeroSkillStats skill = GameDataRepo.Repo_HeroStats[args.AttackerHeroId].Skills[args.AttackIndex];
			PrileTia.Nornelia.Domain.Enum.BattleAttackType type = skill.Type;
			if (type == PrileTia.Nornelia.Domain.Enum.BattleAttackType.HealthDamage ||
				(type & PrileTia.Nornelia.Domain.Enum.BattleAttackType.AttackerSelfHeal) == PrileTia.Nornelia.Domain.Enum.BattleAttackType.AttackerSelfHeal)
			{
				PlaySkillEffect();
			}
		}
	}
}
