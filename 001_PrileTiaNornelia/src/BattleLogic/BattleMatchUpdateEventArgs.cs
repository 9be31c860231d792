/*
 * Carries one player's periodic match status (health, mana, ping, elapsed time and two lists of
 * cooldowns) and converts it to and from bytes with BinSerializer. Each list is written as a
 * one-byte count followed by that many floats, and Deserialize reads the same sequence back.
 */
using System.Collections.Generic;
using PrileTia.Nornelia.Util;

namespace PrileTia.Nornelia.BattleLogic
{
	public class BattleMatchUpdateEventArgs : System.EventArgs
    {
		public int PlayerIndex;
		public int Health;
		public int Mana;
        public List<float> CooldownValues;
	    public ushort Ping;
	    public float TimePassed;
	    public List<float> ComboCooldownValues;

	    public static byte[] Serialize(object obj)
		{
			BattleMatchUpdateEventArgs data = (BattleMatchUpdateEventArgs)obj;
			using (var serializer = new BinSerializer())
			{
				serializer.Serialize(ref data.PlayerIndex);
				serializer.Serialize(ref data.Health);
				serializer.Serialize(ref data.Mana);
				serializer.Serialize(ref data.Ping);
				// A null list is sent as count 0. The count is cast to a byte, so at most 255
				// entries fit; in the default unchecked context a list of 300 wraps to 44, and
				// only its first 44 values are written.
				byte totalItems = (null == data.CooldownValues) ? (byte)0 : (byte)data.CooldownValues.Count;
				serializer.Serialize(ref totalItems);
				for (int i = 0; i < totalItems; ++i)
				{
					float t = data.CooldownValues[i];
					serializer.Serialize(ref t);
				}
                // TimePassed sits between the two lists, so the reader must take it after the
                // cooldown entries and before the combo count.
                serializer.Serialize(ref data.TimePassed);

				byte totalCombos = (null == data.ComboCooldownValues) ? (byte)0 : (byte)data.ComboCooldownValues.Count;
				serializer.Serialize(ref totalCombos);
				for(int i = 0; i < totalCombos; i++)
				{
					float t = data.ComboCooldownValues[i];
					serializer.Serialize(ref t);
				}

				return serializer.GetBuffer();
			}
		}

		public static object Deserialize(byte[] arg)
		{
			BattleMatchUpdateEventArgs e = new BattleMatchUpdateEventArgs();
			using (var deserializer = new BinSerializer(arg))
			{
				deserializer.Serialize(ref e.PlayerIndex);
				deserializer.Serialize(ref e.Health);
				deserializer.Serialize(ref e.Mana);
				deserializer.Serialize(ref e.Ping);
				byte totalCooldown = 0;
			    byte combo = 0;
				deserializer.Serialize(ref totalCooldown);
				// Both lists are always created here and are empty when the count is 0, so a
				// received instance never has null lists, even if the sender's were null.
				e.CooldownValues = new List<float>(totalCooldown);
				for (int i = 0; i < totalCooldown; ++i)
				{
					float cooldown = 0;
					deserializer.Serialize(ref cooldown);
					e.CooldownValues.Add(cooldown);
				}
                deserializer.Serialize(ref e.TimePassed);
				
				deserializer.Serialize(ref combo);
				e.ComboCooldownValues = new List<float>(combo);
				for(int i = 0; i < combo; i++)
				{
					float cooldown = 0;
					deserializer.Serialize(ref cooldown);
					e.ComboCooldownValues.Add(cooldown);
				}
			}
			return e;
		}
	}
}
