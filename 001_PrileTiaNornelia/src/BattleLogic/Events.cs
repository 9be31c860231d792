/*
 * Defines the argument objects raised with battle events, as EventArgs subclasses. Four of them
 * carry a static Serialize and Deserialize pair that turns a public-field instance into a byte
 * array and back through BinSerializer. The others are plain property holders with no byte form.
 * In each pair, Serialize casts an untyped object, writes chosen fields in a fixed order and
 * returns the buffer. Deserialize builds a fresh instance and repeats the same call sequence over
 * the given bytes. The two call lists together are the byte layout, so they must change together.
 */
using System;
using System.Collections.Generic;
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Domain.Enum;
using PrileTia.Nornelia.Util;

namespace PrileTia.Nornelia.BattleLogic
{
    /// <summary>
    /// Fields are public fields rather than properties because the serializer calls take them by
    /// ref, and C# cannot pass a property by ref.
    /// </summary>
    public class BattleHeroSpawnSucceedEventArgs : EventArgs
    {
        public uint CommandIndex;
        public ushort UniqueId;
        public ushort HeroId;
        public byte LaneIndex;
        public int PlayerIndex;
        public bool IsBoss;
        public bool IsCombo;
        public bool IsClone;
        public int ComboId;
        public Vector3D Position;
        public HeroStatus State;
        public bool SpawnedByPlayer;
        public ushort OwnerId;
        public ushort OwnerHeroId;
        
        /// <summary>
        /// Casts obj directly, so an object of another type throws InvalidCastException and null
        /// fails at the first field access. Fields are written in this listed order, not
        /// declaration order: IsCombo comes before ComboId, and IsClone comes after both.
        /// </summary>
        public static byte[] Serialize(System.Object obj)
        {
            BattleHeroSpawnSucceedEventArgs args = (BattleHeroSpawnSucceedEventArgs) obj;

            // The return happens inside the using block, so GetBuffer is read before the
            // serializer is disposed.
            using (var binSerial = new BinSerializer())
            {
                binSerial.Serialize(ref args.UniqueId);
                binSerial.Serialize(ref args.HeroId);
                binSerial.Serialize(ref args.LaneIndex);
                binSerial.Serialize(ref args.PlayerIndex);
                binSerial.Serialize(ref args.IsCombo);
                binSerial.Serialize(ref args.ComboId);
                binSerial.Serialize(ref args.IsClone);
                binSerial.Serialize(ref args.Position);
                // State goes through SerializeEnum rather than Serialize, and Deserialize uses the
                // same call, so both ends agree on how the enum is stored.
                binSerial.SerializeEnum(ref args.State);
                binSerial.Serialize(ref args.SpawnedByPlayer);
                binSerial.Serialize(ref args.OwnerId);
                binSerial.Serialize(ref args.OwnerHeroId);
                return binSerial.GetBuffer();
            }
        }

        /// <summary>
        /// Reads fields in exactly the order Serialize writes them. Inserting, removing or
        /// reordering a call on only one side shifts every later field. Fields that are not read
        /// keep the defaults of the new instance.
        /// </summary>
        public static object Deserialize(byte[] arg)
        {
            var args = new BattleHeroSpawnSucceedEventArgs();
            using (var binSerial = new BinSerializer(arg))
            {
                binSerial.Serialize(ref args.UniqueId);
                binSerial.Serialize(ref args.HeroId);
                binSerial.Serialize(ref args.LaneIndex);
                binSerial.Serialize(ref args.PlayerIndex);
                binSerial.Serialize(ref args.IsCombo);
                binSerial.Serialize(ref args.ComboId);
                binSerial.Serialize(ref args.IsClone);
                binSerial.Serialize(ref args.Position);
                binSerial.SerializeEnum(ref args.State);
                binSerial.Serialize(ref args.SpawnedByPlayer);
                binSerial.Serialize(ref args.OwnerId);
                binSerial.Serialize(ref args.OwnerHeroId);
            }
            return args;
        }
    }

    /// <summary>
    /// Has only properties and no Serialize or Deserialize of its own, unlike the field-based
    /// classes around it.
    /// </summary>
    public class BattleHeroSpawnFailedEventArgs : EventArgs
    {
        public int PlayerIndex { get; set; }
        public byte SlotIndex { get; set; }
        public bool IsCombo { get; set; }
    }

    public class BattleReadyEventArgs : EventArgs
    {
        /// <summary>
        /// The auto-property stores whatever list reference is assigned; nothing here copies it.
        /// </summary>
        public List<Player> Players { get; set; }
    }

    /// <summary>
    /// Carries no data; the event's type alone is the information.
    /// </summary>
    public class BattleStartedEventArgs : EventArgs
    {
    }

