/*
 * Models a polyline path through world points and samples it by fraction of total length. The
 * constructors build waypoints either from a point array or from SPWayPoint children placed by
 * their index field. They precompute each segment's vector, stored as the start waypoint's
 * direction, each segment's length, and the total length. GetPositionByPercentage walks the
 * cumulative segment lengths to interpolate a point. The reversed variant maps p to 1-p.
 * GetPercentageWithPosition samples the path to find the fraction nearest a given point.
 */
using UnityEngine;

namespace SPARK
{
    /// <summary>
    /// direction is the full, unnormalized vector to the next waypoint. The last waypoint's
    /// direction stays zero.
    /// </summary>
    [System.Serializable]
    public struct Waypoint
    {
        #region Attribute
        public Vector3 position;
        public Vector3 direction;
        #endregion
    }

    [System.Serializable]
    public class SPPath
    {
        #region Attribute
        private readonly Waypoint[] _waypoints;
        /// <summary>
        /// _segLength[i] is the distance from waypoint i to waypoint i+1, so it has one entry fewer
        /// than the waypoints.
        /// </summary>
        private readonly float[] _segLength;
        #endregion

        #region CTor & Dtor
        public SPPath(Vector3[] waypoints, int id = 0, int playerIndex = 0)
        {
            int length = waypoints.Length;
            _waypoints = new Waypoint[length];
            // Mathf.Max keeps the segment array at size 0 for an empty input.
            _segLength = new float[Mathf.Max(length - 1, 0)];

            // An empty path returns before isEnabled is set, so it stays disabled with ID and
            // PlayerIndex at 0.
            if (length == 0)
                return;

            PlayerIndex = playerIndex;
            ID = id;

            for (int i = 0; i < length; i++)
            {
                _waypoints[i].position = waypoints[i];
            }
            if (length == 1)
            {
                this.length = 0;
            }
            else
            {
                Vector3 curPos = _waypoints[0].position;

                for (int i = 1; i < length; i++)
                {
                    Vector3 newPos = _waypoints[i].position;
                    Vector3 direction = newPos - curPos;
                    // For points (0,0,0) and (3,4,0), direction is (3,4,0) and the segment length
                    // is 5.
                    _waypoints[i - 1].direction = direction;
                    _segLength[i - 1] = direction.magnitude;
                    this.length += _segLength[i - 1];
                    curPos = newPos;
                }
            }

            isEnabled = true;
        }

        public SPPath(GameObject visualPath, int id = 0, int playerIndex = 0)
        {
            // Each component's index is used as its array slot, so the indices must be exactly 0
            // to n-1 with no repeats.
            SPWayPoint[] wayPointList = visualPath.GetComponentsInChildren<SPWayPoint>();
            int length = wayPointList.Length;
            // With no waypoints this returns before the arrays are created, leaving _waypoints
            // null, and GetPositionByPercentage then gives Vector3.zero.
            if (length <= 0)
                return;

            PlayerIndex = playerIndex;
            ID = id;
            _waypoints = new Waypoint[wayPointList.Length];
            _segLength = new float[length - 1];
            for (int i = 0; i < length; ++i)
            {
                _waypoints[wayPointList[i].index].position = wayPointList[i].gameObject.transform.position;
                _waypoints[wayPointList[i].index].direction = Vector3.zero;
            }

            if (length == 1)
            {
                this.length = 0;
            }
            else
            {
                Vector3 curPos = _waypoints[0].position;

                for (int i = 1; i < length; i++)
                {
                    Vector3 newPos = _waypoints[i].position;
                    Vector3 direction = newPos - curPos;
                    _waypoints[i - 1].direction = direction;
                    _segLength[i - 1] = direction.magnitude;
                    this.length += _segLength[i - 1];
                    curPos = newPos;
                }
            }

            isEnabled = true;
        }
        #endregion

        #region Properties
        public int PlayerIndex
        {
            get;
            protected set;
        }

        public int ID
        {
            get;
            protected set;
        }

        /// <summary>
        /// Set true only when construction reaches the end.
        /// </summary>
        public bool isEnabled
        {
            get;
            set;
        }

        /// <summary>
        /// The sum of all segment lengths, and 0 for one waypoint.
        /// </summary>
        public float length
        {
            get;
            protected set;
        }

        public int WayPointCount
        {
            get
            {
                return _waypoints.Length;
            }
        }
        #endregion

        #region Methods
        public Vector3 GetPositionByPercentage(float percent, bool reverse)
        {
            if (reverse)
                return GetPositionByPercentageReversed(percent);
            return GetPositionByPercentage(percent);

        }
        public Vector3 GetPositionByPercentage(float percent)
        {
            if (_waypoints == null)
                return Vector3.zero;
            // A zero-length path, such as a single waypoint, always yields the first waypoint.
            if (percent <= 0 || length <= 0)
            {
                return _waypoints[0].position;
            }
            if (percent >= 1)
            {
                return _waypoints[_waypoints.Length - 1].position;
            }
            // This is the target distance along the path.
            float curWaypoint = (length * percent);
            float waypointLength = 0f;

            for (int i = 1; i < _waypoints.Length; i++)
            {
                Vector3 waypointPos = _waypoints[i].position;
                var segLength = _segLength[i - 1];
                waypointLength += segLength;
                if (waypointLength >= curWaypoint)
                {
                    if (waypointLength == curWaypoint)
                    {
                        return waypointPos;
                    }
                    Vector3 direction = _waypoints[i - 1].direction;
                    // With segments 5 and 5 and percent 0.7, the target is 7. At i=2 the
                    // cumulative length is 10, the offset into that segment is 7-5=2, and the
                    // result is waypoint 1 plus 2/5 of its direction.
                    Vector3 unitPos = (direction * (curWaypoint - (waypointLength - segLength)) / segLength);
                    return unitPos + _waypoints[i - 1].position;
                }
            }
            // Returned if no segment's cumulative length reaches the target distance.
            return Vector3.zero;
        }

        public float GetPercentageWithPosition(Vector3 position, float percentStep = 0.01f)
        {
            float curPercent = 0;
            float length = float.MaxValue;
            // With the default step this takes about 101 samples, each walking the segments. Float
            // accumulation of i may stop just short of 1. The local length shadows the property.
            for (float i = 0; i <= 1; i += percentStep)
            {
                float curLength = (position - GetPositionByPercentage(i)).sqrMagnitude;
                // Strict less-than keeps the earliest sample on ties.
                if (curLength < length)
                {
                    curPercent = i;
                    length = curLength;
                }

            }

            return curPercent;

        }

        public Vector3 GetPositionByPercentageReversed(float percent)
        {
            // For example, 0.25 samples the forward position at 0.75.
            return GetPositionByPercentage(1 - percent);
        }

        public Waypoint GetWayPoint(int index)
        {
            // Indexes the array directly, so an out-of-range index throws.
            return _waypoints[index];
        }
        #endregion
    }
}
