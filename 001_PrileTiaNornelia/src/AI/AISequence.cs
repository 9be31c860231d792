/*
 * Runs its children in order and can repeat the whole pass a configured number of times, with an
 * optional delay between passes. Execute resumes at the child that last returned OnGoing and ends
 * the pass at the first Fail. Each finished pass goes to FinishCycle and then to DoLoop, which
 * either reports OnGoing for another pass or returns that pass's result. The counters DoLoop uses
 * persist across passes and across returned results.
 */
using System;
using System.Collections.Generic;

namespace PrileTia.Nornelia.AI {

    public class AISequence : AINode {
        /// <summary>
        /// Index of the child that last returned OnGoing, so children before it are not run again
        /// on the next call.
        /// </summary>
        private int _runningChild;
        private float _loopDelay;
        private float _minLoopDelay;
        private float _maxLoopDelay;
        private bool _randomLoopDelay;
        private int _loop;
        private int _loopIncrement;
        private int _maxLoopIncrement;
        private int _minVarIncrement;
        private int _maxVarIncrement;

        private bool _randomize;
        private int _curLoopCount;
        /// <summary>
        /// Counts finished passes over the node's lifetime; it is never reset and drives the growth
        /// of the loop target in DoLoop.
        /// </summary>
        private int _executeCount;
        private int _targetLoopCount;

        private float _delayDuration;
        private bool _isDelaying;
        private float _currentDelay;

        protected override void DoInit(Dictionary<string, string> data) {
            if (data.ContainsKey("randomize")) _randomize = !string.IsNullOrEmpty(data["randomize"]) && Convert.ToBoolean(data["randomize"]);
            if (data.ContainsKey("loopdelay")) _loopDelay = string.IsNullOrEmpty(data["loopdelay"]) ? 0f : Convert.ToSingle(data["loopdelay"]);
            if (data.ContainsKey("minloopdelay")) _minLoopDelay = string.IsNullOrEmpty(data["minloopdelay"]) ? 0f : Convert.ToSingle(data["minloopdelay"]);
            if (data.ContainsKey("maxloopdelay")) _maxLoopDelay = string.IsNullOrEmpty(data["maxloopdelay"]) ? 0f : Convert.ToSingle(data["maxloopdelay"]);
            if (data.ContainsKey("randomloopdelay")) _randomLoopDelay = !string.IsNullOrEmpty(data["randomloopdelay"]) && Convert.ToBoolean(data["randomloopdelay"]);
            if (data.ContainsKey("loop")) _loop = string.IsNullOrEmpty(data["loop"]) ? 0 : Convert.ToInt32(data["loop"]);
            if (data.ContainsKey("loopincrement")) _loopIncrement = string.IsNullOrEmpty(data["loopincrement"]) ? 0 : Convert.ToInt32(data["loopincrement"]);
            // An absent key leaves its field at 0, but an empty maxloopincrement or
            // maxvarincrement means Int32.MaxValue; an absent maxloopincrement therefore caps the
            // growth from a positive loopincrement at 0.
            if (data.ContainsKey("maxloopincrement")) _maxLoopIncrement = string.IsNullOrEmpty(data["maxloopincrement"]) ? Int32.MaxValue : Convert.ToInt32(data["maxloopincrement"]);
            if (data.ContainsKey("minvarincrement")) _minVarIncrement = string.IsNullOrEmpty(data["minvarincrement"]) ? 0 : Convert.ToInt32(data["minvarincrement"]);
            if (data.ContainsKey("maxvarincrement")) _maxVarIncrement = string.IsNullOrEmpty(data["maxvarincrement"]) ? Int32.MaxValue : Convert.ToInt32(data["maxvarincrement"]);
        }

        protected override void DoDestroy() {
        }

        public override AiNodeStatus Execute(float delta) {

            // if we're delaying for the looping, then deal with that
            if (_isDelaying) {
                _currentDelay += delta;
                // Once the delay completes, control falls through and the children run in the same
                // call.
                if (_currentDelay >= _delayDuration) {
                    _isDelaying = false;
                }
                else {
                    return AiNodeStatus.OnGoing;
                }
            }

            for (int i = _runningChild; i < Nodes.Count; ++i) {
                AINode node = Nodes[i];
                AiNodeStatus status = node.Execute(delta);

                // A failing child ends the pass just as a full success does, so the pass still
                // counts toward the loop and may be followed by another one.
                if (status == AiNodeStatus.Fail) {
                    FinishCycle();
                    return DoLoop(AiNodeStatus.Fail);
                }
                if (status == AiNodeStatus.OnGoing) {
                    _runningChild = i;
                    return AiNodeStatus.OnGoing;
                }
            }

            FinishCycle();

            return DoLoop(AiNodeStatus.Success);
        }

        private void FinishCycle() {
            _executeCount++;

            _runningChild = 0;

            if (_randomize) {
                _candidates.Clear();
                _candidates.Add(Nodes[Controller.Rand.Next(0, Nodes.Count)]);
            }
        }

        private List<AINode> _candidates = new List<AINode>();

        public AiNodeStatus DoLoop(AiNodeStatus lastResult) {
            if (_curLoopCount <= 0) {
                // The target is computed only at the start of a series, when _curLoopCount is 0.
                // Example with loop 3, loopincrement 1, maxloopincrement 5 and zero variation:
                // after the first pass _executeCount is 1, the target is 3 + min(5, 1) = 4, and
                // four passes run before a result is returned. The next series starts at
                // _executeCount 5, giving 3 + 5 = 8.
                _targetLoopCount = Math.Max(0, _loop + Math.Min(_maxLoopIncrement, _executeCount*_loopIncrement)) + Controller.Rand.Next(_minVarIncrement, _maxVarIncrement);
            }

            _curLoopCount++;
            // With loop 0 or less, each pass resets the counter and returns its result directly.
            if (_loop > 0 && _curLoopCount < _targetLoopCount) {
                if (_randomLoopDelay || _loopDelay > 0f) {
                    // A random delay is spread between the minimum and maximum by
                    // Controller.Rand.NextDouble(); with 1 and 3 and a draw of 0.5 it comes to 2.
                    _delayDuration = _randomLoopDelay
                        ? _minLoopDelay + (_maxLoopDelay - _minLoopDelay)*(float) Controller.Rand.NextDouble()
                        : _loopDelay;
                    _isDelaying = true;
                    _currentDelay = 0f;
                }

                // OnGoing here hides the pass result, so only the last pass of a series reports
                // Success or Fail.
                return AiNodeStatus.OnGoing;
            }

            _curLoopCount = 0;
            return lastResult;
        }
    }

}
