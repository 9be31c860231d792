/*
 * Checks through reflection that event types from the Match assembly round-trip through their own
 * Serialize and Deserialize. It also checks that a replay recorded from a short battle is written
 * to a text file and read back with the same map, events, times and players, and that a replay
 * naming a foreign type is refused. EventTypes supplies type names to the theory, which finds each
 * type by name and fills it from Sample.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using PrileTia.Nornelia.BattleLogic;
using PrileTia.Nornelia.Domain;
using Xunit;

namespace PrileTia.Tests.Battle
{
    public class WireAndReplayTests
    {
        /// <summary>
        /// Picks every type in Match's assembly that has a public static Serialize taking exactly
        /// one object parameter, so a new type with that method is tested without editing this
        /// list.
        /// </summary>
        public static IEnumerable<object[]> EventTypes()
        {
            return typeof(Match).Assembly.GetTypes()
                .Where(t => t.GetMethod("Serialize", BindingFlags.Public | BindingFlags.Static, new[] { typeof(object) }) != null)
                .Select(t => new object[] { t.Name });
        }

        /// <summary>
        /// Every field gets a distinct non-default value; what Serialize wrote must read back the
        /// same, so writing the read copy again gives the same bytes.
        /// </summary>
        [Theory]
        [MemberData(nameof(EventTypes))]
        public void EventSurvivesTheWire(string name)
        {
            // Single throws if two types in the assembly share this simple name.
            Type type = typeof(Match).Assembly.GetTypes().Single(t => t.Name == name);
            object args = Activator.CreateInstance(type);
            int seed = 1;
            // seed rises once per field, so the first field gets samples from 1, the second from
            // 2, and so on; bool fields are the exception and are all true.
            foreach (FieldInfo field in type.GetFields())
                field.SetValue(args, Sample(field.FieldType, seed++));

            var serialize = type.GetMethod("Serialize", new[] { typeof(object) });
            var bytes = (byte[])serialize.Invoke(null, new[] { args });
            object copy = type.GetMethod("Deserialize").Invoke(null, new object[] { bytes });

            Assert.NotEmpty(bytes);
            // Compares the bytes written from the read copy rather than its fields, so any field
            // Deserialize fails to restore changes the second write.
            Assert.Equal(bytes, (byte[])serialize.Invoke(null, new[] { copy }));
        }

        /// <summary>
        /// The conditional mixes 0.25 and 0, so the sum is a double that ChangeType converts. For n
        /// = 3 this gives an int of 3, a float of 3.25, a Vector3D of (3, 3.5, -3), and a List of
        /// ints holding [3, 4]. An enum with four values gets the one at index 3, and a
        /// non-primitive type such as string gets null.
        /// </summary>
        private static object Sample(Type type, int n)
        {
            if (type == typeof(bool)) return true;
            if (type == typeof(Vector3D)) return new Vector3D(n, n + 0.5f, -n);
            if (type.IsEnum) return Enum.GetValues(type).GetValue(n % Enum.GetValues(type).Length);
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (System.Collections.IList)Activator.CreateInstance(type);
                list.Add(Sample(type.GetGenericArguments()[0], n));
                list.Add(Sample(type.GetGenericArguments()[0], n + 1));
                return list;
            }
            return type.IsPrimitive ? Convert.ChangeType(n + (type == typeof(float) ? 0.25 : 0), type) : null;
        }

        [Fact]
        public void ReplayIsSavedAndReadBack()
        {
            // The fixture is created unstarted so Init and AddPlayer attach the replay before
            // Start, the spawns and the ticks whose events it records.
            var f = new BattleFixture(start: false);
            var replay = new Replay { MapId = 3 };
            replay.Init(f.Match);
            replay.AddPlayer(f.Match.Players[0]);
            f.Start();
            f.Match.Spawn(0, 0, 0, false, Vector3D.Zero);
            f.Match.Spawn(1, 0, 0, false, Vector3D.Zero);
            f.Run(5, tick: f.Match.GetPeriodicalUpdate);

            string path = Path.GetTempFileName();
            try
            {
                replay.SaveToTextFiles(path);
                Replay read = Replay.ReadTextReplay(path);

                Assert.Equal(3, read.MapId);
                // The original's Events count is compared with the read copy's ReplayEntries
                // count, so each saved entry must come back as one entry.
                Assert.Equal(replay.Events.Count, read.ReplayEntries.Count);
                Assert.Equal(replay.Events.Select(e => e.GetType()), read.Events.Select(e => e.GetType()));
                Assert.Equal(replay.ReplayEntries.Select(e => e.Time), read.ReplayEntries.Select(e => e.Time));
                Assert.Equal(2, read.Players[0].ChosenHeroes.Count);
                // The first hit event read back must carry the damage of -10 produced during the
                // five ticks.
                var hit = (BattleHeroHitEventArgs)read.Events.First(e => e is BattleHeroHitEventArgs);
                Assert.Equal(-10, hit.Damage);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void ReplayNamingAForeignTypeIsRefused()
        {
            string path = Path.GetTempFileName();
            try
            {
                // The $type names a type outside the game's domain; reading must throw
                // JsonSerializationException instead of building it.
                File.WriteAllText(path, "{\"Events\":[{\"$type\":\"System.IO.FileInfo, System.Private.CoreLib\",\"fileName\":\"x\"}]}");
                Assert.Throws<JsonSerializationException>(() => Replay.ReadTextReplay(path));
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
