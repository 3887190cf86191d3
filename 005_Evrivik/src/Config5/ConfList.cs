using System;
using System.Collections.Generic;

namespace Evrivik.Config5 {
    /// <summary>
    /// Lists ConfDefinitions indexing by it's Type (for multiple definitions handling)
    /// </summary>
    public class ConfList : Dictionary<byte, ConfDefinition> {
        /// <summary>
        /// Keyed by definition Type, so there is one definition per Type value. Add throws on a
        /// duplicate key, while the indexer replaces the existing entry.
        /// </summary>
        public ConfList() : base() {
        }
    }
}
