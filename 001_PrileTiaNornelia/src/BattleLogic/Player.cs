/*
 * Holds one player's battle state and selections as public fields: indices, health and mana, regen
 * rates, readiness, chosen heroes, combos and skins, and cooldown lists.
 */
using System.Collections.Generic;
using PrileTia.Nornelia.Domain;
using Newtonsoft.Json.Linq;
using System.ComponentModel;
using PrileTia.Nornelia.Domain.HeroInfo;
using PrileTia.Nornelia.Util;
using PrileTia.Nornelia.Domain.Battle;
namespace PrileTia.Nornelia.BattleLogic
{
	public class Player
	{
		/// <summary>
		/// DefaultValue is only metadata and does not initialize the field; these ints start at 0
		/// anyway.
		/// </summary>
		[DefaultValue(0)]
		public int PlayerIndex;

		[DefaultValue(0)]
		public int TeamIndex;

		[DefaultValue(0)]
		public int InitialHealth;

		[DefaultValue(0)]
		public int InitialMana;

		[DefaultValue(0)]
		public int CurrentHealth;

		[DefaultValue(0)]
		public int CurrentMana;

		public int ManaRegenRate = 2;
		public int HealthRegenRate = 0;

        public bool IsReady;

        public List<HeroStats> ChosenHeroes;
		public List<ComboInfo> ChosenCombos; 
		public List<int> ChosenSkins; 

		/// <summary>
		/// Only the two cooldown lists are created here; ChosenHeroes, ChosenCombos and ChosenSkins
		/// stay null until assigned.
		/// </summary>
		public List<float> Cooldown = new List<float>();
		public List<float> ComboCooldown = new List<float>();
	}
}
