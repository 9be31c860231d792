/*
 * Keeps a per-tree key/value store that other nodes fetch by id through Controller.GetBlackboard
 * and use to pass lane lists to each other. As a node it does no work, and its Execute returns
 * Success.
 */
using System;
using System.Collections;

namespace PrileTia.Nornelia.AI {
    public class AIBlackboard : AINode {
        private readonly Hashtable _data = new Hashtable();
        public int Id { get; private set; }

        protected override void DoInit(System.Collections.Generic.Dictionary<string, string> data) {
            if (!data.ContainsKey("id")) {
                throw new Exception("AiBlackboard must have an id");
            }

            Id = Convert.ToInt32(data["id"]);
        }

        protected override void DoDestroy() {
        }

        public override AiNodeStatus Execute(float delta) {
            return AiNodeStatus.Success;
        }

        public void Set(string key, object value) {
            _data[key] = value;
        }

        /// <summary>
        /// A missing key gives null from the Hashtable indexer rather than throwing, so call Has
        /// first when null and absent must be told apart.
        /// </summary>
        public object Get(string key) {
            return _data[key];
        }

        public bool Has(string key) {
            return _data.ContainsKey(key);
        }
    }
}
