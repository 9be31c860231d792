/*
 * Holds a map's lane paths, artifact positions and default spawns. Initialize measures every path
 * and must run before any code reads a path's Length, which stays 0 until then; Charge divides its
 * speed by that Length.
 */
using System.Collections.Generic;
using PrileTia.Nornelia.BattleLogic;

namespace PrileTia.Nornelia.Domain.Battle
{
    /// <summary>
    /// Lanes 0..LaneCount-1 hold one path per player; lane LaneCount is the middle lane.
    /// </summary>
    public class MapInfo
    {
        public int Id;
        public int LaneCount;
        public PathInfo[] Paths;
        public List<ArtifactInfo> Artifacts = new List<ArtifactInfo>();
        public List<DefaultSpawnInfo> DefaultSpawn;

        /// <summary>
        /// Paths must be non-null, because a null array throws here.
        /// </summary>
        public void Initialize()
        {
            foreach (PathInfo path in Paths)
                path.Initialize();
        }
    }

    public class ArtifactInfo
    {
        public int PlayerIndex;
        public int LaneIndex;
        public Vector3D Position;
    }

    public class DefaultSpawnInfo
    {
        public int PlayerIndex;
        public int SpawnId;
        public int LaneIndex;
        public Vector3D WorldPos;
        public float LanePos;
    }
}
