using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;

namespace PrileTia.Nornelia.Domain
{
    public static class DataLoader
    {
        /// <summary>
        /// Reads the level-up reward table, a JSON list; a missing or unreadable file gives an empty list.
        /// </summary>
        public static List<LevelUpReward> LoadLoadLevelUpReward(string path)
        {
            try
            {
                return JsonConvert.DeserializeObject<List<LevelUpReward>>(File.ReadAllText(path)) ?? new List<LevelUpReward>();
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is JsonException)
            {
                return new List<LevelUpReward>();
            }
        }
    }
}
