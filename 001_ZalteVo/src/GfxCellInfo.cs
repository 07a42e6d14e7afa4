/*
 * Flattens a GfxCell into a data-contract snapshot for serialization: its focus, text and
 * visibility, four standard attributes rendered with ToString, and a serialized property map for
 * cells that implement IUiaVisibleContentProvider. GfxCellUiaProvider.Value builds one of these
 * and passes it to Json.NET.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using _3S.CoDeSys.Utilities;
using System.Drawing;

namespace ZalteVo
{
    /// <summary>
    /// Capsulation of all useful (serializable) information of a GfxCell object.
    /// </summary>
    [DataContract]
    class GfxCellInfo
    {
        #region GfxCellInfo(GfxCell)

        /// <summary>   Constructor. </summary>
        /// <param name="gfxCell">  The GFX cell. </param>
        public GfxCellInfo(GfxCell gfxCell)
        {
            Focused = gfxCell.Focused;
            Text = gfxCell.Text;
            Visible = gfxCell.Visible;

            // Only the four standard attributes are captured; a missing or null attribute is left
            // out of the map rather than written as empty.
            StandardAttributes = new LDictionary<string, string>();
            GfxCellAttributes attrs = gfxCell.Attributes;
            object color1 = attrs[StandardCellAttributes.FORE_COLOR];
            object color2 = attrs[StandardCellAttributes.BACK_COLOR];
            object font = attrs[StandardCellAttributes.FONT];
            object cursor = attrs[StandardCellAttributes.CURSOR];
            if (color1 != null)
            {
                StandardAttributes["Forecolor"] = color1.ToString();
            }
            if (color2 != null)
            {
                StandardAttributes["Backcolor"] = color2.ToString();
            }
            if (font != null)
            {
                StandardAttributes["Font"] = font.ToString();
            }
            if (cursor != null)
            {
                StandardAttributes["Cursor"] = cursor.ToString();
            }

            // For other cells Properties stays null, and ShouldSerializeProperties then drops that
            // member from Json.NET output.
            if (gfxCell is IUiaVisibleContentProvider)
            {
                Properties = (gfxCell as IUiaVisibleContentProvider).GetSerializedRepresentation();
            }
        }
        #endregion // GfxCellInfo(GfxCell)

        public bool ShouldSerializeProperties()
        {
            return Properties != null;
        }

        /// <summary>
        /// The Order values put Text first, then Focused, Visible, Attributes and Properties.
        /// </summary>
        [DataMember(Name = "Focused", Order = 1)]
        internal bool Focused { get; set; }

        [DataMember(Name = "Properties", Order = 4)]
        internal Dictionary<string, string> Properties { get; set; }

        [DataMember(Name = "Attributes", Order = 3)]
        internal LDictionary<string, string> StandardAttributes { get; set; }
         
        [DataMember(Name = "Text", Order = 0)]
        internal string Text { get; set; }

        [DataMember(Name = "Visible", Order = 2)]
        internal bool Visible { get; set; }
    }
}
