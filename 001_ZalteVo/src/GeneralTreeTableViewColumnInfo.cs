/*
 * Column info that adds a label, serialized as the data member "Label" with order 2.
 */
using System.Runtime.Serialization;
using _3S.CoDeSys.Utilities;

namespace ZalteVo
{
    [DataContract]
    class GeneralTreeTableViewColumnInfo : AbstractTreeTableViewColumnInfo
    {
        public GeneralTreeTableViewColumnInfo(string stLabel)
        {
            Label = stLabel;
        }

        /// <summary>
        /// False when Label is null.
        /// </summary>
        public bool ShouldSerializeLabel()
        {
            return (Label != null);
        }

        [DataMember(Name = "Label", Order = 2)]
        public string Label { get; set; }
    }
}
