/*
 * Describes a checkbox column for data-contract serialization. The base is given an empty string,
 * the type tag is fixed to "CheckBox", and Checked is serialized as member "Checked" at order 3.
 */
using System;

namespace ZalteVo
{
    [System.Runtime.Serialization.DataContract]
    class CheckBoxTreeTableViewColumnInfo : GeneralTreeTableViewColumnInfo
    {
        #region Data properties
        /// <summary>
        /// Value to draw.
        /// </summary>
        /// <value>Defaults to false.</value>
        [System.Runtime.Serialization.DataMember(Name = "Checked", Order = 3)]
        public bool Checked { get; set; }
        #endregion

        #region Constructor
        public CheckBoxTreeTableViewColumnInfo(bool bChecked)
            : base("")
        {
            Type = "CheckBox";
            Checked = bChecked;
        }
        #endregion
    }
}
