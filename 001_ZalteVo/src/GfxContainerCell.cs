/*
 * A box cell that draws nothing in its below-cell and cell layers and reports UserCanSelect as
 * false, so the user can't select it.
 */
using System.Windows.Forms;

namespace ZalteVo
{
    public class GfxContainerCell : GfxBoxCell
    {
        #region OnPaintBelowCellLayer(PaintEventArgs)

        /// <summary>
        /// The base call is left out, so nothing from GfxBoxCell's version of this layer is drawn;
        /// the cell layer override below does the same.
        /// </summary>
        protected override void OnPaintBelowCellLayer(PaintEventArgs e)
        {
            // do nothing here
        }
        #endregion
        #region OnPaintCellLayer(PaintEventArgs)

        protected override void OnPaintCellLayer(PaintEventArgs e)
        {
            // do nothing here
        }
        #endregion
        #region UserCanSelect

        public override bool UserCanSelect
        {
            get
            {
                return false;
            }
        }
        #endregion

        #region GfxContainerCell()

        public GfxContainerCell()
        {
        }
        #endregion
    }
}
