/*
 * Captures a column cell's renderer type and the renderer's serialized form of that cell, as
 * data-contract content for a column info.
 */
using System;
using System.Diagnostics;
using System.Runtime.Serialization;

namespace ZalteVo
{
    [DataContract]
    internal class SpecificTreeTableViewColumnInfo : AbstractTreeTableViewColumnInfo
    {
        #region Constructors

        public SpecificTreeTableViewColumnInfo(ITreeTableViewRenderer3 specificRenderer, TreeTableViewNode node, int nColumnIndex)
        {
            Debug.Assert(specificRenderer != null);

            Type    = specificRenderer.RendererType;
            Content = specificRenderer.GetSerializedRepresentation(node, nColumnIndex);
        }

        #endregion
    }
}
