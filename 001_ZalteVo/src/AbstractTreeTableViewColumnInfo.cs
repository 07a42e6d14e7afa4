using System.Collections.Generic;
using System.Runtime.Serialization;

namespace ZalteVo
{
    /// <summary>
    /// Serializable description of one cell, as UI Automation hands it out: the kind of column
    /// in Type, and for renderers that serialize themselves their Content. Derived classes add
    /// their own members from Order 2 on.
    /// </summary>
    [DataContract]
    internal abstract class AbstractTreeTableViewColumnInfo
    {
        [DataMember(Name = "Type", Order = 0)]
        public string Type { get; set; }

        [DataMember(Name = "Content", Order = 1)]
        public Dictionary<string, string> Content { get; set; }

        /// <summary>
        /// Only renderers that serialize themselves give a content.
        /// </summary>
        public bool ShouldSerializeContent()
        {
            return (Content != null);
        }
    }
}
