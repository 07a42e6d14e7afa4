/*
 * Records cell rectangles in absolute coordinates and answers directional neighbour queries: the
 * nearest cell below, above, left or right of a given cell, and the cell at each outer edge. Each
 * directional Find sorts the shared list with its own comparer and scans for candidates strictly
 * on the far side of the reference cell. Among these it prefers the best perpendicular overlap
 * score and then the smallest gap. Passing null to a directional Find returns the edge cell on the
 * opposite side instead.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using _3S.CoDeSys.Utilities;

namespace ZalteVo
{
    #region public class GfxCellBoundsList

    internal class GfxCellBoundsList
    {
        #region public void Add(GfxCell)

        /// <summary>
        /// Captures cell.AbsoluteBounds at the time of the call, so later moves are not seen until
        /// the list is cleared and refilled. Adding the same cell twice keeps two entries.
        /// </summary>
        public void Add(GfxCell cell)
        {
            if (cell == null)
            {
                throw new ArgumentNullException("cell");
            }

            _rectSet.Add(new Item(cell, cell.AbsoluteBounds));
        }
        #endregion

        #region public void Clear()

        public void Clear()
        {
            _rectSet.Clear();
        }
        #endregion

        #region public GfxCell FindBottom(GfxCell)

        public GfxCell FindBottom(GfxCell cell)
        {
            if (cell == null)
            {
                return FindTopMostCell();
            }

            // The sort only matters for ties. The pick is replaced only on a strictly better
            // score, so the first equal candidate in this order wins: smallest midpoint X, then
            // smallest top, then shallowest level.
            _rectSet.Sort(new ItemComparerForBottomTraversal());
            
            Rectangle r = cell.AbsoluteBounds;
            // These starting values let the first qualifying candidate win.
            int overlapMax = Int32.MinValue;
            int distanceMin = Int32.MaxValue;
            GfxCell foundCell = null;

            foreach (Item i in _rectSet)
            {
                // Example: with a reference bottom of 40, a candidate top of 55 gives a gap of 15.
                // A candidate top of 30 gives -10 and is skipped, which also excludes the
                // reference cell itself when its height is positive.
                int currentDistance = i.Rect.Top - r.Bottom;

                if (currentDistance >= 0)
                {
                    // GetOverlap yields 0 for any positive overlap and minus the gap otherwise.
                    // Every overlapping candidate therefore ties at 0 and the nearest one is
                    // chosen; if none overlap, the horizontally closest wins.
                    int overlapCurrent = GetOverlap(r.Left, r.Right, i.Rect.Left, i.Rect.Right);
                    if (((overlapCurrent > overlapMax) ||
                            ((overlapCurrent == overlapMax) && (currentDistance < distanceMin))))
                    {
                        overlapMax = overlapCurrent;
                        distanceMin = currentDistance;
                        foundCell = i.Cell;
                    }
                }
            }

            return foundCell;
        }
        #endregion

        #region public GfxCell FindBottomMostCell()

        /// <summary>
        /// The list is not sorted first, so ties keep whichever item comes first in the current
        /// order, as left by the last directional sort or by insertion. An empty list yields null.
        /// </summary>
        public GfxCell FindBottomMostCell()
        {
            GfxCell ret = null;
            foreach (Item i in _rectSet)
            {
                if (ret == null || i.Rect.Bottom > ret.Bottom)
                {
                    ret = i.Cell;
                }
            }

            return ret;
        }
        #endregion

        #region public GfxCell FindLeft(GfxCell)

        /// <summary>
        /// Mirrors FindBottom on the horizontal axis. Candidates must end at or left of the
        /// reference left edge, and vertical overlap ranks first, then the smaller gap.
        /// </summary>
        public GfxCell FindLeft(GfxCell cell)
        {
            if (cell == null)
            {
                return FindRightMostCell();
            }

            _rectSet.Sort(new ItemComparerForLeftTraversal());
            
            Rectangle r = cell.AbsoluteBounds;
            int overlapMax = Int32.MinValue;
            int distanceMin = Int32.MaxValue;
            GfxCell foundCell = null;

            foreach (Item i in _rectSet)
            {
                int currentDistance = r.Left - i.Rect.Right;

                if (currentDistance >= 0)
                {
                    int overlapCurrent = GetOverlap(r.Top, r.Bottom, i.Rect.Top, i.Rect.Bottom);
                    if (((overlapCurrent > overlapMax) ||
                            ((overlapCurrent == overlapMax) && (currentDistance < distanceMin))))
                    {
                        overlapMax = overlapCurrent;
                        distanceMin = currentDistance;
                        foundCell = i.Cell;
                    }
                }
            }

            return foundCell;
        }
        #endregion

        #region public GfxCell FindLeftMostCell()

        public GfxCell FindLeftMostCell()
        {
            GfxCell ret = null;
            foreach (Item i in _rectSet)
            {
                if (ret == null || i.Rect.Left < ret.Left)
                {
                    ret = i.Cell;
                }
            }

            return ret;
        }
        #endregion

        #region public GfxCell FindRight(GfxCell)

        /// <summary>
        /// Candidates must start at or right of the reference right edge; vertical overlap ranks
        /// first, then the smaller gap.
        /// </summary>
        public GfxCell FindRight(GfxCell cell)
        {
            if (cell == null)
            {
                return FindLeftMostCell();
            }

            _rectSet.Sort(new ItemComparerForRightTraversal());
            
            Rectangle r = cell.AbsoluteBounds;
            int overlapMax = Int32.MinValue;
            int distanceMin = Int32.MaxValue;
            GfxCell foundCell = null;

            foreach (Item i in _rectSet)
            {
                int currentDistance = i.Rect.Left - r.Right;

                if (currentDistance >= 0)
                {
                    int overlapCurrent = GetOverlap(r.Top, r.Bottom, i.Rect.Top, i.Rect.Bottom);
                    if (((overlapCurrent > overlapMax) ||
                            ((overlapCurrent == overlapMax) && (currentDistance < distanceMin))))
                    {
                        overlapMax = overlapCurrent;
                        distanceMin = currentDistance;
                        foundCell = i.Cell;
                    }
                }
            }

            return foundCell;
        }
        #endregion

        #region public GfxCell FindRightMostCell()

        public GfxCell FindRightMostCell()
        {
            GfxCell ret = null;
            foreach (Item i in _rectSet)
            {
                if (ret == null || i.Rect.Right > ret.Right)
                {
                    ret = i.Cell;
                }
            }

            return ret;
        }
        #endregion

        #region public GfxCell FindTop(GfxCell)

        /// <summary>
        /// Candidates must end at or above the reference top edge; horizontal overlap ranks first,
        /// then the smaller gap.
        /// </summary>
        public GfxCell FindTop(GfxCell cell)
        {
            if (cell == null)
            {
                return FindBottomMostCell();
            }

            _rectSet.Sort(new ItemComparerForTopTraversal());
            
            Rectangle r = cell.AbsoluteBounds;
            int overlapMax = Int32.MinValue;
            int distanceMin = Int32.MaxValue;
            GfxCell foundCell = null;

            foreach (Item i in _rectSet)
            {
                int currentDistance = r.Top - i.Rect.Bottom;

                if (currentDistance >= 0)
                {
                    int overlapCurrent = GetOverlap(r.Left, r.Right, i.Rect.Left, i.Rect.Right);
                    if (((overlapCurrent > overlapMax) ||
                            ((overlapCurrent == overlapMax) && (currentDistance < distanceMin))))
                    {
                        overlapMax = overlapCurrent;
                        distanceMin = currentDistance;
                        foundCell = i.Cell;
                    }
                }
            }

            return foundCell;
        }
        #endregion

        #region public GfxCell FindTopMostCell()

        public GfxCell FindTopMostCell()
        {
            GfxCell ret = null;
            foreach (Item i in _rectSet)
            {
                if (ret == null || i.Rect.Top < ret.Top)
                {
                    ret = i.Cell;
                }
            }

            return ret;
        }
        #endregion

        #region private class Item

        /// <summary>
        /// Snapshot of one cell: its bounds at Add time, the integer midpoint of those bounds, and
        /// its nesting depth, which the comparers use as the final tie-breaker.
        /// </summary>
        private class Item
        {
            #region public Item(GfxCell, Rectangle)

            public Item(GfxCell cell, Rectangle rect)
            {
                this.Cell = cell;
                this.Rect = rect;
                this.MidPoint = new Point((this.Rect.Left + this.Rect.Right) / 2, 
                    (this.Rect.Top + this.Rect.Bottom) / 2);

                // calculate level of cell in cell hierarchy (required for sorting)
                this.Level = 0;
                // Counts Parent links up to the root, so a root cell has level 0 and its direct
                // child has level 1.
                for (GfxCell c = cell; c.Parent != null; c = c.Parent)
                {
                    this.Level++;
                }
            }
            #endregion

            #region public Cell

            public readonly GfxCell Cell;
            #endregion

            #region public Level

            public readonly int Level;
            #endregion

            #region public MidPoint

            public readonly Point MidPoint;
            #endregion

            #region public Rect

            public readonly Rectangle Rect;
            #endregion
        }
        #endregion

        #region private class ItemComparerForBottomTraversal

        /// <summary>
        /// Orders by midpoint X, then top edge, then level, all ascending.
        /// </summary>
        private class ItemComparerForBottomTraversal : Comparer<Item>
        {
            #region public Int32 Compare(Item, Item)

            public override int Compare(Item a, Item b)
            {
                int ret;

                ret = (a.MidPoint.X - b.MidPoint.X);
                if (ret != 0)
                {
                    return ret;
                }

                ret = (a.Rect.Top - b.Rect.Top);
                if (ret != 0)
                {
                    return ret;                    
                }

                return (a.Level - b.Level);
            }
            #endregion
        }
        #endregion
        #region private class ItemComparerForLeftTraversal

        /// <summary>
        /// Orders by midpoint Y, then by the larger right edge first (b minus a), then level.
        /// </summary>
        private class ItemComparerForLeftTraversal : Comparer<Item>
        {
            #region public Int32 Compare(Item, Item)

            public override int Compare(Item a, Item b)
            {
                int ret;

                ret = (a.MidPoint.Y - b.MidPoint.Y);
                if (ret != 0)
                {
                    return ret;
                }

                ret = (b.Rect.Right - a.Rect.Right);
                if (ret != 0)
                {
                    return ret;                    
                }

                return (a.Level - b.Level);
            }
            #endregion
        }
        #endregion
        #region private class ItemComparerForRightTraversal

        /// <summary>
        /// Orders by midpoint Y, then left edge, then level, all ascending.
        /// </summary>
        private class ItemComparerForRightTraversal : Comparer<Item>
        {
            #region public Int32 Compare(Item, Item)

            public override int Compare(Item a, Item b)
            {
                int ret;

                ret = (a.MidPoint.Y - b.MidPoint.Y);
                if (ret != 0)
                {
                    return ret;
                }

                ret = (a.Rect.Left - b.Rect.Left);
                if (ret != 0)
                {
                    return ret;                    
                }

                return (a.Level - b.Level);
            }
            #endregion
        }
        #endregion
        #region private class ItemComparerForTopTraversal

        /// <summary>
        /// Orders by midpoint X, then by the larger bottom edge first, then level.
        /// </summary>
        private class ItemComparerForTopTraversal : Comparer<Item>
        {
            #region public Int32 Compare(Item, Item)

            public override int Compare(Item a, Item b)
            {
                int ret;

                ret = (a.MidPoint.X - b.MidPoint.X);
                if (ret != 0)
                {
                    return ret;
                }

                ret = (b.Rect.Bottom - a.Rect.Bottom);
                if (ret != 0)
                {
                    return ret;                    
                }

                return (a.Level - b.Level);
            }
            #endregion
        }
        #endregion

        #region private static Int32 GetOverlap(Int32, Int32, Int32, Int32)

        /// <summary>
        /// Clamps both intervals to their intersection and returns its length zeroed or negated.
        /// For a = 10..50 and b = 40..80 the intersection 40..50 is positive, which gives 0. For b
        /// = 60..90 it gives 50 - 60 = -10, and touching intervals 10..50 and 50..70 give 0.
        /// </summary>
        private static int GetOverlap(int la, int ra, int lb, int rb)
        {
            if (la < lb)
            {
                la = lb;
            }

            if (ra > rb)
            {
                ra = rb;
            }

            int d = ra - la;

            if (d > 0)
            {
                return 0;
            }

            return d;
        }
        #endregion

        #region private LList<Item> _rectSet

        /// <summary>
        /// Shared by every query; each directional Find sorts it again in place.
        /// </summary>
        private LList<Item> _rectSet = new LList<Item>();
        #endregion
    }
    #endregion
}
