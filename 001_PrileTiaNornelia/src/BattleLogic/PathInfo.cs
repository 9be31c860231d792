using System.Collections.Generic;
using PrileTia.Nornelia.Domain;

namespace PrileTia.Nornelia.BattleLogic
{
    /// <summary>
    /// One player's path along one lane, as a list of waypoints. Positions on it are given as a
    /// percentage (0 at the first point, 1 at the last) of its total Length.
    /// </summary>
    public class PathInfo
    {
        public int PlayerIndex;
        public int LaneIndex;
        public List<Vector3D> Points = new List<Vector3D>();

        private float[] _segLength;

        public float Length { get; private set; }

        /// <summary>
        /// Measures the segments; safe to call again after the points change.
        /// </summary>
        public void Initialize()
        {
            _segLength = new float[System.Math.Max(Points.Count - 1, 0)];
            Length = 0f;

            for (int i = 1; i < Points.Count; i++)
            {
                _segLength[i - 1] = (Points[i] - Points[i - 1]).Length;
                Length += _segLength[i - 1];
            }
        }

        public Vector3D GetPositionByPercentage(float percent)
        {
            if (Points.Count == 0)
                return Vector3D.Zero;

            if (_segLength == null)
                Initialize();

            // Values outside 0..1 clamp to the end points.
            if (percent <= 0 || Length <= 0)
                return Points[0];

            if (percent >= 1)
                return Points[Points.Count - 1];

            float distance = Length * percent;
            float walked = 0f;

            for (int i = 1; i < Points.Count; i++)
            {
                float segLength = _segLength[i - 1];
                walked += segLength;

                if (walked >= distance)
                {
                    if (walked == distance)
                        return Points[i];

                    return Points[i - 1] + (Points[i] - Points[i - 1]) * ((distance - (walked - segLength)) / segLength);
                }
            }

            return Points[Points.Count - 1];
        }

        /// <summary>
        /// Samples the path every percentStep from 0 to 1 and returns the percentage of the sample
        /// nearest to position; on a tie the lower percentage wins.
        /// </summary>
        public float GetPercentageWithPosition(Vector3D position, float percentStep = 0.01f)
        {
            return FindNearest(position, percentStep, false);
        }

        /// <summary>
        /// The same search scanned from 1 down to 0, so on a tie the higher percentage wins.
        /// </summary>
        public float GetPercentageWithPositionReversed(Vector3D position, float percentStep = 0.01f)
        {
            return FindNearest(position, percentStep, true);
        }

        private float FindNearest(Vector3D position, float percentStep, bool reversed)
        {
            int steps = (int)System.Math.Round(1f / percentStep);
            float best = 0f;
            float bestDistance = float.MaxValue;

            for (int k = 0; k <= steps; k++)
            {
                float percent = System.Math.Min(1f, (reversed ? steps - k : k) * percentStep);
                float distance = (position - GetPositionByPercentage(percent)).LengthSquare;

                if (distance < bestDistance)
                {
                    best = percent;
                    bestDistance = distance;
                }
            }

            return best;
        }
    }
}