    public class BattlePausedEventArgs : EventArgs
    {
        public bool IsPaused { get; set; }
    }

    public class BattleEffectRemovedEventArgs : EventArgs
    {
        public BattleSkillEffectType Type;
        public ushort TargetId;
        public float SpeedMultiplier;

        /// <summary>
        /// Writes three fields in order: Type through SerializeEnum, then TargetId, then
        /// SpeedMultiplier as a float. The same null and cast rules apply as for the spawn event.
        /// </summary>
        public static byte[] Serialize(System.Object obj)
        {
            BattleEffectRemovedEventArgs args = (BattleEffectRemovedEventArgs) obj;

            using (var binSerial = new BinSerializer())
            {
                binSerial.SerializeEnum(ref args.Type);
                binSerial.Serialize(ref args.TargetId);
                binSerial.Serialize(ref args.SpeedMultiplier);
                return binSerial.GetBuffer();
            }
        }

        /// <summary>
        /// Must mirror Serialize call for call, including SerializeEnum for Type, or TargetId and
        /// SpeedMultiplier are read from the wrong bytes.
        /// </summary>
        public static object Deserialize(byte[] arg)
        {
            var args = new BattleEffectRemovedEventArgs();
            using (var binSerial = new BinSerializer(arg))
            {
                binSerial.SerializeEnum(ref args.Type);
                binSerial.Serialize(ref args.TargetId);
                binSerial.Serialize(ref args.SpeedMultiplier);
            }
            return args;
        }
    }
    
    public class BattleEffectAppliedEventArgs : EventArgs
    {
        public ushort TargetId;
        public ushort OriginHeroId;
        public ushort OriginAttackIndex;
        public ushort OriginEffectIndex;
        public ushort AttackerUniqueId;
        
        /// <summary>
        /// Writes all five ushort fields in declaration order. Deserialize below reads the same
        /// five in the same sequence.
        /// </summary>
        public static byte[] Serialize(System.Object obj)
        {
            BattleEffectAppliedEventArgs args = (BattleEffectAppliedEventArgs) obj;

            using (var binSerial = new BinSerializer())
            {
                binSerial.Serialize(ref args.TargetId);
                binSerial.Serialize(ref args.OriginHeroId);
                binSerial.Serialize(ref args.OriginAttackIndex);
                binSerial.Serialize(ref args.OriginEffectIndex);
                binSerial.Serialize(ref args.AttackerUniqueId);
                return binSerial.GetBuffer();
            }
        }

        public static object Deserialize(byte[] arg)
        {
            var args = new BattleEffectAppliedEventArgs();
            using (var binSerial = new BinSerializer(arg))
            {
                binSerial.Serialize(ref args.TargetId);
                binSerial.Serialize(ref args.OriginHeroId);
                binSerial.Serialize(ref args.OriginAttackIndex);
                binSerial.Serialize(ref args.OriginEffectIndex);
                binSerial.Serialize(ref args.AttackerUniqueId);
            }
            return args;
        }
    }

    public class BattleArtifactHitEventArgs : EventArgs
    {
        public byte LaneIndex;
        public int PlayerIndex;
        public uint DamageType;
        public int Damage;
        public byte TeamIndex;

        /// <summary>
        /// Fields are written in declaration order with their declared types (byte, int, uint, int,
        /// byte). Changing a field's type alters the layout as surely as reordering it does.
        /// </summary>
        public static byte[] Serialize(System.Object obj)
        {
            BattleArtifactHitEventArgs args = (BattleArtifactHitEventArgs) obj;

            using (var binSerial = new BinSerializer())
            {
                binSerial.Serialize(ref args.LaneIndex);
                binSerial.Serialize(ref args.PlayerIndex);
                binSerial.Serialize(ref args.DamageType);
                binSerial.Serialize(ref args.Damage);
                binSerial.Serialize(ref args.TeamIndex);
                return binSerial.GetBuffer();
            }
        }
        
        /// <summary>
        /// Reads LaneIndex through TeamIndex in the same order and with the same types as
        /// Serialize. Bytes written by an older layout would decode into shifted values.
        /// </summary>
        public static object Deserialize(byte[] arg)
        {
            var args = new BattleArtifactHitEventArgs();
            using (var binSerial = new BinSerializer(arg))
            {
                binSerial.Serialize(ref args.LaneIndex);
                binSerial.Serialize(ref args.PlayerIndex);
                binSerial.Serialize(ref args.DamageType);
                binSerial.Serialize(ref args.Damage);
                binSerial.Serialize(ref args.TeamIndex);
            }
            return args;
        }
    }
}
