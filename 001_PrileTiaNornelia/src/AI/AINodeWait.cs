/*
 * Two timer nodes that return OnGoing until enough time has been fed in through Execute's delta,
 * then Success. The random variant draws its duration once at init between min and max. The fixed
 * variant takes value, optionally clamped by min and max. Both reset their counter on Success, so
 * the same duration repeats when the node runs again.
 */
using System;
using System.Collections.Generic;
using PrileTia.Nornelia.Util;

namespace PrileTia.Nornelia.AI
{
    public class AINodeRandomWait : AINode
    {
        private float _waitTime;
        private float _minWaitTime;
        private float _maxWaitTime;
        private float _currWaitTime;
        
        protected override void DoInit(Dictionary<string, string> data)
        {
            if (!data.ContainsKey("min") || !data.ContainsKey("max") || string.IsNullOrEmpty(data["min"]) || string.IsNullOrEmpty(data["max"]))
            {
                throw new Exception("AINodeRandomWait must have min and max values");
            }

            _minWaitTime = Convert.ToSingle(data["min"]);
            _maxWaitTime = Convert.ToSingle(data["max"]);
            
            // Draws the duration once. Example: min 2, max 5 and a random fraction of 0.4 give 2 +
            // 0.4 × 3 = 3.2.
            _waitTime = (float)(_minWaitTime + Controller.Rand.NextDouble() * (_maxWaitTime - _minWaitTime));

            _waitTime = Utilities.Clamp(_waitTime, _minWaitTime, _maxWaitTime);
        }

        protected override void DoDestroy()
        {
        }

        /// <summary>
        /// The while loop runs at most once per call and acts as an if. Example: with a wait of 1
        /// and delta 0.4, the calls return OnGoing, OnGoing, OnGoing (counter now 1.2), then
        /// Success. A wait of 0 or less succeeds on the first call.
        /// </summary>
        public override AiNodeStatus Execute(float delta)
        {
            while (_currWaitTime < _waitTime)
            {
                _currWaitTime += delta;
                return AiNodeStatus.OnGoing;
            }

            // Resetting lets the node run again with the same duration, because the random
            // duration is not drawn again.
            _currWaitTime = 0;
            return AiNodeStatus.Success;
        }
    }
    
    public class AINodeWait : AINode
    {
        private float _waitTime;
        private float _minWaitTime;
        private float _maxWaitTime;
        private float _currWaitTime;
        
        protected override void DoInit(Dictionary<string, string> data)
        {
            if (!data.ContainsKey("value") || string.IsNullOrEmpty(data["value"]))
            {
                throw new Exception("AINodeWait node must have value value");
            }

            _waitTime = Convert.ToSingle(data["value"]);
            _minWaitTime = float.MinValue;
            _maxWaitTime = float.MaxValue;
            
            // Example: value 5 with max 3 is clamped to 3, while value 5 with an empty max keeps
            // 5, because an empty bound equals value.
            if(data.ContainsKey("min"))
                _minWaitTime = string.IsNullOrEmpty(data["min"]) ? _waitTime : Convert.ToSingle(data["min"]);
            if(data.ContainsKey("max"))
                _maxWaitTime = string.IsNullOrEmpty(data["max"]) ? _waitTime : Convert.ToSingle(data["max"]);

            // A bound that is not set does not limit the wait.
            _waitTime = Utilities.Clamp(_waitTime, _minWaitTime, _maxWaitTime);
        }

        protected override void DoDestroy()
        {
        }

        /// <summary>
        /// Same timing as AINodeRandomWait.Execute: OnGoing while the accumulated delta is below
        /// the wait, then Success with the counter reset.
        /// </summary>
        public override AiNodeStatus Execute(float delta)
        {
            while (_currWaitTime < _waitTime)
            {
                _currWaitTime += delta;
                return AiNodeStatus.OnGoing;
            }

            _currWaitTime = 0;
            return AiNodeStatus.Success;
        }
    }
}
