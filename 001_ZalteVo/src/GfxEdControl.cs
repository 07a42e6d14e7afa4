/*
 * Hosts a zoomable, scrollable canvas of nested GfxCell objects in a WinForms control, painting
 * them, routing mouse and keyboard input to them and tracking which are selected and focused. Two
 * matrices built from AutoScrollPosition and the zoom factor map between control pixels and canvas
 * coordinates, and nearly every input and paint path converts through them before hit-testing with
 * GetCellAt. Selection lives in a hash set whose changes raise SelectionChanged, deferred while
 * BeginOmitSelectionChangedEvent is open, and BeginUpdate/EndUpdate likewise batch repaints. A
 * strip of corner buttons switches between pointer, panning and magnifier tools and opens a zoom
 * menu that the ZoomFactor setter rebuilds. Optional delegates let callers take over selection on
 * mouse events and arrow-key neighbor lookup.
 */
namespace ZalteVo
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Runtime.CompilerServices;
    using System.Windows.Forms;
    using _3S.CoDeSys.ControlsContrib.Controls;
    using _3S.CoDeSys.ControlsContrib.CommandBar;
    using _3S.CoDeSys.Utilities;
    using _3S.CoDeSys.UtilitiesContrib;
    using System.Windows.Automation.Provider;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Bulk edits are meant to sit inside BeginUpdate/EndUpdate and
    /// BeginOmitSelectionChangedEvent/EndOmitSelectionChangedEvent pairs, so the repaint and the
    /// SelectionChanged event happen once at the end rather than per change.
    /// </summary>
    public class GfxEdControl : UserControl
    {
        private bool _bAutoUpdateCanvasSize;
        /// <summary>
        /// Set when a selection change happens while SelectionChanged is suppressed, so
        /// EndOmitSelectionChangedEvent knows it must raise one deferred event.
        /// </summary>
        private bool _bSelectionChangedOccurred;
        private bool _bZoomButtonVisible;
        /// <summary>
        /// Lazily built view of _selectedCells returned by SelectedCells; SelectCell sets it to
        /// null whenever membership changes so the next read rebuilds it.
        /// </summary>
        private GfxCellCollection _cachedSelectedCells;
        /// <summary>
        /// Extent of the canvas used for scrolling, computed by UpdateAutoScroll as the furthest
        /// right and bottom edge of any cell, raised to _minimumCanvasSize and padded by 32.
        /// </summary>
        private Size _canvasSize;
        /// <summary>
        /// Canvas-to-control transform (scale by zoom, then shift by the scroll position);
        /// _controlToCanvas is its inverse, and UpdateMatrices rebuilds both together so they never
        /// disagree.
        /// </summary>
        private Matrix _canvasToControl;
        private GfxCellCollection _cells;
        private CellSelectionHandler _cellSelectionHandler;
        private Matrix _controlToCanvas;
        private Brush _danglingBrush;
        /// <summary>
        /// Cells drawn as translucent gray previews shifted by _danglingOffset, set through
        /// SetDanglingCells; null means no preview is shown.
        /// </summary>
        private GfxCell[] _danglingCells;
        private Point _danglingOffset;
        /// <summary>
        /// Hidden child control whose bounds EnsureVisible moves around so ScrollControlIntoView
        /// can scroll an arbitrary rectangle into view.
        /// </summary>
        private Control _dummyControl;
        private WeakMulticastDelegate _ehAdditionalPaint;
        private WeakMulticastDelegate _ehAdditionalPaintBelow;
        private WeakMulticastDelegate _ehCellAdded;
        private WeakMulticastDelegate _ehCellChanged;
        private WeakMulticastDelegate _ehCellRemoved;
        private WeakMulticastDelegate _ehFocusChanged;
        private WeakMulticastDelegate _ehPaintOverlay;
        private WeakMulticastDelegate _ehSelectionChanged;
        private WeakMulticastDelegate _ehZoomFactorChanged;
        private GfxCell _focusedCell;
        private float _fZoomFactor;
        private GfxCell _hoveredCell;
        /// <summary>
        /// DateTime ticks of the last auto-scroll step, used to space auto-scroll steps at least 50
        /// ms apart.
        /// </summary>
        private long _lastAutoScrollTime;
        /// <summary>
        /// Offscreen rendering of the canvas for the magnifier window; changes to scroll, zoom,
        /// tool, size or content dispose it and set it to null so the next paint rebuilds it.
        /// </summary>
        private Bitmap _magnifierBitmap;
        private Icon _magnifierIcon;
        private Size _minimumCanvasSize;
        private MouseTool _mouseTool;
        /// <summary>
        /// Nesting depth of BeginOmitSelectionChangedEvent calls; while above zero, selection
        /// changes are only recorded in _bSelectionChangedOccurred, not raised.
        /// </summary>
        private int _nBeginOmitSelectionChangedEvent;
        /// <summary>
        /// Nesting depth of BeginUpdate calls; while above zero, Repaint and InvalidateCell do
        /// nothing, and EndUpdate refreshes once the depth is back at zero.
        /// </summary>
        private int _nBeginUpdate;
        private NeighborCellHandler _neighborCellHandler;
        private Icon _panningIcon;
        private PanningInfo _panningInfo;
        private Icon _pointerIcon;
        /// <summary>
        /// Scroll position seen by the last UpdateMatrices; used to detect scrolling between paints
        /// and to restore the position after child controls are added or removed.
        /// </summary>
        private Point _ptOldAutoScrollPosition;
        /// <summary>
        /// Rubber band line endpoints in canvas coordinates; both equal to Point.Empty means no
        /// line is drawn, and the rectangle pair below follows the same rule.
        /// </summary>
        private Point _ptRubberbandLineEnd;
        private Point _ptRubberbandLineStart;
        private Point _ptRubberbandRectEnd;
        private Point _ptRubberbandRectStart;
        /// <summary>
        /// Corners of the mouse selection rectangle in canvas coordinates, set on a left-button
        /// press over empty canvas; a start of Point.Empty means no selection drag is in progress.
        /// </summary>
        private Point _ptSelRectEnd;
        private Point _ptSelRectStart;
        /// <summary>
        /// Fixed zoom menu entries keyed by their label text; OnDefaultZoomClick looks the factor
        /// up by the clicked item's text, so the keys double as the visible labels.
        /// </summary>
        private readonly Dictionary<string, float> DefaultZoomValues;
        private Pen _rubberbandRectPen;
        /// <summary>
        /// Set of selected cells; membership changes go through SelectCell so the per-cell and
        /// control-level selection events stay in step with it.
        /// </summary>
        private LHashSet<GfxCell> _selectedCells;
        private GfxEdControlUiaProvider _uiaProvider;
        private CommandBarContextMenu _zoomContextMenu;
        private Icon _zoomIcon;
        /// <summary>
        /// Pixel width of the zoom percentage box, measured on first use from the text "1000 %"; -1
        /// means it has not been measured yet.
        /// </summary>
        private int _zoomValueWidth;

        // events.
        public event PaintEventHandler AdditionalPaint
        {
            // Every event below keeps its handlers in a WeakMulticastDelegate field, adding
            // through CombineUnique and removing through Remove; the matching protected On...
            // method invokes it with the sender and arguments packed in an object array.
            add
            {
                _ehAdditionalPaint = WeakMulticastDelegate.CombineUnique(_ehAdditionalPaint, value);
            }
            remove
            {
                _ehAdditionalPaint = WeakMulticastDelegate.Remove(_ehAdditionalPaint, value);
            }
        }

        public event PaintEventHandler AdditionalPaintBelow
        {
            add
            {
                _ehAdditionalPaintBelow = WeakMulticastDelegate.CombineUnique(_ehAdditionalPaintBelow, value);
            }
            remove
            {
                _ehAdditionalPaintBelow = WeakMulticastDelegate.Remove(_ehAdditionalPaintBelow, value);
            }
        }

        public event GfxCellEventHandler CellAdded
        {
            add
            {
                _ehCellAdded = WeakMulticastDelegate.CombineUnique(_ehCellAdded, value);
            }
            remove
            {
                _ehCellAdded = WeakMulticastDelegate.Remove(_ehCellAdded, value);
            }
        }

        public event GfxCellEventHandler CellChanged
        {
            add
            {
                _ehCellChanged = WeakMulticastDelegate.CombineUnique(_ehCellChanged, value);
            }
            remove
            {
                _ehCellChanged = WeakMulticastDelegate.Remove(_ehCellChanged, value);
            }
        }

        public event GfxCellEventHandler CellRemoved
        {
            add
            {
                _ehCellRemoved = WeakMulticastDelegate.CombineUnique(_ehCellRemoved, value);
            }
            remove
            {
                _ehCellRemoved = WeakMulticastDelegate.Remove(_ehCellRemoved, value);
            }
        }

        public event EventHandler FocusChanged
        {
            add
            {
                _ehFocusChanged = WeakMulticastDelegate.CombineUnique(_ehFocusChanged, value);
            }
            remove
            {
                _ehFocusChanged = WeakMulticastDelegate.Remove(_ehFocusChanged, value);
            }
        }

        public event PaintEventHandler PaintOverlay
        {
            add
            {
                _ehPaintOverlay = WeakMulticastDelegate.CombineUnique(_ehPaintOverlay, value);
            }
            remove
            {
                _ehPaintOverlay = WeakMulticastDelegate.Remove(_ehPaintOverlay, value);
            }
        }

        public event EventHandler SelectionChanged
        {
            add
            {
                _ehSelectionChanged = WeakMulticastDelegate.CombineUnique(_ehSelectionChanged, value);
            }
            remove
            {
                _ehSelectionChanged = WeakMulticastDelegate.Remove(_ehSelectionChanged, value);
            }
        }

        public event EventHandler ZoomFactorChanged
        {
            add
            {
                _ehZoomFactorChanged = WeakMulticastDelegate.CombineUnique(_ehZoomFactorChanged, value);
            }
            remove
            {
                _ehZoomFactorChanged = WeakMulticastDelegate.Remove(_ehZoomFactorChanged, value);
            }
        }

        /// <summary>
        /// Order matters here: the cell collection and icons exist before the ZoomFactor
        /// assignment, which, since the value equals the current factor, skips rescaling but still
        /// builds the zoom context menu; then the matrices and scroll extent are computed once so
        /// coordinate conversions work before the first paint.
        /// </summary>
        public GfxEdControl()
        {
            this.DefaultZoomValues = new Dictionary<string, float>();
            this._selectedCells = new LHashSet<GfxCell>();
            this._bZoomButtonVisible = true;
            this._fZoomFactor = 1f;
            this._controlToCanvas = new Matrix();
            this._canvasToControl = new Matrix();
            this._zoomValueWidth = -1;
            this._zoomContextMenu = new CommandBarContextMenu();
            // Gray at alpha 0x80 out of 255, so cells underneath a dangling preview stay visible
            // through it.
            this._danglingBrush = new SolidBrush(Color.FromArgb(0x80, Color.Gray));
            this._bAutoUpdateCanvasSize = true;
            this.InitializeComponent();
            // These three styles make the control draw everything itself in OnPaint through a
            // double buffer, without a separate background erase pass.
            this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            this.SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
            this.SetStyle(ControlStyles.UserPaint, true);
            this._cells = new GfxCellCollection(this);
            // The four icons are loaded from the assembly that holds WizardControl and are all
            // disposed again in Dispose.
            this._zoomIcon = ResourceHelper.LoadIcon(typeof(WizardControl), "_3S.CoDeSys.ControlsContrib.Resources.Zoom.ico");
            this._pointerIcon = ResourceHelper.LoadIcon(typeof(WizardControl), "_3S.CoDeSys.ControlsContrib.Resources.Pointer.ico");
            this._panningIcon = ResourceHelper.LoadIcon(typeof(WizardControl), "_3S.CoDeSys.ControlsContrib.Resources.Panning.ico");
            this._magnifierIcon = ResourceHelper.LoadIcon(typeof(WizardControl), "_3S.CoDeSys.ControlsContrib.Resources.Magnifier.ico");
            this.DefaultZoomValues.Add("400%", 4f);
            this.DefaultZoomValues.Add("200%", 2f);
            this.DefaultZoomValues.Add("150%", 1.5f);
            this.DefaultZoomValues.Add("100%", 1f);
            this.DefaultZoomValues.Add("50%", 0.5f);
            this.DefaultZoomValues.Add("25%", 0.25f);
            // Assigning the same factor leaves the view untouched but runs the setter's menu
            // rebuild, so the menu starts with the 100% entry checked.
            this.ZoomFactor = this._fZoomFactor;
            Boolean bDummy;
            this.UpdateMatrices(out bDummy);
            this.UpdateAutoScroll();
            this._rubberbandRectPen = new Pen(Color.Black);
            this._rubberbandRectPen.DashStyle = DashStyle.Dot;
            // The dummy control is parented to this control when created; it stays invisible and
            // only serves as a scroll target for EnsureVisible.
            this._dummyControl = new Control(this, "__dummycontrol__");
            this._dummyControl.Visible = false;
        }

        /// <summary>
        /// Subscribes to a cell's child added and removed events and recurses into its existing
        /// children, so additions and removals at any depth reach OnSubCellAdded and
        /// OnSubCellRemoved.
        /// </summary>
        private void AttachCell(GfxCell cell)
        {
            cell.CellAdded += this.OnSubCellAdded;
            cell.CellRemoved += this.OnSubCellRemoved;
            foreach (GfxCell cell2 in cell.Cells)
            {
                this.AttachCell(cell2);
            }
        }

        /// <summary>
        /// Pairs with EndOmitSelectionChangedEvent; calls may nest, and only the end that brings
        /// the depth back to zero raises the collected event.
        /// </summary>
        public void BeginOmitSelectionChangedEvent()
        {
            this._nBeginOmitSelectionChangedEvent++;
        }

        /// <summary>
        /// Pairs with EndUpdate; calls may nest, and only the outermost end refreshes.
        /// </summary>
        public void BeginUpdate()
        {
            this._nBeginUpdate++;
        }

        /// <summary>
        /// Checks the top-level collection first, then, if bRecursive, asks each top-level cell to
        /// search its own subtree; returns false for a cell held by neither.
        /// </summary>
        public Boolean Contains(GfxCell cell, Boolean bRecursive)
        {
            if (this._cells.Contains(cell))
            {
                return true;
            }
            if (bRecursive)
            {
                using (IEnumerator<GfxCell> enumerator = this._cells.GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        if (enumerator.Current.Contains(cell, true))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Batches the whole deselection so the view refreshes once in EndUpdate and at most one
        /// SelectionChanged is raised in EndOmitSelectionChangedEvent, instead of one of each per
        /// cell.
        /// </summary>
        public void DeselectAll()
        {
            try
            {
                this.BeginUpdate();
                this.BeginOmitSelectionChangedEvent();
                foreach (GfxCell cell in this.SelectedCells)
                {
                    this.SelectCell(cell, false);
                }
            }
            finally
            {
                // Ending the suppression before the update means the deferred SelectionChanged is
                // raised before the final Refresh.
                this.EndOmitSelectionChangedEvent();
                this.EndUpdate();
            }
        }

        /// <summary>
        /// Same batching as DeselectAll, leaving exceptionCell selected if it already was; passing
        /// null deselects every cell.
        /// </summary>
        private void DeselectAllBut(GfxCell exceptionCell)
        {
            try
            {
                this.BeginUpdate();
                this.BeginOmitSelectionChangedEvent();
                foreach (GfxCell cell in this.SelectedCells)
                {
                    if (cell != exceptionCell)
                    {
                        this.SelectCell(cell, false);
                    }
                }
            }
            finally
            {
                this.EndOmitSelectionChangedEvent();
                this.EndUpdate();
            }
        }

        /// <summary>
        /// Undoes AttachCell for a removed subtree: each cell in it is deselected, loses focus if
        /// it had it, and stops being watched, so no selection or focus is left on cells that left
        /// the tree.
        /// </summary>
        private void DetachCell(GfxCell cell)
        {
            this.SelectCell(cell, false);
            if (this.FocusedCell == cell)
            {
                this.FocusedCell = null;
            }
            cell.CellAdded -= this.OnSubCellAdded;
            cell.CellRemoved -= this.OnSubCellRemoved;
            foreach (GfxCell cell2 in cell.Cells)
            {
                this.DetachCell(cell2);
            }
        }

        /// <summary>
        /// On the disposing path, releases the icons, the rubber band pen and any magnifier bitmap,
        /// then empties Cells before the base class disposes the window.
        /// </summary>
        protected override void Dispose(Boolean disposing)
        {
            if (disposing)
            {
                this._zoomIcon.Dispose();
                this._pointerIcon.Dispose();
                this._panningIcon.Dispose();
                this._magnifierIcon.Dispose();
                this._rubberbandRectPen.Dispose();
                if (_magnifierBitmap != null)
                {
                    _magnifierBitmap.Dispose();
                    _magnifierBitmap = null;
                }
                this.Cells.Clear();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Both rubber band setters take canvas coordinates because OnPaint draws them under the
        /// canvas transform; Refresh repaints at once instead of waiting for the message loop.
        /// </summary>
        public void DrawRubberbandLine(Point ptStart, Point ptEnd)
        {
            this._ptRubberbandLineStart = ptStart;
            this._ptRubberbandLineEnd = ptEnd;
            this.Refresh();
        }

        public void DrawRubberbandRect(Point ptStart, Point ptEnd)
        {
            this._ptRubberbandRectStart = ptStart;
            this._ptRubberbandRectEnd = ptEnd;
            this.Refresh();
        }

        /// <summary>
        /// Clamps the depth at zero so an extra end cannot make it negative; when it reaches zero
        /// and a change was recorded, OnSelectionChanged sees a zero depth, so it raises the event
        /// and clears the flag.
        /// </summary>
        public void EndOmitSelectionChangedEvent()
        {
            _nBeginOmitSelectionChangedEvent = Math.Max(0, _nBeginOmitSelectionChangedEvent - 1);
            if ((_nBeginOmitSelectionChangedEvent == 0) && _bSelectionChangedOccurred)
            {
                // send SelectionChanged event.
                OnSelectionChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Clamps at zero like EndOmitSelectionChangedEvent; Refresh runs whenever the depth is
        /// zero after the call, including after an unmatched end.
        /// </summary>
        public void EndUpdate()
        {
            this._nBeginUpdate = Math.Max(0, this._nBeginUpdate - 1);
            if (this._nBeginUpdate == 0)
            {
                this.Refresh();
            }
        }

        /// <summary>
        /// Scrolls so the cell's absolute bounds plus a 16-pixel margin come into view; a null cell
        /// throws.
        /// </summary>
        public void EnsureVisible(GfxCell cell)
        {
            if (cell == null)
            {
                throw new ArgumentNullException("cell");
            }
            this.EnsureVisible(cell.AbsoluteBounds);
        }

        /// <summary>
        /// Scrolls to the union of all the cells' bounds. Rectangle.Empty marks that nothing has
        /// been collected yet, and an empty array passes Rectangle.Empty itself on.
        /// </summary>
        public void EnsureVisible(GfxCell[] cells)
        {
            if (cells == null)
            {
                throw new ArgumentNullException("cells");
            }
            Rectangle rectCanvas = Rectangle.Empty;
            foreach (GfxCell cell in cells)
            {
                if (rectCanvas == Rectangle.Empty)
                {
                    rectCanvas = cell.AbsoluteBounds;
                }
                else
                {
                    rectCanvas = Rectangle.Union(rectCanvas, cell.AbsoluteBounds);
                }
            }
            this.EnsureVisible(rectCanvas);
        }

        public void EnsureVisible(Rectangle rectCanvas)
        {
            this.EnsureVisible(rectCanvas, true);
        }

        /// <summary>
        /// Converts the canvas rectangle to control pixels, optionally grows it by 16 pixels on
        /// every side, then moves the hidden dummy control there and lets ScrollControlIntoView
        /// scroll it in. For canvas (100,50,40,20) at zoom 1 with no scroll, the dummy gets
        /// (84,34,72,52).
        /// </summary>
        internal void EnsureVisible(Rectangle rectCanvas, Boolean useMargin)
        {
            Rectangle rectControl = this.RectangleToControl(rectCanvas);
            Rectangle rectControlWithMargin;
            if (useMargin)
            {
                rectControlWithMargin = new Rectangle(
                    rectControl.X - 16, rectControl.Y - 16,
                    rectControl.Width + 32, rectControl.Height + 32);
            }
            else
            {
                rectControlWithMargin = rectControl;
            }
            this._dummyControl.Bounds = rectControlWithMargin;
            this.ScrollControlIntoView(this._dummyControl);
        }

        public void EraseRubberbandLine()
        {
            this._ptRubberbandLineStart = Point.Empty;
            this._ptRubberbandLineEnd = Point.Empty;
            this.Refresh();
        }

        public void EraseRubberbandRect()
        {
            this._ptRubberbandRectStart = Point.Empty;
            this._ptRubberbandRectEnd = Point.Empty;
            this.Refresh();
        }

        /// <summary>
        /// Refills a bounds list with every visible, user-selectable cell in the tree for the
        /// geometric neighbor search; it is cleared first because the list is a shared static
        /// buffer.
        /// </summary>
        private void FillCellBoundsList(GfxCellBoundsList cellBoundsList)
        {
            Debug.Assert(cellBoundsList != null);
            cellBoundsList.Clear();
            FillCellBoundsList(this._cells, cellBoundsList);
        }

        /// <summary>
        /// Depth-first walk; children are walked whatever their parent's flags are, and each child
        /// is judged by its own UserCanSelect and Visible.
        /// </summary>
        private static void FillCellBoundsList(GfxCellCollection coll, GfxCellBoundsList cellBoundsList)
        {
            Debug.Assert(coll != null);
            Debug.Assert(cellBoundsList != null);
            foreach (GfxCell cell in coll)
            {
                if (cell.UserCanSelect && cell.Visible)
                {
                    cellBoundsList.Add(cell);
                }
                FillCellBoundsList(cell.Cells, cellBoundsList);
            }
        }

        /// <summary>
        /// Collects every visible cell whose absolute bounds contain the canvas point, at all
        /// depths, into a new collection.
        /// </summary>
        public GfxCellCollection GetAllCellsAt(Point pointCanvas)
        {
            LList<GfxCell> list = new LList<GfxCell>();
            this.GetAllCellsAt(this._cells, list, pointCanvas);
            return new GfxCellCollection(list);
        }

        /// <summary>
        /// Walks siblings from last to first and, for each hit, adds its own hits before the cell
        /// itself, so the list runs from the innermost, later cells out to the top-level one. Cells
        /// whose bounds miss the point are not descended into.
        /// </summary>
        private void GetAllCellsAt(GfxCellCollection coll, LList<GfxCell> list, Point pointCanvas)
        {
            for (Int32 i = coll.Count - 1; i >= 0; i--)
            {
                GfxCell cell = coll[i];
                if (cell.AbsoluteBounds.Contains(pointCanvas) && cell.Visible)
                {
                    this.GetAllCellsAt(cell.Cells, list, pointCanvas);
                    list.Add(cell);
                }
            }
        }

        /// <summary>
        /// Returns the single cell that receives input at a canvas point, or null when no visible
        /// cell is there.
        /// </summary>
        public GfxCell GetCellAt(Point pointCanvas)
        {
            return GetCellAt(this._cells, pointCanvas);
        }

        /// <summary>
        /// Siblings are tried from last to first, so later cells win over earlier ones, and each
        /// cell's children are tried before the cell, so the deepest hit wins. A child is tested
        /// even when its parent's bounds miss the point, and a hidden parent can still yield a
        /// visible child.
        /// </summary>
        private static GfxCell GetCellAt(GfxCellCollection coll, Point pointCanvas)
        {
            Debug.Assert(coll != null);
            for (Int32 i = coll.Count - 1; i >= 0; i--)
            {
                GfxCell cell = coll[i];
                GfxCell subCell = GetCellAt(cell.Cells, pointCanvas);
                if (subCell != null)
                {
                    return subCell;
                }
                else if (cell.AbsoluteBounds.Contains(pointCanvas) && cell.Visible)
                {
                    return cell;
                }
            }
            return null;
        }

        /// <summary>
        /// Shorthand for the lookup without the alternative flag; the other three directions offer
        /// the same shorthand.
        /// </summary>
        public GfxCell GetSelectableBottomNeighborCell(GfxCell cell)
        {
            return this.GetSelectableBottomNeighborCell(cell, false);
        }

        /// <summary>
        /// Asks NeighborCellHandler first; when it is unset or returns null, falls back to a
        /// geometric search for the nearest cell below among all visible, selectable cells.
        /// </summary>
        public GfxCell GetSelectableBottomNeighborCell(GfxCell cell, Boolean bAlternative)
        {
            GfxCell neighborCell = null;
            if (this._neighborCellHandler != null)
            {
                neighborCell = this._neighborCellHandler(cell, GfxDirection.Down, bAlternative);
            }
            if (neighborCell == null)
            {
                this.FillCellBoundsList(s_cellBoundsList);
                neighborCell = s_cellBoundsList.FindBottom(cell);
            }
            return neighborCell;
        }

        public GfxCell GetSelectableLeftNeighborCell(GfxCell cell)
        {
            return this.GetSelectableLeftNeighborCell(cell, false);
        }

        /// <summary>
        /// Same handler-then-geometry fallback as the bottom lookup, for the left direction.
        /// </summary>
        public GfxCell GetSelectableLeftNeighborCell(GfxCell cell, Boolean bAlternative)
        {
            GfxCell neighborCell = null;
            if (this._neighborCellHandler != null)
            {
                neighborCell = this._neighborCellHandler(cell, GfxDirection.Left, bAlternative);
            }
            if (neighborCell == null)
            {
                this.FillCellBoundsList(s_cellBoundsList);
                neighborCell = s_cellBoundsList.FindLeft(cell);
            }
            return neighborCell;
        }

        public GfxCell GetSelectableRightNeighborCell(GfxCell cell)
        {
            return this.GetSelectableRightNeighborCell(cell, false);
        }

        /// <summary>
        /// Same handler-then-geometry fallback as the bottom lookup, for the right direction.
        /// </summary>
        public GfxCell GetSelectableRightNeighborCell(GfxCell cell, Boolean bAlternative)
        {
            GfxCell neighborCell = null;
            if (this._neighborCellHandler != null)
            {
                neighborCell = this._neighborCellHandler(cell, GfxDirection.Right, bAlternative);
            }
            if (neighborCell == null)
            {
                this.FillCellBoundsList(s_cellBoundsList);
                neighborCell = s_cellBoundsList.FindRight(cell);
            }
            return neighborCell;
        }

        public GfxCell GetSelectableTopNeighborCell(GfxCell cell)
        {
            return this.GetSelectableTopNeighborCell(cell, false);
        }

        /// <summary>
        /// Same handler-then-geometry fallback as the bottom lookup, for the upward direction.
        /// </summary>
        public GfxCell GetSelectableTopNeighborCell(GfxCell cell, Boolean bAlternative)
        {
            GfxCell neighborCell = null;
            if (this._neighborCellHandler != null)
            {
                neighborCell = this._neighborCellHandler(cell, GfxDirection.Up, bAlternative);
            }
            if (neighborCell == null)
            {
                this.FillCellBoundsList(s_cellBoundsList);
                neighborCell = s_cellBoundsList.FindTop(cell);
            }
            return neighborCell;
        }

        /// <summary>
        /// Returns the visible top-level cells whose bounds lie wholly inside the canvas rectangle;
        /// partly covered cells and nested cells are left out. OnMouseUp uses it for rectangle
        /// selection.
        /// </summary>
        public GfxCellCollection GetTopLevelCellsIn(Rectangle rectCanvas)
        {
            LList<GfxCell> list = new LList<GfxCell>();
            foreach (GfxCell cell in this._cells)
            {
                Rectangle rectCell = cell.AbsoluteBounds;
                if (rectCanvas.Contains(rectCell) && cell.Visible)
                {
                    list.Add(cell);
                }
            }
            return new GfxCellCollection(list);
        }

        /// <summary>
        /// Returns the visible top-level cells whose painted area touches the canvas rectangle. The
        /// painted area is the cell bounds widened left and up when DisplayRectangle starts at a
        /// negative offset, and widened right or down when DisplayRectangle is larger than the
        /// bounds.
        /// </summary>
        public GfxCellCollection GetTopLevelPaintCellsIn(Rectangle rectCanvas)
        {
            LList<GfxCell> list = new LList<GfxCell>();
            foreach (GfxCell cell in this._cells)
            {
                Point ptLocation = cell.AbsoluteBounds.Location;
                Rectangle rectPaint = cell.DisplayRectangle;
                // Example: bounds (100,100,50,20) and DisplayRectangle (-5,-3,60,26) give offsets
                // -5 and -3, location (95,97) and size max(55,60) by max(23,26), so (95,97,60,26).
                // A positive DisplayRectangle origin gives offset 0 and leaves the location alone.
                Int32 leftOffset = Math.Min(rectPaint.Left, 0);
                Int32 topOffset = Math.Min(rectPaint.Top, 0);
                ptLocation.X += leftOffset;
                ptLocation.Y += topOffset;
                Size szRect = new Size(
                    Math.Max(cell.AbsoluteBounds.Width - leftOffset, rectPaint.Width),
                    Math.Max(cell.AbsoluteBounds.Height - topOffset, rectPaint.Height));
                Rectangle rectCell = new Rectangle(ptLocation, szRect);
                if (rectCanvas.IntersectsWith(rectCell) && cell.Visible)
                {
                    list.Add(cell);
                }
            }
            return new GfxCellCollection(list);
        }

        /// <summary>
        /// Maps only the sign of the wheel delta, so a single wheel event moves the zoom by one
        /// step whatever its size.
        /// </summary>
        private static ZoomDirection GetZoomDirection(MouseEventArgs e)
        {
            if (Math.Sign(e.Delta) < 0)
            {
                return ZoomDirection.Down;
            }
            if (Math.Sign(e.Delta) > 0)
            {
                return ZoomDirection.Up;
            }
            return ZoomDirection.None;
        }

        /// <summary>
        /// AllowDrop enables the drag and drop overrides, and AutoScroll supplies the scroll bars
        /// that AutoScrollMinSize and AutoScrollPosition drive.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            //
            // GfxEdControl
            //
            this.AllowDrop = true;
            this.AutoScroll = true;
            this.BackColor = SystemColors.Window;
            this.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((Byte)(0)));
            this.Name = "GfxEdControl";
            this.Size = new Size(480, 400);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Rebuilds the zoom menu around customZoomFactor rounded to two decimals: walking the
        /// fixed entries, it checks the one that equals the value, or inserts a checked custom
        /// entry just before the first fixed value below it, or appends it at the end. The custom
        /// label comes from the current ZoomFactor, not from customZoomFactor. With no value, the
        /// fixed entry whose label matches the rounded current zoom is checked. The insert position
        /// relies on the entries arriving from largest to smallest, the order the constructor adds
        /// them.
        /// </summary>
        private void InitZoomContextMenu(Nullable<Single> customZoomFactor)
        {
            Nullable<Single> zoomValue = default(Nullable<Single>);
            if (customZoomFactor.HasValue)
            {
                zoomValue = (Single)Math.Round((Double)customZoomFactor.Value, 2);
            }
            this._zoomContextMenu.Items.Clear();
            Boolean customZoomInserted = false;
            foreach (KeyValuePair<String, Single> zoomItem in this.DefaultZoomValues)
            {
                // Example with 0.75: 400% down to 100% are added unchanged because 0.75 is not
                // above them, then at 50% the test passes and the checked custom entry goes in
                // before 50%, giving 400, 200, 150, 100, custom, 50, 25.
                if (zoomValue.HasValue && zoomValue > zoomItem.Value && !customZoomInserted)
                {
                    Int32 zoomRounded = (Int32)Math.Round((Double)(this.ZoomFactor * 100f));
                    CommandBarCheckBox customZoom = this._zoomContextMenu.Items.AddCheckBox(
                        String.Format("{0:d}%", zoomRounded));
                    customZoom.IsChecked = true;
                    customZoom.Click += this.OnCustomZoomClick;
                    customZoomInserted = true;
                }

                CommandBarCheckBox checkBox = this._zoomContextMenu.Items.AddCheckBox(zoomItem.Key);
                checkBox.Click += this.OnDefaultZoomClick;

                if (!zoomValue.HasValue)
                {
                    Int32 zoomRounded = (Int32)Math.Round((Double)(this.ZoomFactor * 100f));
                    String zoomString = String.Format("{0:d}%", zoomRounded);
                    if (checkBox.Text == zoomString)
                    {
                        checkBox.IsChecked = true;
                    }
                }
                // An exact match such as 1.0 checks the fixed 100% entry and marks the value as
                // handled, so no custom entry is added.
                if (zoomValue.HasValue && zoomValue == zoomItem.Value && !customZoomInserted)
                {
                    customZoomInserted = true;
                    checkBox.IsChecked = true;
                }
            }

            // Reached only for a value below the smallest fixed entry, such as 0.2, whose checked
            // entry is then appended after 25%.
            if (zoomValue.HasValue && !customZoomInserted)
            {
                Int32 zoomRounded = (Int32)Math.Round((Double)(this.ZoomFactor * 100f));
                this._zoomContextMenu.Items.AddCheckBox(String.Format("{0:d}%", zoomRounded))
                    .IsChecked = true;
            }

            this._zoomContextMenu.Items.AddSeparator();
            // The trailing "..." button opens ZoomDialog for any factor not in the list.
            this._zoomContextMenu.Items.AddButton(
                "...",
                this.OnZoomArbitrary);
        }

        /// <summary>
        /// Invalidates only the area the cell paints: its DisplayRectangle moved to canvas
        /// coordinates, grown by 2 canvas units on each side and mapped to control pixels, so at
        /// zoom 2 the margin is 4 pixels. Nothing is invalidated while BeginUpdate is open; a null
        /// cell throws.
        /// </summary>
        public void InvalidateCell(GfxCell cell)
        {
            if (cell == null)
            {
                throw new ArgumentNullException("cell");
            }
            if (this._nBeginUpdate == 0)
            {
                Rectangle rectCanvas = this.RectangleToCanvas(cell, cell.DisplayRectangle);
                rectCanvas.Inflate(2, 2);
                Rectangle rectControl = this.RectangleToControl(rectCanvas);
                this.Invalidate(rectControl);
            }
        }

        public Boolean IsCellSelected(GfxCell cell)
        {
            return this._selectedCells.Contains(cell);
        }

        /// <summary>
        /// Claims every character as input so all of them reach OnKeyPress and the focused cell.
        /// </summary>
        protected override Boolean IsInputChar(Char c)
        {
            return true;
        }

        /// <summary>
        /// Claims every key as input, so arrows, Tab and Enter reach OnKeyDown and the focused cell
        /// instead of being taken for dialog navigation.
        /// </summary>
        protected override Boolean IsInputKey(Keys keyData)
        {
            return true;
        }

        /// <summary>
        /// Scrolls toward the mouse when it is outside the client area during a drag, by the
        /// distance it lies outside: at X = -12 with a horizontal scroll offset of 200, the new
        /// offset is 188. When DisableVerticalAutoScroll is set, no auto-scrolling happens in
        /// either direction.
        /// </summary>
        protected void MaybePerformAutoScroll(Point mousePosition)
        {
            if (DisableVerticalAutoScroll)
            {
                return;
            }
            // Ticks are 100 ns, so 0.05 * 10000 * 1000 = 500000 ticks, that is at most one step
            // every 50 ms.
            if (DateTime.Now.Ticks - this._lastAutoScrollTime < 0.05f * 10000 * 1000)
            {
                // throttle auto scrolling because otherwise it scrolls to fast which makes dragging hard.
                return;
            }
            Int32 xDelta = 0;
            Int32 yDelta = 0;
            if (mousePosition.X < 0)
            {
                xDelta = mousePosition.X;
            }
            else if (mousePosition.X > Width)
            {
                xDelta = mousePosition.X - Width;
            }
            if (mousePosition.Y < 0)
            {
                yDelta = mousePosition.Y;
            }
            else if (mousePosition.Y > Height)
            {
                yDelta = mousePosition.Y - Height;
            }
            if (xDelta != 0 || yDelta != 0)
            {
                // AutoScrollPosition reads back negative offsets but is set with positive ones,
                // hence the negation before adding the delta.
                Int32 xOld = -AutoScrollPosition.X;
                Int32 xNew = xOld + xDelta;
                Int32 yOld = -AutoScrollPosition.Y;
                Int32 yNew = yOld + yDelta;
                // An active dangling preview is shifted by the same delta so it moves along with
                // the scrolled canvas; an offset of exactly (0,0) counts as no preview and is left
                // as it is.
                if (_danglingOffset != Point.Empty)
                {
                    _danglingOffset.X += xDelta;
                    _danglingOffset.Y += yDelta;
                }
                // The extent is refreshed before scrolling so the new position is applied against
                // the current AutoScrollMinSize.
                UpdateAutoScroll();
                AutoScrollPosition = new Point(xNew, yNew);
                _lastAutoScrollTime = DateTime.Now.Ticks;
            }
        }

        /// <summary>
        /// This and the other On... raisers do nothing when no handler is registered; derived
        /// classes can override them to act before or instead of raising the event.
        /// </summary>
        protected virtual void OnAdditionalPaint(PaintEventArgs e)
        {
            if (_ehAdditionalPaint != null)
            {
                Object[] eos = { this, e };
                _ehAdditionalPaint.Invoke(eos);
            }
        }

        protected virtual void OnAdditionalPaintBelow(PaintEventArgs e)
        {
            if (_ehAdditionalPaintBelow != null)
            {
                Object[] eos = { this, e };
                _ehAdditionalPaintBelow.Invoke(eos);
            }
        }

        protected virtual void OnCellAdded(GfxCellEventArgs e)
        {
            if (_ehCellAdded != null)
            {
                Object[] eos = { this, e };
                _ehCellAdded.Invoke(eos);
            }
        }

        protected virtual void OnCellChanged(GfxCellEventArgs e)
        {
            if (_ehCellChanged != null)
            {
                Object[] eos = { this, e };
                _ehCellChanged.Invoke(eos);
            }
        }

        protected virtual void OnCellRemoved(GfxCellEventArgs e)
        {
            if (_ehCellRemoved != null)
            {
                Object[] eos = { this, e };
                _ehCellRemoved.Invoke(eos);
            }
        }

        /// <summary>
        /// Click carries no location, so the current screen mouse position is converted to client
        /// coordinates. The corner buttons are tested first and consume the click; otherwise the
        /// click goes to the cell under the point. The button tests use the corner bounds whether
        /// or not ZoomButtonVisible is set.
        /// </summary>
        protected override void OnClick(EventArgs e)
        {
            base.OnClick(e);
            Point ptControl = this.PointToClient(MousePosition);
            if (this.ZoomButtonBounds.Contains(ptControl))
            {
                this._zoomContextMenu.Show(this, ptControl);
            }
            else if (this.PointerButtonBounds.Contains(ptControl))
            {
                this.MouseTool = MouseTool.Pointer;
            }
            else if (this.PanningButtonBounds.Contains(ptControl))
            {
                this.MouseTool = MouseTool.Panning;
            }
            else if (this.MagnifierButtonBounds.Contains(ptControl))
            {
                this.MouseTool = MouseTool.Magnifier;
            }
            else
            {
                Point ptCanvas = this.PointToCanvas(ptControl);
                GfxCell cell = this.GetCellAt(ptCanvas);
                if (cell != null)
                {
                    cell.RaiseClick(e);
                }
            }
        }

        /// <summary>
        /// Adding or removing a child control can move the scroll position; both overrides restore
        /// the one recorded by the last UpdateMatrices, flipping it from the negative read form to
        /// the positive set form.
        /// </summary>
        protected override void OnControlAdded(ControlEventArgs e)
        {
            base.OnControlAdded(e);
            AutoScrollPosition = new Point(-_ptOldAutoScrollPosition.X, -_ptOldAutoScrollPosition.Y);
        }

        protected override void OnControlRemoved(ControlEventArgs e)
        {
            base.OnControlRemoved(e);
            AutoScrollPosition = new Point(-_ptOldAutoScrollPosition.X, -_ptOldAutoScrollPosition.Y);
        }

        /// <summary>
        /// Only re-checks the clicked custom entry; the zoom already has that value.
        /// </summary>
        private void OnCustomZoomClick(object sender, EventArgs e)
        {
            (sender as CommandBarCheckBox).IsChecked = true;
        }

        /// <summary>
        /// Looks the factor up by the item's label; only entries created from DefaultZoomValues
        /// keys get this handler, so the lookup finds its factor.
        /// </summary>
        private void OnDefaultZoomClick(object sender, EventArgs e)
        {
            float factor;
            CommandBarCheckBox checkBox = sender as CommandBarCheckBox;
            checkBox.IsChecked = true;
            this.DefaultZoomValues.TryGetValue(checkBox.Text, out factor);
            this.ZoomFactor = factor;
        }

        /// <summary>
        /// Forwards the double click to the cell under the mouse; unlike OnClick it does not test
        /// the corner buttons first.
        /// </summary>
        protected override void OnDoubleClick(EventArgs e)
        {
            base.OnDoubleClick(e);
            Point ptControl = this.PointToClient(MousePosition);
            Point ptCanvas = this.PointToCanvas(ptControl);
            GfxCell cell = this.GetCellAt(ptCanvas);
            if (cell != null)
            {
                cell.RaiseDoubleClick(e);
            }
        }

        protected virtual void OnFocusChanged(EventArgs e)
        {
            if (_ehFocusChanged != null)
            {
                Object[] eos = { this, e };
                _ehFocusChanged.Invoke(eos);
            }
        }

        /// <summary>
        /// Each key override runs the base handlers first, then passes the event to the focused
        /// cell only; with no focused cell no cell sees the key.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (this.FocusedCell != null)
            {
                this.FocusedCell.RaiseKeyDown(e);
            }
        }

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            base.OnKeyPress(e);
            if (this.FocusedCell != null)
            {
                this.FocusedCell.RaiseKeyPress(e);
            }
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            base.OnKeyUp(e);
            if (this.FocusedCell != null)
            {
                this.FocusedCell.RaiseKeyUp(e);
            }
        }

        /// <summary>
        /// Behavior depends on the tool. Panning records the press point and scroll position and
        /// captures the mouse. Magnifier, outside the corner buttons, zooms to 100% centred on the
        /// clicked canvas point and returns to the pointer tool. The pointer path hit-tests the
        /// canvas, lets CellSelectionHandler claim the event, and otherwise applies click
        /// selection.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (_mouseTool == MouseTool.Panning)
            {
                _panningInfo = new PanningInfo(e.Location, this.AutoScrollPosition);
                Capture = true;
            }
            else if (_mouseTool == MouseTool.Magnifier)
            {
                if (!ZoomButtonBounds.Contains(e.Location)
                    && !ZoomValueBounds.Contains(e.Location)
                    && !MagnifierButtonBounds.Contains(e.Location)
                    && !PanningButtonBounds.Contains(e.Location)
                    && !PointerButtonBounds.Contains(e.Location))
                {
                    // The canvas point is taken before ZoomFactor changes, since that change
                    // rebuilds the matrices and the same control point would then map elsewhere.
                    Point ptCanvas2 = PointToCanvas(e.Location);
                    ZoomFactor = 1.0f;
                    CenterPoint = ptCanvas2;
                    MouseTool = MouseTool.Pointer;
                }
            }
            else
            {
                try
                {
                    Point ptCanvas = this.PointToCanvas(new Point(e.X, e.Y));
                    GfxCell hitCell = this.GetCellAt(ptCanvas);
                    Boolean bShiftPressed = ((Int32)ModifierKeys & (Int32)Keys.Shift) > 0;
                    Boolean bCtrlPressed = ((Int32)ModifierKeys & (Int32)Keys.Control) > 0;
                    // A handler returning true means it dealt with selection itself; the hit cell
                    // still receives MouseDown in the else branch, but the built-in selection and
                    // focus logic is skipped.
                    if (this._cellSelectionHandler == null
                        || !this._cellSelectionHandler(this.FocusedCell, hitCell, bShiftPressed, bCtrlPressed, GfxSelectionEvent.MouseDown))
                    {
                        Boolean bFocusChange = false;
                        GfxCell newFocusedCell = null;
                        // A plain click on empty canvas or on an unselected cell clears the
                        // selection; a plain click on an already selected cell keeps the current
                        // selection, and OnMouseUp later narrows it to that cell.
                        if (!ShiftOrCtrl && (hitCell == null || !hitCell.Selected))
                        {
                            this.DeselectAll();
                            bFocusChange = true;
                            newFocusedCell = null;
                        }
                        if (hitCell != null)
                        {
                            // Cells receive mouse coordinates relative to their own absolute
                            // location, in canvas units.
                            Point ptCell = this.PointToCell(hitCell, ptCanvas);
                            MouseEventArgs me2 = new MouseEventArgs(e.Button, e.Clicks, ptCell.X, ptCell.Y, e.Delta);
                            hitCell.RaiseMouseDown(me2);
                            if (hitCell.UserCanSelect)
                            {
                                // Without Shift or Ctrl the hit cell becomes selected; with either
                                // held it toggles.
                                if (!ShiftOrCtrl)
                                {
                                    this.SelectCell(hitCell, true);
                                }
                                else
                                {
                                    this.SelectCell(hitCell, !hitCell.Selected);
                                }
                                bFocusChange = true;
                                newFocusedCell = hitCell;
                            }
                        }
                        // Focus changes only when the selection logic acted: to the hit selectable
                        // cell, or to null after a plain click on empty canvas or on an
                        // unselectable cell.
                        if (bFocusChange)
                        {
                            this.FocusedCell = newFocusedCell;
                        }
                    }
                    else if (hitCell != null)
                    {
                        Point ptCell = this.PointToCell(hitCell, ptCanvas);
                        MouseEventArgs me = new MouseEventArgs(e.Button, e.Clicks, ptCell.X, ptCell.Y, e.Delta);
                        hitCell.RaiseMouseDown(me);
                    }
                    // A left press over empty canvas starts a selection rectangle at that canvas
                    // point.
                    if (hitCell == null
                        && e.Button == MouseButtons.Left)
                    {
                        this._ptSelRectStart = ptCanvas;
                        this._ptSelRectEnd = ptCanvas;
                    }
                    // Capturing the mouse keeps move and up events arriving while the drag leaves
                    // the control, which MaybePerformAutoScroll depends on since it acts only
                    // outside the client area.
                    if (e.Button == MouseButtons.Left)
                    {
                        Capture = true;
                    }
                }
                finally
                {
                    // base.OnMouseDown sits in finally so MouseDown subscribers still run when a
                    // cell handler throws.
                    base.OnMouseDown(e);
                }
            }
        }

        /// <summary>
        /// The panning and magnifier paths handle moves themselves and do not call the base, so
        /// MouseMove subscribers and cells see no moves in those modes.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (_mouseTool == MouseTool.Panning)
            {
                // Over the corner buttons the cursor reverts to an arrow, elsewhere it shows the
                // panning cursor.
                if (ZoomButtonBounds.Contains(e.Location)
                    || ZoomValueBounds.Contains(e.Location)
                    || MagnifierButtonBounds.Contains(e.Location)
                    || PanningButtonBounds.Contains(e.Location)
                    || PointerButtonBounds.Contains(e.Location))
                {
                    Cursor = Cursors.Arrow;
                }
                else
                {
                    Cursor = Cursors.SizeAll;
                }
                if (e.Button == MouseButtons.Left && _panningInfo != null)
                {
                    // The scroll position follows the drag: with the start position read as
                    // (-100,-50), a press at (300,200) and the mouse now at (320,190), the delta
                    // is (20,-10) and the position is set to (80,60), so the canvas moves with the
                    // mouse.
                    Int32 xDelta = e.X - _panningInfo.StartClickPoint.X;
                    Int32 yDelta = e.Y - _panningInfo.StartClickPoint.Y;
                    AutoScrollPosition = new Point(
                        -_panningInfo.StartAutoScrollPosition.X - xDelta,
                        -_panningInfo.StartAutoScrollPosition.Y - yDelta);
                    OnScroll(EventArgs.Empty as ScrollEventArgs);
                }
            }
            else if (_mouseTool == MouseTool.Magnifier)
            {
                if (ZoomButtonBounds.Contains(e.Location)
                    || ZoomValueBounds.Contains(e.Location)
                    || MagnifierButtonBounds.Contains(e.Location)
                    || PanningButtonBounds.Contains(e.Location)
                    || PointerButtonBounds.Contains(e.Location))
                {
                    this.Cursor = Cursors.Arrow;
                }
                else
                {
                    this.Cursor = Cursors.Cross;
                    // Each move repaints so the magnifier window follows the mouse.
                    Invalidate();
                }
            }
            else
            {
                // The pointer path forwards the move to the cell under the mouse in cell
                // coordinates and raises MouseLeave on the previously hovered cell before
                // MouseEnter on the new one.
                base.OnMouseMove(e);
                Point ptCanvas = this.PointToCanvas(new Point(e.X, e.Y));
                GfxCell cell = this.GetCellAt(ptCanvas);
                if (cell != null)
                {
                    Point ptCell = this.PointToCell(cell, ptCanvas);
                    MouseEventArgs me = new MouseEventArgs(e.Button, e.Clicks, ptCell.X, ptCell.Y, e.Delta);
                    cell.RaiseMouseMove(me);
                }
                if (cell != this._hoveredCell)
                {
                    GfxCell lastHoveredCell = this._hoveredCell;
                    this._hoveredCell = cell;
                    if (lastHoveredCell != null)
                    {
                        lastHoveredCell.RaiseMouseLeave(EventArgs.Empty);
                    }
                    if (this._hoveredCell != null)
                    {
                        this._hoveredCell.RaiseMouseEnter(EventArgs.Empty);
                    }
                }
                if (cell != null)
                {
                    // A hovered cell sets the cursor from its CURSOR attribute; moving onto empty
                    // canvas leaves the last cursor in place.
                    this.Cursor = (Cursor)cell.Attributes[StandardCellAttributes.CURSOR];
                }
                // While a selection drag is active and the left button is down, the rectangle is
                // redrawn up to the current canvas point.
                if (_ptSelRectStart != Point.Empty)
                {
                    if (e.Button == MouseButtons.Left)
                    {
                        _ptSelRectEnd = ptCanvas;
                        DrawRubberbandRect(_ptSelRectStart, _ptSelRectEnd);
                    }
                    else
                    {
                        EraseRubberbandLine();
                    }
                }
                if (e.Button == MouseButtons.Left)
                {
                    // Auto-scroll only runs during left-button drags.
                    MaybePerformAutoScroll(e.Location);
                }
            }
        }

        /// <summary>
        /// Panning only releases capture. The other paths forward MouseUp to the cell under the
        /// mouse, then finish click selection and any selection rectangle.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            if (_mouseTool == MouseTool.Panning)
            {
                Capture = false;
            }
            else
            {
                base.OnMouseUp(e);
                Point ptCanvas = this.PointToCanvas(new Point(e.X, e.Y));
                GfxCell hitCell = this.GetCellAt(ptCanvas);
                if (hitCell != null)
                {
                    Point ptCell = this.PointToCell(hitCell, ptCanvas);
                    MouseEventArgs me = new MouseEventArgs(e.Button, e.Clicks, ptCell.X, ptCell.Y, e.Delta);
                    hitCell.RaiseMouseUp(me);
                }
                Boolean bShiftPressed = ((Int32)ModifierKeys & (Int32)Keys.Shift) > 0;
                Boolean bCtrlPressed = ((Int32)ModifierKeys & (Int32)Keys.Control) > 0;
                // Unless CellSelectionHandler claims the event, a plain release over a cell
                // completes click selection: a selectable cell becomes the sole selection and the
                // focus, narrowing a selection kept by OnMouseDown, while an unselectable cell
                // clears selection and focus.
                if ((this._cellSelectionHandler == null
                        || !this._cellSelectionHandler(this.FocusedCell, hitCell, bShiftPressed, bCtrlPressed, GfxSelectionEvent.MouseUp))
                    && hitCell != null && !ShiftOrCtrl)
                {
                    if (hitCell.UserCanSelect)
                    {
                        this.DeselectAllBut(hitCell);
                        this.FocusedCell = hitCell;
                    }
                    else
                    {
                        this.DeselectAll();
                        this.FocusedCell = null;
                    }
                }
                // A rectangle whose corners are both Point.Empty is skipped. Corners are
                // normalised first, so (200,150) to (50,40) becomes (50,40,150,110); selectable
                // top-level cells wholly inside are added to the selection, and focus ends on the
                // last one added.
                if (_ptSelRectStart != Point.Empty || _ptSelRectEnd != Point.Empty)
                {
                    Int32 x = Math.Min(_ptSelRectStart.X, _ptSelRectEnd.X);
                    Int32 y = Math.Min(_ptSelRectStart.Y, _ptSelRectEnd.Y);
                    Int32 width = Math.Abs(_ptSelRectStart.X - _ptSelRectEnd.X);
                    Int32 height = Math.Abs(_ptSelRectStart.Y - _ptSelRectEnd.Y);
                    GfxCellCollection coll = this.GetTopLevelCellsIn(new Rectangle(x, y, width, height));
                    Debug.Assert(coll != null);
                    foreach (GfxCell cell in coll)
                    {
                        if (cell.UserCanSelect)
                        {
                            SelectCell(cell, true);
                            FocusedCell = cell;
                        }
                    }
                }
                // Reset so the next move does not continue a finished drag.
                _ptSelRectStart = Point.Empty;
                _ptSelRectEnd = Point.Empty;
                EraseRubberbandRect();
                Capture = false;
            }
        }

        /// <summary>
        /// Ctrl plus wheel zooms by one 0.1 step per event; without Ctrl the base class scrolls as
        /// usual.
        /// </summary>
        protected override void OnMouseWheel(MouseEventArgs e)
        {
            if ((ModifierKeys & Keys.Control) != Keys.None)
            {
                ZoomDirection zoomDirection = GetZoomDirection(e);
                ZoomByMouseWheel(zoomDirection);
            }
            else
            {
                base.OnMouseWheel(e);
            }
        }

        /// <summary>
        /// Painting happens in two coordinate spaces: cells, the extra paint handlers, dangling
        /// previews and rubber bands are drawn under the canvas-to-control transform, then the
        /// corner buttons and magnifier in plain control pixels.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            Debug.Assert(e != null);

            Boolean bHasScrolled;
            // The matrices are rebuilt on every paint so a scroll since the last paint is
            // reflected; UpdateMatrices also disposes the magnifier bitmap each time, so the
            // magnifier is re-rendered on every paint.
            this.UpdateMatrices(out bHasScrolled);
            this.UpdateAutoScroll();
            if (bHasScrolled && _magnifierBitmap != null)
            {
                _magnifierBitmap.Dispose();
                _magnifierBitmap = null;
            }

            // The clip area and the corner tool rectangles are cleared to white before anything is
            // drawn.
            e.Graphics.FillRectangle(Brushes.White, e.ClipRectangle);
            e.Graphics.FillRectangle(Brushes.White, this.ZoomButtonBounds);
            e.Graphics.FillRectangle(Brushes.White, this.ZoomValueBounds);
            e.Graphics.FillRectangle(Brushes.White, this.MagnifierButtonBounds);
            e.Graphics.FillRectangle(Brushes.White, this.PanningButtonBounds);
            e.Graphics.FillRectangle(Brushes.White, this.PointerButtonBounds);
            e.Graphics.FillRectangle(Brushes.White, this.MagnifierWindowBounds);
            Matrix transform = e.Graphics.Transform;
            try
            {
                e.Graphics.Transform = this._canvasToControl;
                // The clip rectangle's corners are mapped back to canvas space so the
                // AdditionalPaintBelow and AdditionalPaint handlers get a clip that matches the
                // transform they draw under; the cell painters get the original arguments, whose
                // clip stays in control pixels.
                Point[] pts = {
                    new Point(e.ClipRectangle.Left, e.ClipRectangle.Top), 
                    new Point(e.ClipRectangle.Right, e.ClipRectangle.Bottom)
                };
                _controlToCanvas.TransformPoints(pts);
                PaintEventArgs ea = new PaintEventArgs(e.Graphics, new Rectangle(
                    pts[0].X, pts[0].Y, pts[1].X - pts[0].X, pts[1].Y - pts[0].Y));
                OnAdditionalPaintBelow(ea);
                // Each layer is painted for all visible top-level cells before the next layer
                // starts, so one cell's below-layer never covers another cell's main layer.
                GfxCellCollection coll = GetTopLevelPaintCellsIn(this.RectangleToCanvas(e.ClipRectangle));
                Debug.Assert(coll != null);

                foreach (GfxCell cell in coll)
                {
                    this.PaintCellBelowCellLayer(e, cell);
                }

                foreach (GfxCell cell in coll)
                {
                    this.PaintCellCellLayer(e, cell);
                }

                foreach (GfxCell cell in coll)
                {
                    this.PaintCellAboveCellLayer(e, cell);
                }

                OnAdditionalPaint(ea);
                // Dangling previews, then the rubber band line and rectangle, are drawn last so
                // they sit above every cell.
                if (this._danglingCells != null)
                {
                    foreach (GfxCell cell in this._danglingCells)
                    {
                        this.PaintDanglingCell(e, cell);
                    }
                }
                if (this._ptRubberbandLineStart != Point.Empty || this._ptRubberbandLineEnd != Point.Empty)
                {
                    this.PaintRubberbandLine(e, this._ptRubberbandLineStart, this._ptRubberbandLineEnd);
                }
                if (this._ptRubberbandRectStart != Point.Empty || this._ptRubberbandRectEnd != Point.Empty)
                {
                    this.PaintRubberbandRect(e, this._ptRubberbandRectStart, this._ptRubberbandRectEnd);
                }
            }
            finally
            {
                // Restoring the saved transform in finally keeps the following control-space
                // drawing correct even if a paint handler throws.
                e.Graphics.Transform = transform;
            }

            if (this._bZoomButtonVisible)
            {
                // Icons are 16 pixels, centred in each button by half the spare width and height.
                ControlPaint.DrawButton(e.Graphics, this.ZoomButtonBounds, ButtonState.Flat);
                e.Graphics.DrawIcon(
                    this._zoomIcon,
                    this.ZoomButtonBounds.Left + (this.ZoomButtonBounds.Width - 16) / 2,
                    this.ZoomButtonBounds.Top + (this.ZoomButtonBounds.Height - 16) / 2);
                ControlPaint.DrawButton(e.Graphics, this.ZoomValueBounds, ButtonState.Flat);
                TextRenderer.DrawText(
                    e.Graphics,
                    String.Format("{0:d} %", (Int32)Math.Round((Double)(this.ZoomFactor * 100f))),
                    this.Font,
                    this.ZoomValueBounds,
                    Color.Black,
                    TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);

                ControlPaint.DrawButton(e.Graphics, this.MagnifierButtonBounds, ButtonState.Flat);
                // The active tool's button gets a white fill one pixel inside its border.
                if (this.MouseTool == MouseTool.Magnifier)
                {
                    e.Graphics.FillRectangle(Brushes.White, new Rectangle(
                        this.MagnifierButtonBounds.X + 1, this.MagnifierButtonBounds.Y + 1,
                        this.MagnifierButtonBounds.Width - 2, this.MagnifierButtonBounds.Height - 2));
                }
                e.Graphics.DrawIcon(this._magnifierIcon,
                    this.MagnifierButtonBounds.Left + (this.MagnifierButtonBounds.Width - 16) / 2,
                    this.MagnifierButtonBounds.Top + (this.MagnifierButtonBounds.Height - 16) / 2);

                ControlPaint.DrawButton(e.Graphics, this.PanningButtonBounds, ButtonState.Flat);
                if (this.MouseTool == MouseTool.Panning)
                {
                    e.Graphics.FillRectangle(Brushes.White, new Rectangle(
                        this.PanningButtonBounds.X + 1, this.PanningButtonBounds.Y + 1,
                        this.PanningButtonBounds.Width - 2, this.PanningButtonBounds.Height - 2));
                }
                e.Graphics.DrawIcon(this._panningIcon,
                    this.PanningButtonBounds.Left + (this.PanningButtonBounds.Width - 16) / 2,
                    this.PanningButtonBounds.Top + (this.PanningButtonBounds.Height - 16) / 2);

                ControlPaint.DrawButton(e.Graphics, this.PointerButtonBounds, ButtonState.Flat);
                if (this.MouseTool == MouseTool.Pointer)
                {
                    e.Graphics.FillRectangle(Brushes.White, new Rectangle(
                        this.PointerButtonBounds.X + 1, this.PointerButtonBounds.Y + 1,
                        this.PointerButtonBounds.Width - 2, this.PointerButtonBounds.Height - 2));
                }
                e.Graphics.DrawIcon(this._pointerIcon,
                    this.PointerButtonBounds.Left + (this.PointerButtonBounds.Width - 16) / 2,
                    this.PointerButtonBounds.Top + (this.PointerButtonBounds.Height - 16) / 2);

                // The magnifier renders the canvas at scale 1 into an offscreen bitmap covering
                // the visible area widened by half the 320-pixel window on every side, then copies
                // a window-sized piece around the mouse; at zooms below 1 this shows the canvas
                // larger than on screen.
                if (this.MouseTool == MouseTool.Magnifier)
                {
                    e.Graphics.FillRectangle(Brushes.White, this.MagnifierWindowBounds);
                    using (Pen borderPen = new Pen(Color.Black, 3.0f))
                    {
                        e.Graphics.DrawRectangle(borderPen, this.MagnifierWindowBounds);
                    }
                    Rectangle magnifierWindow = this.MagnifierWindowBounds;
                    if (_magnifierBitmap == null)
                    {
                        // Canvas area to render: the visible canvas rectangle grown by 160 units
                        // on each side for the 320-pixel window, so a piece centred on any visible
                        // point stays within the bitmap.
                        Rectangle rectMagnifiedCanvas = this.RectangleToCanvas(this.ClientRectangle);
                        rectMagnifiedCanvas.X -= magnifierWindow.Width / 2;
                        rectMagnifiedCanvas.Width += magnifierWindow.Width;
                        rectMagnifiedCanvas.Y -= magnifierWindow.Height / 2;
                        rectMagnifiedCanvas.Height += magnifierWindow.Height;
                        // Bitmap creation can throw for large sizes; the field then stays null and
                        // the message branch below is drawn instead.
                        try
                        {
                            _magnifierBitmap = new Bitmap(rectMagnifiedCanvas.Width, rectMagnifiedCanvas.Height);
                        }
                        catch
                        {
                        }
                        if (_magnifierBitmap != null)
                        {
                            using (Graphics offscreenGraphics = Graphics.FromImage(_magnifierBitmap))
                            {
                                // The transform moves the rendered area's top-left corner to the
                                // bitmap origin; the scale stays 1 whatever ZoomFactor is.
                                Matrix offscreenGraphicsTransform = new Matrix();
                                offscreenGraphicsTransform.Translate(-rectMagnifiedCanvas.X, -rectMagnifiedCanvas.Y);
                                offscreenGraphicsTransform.Scale(1.0f, 1.0f);
                                offscreenGraphics.Transform = offscreenGraphicsTransform;
                                Rectangle screenClientRectanble = this.ClientRectangle;
                                screenClientRectanble.X -= magnifierWindow.Width / 2;
                                screenClientRectanble.Width += magnifierWindow.Width;
                                screenClientRectanble.Y -= magnifierWindow.Height / 2;
                                screenClientRectanble.Height += magnifierWindow.Height;
                                PaintEventArgs offscreenGraphicsControlSpace = new PaintEventArgs(offscreenGraphics, screenClientRectanble);
                                PaintEventArgs offscreenGraphicsCanvasSpace = new PaintEventArgs(offscreenGraphics, rectMagnifiedCanvas);
                                OnAdditionalPaintBelow(offscreenGraphicsCanvasSpace);
                                GfxCellCollection offscreenGraphicsColl = GetTopLevelPaintCellsIn(
                                    this.RectangleToCanvas(offscreenGraphicsControlSpace.ClipRectangle));
                                Debug.Assert(offscreenGraphicsColl != null);
                                foreach (GfxCell cell2 in offscreenGraphicsColl)
                                {
                                    this.PaintCellBelowCellLayer(offscreenGraphicsControlSpace, cell2);
                                }
                                foreach (GfxCell cell2 in offscreenGraphicsColl)
                                {
                                    this.PaintCellCellLayer(offscreenGraphicsControlSpace, cell2);
                                }
                                foreach (GfxCell cell2 in offscreenGraphicsColl)
                                {
                                    this.PaintCellAboveCellLayer(offscreenGraphicsControlSpace, cell2);
                                }
                                OnAdditionalPaint(offscreenGraphicsCanvasSpace);
                            }

                            // Source rectangle in bitmap pixels: the bitmap starts 160 units left
                            // of and above the visible canvas origin, so the mouse's canvas offset
                            // from that origin selects a region starting 160 units left of and
                            // above the mouse, centring the view on it.
                            Point magifierCurrentPositionPoint = this.PointToClient(MousePosition);
                            Point magifierControlCurrentPositionPoint = this.PointToCanvas(magifierCurrentPositionPoint);
                            Rectangle offscreenClientRectangle = this.RectangleToCanvas(this.ClientRectangle);

                            Rectangle drawingRectangle = new Rectangle(
                                magifierControlCurrentPositionPoint.X - offscreenClientRectangle.X,
                                magifierControlCurrentPositionPoint.Y - offscreenClientRectangle.Y,
                                magnifierWindow.Width - 6,
                                magnifierWindow.Height - 6);

                            // Copied into the window inset by 3 pixels so the 3-pixel border stays
                            // visible around it.
                            e.Graphics.DrawImage(
                                 _magnifierBitmap,
                                 new Rectangle(magnifierWindow.X + 3, magnifierWindow.Y + 3,
                                               magnifierWindow.Width - 6, magnifierWindow.Height - 6),
                                 drawingRectangle,
                                 GraphicsUnit.Pixel);
                        }
                        else
                        {
                            // Shown inside the magnifier window when the offscreen bitmap could
                            // not be created.
                            String errorMessage = "Magnifier Cannot Be Displayed";
                            TextRenderer.DrawText(
                               e.Graphics,
                               errorMessage,
                               this.Font,
                               this.MagnifierWindowBounds,
                               Color.Black,
                               TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.WordBreak);
                        }
                    }
                }
            }

            // When the scroll position changed since the previous paint, the whole control is
            // invalidated once more so it is repainted with the new matrices.
            if (bHasScrolled)
            {
                Invalidate();
            }
            // Overlay handlers draw last, in control space, above the cells and the corner
            // buttons.
            OnPaintOverlay(e);
        }

        protected virtual void OnPaintOverlay(PaintEventArgs e)
        {
            if (_ehPaintOverlay != null)
            {
                Object[] eos = { this, e };
                _ehPaintOverlay.Invoke(eos);
            }
        }

        /// <summary>
        /// Auto-scrolls during drag and drop as well, reading the current mouse position since the
        /// drag event carries none.
        /// </summary>
        protected override void OnQueryContinueDrag(QueryContinueDragEventArgs qcdevent)
        {
            base.OnQueryContinueDrag(qcdevent);
            Point ptControl = PointToClient(Control.MousePosition);
            MaybePerformAutoScroll(ptControl);
        }

        /// <summary>
        /// While suppression is active, a change only sets the flag; otherwise the flag is cleared
        /// and the event raised.
        /// </summary>
        protected virtual void OnSelectionChanged(EventArgs e)
        {
            if (this._nBeginOmitSelectionChangedEvent > 0)
            {
                this._bSelectionChangedOccurred = true;
            }
            else
            {
                this._bSelectionChangedOccurred = false;
                if (this._ehSelectionChanged != null)
                {
                    Object[] eos = { this, e };
                    _ehSelectionChanged.Invoke(eos);
                }
            }
        }

        /// <summary>
        /// A resize changes what is visible, so the magnifier bitmap is discarded and the control
        /// invalidated, unless BeginUpdate is open.
        /// </summary>
        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            this.Repaint();
        }

        /// <summary>
        /// Keeps attach bookkeeping in step for cells added below the top level, including their
        /// existing children.
        /// </summary>
        private void OnSubCellAdded(object sender, GfxCellEventArgs e)
        {
            this.AttachCell(e.Cell);
        }

        /// <summary>
        /// Keeps detach bookkeeping in step for cells removed below the top level, dropping their
        /// selection and focus.
        /// </summary>
        private void OnSubCellRemoved(object sender, GfxCellEventArgs e)
        {
            this.DetachCell(e.Cell);
        }

        /// <summary>
        /// The dialog starts at the current factor; only an OK result applies its value.
        /// </summary>
        private void OnZoomArbitrary(object sender, EventArgs e)
        {
            ZoomDialog dlg = new ZoomDialog();
            dlg.ZoomFactor = ZoomFactor;
            if (dlg.ShowDialog(this) == DialogResult.OK)
            {
                ZoomFactor = dlg.ZoomFactor;
            }
        }

        protected virtual void OnZoomFactorChanged(EventArgs e)
        {
            if (_ehZoomFactorChanged != null)
            {
                Object[] eos = { this, e };
                _ehZoomFactorChanged.Invoke(eos);
            }
        }

        /// <summary>
        /// Paints the cell's top layer only when the cell itself is visible; children get their
        /// layers from PaintCellCellLayer.
        /// </summary>
        private void PaintCellAboveCellLayer(PaintEventArgs e, GfxCell cell)
        {
            Debug.Assert(cell != null);
            if (cell.Visible)
            {
                cell.RaisePaintAboveCellLayer(e);
            }
        }

        private void PaintCellBelowCellLayer(PaintEventArgs e, GfxCell cell)
        {
            Debug.Assert(cell != null);
            if (cell.Visible)
            {
                cell.RaisePaintBelowCellLayer(e);
            }
        }

        /// <summary>
        /// Skips a hidden cell's own main layer but still descends into its children, painting all
        /// three layers of each child right after the parent's main layer, so nested layers are not
        /// interleaved with other top-level cells.
        /// </summary>
        private void PaintCellCellLayer(PaintEventArgs e, GfxCell cell)
        {
            Debug.Assert(cell != null);
            if (cell.Visible)
            {
                cell.RaisePaintCellLayer(e);
            }
            foreach (GfxCell subCell in cell.Cells)
            {
                this.PaintCellBelowCellLayer(e, subCell);
                this.PaintCellCellLayer(e, subCell);
                this.PaintCellAboveCellLayer(e, subCell);
            }
        }

        /// <summary>
        /// Draws each visible cell of a preview subtree as a translucent gray block at its absolute
        /// bounds plus the dangling offset; children are visited whatever the parent's visibility.
        /// </summary>
        private void PaintDanglingCell(PaintEventArgs e, GfxCell cell)
        {
            Debug.Assert(cell != null);
            if (cell.Visible)
            {
                Rectangle rectBounds = cell.AbsoluteBounds;
                rectBounds.Offset(_danglingOffset);
                e.Graphics.FillRectangle(this._danglingBrush, rectBounds);
            }
            foreach (GfxCell subCell in cell.Cells)
            {
                this.PaintDanglingCell(e, subCell);
            }
        }

        /// <summary>
        /// Drawn in the control's ForeColor with a pen created and released on each paint.
        /// </summary>
        private void PaintRubberbandLine(PaintEventArgs e, Point ptStart, Point ptEnd)
        {
            using (Pen penDots = new Pen(this.ForeColor))
            {
                e.Graphics.DrawLine(penDots, ptStart, ptEnd);
            }
        }

        /// <summary>
        /// Normalises the corners so dragging up or to the left still gives a positive-size
        /// rectangle.
        /// </summary>
        private void PaintRubberbandRect(PaintEventArgs e, Point ptStart, Point ptEnd)
        {
            Int32 x = Math.Min(ptStart.X, ptEnd.X);
            Int32 y = Math.Min(ptStart.Y, ptEnd.Y);
            Int32 width = Math.Abs(ptStart.X - ptEnd.X);
            Int32 height = Math.Abs(ptStart.Y - ptEnd.Y);
            e.Graphics.DrawRectangle(this._rubberbandRectPen, x, y, width, height);
        }

        /// <summary>
        /// Maps a control-pixel point to canvas through the inverse matrix: at zoom 2 with
        /// AutoScrollPosition (-100,-40), control (20,20) maps to canvas (60,30).
        /// </summary>
        public Point PointToCanvas(Point pointControl)
        {
            Point[] pts = { pointControl };
            this._controlToCanvas.TransformPoints(pts);
            return pts[0];
        }

        /// <summary>
        /// Cell coordinates are offsets from the cell's absolute location in canvas units, so zoom
        /// and scroll play no part; a null cell throws.
        /// </summary>
        public Point PointToCanvas(GfxCell cell, Point pointCell)
        {
            if (cell == null)
            {
                throw new ArgumentNullException("cell");
            }
            Point cellLocation = cell.AbsoluteLocation;
            return new Point(cellLocation.X + pointCell.X, cellLocation.Y + pointCell.Y);
        }

        /// <summary>
        /// Inverse of the cell-to-canvas mapping: subtracts the cell's absolute location; a null
        /// cell throws.
        /// </summary>
        public Point PointToCell(GfxCell cell, Point pointCanvas)
        {
            if (cell == null)
            {
                throw new ArgumentNullException("cell");
            }
            Point cellLocation = cell.AbsoluteLocation;
            return new Point(
                pointCanvas.X - cellLocation.X,
                pointCanvas.Y - cellLocation.Y);
        }

        /// <summary>
        /// Inverse of PointToCanvas: canvas (60,30) at zoom 2 with AutoScrollPosition (-100,-40)
        /// maps to control (20,20).
        /// </summary>
        public Point PointToControl(Point pointCanvas)
        {
            Point[] pts = { pointCanvas };
            this._canvasToControl.TransformPoints(pts);
            return pts[0];
        }

        public void Print(PaintEventArgs e)
        {
            this.Print(e, false);
        }

        /// <summary>
        /// Paints the content into a caller-supplied Graphics without rubber bands, previews or
        /// corner buttons. The extra paint handlers get the clip mapped through control-to-canvas;
        /// with considerClipRect the cells are filtered by e.ClipRectangle taken as a canvas
        /// rectangle, otherwise every top-level cell is painted.
        /// </summary>
        public void Print(PaintEventArgs e, Boolean considerClipRect)
        {
            Point[] pts =
			{
				new Point(e.ClipRectangle.Left, e.ClipRectangle.Top),
				new Point(e.ClipRectangle.Right, e.ClipRectangle.Bottom)
			};
            this._controlToCanvas.TransformPoints(pts);
            PaintEventArgs e2 = new PaintEventArgs(e.Graphics, new Rectangle(pts[0].X, pts[0].Y, pts[1].X - pts[0].X, pts[1].Y - pts[0].Y));
            this.OnAdditionalPaintBelow(e2);
            GfxCellCollection coll = considerClipRect ?
                this.GetTopLevelPaintCellsIn(e.ClipRectangle) : this._cells;
            Debug.Assert(coll != null);
            foreach (GfxCell cell in coll)
            {
                this.PaintCellBelowCellLayer(e, cell);
            }
            foreach (GfxCell cell in coll)
            {
                this.PaintCellCellLayer(e, cell);
            }
            foreach (GfxCell cell in coll)
            {
                this.PaintCellAboveCellLayer(e, cell);
            }
            this.OnAdditionalPaint(e2);
        }

        /// <summary>
        /// Attaches before notifying, so CellAdded subscribers see a cell already watched for
        /// sub-cell changes.
        /// </summary>
        internal void RaiseCellAdded(GfxCellEventArgs e)
        {
            this.AttachCell(e.Cell);
            this.Repaint();
            this.OnCellAdded(e);
        }

        /// <summary>
        /// Detaches first, which drops the subtree from selection and focus before CellRemoved
        /// subscribers run.
        /// </summary>
        internal void RaiseCellRemoved(GfxCellEventArgs e)
        {
            this.DetachCell(e.Cell);
            this.Repaint();
            this.OnCellRemoved(e);
        }

        /// <summary>
        /// Mapping two corners is enough because the transform only scales and translates, so the
        /// rectangle stays axis-aligned.
        /// </summary>
        public Rectangle RectangleToCanvas(Rectangle rectControl)
        {
            Point[] pts =
			{
				new Point(rectControl.Left, rectControl.Top),
				new Point(rectControl.Right, rectControl.Bottom)
			};
            this._controlToCanvas.TransformPoints(pts);
            return new Rectangle(pts[0].X, pts[0].Y, pts[1].X - pts[0].X, pts[1].Y - pts[0].Y);
        }

        /// <summary>
        /// Shifts by the cell's absolute location only; the size is unchanged.
        /// </summary>
        public Rectangle RectangleToCanvas(GfxCell cell, Rectangle rectCell)
        {
            return new Rectangle(this.PointToCanvas(cell, rectCell.Location), rectCell.Size);
        }

        public Rectangle RectangleToCell(GfxCell cell, Rectangle rectCanvas)
        {
            return new Rectangle(this.PointToCell(cell, rectCanvas.Location), rectCanvas.Size);
        }

        /// <summary>
        /// At zoom 1.5 with no scroll, canvas (10,20,40,10) becomes control (15,30,60,15).
        /// </summary>
        public Rectangle RectangleToControl(Rectangle rectCanvas)
        {
            Point[] pts =
			{
				new Point(rectCanvas.Left, rectCanvas.Top),
				new Point(rectCanvas.Right, rectCanvas.Bottom)
			};
            this._canvasToControl.TransformPoints(pts);
            return new Rectangle(pts[0].X, pts[0].Y, pts[1].X - pts[0].X, pts[1].Y - pts[0].Y);
        }

        /// <summary>
        /// Discards the magnifier bitmap and schedules a repaint, unless BeginUpdate is open, in
        /// which case nothing happens until EndUpdate refreshes.
        /// </summary>
        public void Repaint()
        {
            if (this._nBeginUpdate == 0)
            {
                if (_magnifierBitmap != null)
                {
                    _magnifierBitmap.Dispose();
                    _magnifierBitmap = null;
                }
                this.Invalidate();
            }
        }

        /// <summary>
        /// Touches the set only when the state flips, and bSelect XOR the old state raises
        /// SelectedChanged on the cell and SelectionChanged on the control only for real changes:
        /// selecting an already selected cell raises nothing.
        /// </summary>
        public void SelectCell(GfxCell cell, Boolean bSelect)
        {
            Boolean bAlreadySelected = IsCellSelected(cell);
            if (bSelect)
            {
                if (!bAlreadySelected)
                {
                    this._selectedCells.Add(cell);
                }
            }
            else
            {
                if (bAlreadySelected)
                {
                    this._selectedCells.Remove(cell);
                }
            }
            if (bSelect ^ bAlreadySelected)
            {
                // Drops the cached SelectedCells view so the next read reflects the change.
                this._cachedSelectedCells = null;
                cell.RaiseSelectedChanged(EventArgs.Empty);
                OnSelectionChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Stores the preview cells and offset and repaints; returns false at the first cell whose
        /// shifted bounds start left of or above the canvas origin or break the DanglingCellsArea
        /// rule. The stored cells stay set and drawn even when false is returned, and passing null
        /// clears the preview and returns true.
        /// </summary>
        public Boolean SetDanglingCells(GfxCell[] cells, Point offset)
        {
            this._danglingCells = cells;
            this._danglingOffset = offset;
            if (this._danglingCells != null)
            {
                foreach (GfxCell cell in this._danglingCells)
                {
                    Rectangle bounds = cell.AbsoluteBounds;
                    bounds.Offset(this._danglingOffset);
                    if (bounds.X < 0 || bounds.Y < 0)
                    {
                        this.Refresh();
                        return false;
                    }
                    if (this.DanglingCellsArea != null)
                    {
                        // With MustFullyContain the shifted bounds must lie wholly inside the
                        // area; otherwise touching it is enough. Bounds (10,10,20,20) offset by
                        // (100,0) give (110,10,20,20), which fails containment in (0,0,120,120)
                        // but passes the intersect test.
                        if (this.DanglingCellsArea.MustFullyContain && !this.DanglingCellsArea.Rectangle.Contains(bounds))
                        {
                            this.Refresh();
                            return false;
                        }
                        if (!this.DanglingCellsArea.MustFullyContain && !this.DanglingCellsArea.Rectangle.IntersectsWith(bounds))
                        {
                            this.Refresh();
                            return false;
                        }
                    }
                }
            }
            this.Refresh();
            return true;
        }

        /// <summary>
        /// With AutoUpdateCanvasSize on, recomputes the scroll extent from the cells: furthest
        /// right and bottom edges, raised to MinimumCanvasSize, plus 32, then scaled by zoom and
        /// rounded up. Cells reaching (500,300) at zoom 1.5 give (532,332) and an AutoScrollMinSize
        /// of (798,498).
        /// </summary>
        private void UpdateAutoScroll()
        {
            if (this._bAutoUpdateCanvasSize)
            {
                this._canvasSize = Size.Empty;
                if (this._cells != null)
                {
                    foreach (GfxCell cell in this._cells)
                    {
                        this.UpdateTotalRectHelper(cell, Point.Empty, ref this._canvasSize);
                    }
                }
                if (this._danglingCells != null)
                {
                    foreach (GfxCell cell in this._cells)
                    {
                        this.UpdateTotalRectHelper(cell, this._danglingOffset, ref this._canvasSize);
                    }
                }
                this._canvasSize.Width = Math.Max(this._canvasSize.Width, this._minimumCanvasSize.Width);
                this._canvasSize.Height = Math.Max(this._canvasSize.Height, this._minimumCanvasSize.Height);

                _canvasSize.Width += 32;
                _canvasSize.Height += 32;
                Size size = new Size(
                    (Int32)Math.Ceiling(this._canvasSize.Width * this._fZoomFactor),
                    (Int32)Math.Ceiling(this._canvasSize.Height * this._fZoomFactor));
                this.AutoScrollMinSize = size;
            }
        }

        /// <summary>
        /// Rebuilds both matrices from the current scroll position and zoom and reports whether the
        /// scroll position differs from the previous call. Translate then Scale in the default
        /// prepend order scales first, so control = canvas * zoom + AutoScrollPosition: at zoom 2
        /// and position (-100,-40), canvas (60,30) lands at control (20,20). The inverse is
        /// computed on a clone.
        /// </summary>
        private void UpdateMatrices(out Boolean bHasScrolled)
        {
            bHasScrolled = this.AutoScrollPosition != this._ptOldAutoScrollPosition;
            this._ptOldAutoScrollPosition = this.AutoScrollPosition;

            this._canvasToControl.Reset();
            this._canvasToControl.Translate(this.AutoScrollPosition.X, this.AutoScrollPosition.Y);
            this._canvasToControl.Scale(this._fZoomFactor, this._fZoomFactor);

            this._controlToCanvas = (Matrix)this._canvasToControl.Clone();
            this._controlToCanvas.Invert();

            // Any rebuild invalidates the magnifier image, since it was rendered for the previous
            // view.
            if (_magnifierBitmap != null)
            {
                _magnifierBitmap.Dispose();
                _magnifierBitmap = null;
            }
        }

        /// <summary>
        /// Grows size to cover the cell's offset bounds, then recurses into its children; size only
        /// grows, starting from Size.Empty.
        /// </summary>
        private void UpdateTotalRectHelper(GfxCell cell, Point offset, ref Size size)
        {
            Debug.Assert(cell != null);
            Rectangle bounds = cell.AbsoluteBounds;
            bounds.Offset(offset);
            size.Width = Math.Max(size.Width, bounds.Right);
            size.Height = Math.Max(size.Height, bounds.Bottom);

            foreach (GfxCell subCell in cell.Cells)
            {
                this.UpdateTotalRectHelper(subCell, offset, ref size);
            }
        }

        /// <summary>
        /// Answers the UI Automation request identified by the message and object id tested here
        /// with this control's lazily created provider; every other message goes to the base window
        /// procedure.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            if ((m.Msg == 0x3d) && (m.LParam == new IntPtr(-25)))
            {
                m.Result = AutomationInteropProvider.ReturnRawElementProvider(Handle, m.WParam, m.LParam, Provider);
            }
            else
            {
                base.WndProc(ref m);
            }
        }

        /// <summary>
        /// Steps the zoom by 0.1 within 0.1 to 4.0, deciding from the factor rounded to one
        /// decimal: from 1.0, down gives 0.9. At 0.1 the rounded value is not above the lower
        /// threshold, so no step is taken, and at 4.0 an upward step is refused. The clamps
        /// afterwards catch float drift past either end.
        /// </summary>
        private void ZoomByMouseWheel(ZoomDirection zoomDirection)
        {
            Double tempValue = Math.Round(this.ZoomFactor, 1);
            if (zoomDirection == ZoomDirection.Down && tempValue > 0.10000000149011612)
            {
                this.ZoomFactor = this.ZoomFactor - 0.1f;
            }
            else if (zoomDirection == ZoomDirection.Up && tempValue < 4.0)
            {
                this.ZoomFactor = this.ZoomFactor + 0.1f;
            }

            if (this.ZoomFactor > 4.0f)
            {
                this.ZoomFactor = 4.0f;
            }
            if (this.ZoomFactor < 0.1f)
            {
                this.ZoomFactor = 0.1f;
            }
        }

        /// <summary>
        /// True for any point on the five corner tools; the one-button gap between the magnifier
        /// button and the zoom value box is not included.
        /// </summary>
        public Boolean ZoomControlsContain(Point pt)
        {
            return this.ZoomButtonBounds.Contains(pt)
                || this.ZoomValueBounds.Contains(pt)
                || this.MagnifierButtonBounds.Contains(pt)
                || this.PanningButtonBounds.Contains(pt)
                || this.PointerButtonBounds.Contains(pt);
        }

        /// <summary>
        /// When false, UpdateAutoScroll leaves the scroll extent alone, so a CanvasSize set by
        /// callers stays in effect.
        /// </summary>
        public Boolean AutoUpdateCanvasSize
        {
            get
            {
                return this._bAutoUpdateCanvasSize;
            }
            set
            {
                this._bAutoUpdateCanvasSize = value;
            }
        }

        /// <summary>
        /// The getter returns the stored extent. The setter scales the value by the current zoom,
        /// rounds up, raises it to MinimumCanvasSize and applies it to AutoScrollMinSize; at zoom
        /// 2, (300,200) becomes (600,400).
        /// </summary>
        public Size CanvasSize
        {
            get
            {
                return this._canvasSize;
            }
            set
            {
                this._canvasSize = new Size(
                    (Int32)Math.Ceiling(value.Width * this._fZoomFactor),
                    (Int32)Math.Ceiling(value.Height * this._fZoomFactor));
                this._canvasSize.Width = Math.Max(this._canvasSize.Width, this._minimumCanvasSize.Width);
                this._canvasSize.Height = Math.Max(this._canvasSize.Height, this._minimumCanvasSize.Height);
                this.AutoScrollMinSize = this._canvasSize;
            }
        }

        public GfxCellCollection Cells
        {
            get
            {
                return this._cells;
            }
        }

        /// <summary>
        /// Called on pointer mouse down and up with the focused cell, the hit cell (possibly null),
        /// Shift and Ctrl state and the event kind; returning true suppresses the built-in
        /// selection logic for that event.
        /// </summary>
        public CellSelectionHandler CellSelectionHandler
        {
            get
            {
                return this._cellSelectionHandler;
            }
            set
            {
                this._cellSelectionHandler = value;
            }
        }

        /// <summary>
        /// Canvas point at the centre of the client area; setting it builds a client-sized
        /// rectangle centred on the given point and scrolls it into view without a margin.
        /// </summary>
        public Point CenterPoint
        {
            get
            {
                Rectangle controlSpaceRectangle = this.ClientRectangle;
                Rectangle canvasSpaceRectangle = this.RectangleToCanvas(controlSpaceRectangle);
                return new Point(
                    canvasSpaceRectangle.X + canvasSpaceRectangle.Width / 2,
                    canvasSpaceRectangle.Y + canvasSpaceRectangle.Height / 2);
            }
            set
            {
                Point controlCenterCanvasPoint = this.PointToControl(value);
                Rectangle controlSpaceRectangle = new Rectangle(
                    controlCenterCanvasPoint.X - this.ClientRectangle.Width / 2,
                    controlCenterCanvasPoint.Y - this.ClientRectangle.Height / 2,
                    this.ClientRectangle.Width,
                    this.ClientRectangle.Height);
                Rectangle canvasSpaceRectangle = this.RectangleToCanvas(controlSpaceRectangle);

                this.EnsureVisible(canvasSpaceRectangle, false);
            }
        }

        public DanglingCellsArea DanglingCellsArea { get; set; }

        /// <summary>
        /// Changing focus raises LostFocus on the old cell, Leave on it and each ancestor up to the
        /// root, then Enter from the new cell up to the root, GotFocus on it, and finally
        /// FocusChanged. Ancestors shared by both cells get Leave and then Enter; assigning the
        /// current cell does nothing.
        /// </summary>
        public GfxCell FocusedCell
        {
            get
            {
                return this._focusedCell;
            }
            set
            {
                if (value != this._focusedCell)
                {
                    if (this._focusedCell != null)
                    {
                        this._focusedCell.RaiseLostFocus(EventArgs.Empty);
                        for (GfxCell cell = this._focusedCell; cell != null; cell = cell.Parent)
                        {
                            cell.RaiseLeave(EventArgs.Empty);
                        }
                    }

                    this._focusedCell = value;

                    if (this._focusedCell != null)
                    {
                        for (GfxCell cell = this._focusedCell; cell != null; cell = cell.Parent)
                        {
                            cell.RaiseEnter(EventArgs.Empty);
                        }
                        this._focusedCell.RaiseGotFocus(EventArgs.Empty);
                    }

                    this.OnFocusChanged(EventArgs.Empty);
                }
            }
        }

        public Boolean HasCells
        {
            get
            {
                return this._cells.Count > 0;
            }
        }

        public GfxCell HoveredCell
        {
            get
            {
                return this._hoveredCell;
            }
        }

        /// <summary>
        /// The corner tools sit in a row at the bottom right: from right to left the zoom button,
        /// the zoom value box, a one-button gap, then the magnifier, panning and pointer buttons,
        /// each the zoom button's size.
        /// </summary>
        private Rectangle MagnifierButtonBounds
        {
            get
            {
                Rectangle rectValue = this.ZoomValueBounds;
                Rectangle rectButton = this.ZoomButtonBounds;
                return new Rectangle(
                    rectValue.X - 2 * rectButton.Width, rectValue.Y, rectButton.Width, rectButton.Height);
            }
        }

        /// <summary>
        /// 320-pixel square whose right edge lines up with the zoom button's and whose bottom sits
        /// on the button's top.
        /// </summary>
        private Rectangle MagnifierWindowBounds
        {
            get
            {
                Rectangle rectButton = this.ZoomButtonBounds;
                return new Rectangle(
                    rectButton.Right - 320, rectButton.Top - 320, 320, 320);
            }
        }

        /// <summary>
        /// Setting it reruns the CanvasSize setter on the current value so the new minimum reaches
        /// AutoScrollMinSize.
        /// </summary>
        public Size MinimumCanvasSize
        {
            get
            {
                return this._minimumCanvasSize;
            }
            set
            {
                this._minimumCanvasSize = value;
                this.CanvasSize = this.CanvasSize;
            }
        }

        /// <summary>
        /// Changing the tool sets the matching cursor, discards the magnifier bitmap and repaints
        /// so the button highlight and magnifier window update.
        /// </summary>
        public MouseTool MouseTool
        {
            get
            {
                return this._mouseTool;
            }
            set
            {
                if (value != this._mouseTool)
                {
                    this._mouseTool = value;
                    switch (this._mouseTool)
                    {
                        case MouseTool.Panning:
                            this.Cursor = Cursors.SizeAll;
                            break;
                        case MouseTool.Magnifier:
                            this.Cursor = Cursors.Cross;
                            break;
                        default:
                            this.Cursor = Cursors.Arrow;
                            break;
                    }
                    if (_magnifierBitmap != null)
                    {
                        _magnifierBitmap.Dispose();
                        _magnifierBitmap = null;
                    }
                    this.Invalidate();
                }
            }
        }

        /// <summary>
        /// Consulted first by the GetSelectable...NeighborCell methods; a null result falls back to
        /// the geometric search.
        /// </summary>
        public NeighborCellHandler NeighborCellHandler
        {
            get
            {
                return this._neighborCellHandler;
            }
            set
            {
                this._neighborCellHandler = value;
            }
        }

        private Rectangle PanningButtonBounds
        {
            get
            {
                Rectangle rectMagnifier = this.MagnifierButtonBounds;
                Rectangle rectButton = this.ZoomButtonBounds;
                return new Rectangle(
                    rectMagnifier.X - rectButton.Width, rectMagnifier.Y, rectButton.Width, rectButton.Height);
            }
        }

        private Rectangle PointerButtonBounds
        {
            get
            {
                Rectangle rectPanning = this.PanningButtonBounds;
                Rectangle rectButton = this.ZoomButtonBounds;
                return new Rectangle(
                    rectPanning.X - rectButton.Width, rectPanning.Y, rectButton.Width, rectButton.Height);
            }
        }

        /// <summary>
        /// Created on the first automation request from WndProc and reused afterwards.
        /// </summary>
        private GfxEdControlUiaProvider Provider
        {
            get
            {
                if (this._uiaProvider == null)
                {
                    this._uiaProvider = new GfxEdControlUiaProvider(this);
                }
                return this._uiaProvider;
            }
        }

        /// <summary>
        /// Built lazily from the selection set and reused until SelectCell changes membership and
        /// clears the cache.
        /// </summary>
        public GfxCellCollection SelectedCells
        {
            get
            {
                if (this._cachedSelectedCells == null)
                {
                    this._cachedSelectedCells = new GfxCellCollection(this._selectedCells);
                }
                return this._cachedSelectedCells;
            }
        }

        /// <summary>
        /// Reads the live keyboard state rather than an event's, so it reflects the keys held at
        /// the moment of the check.
        /// </summary>
        private static Boolean ShiftOrCtrl
        {
            get
            {
                return ((ModifierKeys & Keys.Shift) != 0) || ((ModifierKeys & Keys.Control) != 0);
            }
        }

        /// <summary>
        /// 20-pixel square in the bottom-right corner, moved up and left by the scroll bar sizes
        /// when those bars are shown so it stays inside the client area.
        /// </summary>
        private Rectangle ZoomButtonBounds
        {
            get
            {
                Rectangle rect = new Rectangle(this.Width - 20, this.Height - 20, 20, 20);
                if (this.HScroll)
                {
                    rect.Offset(0, -SystemInformation.HorizontalScrollBarHeight);
                }
                if (this.VScroll)
                {
                    rect.Offset(-SystemInformation.VerticalScrollBarWidth, 0);
                }
                return rect;
            }
        }

        /// <summary>
        /// Controls only whether the corner tools are painted; hit tests on their bounds run
        /// regardless.
        /// </summary>
        public Boolean ZoomButtonVisible
        {
            get
            {
                return this._bZoomButtonVisible;
            }
            set
            {
                this._bZoomButtonVisible = value;
            }
        }

        public Single ZoomFactor
        {
            get
            {
                return this._fZoomFactor;
            }
            // Rejects zero or negative values. A real change keeps the same canvas point at the
            // centre: the centre is read under the old matrices, the factor stored, matrices and
            // scroll extent rebuilt, then the centre restored before repainting and raising
            // ZoomFactorChanged.
            set
            {
                if (value <= 0f)
                {
                    throw new ArgumentOutOfRangeException("Zoom factor must be positive.");
                }
                if (value != this._fZoomFactor)
                {
                    Boolean _; // dummy
                    // Read before the factor changes, because CenterPoint is computed from the
                    // matrices of the current view.
                    Point ptCenter = this.CenterPoint;
                    this._fZoomFactor = value;
                    this.UpdateMatrices(out _);
                    this.UpdateAutoScroll();
                    this.CenterPoint = ptCenter;
                    this.Refresh();
                    this.OnZoomFactorChanged(EventArgs.Empty);
                }

                // The zoom menu is rebuilt on every assignment, even an unchanged one, with the
                // same steps as InitZoomContextMenu: the factor rounded to two decimals either
                // checks the equal fixed entry or becomes a checked custom entry placed before the
                // first smaller fixed one.
                Nullable<Single> zoomValue = default(Nullable<Single>);
                zoomValue = (Single)Math.Round((Double)this._fZoomFactor, 2);
                this._zoomContextMenu.Items.Clear();
                Boolean customZoomInserted = false;
                foreach (KeyValuePair<String, Single> zoomItem in this.DefaultZoomValues)
                {
                    // Example with 1.25: 400%, 200% and 150% are added, then, as 1.25 exceeds 1, a
                    // checked "125%" entry goes in before 100%. With 5.0 the custom "500%" entry
                    // lands first.
                    if (zoomValue.HasValue && zoomValue > zoomItem.Value && !customZoomInserted)
                    {
                        Int32 zoomRounded = (Int32)Math.Round((Double)(this.ZoomFactor * 100f));
                        CommandBarCheckBox customZoom = this._zoomContextMenu.Items.AddCheckBox(
                            String.Format("{0:d}%", zoomRounded));
                        customZoom.IsChecked = true;
                        customZoom.Click += this.OnCustomZoomClick;
                        customZoomInserted = true;
                    }

                    CommandBarCheckBox checkBox = this._zoomContextMenu.Items.AddCheckBox(zoomItem.Key);
                    checkBox.Click += this.OnDefaultZoomClick;

                    if (!zoomValue.HasValue)
                    {
                        Int32 zoomRounded = (Int32)Math.Round((Double)(this.ZoomFactor * 100f));
                        String zoomString = String.Format("{0:d}%", zoomRounded);
                        if (checkBox.Text == zoomString)
                        {
                            checkBox.IsChecked = true;
                        }
                    }
                    // With 0.5 the fixed 50% entry is checked and no custom entry is added.
                    if (zoomValue.HasValue && zoomValue == zoomItem.Value && !customZoomInserted)
                    {
                        customZoomInserted = true;
                        checkBox.IsChecked = true;
                    }
                }

                // Reached for values below 0.25, such as 0.1 from the wheel, whose "10%" entry
                // goes after 25%.
                if (zoomValue.HasValue && !customZoomInserted)
                {
                    Int32 zoomRounded = (Int32)Math.Round((Double)(this.ZoomFactor * 100f));
                    this._zoomContextMenu.Items.AddCheckBox(String.Format("{0:d}%", zoomRounded))
                        .IsChecked = true;
                }

                this._zoomContextMenu.Items.AddSeparator();
                this._zoomContextMenu.Items.AddButton(
                    "...",
                    this.OnZoomArbitrary);
            }
        }

        /// <summary>
        /// When true, MaybePerformAutoScroll returns at once, so drag auto-scroll stops
        /// horizontally as well as vertically.
        /// </summary>
        public Boolean DisableVerticalAutoScroll { get; set; }

        private Rectangle ZoomValueBounds
        {
            get
            {
                // Width measured once from "1000 %" in the control font and cached; the box sits
                // directly left of the zoom button with the button's height.
                if (this._zoomValueWidth < 0)
                {
                    using (this.CreateGraphics())
                    {
                        this._zoomValueWidth = TextRenderer.MeasureText("1000 %", this.Font).Width;
                    }
                }
                return new Rectangle(
                    this.ZoomButtonBounds.Left - this._zoomValueWidth,
                    this.ZoomButtonBounds.Top,
                    this._zoomValueWidth,
                    this.ZoomButtonBounds.Height);

            }
        }

        /// <summary>
        /// Shared by every GfxEdControl instance as a scratch list; each neighbor lookup clears and
        /// refills it before searching.
        /// </summary>
        private static GfxCellBoundsList s_cellBoundsList = new GfxCellBoundsList();
    }
}
