/*
 * Finds the structural difference between two property node trees by matching children by name,
 * level by level. The constructor stores the old root, and each Compare call walks it against a
 * new root with DoCompare. DoCompare recurses into children present in both trees and records all
 * other children in a fresh PropertyTreeStructureComparisonResult. A child missing from the new
 * tree is reported as removed and one missing from the old tree as inserted; neither is descended
 * into, so only the topmost changed node of a subtree appears. Values and child order are not
 * compared, and the two roots themselves are never reported.
 */
using System.Collections.Generic;
using _3S.CoDeSys.Utilities;

namespace ZalteVo {
    internal class PropertyTreeStructureComparer {

        #region Fields (1) 

        private PropertyNode _rootNode;

        #endregion Fields 

        #region Constructors (1) 

        /// <summary>
        /// The asserts only run in debug builds; in any build, the cast after them needs a
        /// PropertyNode.
        /// </summary>
        internal PropertyTreeStructureComparer(IPropertyNode node) {
            System.Diagnostics.Debug.Assert(node != null, "node != null");
            System.Diagnostics.Debug.Assert((node as PropertyNode) != null, "node is PropertyNode");
            _rootNode = (PropertyNode)node;
        }

        #endregion Constructors 

        #region Methods (3) 

        // Internal Methods (1) 

        internal PropertyTreeStructureComparisonResult Compare(IPropertyNode node) {
            System.Diagnostics.Debug.Assert(node != null, "node != null");
            System.Diagnostics.Debug.Assert((node as PropertyNode) != null, "node is PropertyNode");
            // A new result is made on every call, so the same comparer can check its root against
            // several new trees without mixing their findings.
            PropertyTreeStructureComparisonResult result = new PropertyTreeStructureComparisonResult();
            PropertyNode newNode = (PropertyNode)node;
            DoCompare(_rootNode, newNode, result);
            return result;
        }

        // Private Methods (2) 

        private void DoCompare(PropertyNode oldNode, PropertyNode newNode, PropertyTreeStructureComparisonResult result) {
            System.Diagnostics.Debug.Assert(oldNode != null, "oldNode != null");
            System.Diagnostics.Debug.Assert(newNode != null, "newNode != null");
            System.Diagnostics.Debug.Assert(result != null, "result != null");

            // Children are keyed by PropertyItem.Name. A renamed child therefore shows up as one
            // removal plus one insertion, while a child reordered under the same parent still
            // matches.
            LDictionary<string, PropertyNode> oldChildrenByName = FillChildrenByNameDictionary(oldNode);
            LDictionary<string, PropertyNode> newChildrenByName = FillChildrenByNameDictionary(newNode);

            foreach (KeyValuePair<string, PropertyNode> entry in oldChildrenByName) {
                PropertyNode newChild;
                if (newChildrenByName.TryGetValue(entry.Key, out newChild)) {
                    this.DoCompare(entry.Value, newChild, result);
                }
                else {
                    //Child was removed, logically we do not need to do further checking down the hierarchy.
                    result.AddRemoved(entry.Value);
                }
            }
            // This second pass runs over the new children. Matching names were already handled in
            // the first pass, so only names absent from the old tree are recorded here.
            foreach (KeyValuePair<string, PropertyNode> entry in newChildrenByName) {
                PropertyNode oldChild;
                if (!oldChildrenByName.TryGetValue(entry.Key, out oldChild)) {
                    //Child was inserted, logically we do not need to do further checking down the hierarchy.
                    result.AddInserted(entry.Value);
                }
            }
        }

        private LDictionary<string, PropertyNode> FillChildrenByNameDictionary(PropertyNode node) {
            LDictionary<string, PropertyNode> res = new LDictionary<string, PropertyNode>(node.ChildCount);
            for (int i = 0; i < node.ChildCount; ++i) {
                PropertyNode child = (PropertyNode)node.GetChild(i);
                res[child.PropertyItem.Name] = child;
            }
            return res;
        }

        #endregion Methods 
    }

    /// <summary>
    /// Holds what Compare found, in the depth-first order in which DoCompare reported it.
    /// </summary>
    internal class PropertyTreeStructureComparisonResult {
        #region Fields (2) 

        private LList<PropertyNode> _insertedNodes = new LList<PropertyNode>();
        private LList<PropertyNode> _removedNodes = new LList<PropertyNode>();
        #endregion Fields 

        internal void AddInserted(PropertyNode node) {
            System.Diagnostics.Debug.Assert(node != null, "node != null");
            _insertedNodes.Add(node);
        }

        internal void AddRemoved(PropertyNode node) {
            System.Diagnostics.Debug.Assert(node != null, "node != null");
            _removedNodes.Add(node);
        }
        #region Properties (2) 

        public IEnumerable<PropertyNode> InsertedNodes {
            get {
                return _insertedNodes; 
            }
        }

        public IEnumerable<PropertyNode> RemovedNodes {
            get {
                return _removedNodes; 
            }
        }
        #endregion Properties 
    }
}
