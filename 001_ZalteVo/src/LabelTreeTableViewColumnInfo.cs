/*
 * Data-contract column description whose only addition is setting its Type to "Label".
 */
using System;
using System.Runtime.Serialization;

namespace ZalteVo
{
    [DataContract]
    internal class LabelTreeTableViewColumnInfo : GeneralTreeTableViewColumnInfo
    {
        public LabelTreeTableViewColumnInfo(string stLabel)
            : base(stLabel)
        {
            this.Type = "Label";
        }
    }
}
