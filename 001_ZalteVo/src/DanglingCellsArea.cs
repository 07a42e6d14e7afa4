using System.Drawing;

namespace ZalteVo
{
    /// <summary>
    /// A rectangle that collects cells, either by touching or, if MustFullyContain is set, by fully
    /// containing them.
    /// </summary>
    public class DanglingCellsArea
    {
        #region public properties

        /// <summary>
        /// Whether the rectangle must (fully) contain a cell's bounds to "grab" it
        /// </summary>
        public bool MustFullyContain
        {
            get;
            private set;
        }

        /// <summary>
        /// The client rectangle
        /// </summary>
        public Rectangle Rectangle
        {
            get;
            private set;
        }

        #endregion

        #region public methods

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="rectangle">The client rectangle of the area.</param>
        /// <param name="mustFullyContain">Whether the rectangle must contain the cell's bounds to grab it</param>
        public DanglingCellsArea(Rectangle rectangle, bool mustFullyContain)
        {
            Rectangle = rectangle;
            MustFullyContain = mustFullyContain;
        }

        #endregion
    }
}
