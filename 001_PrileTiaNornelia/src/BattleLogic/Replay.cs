/*
 * Records a battle as a timeline and saves it to, or loads it from, indented JSON. Init subscribes
 * handlers to the match's battle events. Each handler stamps the event args with the match's time
 * since battle start and passes them to AddEntry, so ReplayEntries and Events grow together and
 * share indexes. Player data arrives separately through AddPlayer and AddReplayPlayer.
 * SaveToTextFiles writes the public fields with type names wherever the runtime type differs from
 * the declared one, and ReadTextReplay checks every such type name against an allowed set before
 * deserializing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PrileTia.Nornelia.Domain;

namespace PrileTia.Nornelia.BattleLogic
{
    public class Replay
    {
        public bool IsSinglePlayer;
        public int SinglePlayerGameType;
        public int MapId;
        /// <summary>
        /// Holds one timestamp per recorded event; entry i belongs to Events[i] because AddEntry
        /// appends to both lists in the same call.
        /// </summary>
        public List<Entry> ReplayEntries;
        /// <summary>
        /// Declared as object, so serializing with automatic type names writes a $type for each
        /// event args instance, which lets reading restore the concrete event class.
        /// </summary>
        public List<object> Events;
        public List<Player> Players;
        public List<ReplayPlayer> ReplayPlayers;
        public int MyIndex;
        
        /// <summary>
        /// Set by Init and read by every handler to get the timestamp. Being private, it is not
        /// written by the JSON serializer, so a replay loaded from a file has it null.
        /// </summary>
        private IMatch _match;
        private float _curTime;
        private int _nextEventIndex;

        /// <summary>
        /// Creates all four lists up front so handlers and the Add methods can append without null
        /// checks. Deserialization also starts from this constructor, so a list missing from the
        /// JSON stays empty rather than null.
        /// </summary>
        public Replay()
        {
            ReplayEntries = new List<Entry>();
            Events = new List<object>();
            Players = new List<Player>();
            ReplayPlayers = new List<ReplayPlayer>();
        }

        /// <summary>
        /// Must run before the battle raises events, because events raised earlier reach no
        /// handler. Handlers are only added here and never removed, so calling Init twice records
        /// each event twice.
        /// </summary>
        public void Init(IMatch match)
        {
            _match = match;
            match.BattleHeroSpawnSucceed += OnBattleHeroSpawnSucceed;
            match.BattleHeroSpawnFailed += OnBattleHeroSpawnFailed;
            match.BattleHeroUpdated += OnBattleHeroUpdated;
            match.BattleReady += OnBattleReady;
            match.BattleStarted += OnBattleStarted;
            match.BattlePaused += OnBattlePaused;
            match.BattleEnded += OnBattleEnded;
            match.BattleReset += OnBattleReset;
            match.BattleUpdated += OnBattleUpdated;
            match.BattleObjectRemoved += OnBattleObjectRemoved;
            match.BattleProjectileSpawned += OnBattleProjectileSpawned;
            match.BattleProjectileUpdated += OnBattleProjectileUpdated;
            match.BattleTrapUpdated += OnBattleTrapUpdated;
            match.BattleProjectileHit += OnBattleProjectileHit;
            match.BattleEffectApplied += OnBattleEffectApplied;
            match.BattleEffectRemoved += OnBattleEffectRemoved;
            match.BattleHeroStateChanged += OnBattleHeroStateChanged;
            match.BattleTrapSpawned += OnBattleTrapSpawned;
            match.BattleArtifactHit += OnBattleArtifactHit;
            match.BattleHeroHit += OnBattleHeroHit;
        }

        /// <summary>
        /// Every handler below follows the same pattern: read the current battle time from the
        /// match and pass it with the args to AddEntry. They differ only in the event args type
        /// they accept.
        /// </summary>
        private void OnBattleHeroUpdated(object sender, BattleHeroUpdateEventArgs args)
        {
            AddEntry(_match.GetTimeSinceBattleStart(), args.GetType(), args);
        }

        private void OnBattleReady(object sender, BattleReadyEventArgs args)
        {
            AddEntry(_match.GetTimeSinceBattleStart(), args.GetType(), args);
        }

        private void OnBattleStarted(object sender, BattleStartedEventArgs args)
        {
            AddEntry(_match.GetTimeSinceBattleStart(), args.GetType(), args);
        }

        private void OnBattlePaused(object sender, BattlePausedEventArgs args)
        {
            AddEntry(_match.GetTimeSinceBattleStart(), args.GetType(), args);
        }

        private void OnBattleEnded(object sender, BattleEndedEventArgs args)
        {
            AddEntry(_match.GetTimeSinceBattleStart(), args.GetType(), args);
        }
        
        private void OnBattleReset(object sender, BattleResetEventArgs args)
        {
            AddEntry(_match.GetTimeSinceBattleStart(), args.GetType(), args);
        }
        
        private void OnBattleUpdated(object sender, BattleMatchUpdateEventArgs args)
        {
            AddEntry(_match.GetTimeSinceBattleStart(), args.GetType(), args);
        }

        private void OnBattleObjectRemoved(object sender, BattleObjectRemovedEventArgs args)
        {
            AddEntry(_match.GetTimeSinceBattleStart(), args.GetType(), args);
        }

        private void OnBattleProjectileSpawned(object sender, BattleProjectileSpawnedEventArgs args)
        {
            AddEntry(_match.GetTimeSinceBattleStart(), args.GetType(), args);
        }

        private void OnBattleProjectileUpdated(object sender, BattleProjectileUpdateEventArgs args)
        {
            AddEntry(_match.GetTimeSinceBattleStart(), args.GetType(), args);
        }
        
        private void OnBattleTrapUpdated(object sender, BattleTrapUpdateEventArgs args)
        {
            AddEntry(_match.GetTimeSinceBattleStart(), args.GetType(), args);
        }

        private void OnBattleProjectileHit(object sender, BattleProjectileHitEventArgs args)
        {
            AddEntry(_match.GetTimeSinceBattleStart(), args.GetType(), args);
        }

        private void OnBattleEffectApplied(object sender, BattleEffectAppliedEventArgs args)
        {
            AddEntry(_match.GetTimeSinceBattleStart(), args.GetType(), args);
        }

        private void OnBattleEffectRemoved(object sender, BattleEffectRemovedEventArgs args)
        {
            AddEntry(_match.GetTimeSinceBattleStart(), args.GetType(), args);
        }

        private void OnBattleHeroStateChanged(object sender, BattleHeroStateChangeEventArgs args)
        {
            AddEntry(_match.GetTimeSinceBattleStart(), args.GetType(), args);
        }

        private void OnBattleTrapSpawned(object sender, BattleTrapSpawnedEventArgs args)
        {
            AddEntry(_match.GetTimeSinceBattleStart(), args.GetType(), args);
        }

        private void OnBattleArtifactHit(object sender, BattleArtifactHitEventArgs args)
        {
            AddEntry(_match.GetTimeSinceBattleStart(), args.GetType(), args);
        }

        private void OnBattleHeroHit(object sender, BattleHeroHitEventArgs args)
        {
            AddEntry(_match.GetTimeSinceBattleStart(), args.GetType(), args);
        }

        private void OnBattleHeroSpawnFailed(object sender, BattleHeroSpawnFailedEventArgs args)
        {
            AddEntry(_match.GetTimeSinceBattleStart(), args.GetType(), args);
        }

        private void OnBattleHeroSpawnSucceed(object sender, BattleHeroSpawnSucceedEventArgs args)
        {
            AddEntry(_match.GetTimeSinceBattleStart(), args.GetType(), args);
        }
        
        /// <summary>
        /// Both lists are appended in one call so their counts stay equal; after three events,
        /// ReplayEntries[2].Time is the time of the event stored at Events[2].
        /// </summary>
        private void AddEntry(float time, Type type, EventArgs args)
        {
            var entry = new Entry
            {
                Time = time,
            };
            ReplayEntries.Add(entry);
            Events.Add(args);
        }

        /// <summary>
        /// Writes the whole replay as one indented JSON file and replaces any existing file at
        /// path. DefaultValueHandling.Ignore drops fields holding their defaults, so IsSinglePlayer
        /// false or MyIndex 0 are not written and read back as the same defaults.
        /// </summary>
        public void SaveToTextFiles(string path)
        {
            var json = JsonConvert.SerializeObject(this, Formatting.Indented, new JsonSerializerSettings()
            {
                TypeNameHandling = TypeNameHandling.Auto,
                DefaultValueHandling = DefaultValueHandling.Ignore
            });

            File.WriteAllText(path, json);
        }

        /// <summary>
        /// Validates first and deserializes second; the Replay is built only if the token pass
        /// throws nothing. Duplicate property names make the first parse throw, so a file with two
        /// MapId keys is rejected instead of one value overwriting the other.
        /// </summary>
        public static Replay ReadTextReplay(string path)
        {
            var json = File.ReadAllText(path);
            CheckTypeNames(JToken.Parse(json, new JsonLoadSettings
            {
                DuplicatePropertyNameHandling = DuplicatePropertyNameHandling.Error
            }));
            var replay = JsonConvert.DeserializeObject<Replay>(json, new JsonSerializerSettings()
            {
                TypeNameHandling = TypeNameHandling.Auto
            });
            return replay;
        }

        /// <summary>
        /// Walks the token tree depth first and throws at the first object whose $type fails
        /// IsReplayType. A name that Type.GetType cannot resolve yields null, which IsReplayType
        /// rejects, so unknown type names fail as well.
        /// </summary>
        private static void CheckTypeNames(JToken token)
        {
            var obj = token as JObject;
            if (obj != null)
            {
                var typeToken = obj["$type"];
                if (typeToken != null && !IsReplayType(Type.GetType(typeToken.ToString(), false)))
                    throw new JsonSerializationException("Type '" + typeToken + "' is not allowed in a replay.");
            }

            foreach (var child in token.Children())
                CheckTypeNames(child);
        }

        /// <summary>
        /// Decides recursively: arrays by their element type, closed generics by their definition
        /// plus every argument, and anything else by kind or namespace. List of a
        /// PrileTia.Nornelia.Domain type passes, because List`1 is in System.Collections.Generic
        /// and the argument's namespace starts with PrileTia.Nornelia. System.Object fails, so a
        /// Dictionary&lt;string, object&gt; named in $type is rejected.
        /// </summary>
        private static bool IsReplayType(Type type)
        {
            if (type == null)
                return false;
            if (type.IsArray)
                return IsReplayType(type.GetElementType());
            if (type.IsGenericType && !type.IsGenericTypeDefinition)
            {
                if (!IsReplayType(type.GetGenericTypeDefinition()))
                    return false;
                foreach (var argument in type.GetGenericArguments())
                {
                    if (!IsReplayType(argument))
                        return false;
                }
                return true;
            }

            // A type with no namespace compares as the empty string and fails every namespace
            // test. The prefix keeps its trailing dot, so a namespace such as PrileTia.NorneliaX
            // does not pass.
            var ns = type.Namespace ?? string.Empty;
            return type.IsPrimitive
                   || type == typeof(string)
                   || type == typeof(decimal)
                   || ns == "System.Collections.Generic"
                   || ns == "PrileTia.Nornelia"
                   || ns.StartsWith("PrileTia.Nornelia.", StringComparison.Ordinal);
        }

        public void AddPlayer(Player player)
        {
            Players.Add(player);
        }

        /// <summary>
        /// Carries only the battle time of the event at the same index in Events.
        /// </summary>
        public struct Entry
        {
            public float Time;
        }

        /// <summary>
        /// Because this is a struct, AddReplayPlayer stores a copy, and changing the caller's value
        /// afterwards leaves the listed one unchanged.
        /// </summary>
        public struct ReplayPlayer
        {
            public long UID;
            public string NickName;
            public string BattleTag;
            public string AvatarSprite;
            public int AvatarId;
            public int PlayerIndex;
            
            public Deck Deck;
            public Dictionary<string, object> Extra;
        }

        public void AddReplayPlayer(ReplayPlayer replayPlayer)
        {
            ReplayPlayers.Add(replayPlayer);
        }
    }
}
