/*
 * Base class for a tree of rectangular cells drawn inside a GfxEdControl. Each cell owns a
 * GfxCellCollection of children and keeps the collection it sits in; its parent and owning control
 * are worked out from those on each access. Geometry is relative to the parent. Look-and-feel
 * values come from a per-cell attribute set, with a shared static set as fallback. Notifications
 * enter through internal Raise methods, which call protected virtual On methods that invoke the
 * handlers stored in the per-event fields. Focus and selection live in the control, so a detached
 * cell reports false and ignores requests.
 */
using _3S.CoDeSys.Utilities;
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace ZalteVo
{

    #region	Class GfxCell

    public abstract class GfxCell
    {

        #region	Member Fields

        /// <summary>
        /// Per-instance attributes, consulted before DEFAULT_ATTRIBUTES. The constructor subscribes
        /// to its Changed event, and the Attributes setter moves that subscription when the set is
        /// replaced.
        /// </summary>
        private GfxCellAttributes		_attributes						= new GfxCellAttributes();
        /// <summary>
        /// Child cells of this cell, created in the constructor with this cell as owner, so the
        /// reference never stays null after construction.
        /// </summary>
        private GfxCellCollection		_cells							= null;
        /// <summary>
        /// Collection this cell sits in, assigned through the internal Container setter; Parent and
        /// Control are both derived from it, and null means the cell is detached.
        /// </summary>
        private GfxCellCollection		_container						= null;
        /// <summary>
        /// Handler fields start null and are replaced by the results of CombineUnique and Remove in
        /// the event accessors; each On method checks its field for null before invoking it.
        /// </summary>
        private WeakMulticastDelegate		_ehAllAttributesChanged			= null;
        private WeakMulticastDelegate		_ehAttributeChanged				= null;
        private WeakMulticastDelegate		_ehCellAdded						= null;
        private WeakMulticastDelegate		_ehCellRemoved					= null;
        private WeakMulticastDelegate		_ehClick							= null;
        private WeakMulticastDelegate		_ehDoubleClick					= null;
        private WeakMulticastDelegate		_ehEnabledChanged					= null;
        private WeakMulticastDelegate		_ehEnter							= null;
        private WeakMulticastDelegate		_ehGotFocus						= null;
        private WeakMulticastDelegate		_ehKeyDown						= null;
        private WeakMulticastDelegate		_ehKeyPress						= null;
        private WeakMulticastDelegate		_ehKeyUp							= null;
        private WeakMulticastDelegate		_ehLeave							= null;
        private WeakMulticastDelegate		_ehLocationChanged				= null;
        private WeakMulticastDelegate		_ehLostFocus						= null;
        private WeakMulticastDelegate		_ehMouseDown						= null;
        private WeakMulticastDelegate		_ehMouseEnter						= null;
        private WeakMulticastDelegate		_ehMouseLeave						= null;
        private WeakMulticastDelegate		_ehMouseMove						= null;
        private WeakMulticastDelegate		_ehMouseUp						= null;
        private WeakMulticastDelegate		_ehNameChanged					= null;
        private WeakMulticastDelegate		_ehPaintAboveCellLayer			= null;
        private WeakMulticastDelegate		_ehPaintBelowCellLayer			= null;
        private WeakMulticastDelegate		_ehPaintCellLayer					= null;
        private WeakMulticastDelegate		_ehParentChanged					= null;
        private WeakMulticastDelegate		_ehSelectedChanged				= null;
        private WeakMulticastDelegate		_ehSizeChanged					= null;
        private WeakMulticastDelegate		_ehTagChanged						= null;
        private WeakMulticastDelegate		_ehTextChanged					= null;
        private WeakMulticastDelegate		_ehVisibleChanged					= null;

        /// <summary>
        /// Local flags only; the effective Enabled and Visible values are also false whenever any
        /// ancestor's effective value is false.
        /// </summary>
        private bool					_bEnabled							= true;
        private bool					_bVisible							= true;
        /// <summary>
        /// Bounds in the parent's coordinate space, because AbsoluteLocation adds the ancestors'
        /// locations to this one. The default gives Right 170 and Bottom 90.
        /// </summary>
        private Rectangle				_bounds							= new Rectangle(20, 20, 150, 70);
        private string					_stName							= null;
        private string					_stText							= null;
        private object					_tag								= null;

        /// <summary>
        /// Shared fallback attributes, filled once by the static constructor; outside code only
        /// sees clones through DefaultAttributes, so it cannot alter them.
        /// </summary>
        private static readonly GfxCellAttributes	DEFAULT_ATTRIBUTES				= new GfxCellAttributes();

        #endregion


        #region	Construction and Disposal

        /// <summary>
        /// Runs once before the first GfxCell is created or the static member is used, so
        /// GetAttribute can always fall back on these four keys; the single Font object is shared
        /// by every cell that does not set its own.
        /// </summary>
        static GfxCell()
        {
            DEFAULT_ATTRIBUTES.Define(StandardCellAttributes.FORE_COLOR, Color.Black);
            DEFAULT_ATTRIBUTES.Define(StandardCellAttributes.BACK_COLOR, Color.White);
            DEFAULT_ATTRIBUTES.Define(StandardCellAttributes.FONT, new Font(FontFamily.GenericSansSerif, 8.25f));
            DEFAULT_ATTRIBUTES.Define(StandardCellAttributes.CURSOR, Cursors.Default);
        }

        public GfxCell()
        {
            // This subscription is what lets attribute edits repaint the cell and raise
            // AttributeChanged; the Attributes setter swaps it when a new set is assigned.
            this._attributes.Changed += new GfxCellAttributesEventHandler(this.OnAttributeChanged);
            this._cells                = new GfxCellCollection(this);
        }

        #endregion


        #region    Public Methods

        /// <summary>
        /// A null cell throws. Without recursion only the direct parent counts. With recursion the
        /// ancestors of cell are walked upward, so for A containing B containing C, A.Contains(C,
        /// true) checks B, then finds B.Parent is A and returns true. A cell never counts as
        /// containing itself.
        /// </summary>
        public bool Contains(GfxCell cell, bool bRecursive)
        {
            if (cell == null)
            {
                throw(new ArgumentNullException("cell"));
            }

            if (bRecursive == false)
                return (cell.Parent == this);
            else
            {
                while (cell.Parent != null)
                {
                    if (cell.Parent == this)
                        return true;

                    cell = cell.Parent;
                }

                return false;
            }
        }


        /// <summary>
        /// Directs the Windows Forms controls to put the focus on this cell.
        /// If the Control property is null, the method does nothing.
        /// </summary>
        public void Focus()
        {
            // Focus is stored on the control, not the cell; the control decides what follows,
            // including any GotFocus or LostFocus raises.
            if (this.Control != null)
            {
                this.Control.FocusedCell = this;
            }
        }


        /// <summary>
        /// The point is in this cell's coordinates. The first child in collection order whose
        /// Bounds contain it wins. The search recurses with the point shifted into that child's
        /// space: a child at (20,20,150,70) turns point (30,50) into (10,30). The deepest hit is
        /// returned, or null when no child is hit, never this cell itself. Rectangle.Contains
        /// excludes the right and bottom edges, so (170,50) misses that child.
        /// </summary>
        public GfxCell GetChildAt(Point point)
        {
            foreach (GfxCell cell in this._cells)
            {
                Rectangle rectChildBounds = cell.Bounds;
                if (rectChildBounds.Contains(point))
                {
                    Point child = new Point(point.X - rectChildBounds.X, point.Y - rectChildBounds.Y);
                    GfxCell cellResult = cell.GetChildAt(child);
                    return ((cellResult == null) ? cell : cellResult);
                }
            }

            return null;
        }


        /// <summary>
        /// The base version ignores the graphics and returns the abstract PreferredSize; overrides
        /// can measure text with it.
        /// </summary>
        public virtual Size GetPreferredSize(Graphics measurementGraphics)
        {
            return this.PreferredSize;
        }


        /// <summary>
        /// Silently does nothing while the cell is detached, so the property setters below can call
        /// it unconditionally.
        /// </summary>
        public void Invalidate()
        {
            if (this.Control != null)
                this.Control.InvalidateCell(this);
        }


        /// <summary>
        /// Called by the Attributes setter after a whole set is swapped; it always repaints, since
        /// any drawn attribute may have changed.
        /// </summary>
        protected virtual void OnAllAttributesChanged(EventArgs e)
        {
            this.Invalidate();

            if (this._ehAllAttributesChanged != null)
            {
                object[] objs = new object[2] { this, e };
                this._ehAllAttributesChanged.Invoke(objs);
            }
        }


        /// <summary>
        /// A null argument throws. Only the four standard drawing attributes trigger a repaint; any
        /// other key just reaches the AttributeChanged handlers.
        /// </summary>
        protected virtual void OnAttributeChanged(GfxCellAttributesEventArgs e)
        {
            if (e == null)
            {
                throw(new ArgumentNullException("e"));
            }

            if (e.Attribute == StandardCellAttributes.FORE_COLOR
                || e.Attribute == StandardCellAttributes.BACK_COLOR
                || e.Attribute == StandardCellAttributes.FONT
                || e.Attribute == StandardCellAttributes.CURSOR)
            {
                this.Invalidate();
            }

            if (this._ehAttributeChanged != null)
            {
                object[] objs = new object[2] { this, e };
                this._ehAttributeChanged.Invoke(objs);
            }
        }


        /// <summary>
        /// Adapter matching the GfxCellAttributesEventHandler signature. It forwards to the virtual
        /// overload so that subclass overrides see every attribute change.
        /// </summary>
        private void OnAttributeChanged(object sender, GfxCellAttributesEventArgs e)
        {
            OnAttributeChanged(e);
        }


        /// <summary>
        /// Raised via RaiseCellAdded, which has already invalidated the cell; handlers receive this
        /// cell as sender, while the args carry whatever the collection put in them.
        /// </summary>
        protected virtual void OnCellAdded(GfxCellEventArgs e)
        {
            if (this._ehCellAdded != null)
            {
                object[] objs = new object[2] { this, e };
                this._ehCellAdded.Invoke(objs);
            }
        }


        protected virtual void OnCellRemoved(GfxCellEventArgs e)
        {
            if (this._ehCellRemoved != null)
            {
                object[] objs = new object[2] { this, e };
                this._ehCellRemoved.Invoke(objs);
            }
        }


        protected virtual void OnClick(EventArgs e)
        {
            if (this._ehClick != null)
            {
                object[] objs = new object[2] { this, e };
                this._ehClick.Invoke(objs);
            }
        }


        protected virtual void OnDoubleClick(EventArgs e)
        {
            if (this._ehDoubleClick != null)
            {
                object[] objs = new object[2] { this, e };
                this._ehDoubleClick.Invoke(objs);
            }
        }


        /// <summary>
        /// Raised only from the LocalEnabled setter, and only when the effective Enabled value
        /// changed; descendants whose effective state flips with it get no event.
        /// </summary>
        protected virtual void OnEnabledChanged(EventArgs e)
        {
            if (this._ehEnabledChanged != null)
            {
                object[] objs = new object[2] { this, e };
                this._ehEnabledChanged.Invoke(objs);
            }
        }


        protected virtual void OnEnter(EventArgs e)
        {
            if (this._ehEnter != null)
            {
                object[] objs = new object[2] { this, e };
                this._ehEnter.Invoke(objs);
            }
        }


        protected virtual void OnGotFocus(EventArgs e)
        {
            if (this._ehGotFocus != null)
            {
                object[] objs = new object[2] { this, e };
                this._ehGotFocus.Invoke(objs);
            }
        }


        protected virtual void OnKeyDown(KeyEventArgs e)
        {
            if (this._ehKeyDown != null)
            {
                object[] objs = new object[2] { this, e };
                this._ehKeyDown.Invoke(objs);
            }
        }


        protected virtual void OnKeyPress(KeyPressEventArgs e)
        {
            if (this._ehKeyPress != null)
            {
                object[] objs = new object[2] { this, e };
                this._ehKeyPress.Invoke(objs);
            }
        }


        protected virtual void OnKeyUp(KeyEventArgs e)
        {
            if (this._ehKeyUp != null)
            {
                object[] objs = new object[2] { this, e };
                this._ehKeyUp.Invoke(objs);
            }
        }


        protected virtual void OnLeave(EventArgs e)
        {
            if (this._ehLeave != null)
            {
                object[] objs = new object[2] { this, e };
                this._ehLeave.Invoke(objs);
            }
        }


        /// <summary>
        /// Raised from the Location setter after the move and both repaint requests, so handlers
        /// see the new position.
        /// </summary>
        protected virtual void OnLocationChanged(EventArgs e)
        {
            if (this._ehLocationChanged != null)
            {
                object[] objs = new object[2] { this, e };
                this._ehLocationChanged.Invoke(objs);
            }
        }


        protected virtual void OnLostFocus(EventArgs e)
        {
            if (this._ehLostFocus != null)
            {
                object[] objs = new object[2] { this, e };
                this._ehLostFocus.Invoke(objs);
            }
        }


        protected virtual void OnMouseDown(MouseEventArgs e)
        {
            if (this._ehMouseDown != null)
            {
                object[] objs = new object[2] { this, e };
                this._ehMouseDown.Invoke(objs);
            }
        }


        protected virtual void OnMouseEnter(EventArgs e)
        {
            if (this._ehMouseEnter != null)
            {
                object[] objs = new object[2] { this, e };
                this._ehMouseEnter.Invoke(objs);
            }
        }


        protected virtual void OnMouseLeave(EventArgs e)
        {
            if (this._ehMouseLeave != null)
            {
                object[] objs = new object[2] { this, e };
                this._ehMouseLeave.Invoke(objs);
            }
        }


        protected virtual void OnMouseMove(MouseEventArgs e)
        {
            if (this._ehMouseMove != null)
            {
                object[] objs = new object[2] { this, e };
                this._ehMouseMove.Invoke(objs);
            }
        }


        protected virtual void OnMouseUp(MouseEventArgs e)
        {
            if (this._ehMouseUp != null)
            {
                object[] objs = new object[2] { this, e };
                this._ehMouseUp.Invoke(objs);
            }
        }


        protected virtual void OnNameChanged(EventArgs e)
        {
            if (this._ehNameChanged != null)
            {
                object[] objs = new object[2] { this, e };
                this._ehNameChanged.Invoke(objs);
            }
        }


        /// <summary>
        /// The three paint layers are separate events reached only through their Raise methods;
        /// this class draws nothing itself, and the order of the layers is set by whoever calls
        /// those methods.
        /// </summary>
        protected virtual void OnPaintAboveCellLayer(PaintEventArgs e)
        {
            if (this._ehPaintAboveCellLayer != null)
            {
                object[] objs = new object[2] { this, e };
                this._ehPaintAboveCellLayer.Invoke(objs);
            }
        }

        protected virtual void OnPaintBelowCellLayer(PaintEventArgs e)
        {
            if (this._ehPaintBelowCellLayer != null)
            {
                object[] objs = new object[2] { this, e };
                this._ehPaintBelowCellLayer.Invoke(objs);
            }
        }


        protected virtual void OnPaintCellLayer(PaintEventArgs e)
        {
            if (this._ehPaintCellLayer != null)
            {
                object[] objs = new object[2] { this, e };
                this._ehPaintCellLayer.Invoke(objs);
            }
        }


        /// <summary>
        /// Raised from the Container setter only when the owning cell actually differs before and
        /// after the change.
        /// </summary>
        protected virtual void OnParentChanged(EventArgs e)
        {
            if (this._ehParentChanged != null)
            {
                object[] objs = new object[2] { this, e };
                this._ehParentChanged.Invoke(objs);
            }
        }


        /// <summary>
        /// Raised via RaiseSelectedChanged, not from the Selected setter, which only forwards the
        /// request to the control.
        /// </summary>
        protected virtual void OnSelectedChanged(EventArgs e)
        {
            if (this._ehSelectedChanged != null)
            {
                object[] objs = new object[2] { this, e };
                this._ehSelectedChanged.Invoke(objs);
            }
        }


        protected virtual void OnSizeChanged(EventArgs e)
        {
            if (this._ehSizeChanged != null)
            {
                object[] objs = new object[2] { this, e };
                this._ehSizeChanged.Invoke(objs);
            }
        }


        protected virtual void OnTagChanged(EventArgs e)
        {
            if (this._ehTagChanged != null)
            {
                object[] objs = new object[2] { this, e };
                this._ehTagChanged.Invoke(objs);
            }
        }


        /// <summary>
        /// The args hold both the old and new text, captured by the Text setter before the field is
        /// overwritten.
        /// </summary>
        protected virtual void OnTextChanged(GfxCellTextChangedEventArgs e)
        {
            if (this._ehTextChanged != null)
            {
                object[] objs = new object[2] { this, e };
                this._ehTextChanged.Invoke(objs);
            }
        }


        protected virtual void OnVisibleChanged(EventArgs e)
        {
            if (this._ehVisibleChanged != null)
            {
                object[] objs = new object[2] { this, e };
                this._ehVisibleChanged.Invoke(objs);
            }
        }


        /// <summary>
        /// Unlike Invalidate, the coordinate conversions throw InvalidOperationException on a
        /// detached cell, because no control is there to do the mapping.
        /// </summary>
        public Point PointToCanvas(Point point)
        {
            if (this.Control == null)
            {
                throw(new InvalidOperationException("This cell is not associated with a control."));
            }
            return this.Control.PointToCanvas(this, point);
        }


        public Point PointToCell(Point point)
        {
            if (this.Control == null)
            {
                throw(new InvalidOperationException("This cell is not associated with a control."));
            }
            return this.Control.PointToCell(this, point);
        }


        /// <summary>
        /// Internal entry points for other types in the assembly. CellAdded, CellRemoved, Enter,
        /// Leave and SelectedChanged queue a repaint before handlers run; the others only notify.
        /// </summary>
        internal void RaiseCellAdded(GfxCellEventArgs e)
        {
            this.Invalidate();
            this.OnCellAdded(e);
        }


        internal void RaiseCellRemoved(GfxCellEventArgs e)
        {
            this.Invalidate();
            this.OnCellRemoved(e);
        }


        internal void RaiseClick(EventArgs e)
        {
            this.OnClick(e);
        }


        internal void RaiseDoubleClick(EventArgs e)
        {
            this.OnDoubleClick(e);
        }


        /// <summary>
        /// The repaint is requested before Enter handlers run, so the cell is redrawn even if a
        /// handler changes nothing.
        /// </summary>
        internal void RaiseEnter(EventArgs e)
        {
            this.Invalidate();
            this.OnEnter(e);
        }


        internal void RaiseGotFocus(EventArgs e)
        {
            this.OnGotFocus(e);
        }


        internal void RaiseKeyDown(KeyEventArgs e)
        {
            this.OnKeyDown(e);
        }


        internal void RaiseKeyPress(KeyPressEventArgs e)
        {
            this.OnKeyPress(e);
        }


        internal void RaiseKeyUp(KeyEventArgs e)
        {
            this.OnKeyUp(e);
        }


        internal void RaiseLeave(EventArgs e)
        {
            this.Invalidate();
            this.OnLeave(e);
        }


        internal void RaiseLostFocus(EventArgs e)
        {
            this.OnLostFocus(e);
        }


        internal void RaiseMouseDown(MouseEventArgs e)
        {
            this.OnMouseDown(e);
        }


        internal void RaiseMouseEnter(EventArgs e)
        {
            this.OnMouseEnter(e);
        }


        internal void RaiseMouseLeave(EventArgs e)
        {
            this.OnMouseLeave(e);
        }


        internal void RaiseMouseMove(MouseEventArgs e)
        {
            this.OnMouseMove(e);
        }


        internal void RaiseMouseUp(MouseEventArgs e)
        {
            this.OnMouseUp(e);
        }


        internal void RaisePaintAboveCellLayer(PaintEventArgs e)
        {
            this.OnPaintAboveCellLayer(e);
        }


        internal void RaisePaintBelowCellLayer(PaintEventArgs e)
        {
            this.OnPaintBelowCellLayer(e);
        }


        internal void RaisePaintCellLayer(PaintEventArgs e)
        {
            this.OnPaintCellLayer(e);
        }


        internal void RaiseSelectedChanged(EventArgs e)
        {
            this.Invalidate();
            this.OnSelectedChanged(e);
        }


        /// <summary>
        /// Same contract as PointToCanvas: throws when detached, otherwise the control does the
        /// mapping.
        /// </summary>
        public Rectangle RectangleToCanvas(Rectangle rectangle)
        {
            if (this.Control == null)
            {
                throw(new InvalidOperationException("This cell is not associated with a control."));
            }
            return this.Control.RectangleToCanvas(this, rectangle);
        }


        public Rectangle RectangleToCell(Rectangle rectangle)
        {
            if (this.Control == null)
            {
                throw(new InvalidOperationException("This cell is not associated with a control."));
            }
            return this.Control.RectangleToCell(this, rectangle);
        }


        /// <summary>
        /// Queues this cell's repaint and then asks the control to process it, so the drawing
        /// happens before the call returns rather than later.
        /// </summary>
        public void Refresh()
        {
            this.Invalidate();
            this.Update();
        }


        /// <summary>
        /// Acts on the owning control as a whole, not only on this cell's area; detached cells do
        /// nothing.
        /// </summary>
        public void Update()
        {
            if (this.Control != null)
                this.Control.Update();
        }

        #endregion


        #region	Public Properties

        /// <summary>
        /// Same size as Bounds, but placed at AbsoluteLocation.
        /// </summary>
        public Rectangle AbsoluteBounds
        {
            get
            {
                return new Rectangle(this.AbsoluteLocation, this.Size);
            }
        }


        /// <summary>
        /// Adds every ancestor's Location to this one, including the top-level cell's own. For a
        /// grandparent at (100,0), a parent at (20,20) and this cell at (5,10), the result is
        /// (125,30).
        /// </summary>
        public Point AbsoluteLocation
        {
            get
            {
                Point pointResult = this.Location;
                for (GfxCell parent = this.Parent; parent != null; parent = parent.Parent)
                {
                    pointResult.X += parent.Location.X;
                    pointResult.Y += parent.Location.Y;
                }

                return pointResult;
            }
        }


        public GfxCellAttributes Attributes
        {
            get
            {
                return this._attributes;
            }

            // A null value throws. Assigning the current set again changes nothing. Otherwise the
            // handler moves to the new set, so edits to the old one are no longer seen; removal
            // works with a new delegate because .NET delegates compare by target and method.
            set
            {
                if (value == null)
                {
                    throw(new ArgumentNullException());
                }
                if (value != this._attributes)
                {
                    this._attributes.Changed -= new GfxCellAttributesEventHandler(this.OnAttributeChanged);
                    this._attributes = value;
                    this._attributes.Changed += new GfxCellAttributesEventHandler(this.OnAttributeChanged);
                    // Raised after the swap so handlers and the repaint see the new set.
                    this.OnAllAttributesChanged(EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// A null from the instance set, whether unset or stored as null, falls back to the shared
        /// defaults, so null cannot override a default value.
        /// </summary>
        private object GetAttribute(object key)
        {
            object obj = this._attributes[key];
            if (obj == null)
            {
                obj = DEFAULT_ATTRIBUTES[key];
            }
            return obj;
        }

        protected Color BackColor
        {
            get
            {
                return (Color) this.GetAttribute(StandardCellAttributes.BACK_COLOR);
            }
        }

        /// <summary>
        /// Read straight from the relative bounds: Y plus Height, 20 + 70 = 90 by default.
        /// </summary>
        public int Bottom
        {
            get
            {
                return this._bounds.Bottom;
            }
        }


        public Rectangle Bounds
        {
            get
            {
                return this._bounds;
            }

            // Applies Location before Size, each through its own setter. A change to both raises
            // LocationChanged and then SizeChanged and requests four repaints; unchanged parts
            // raise nothing.
            set
            {
                this.Location = value.Location;
                this.Size = value.Size;
            }
        }


        public GfxCellCollection Cells
        {
            get
            {
                return this._cells;
            }
        }


        internal GfxCellCollection Container
        {
            get
            {
                return this._container;
            }

            // Parent is compared before and after rather than the collections. Moving between two
            // collections with the same owning cell, or between collections with no owning cell,
            // raises no ParentChanged, even though Control may change.
            set
            {
                GfxCell previousParent = this.Parent;
                this._container = value;

                if (this.Parent != previousParent)
                    OnParentChanged(EventArgs.Empty);
            }
        }

        public abstract Size PreferredSize
        {
            get;
        }

        /// <summary>
        /// Walks from the control's focused cell upward, so the result is true when this cell is
        /// focused or is an ancestor of the focused cell; detached cells return false.
        /// </summary>
        public bool ContainsFocus
        {
            get
            {
                if (this.Control != null)
                {
                    for (GfxCell focusedCell = this.Control.FocusedCell; focusedCell != null; focusedCell = focusedCell.Parent)
                    {
                        if (focusedCell == this)
                            return true;
                    }
                }

                return false;
            }
        }


        /// <summary>
        /// Resolved on every access by climbing to the top-level cell and asking its container for
        /// the owning control, so the cost grows with depth. A subtree whose root has no container
        /// yields null, which turns Invalidate, Focus, Update and Selected into no-ops.
        /// </summary>
        public GfxEdControl Control
        {
            get
            {
                GfxCell topLevel = this.TopLevelParent;
                if (topLevel != null && topLevel.Container != null)
                {
                    return topLevel.Container.OwningControl;
                }

                return null;
            }
        }


        public abstract Rectangle DisplayRectangle
        {
            get;
        }


        /// <summary>
        /// Returns a clone each time, so editing the result does not change the shared fallback
        /// values.
        /// </summary>
        public static GfxCellAttributes DefaultAttributes
        {
            get
            {
                return (GfxCellAttributes) DEFAULT_ATTRIBUTES.Clone();
            }
        }


        /// <summary>
        /// Recursive over ancestors: a cell with LocalEnabled true still reports false when any
        /// ancestor is locally disabled.
        /// </summary>
        public bool Enabled
        {
            get
            {
                if (this.Parent != null && this.Parent.Enabled == false)
                    return false;

                return this._bEnabled;
            }
        }


        public bool Focused
        {
            get
            {
                if (this.Control == null)
                    return false;

                return (this.Control.FocusedCell == this);
            }
        }   

        protected Font Font
        {
            get
            {
                return (Font) this.GetAttribute(StandardCellAttributes.FONT);
            }
        }

        protected Color ForeColor
        {
            get
            {
                return (Color) this.GetAttribute(StandardCellAttributes.FORE_COLOR);
            }
        }

        public bool HasChildren
        {
            get
            {
                // Counts direct children only.
                return (_cells.Count > 0);
            }
        }
        

        public int Height
        {
            get
            {
                return this.Size.Height;
            }

            // Keeps the width and goes through the Size setter, so change checks, repaints and
            // SizeChanged apply.
            set
            {
                this.Size = new Size(this.Size.Width, value);
            }
        }


        public int Left
        {
            get
            {
                return this.Location.X;
            }

            // Keeps Y and goes through the Location setter for the same change checks and events.
            set
            {
                this.Location = new Point(value, this.Location.Y);
            }
        }


        public bool LocalEnabled
        {
            get
            {
                return this._bEnabled;
            }

            // The effective Enabled value is compared before and after, so the event and repaint
            // fire only on a real change. With a disabled parent, setting this flag to false
            // changes nothing visible and raises nothing.
            set
            {
                bool bEnabled = this.Enabled;

                this._bEnabled = value;

                if (this.Enabled != bEnabled)
                {
                    this.Invalidate();
                    OnEnabledChanged(EventArgs.Empty);
                }
            }
        }


        public bool LocalVisible
        {
            get
            {
                return this._bVisible;
            }

            // Same rule as LocalEnabled: the event fires only when the inherited Visible result
            // changes.
            set
            {
                bool bVisible = this.Visible;

                this._bVisible = value;

                if (this.Visible != bVisible)
                {
                    this.Invalidate();
                    OnVisibleChanged(EventArgs.Empty);
                }
            }
        }
        

        public Point Location
        {
            get
            {
                return this._bounds.Location;
            }

            // Invalidate runs before and after the move, so the cell is invalidated at both its
            // old and its new position; an equal point returns without any repaint or event.
            set
            {
                if (value != this._bounds.Location)
                {
                    this.Invalidate();
                    this._bounds.Location = value;
                    this.Invalidate();
                    this.OnLocationChanged(EventArgs.Empty);
                }
            }
        }
        

        public string Name
        {
            get
            {
                return this._stName;
            }

            set
            {
                // String inequality compares by value, so assigning an equal string raises no
                // NameChanged; null and empty count as different.
                if (value != this._stName)
                {
                    this._stName = value;
                    this.OnNameChanged(EventArgs.Empty);
                }
            }
        }


        /// <summary>
        /// Null both for a detached cell and for one whose container has no owning cell, as with a
        /// top-level collection.
        /// </summary>
        public GfxCell Parent
        {
            get
            {
                if (this._container == null)
                    return null;

                return this._container.OwningCell;
            }
        }


        public int Right
        {
            // X plus Width: 20 + 150 = 170 for the default bounds.
            get {return this._bounds.Right;}
        }

        
        /// <summary>
        /// Selection state is kept by the control, so a detached cell reads false and ignores
        /// assignments.
        /// </summary>
        public bool Selected
        {
            get
            {
                if (this.Control == null)
                    return false;

                return (this.Control.IsCellSelected(this));
            }
    
            set
            {
                if (this.Control != null)
                    this.Control.SelectCell(this, value);
            }
        }  


        public Size Size
        {
            get
            {
                return this._bounds.Size;
            }

            // Same bracketing as Location: the old and new extents are both invalidated, and an
            // equal size does nothing.
            set
            {
                if (value != this._bounds.Size)
                {
                    this.Invalidate();
                    this._bounds.Size = value;
                    this.Invalidate();
                    this.OnSizeChanged(EventArgs.Empty);
                }
            }
        }


        public object Tag
        {
            get
            {
                return this._tag;
            }

            set
            {
                // Objects compare by reference here, so assigning a freshly boxed 5 twice raises
                // TagChanged both times.
                if (value != this._tag)
                {
                    this._tag = value;
                    OnTagChanged(EventArgs.Empty);
                }
            }
        }


        public string Text
        {
            get
            {
                return this._stText;
            }

            set
            {
                // String comparison by value; the previous text is saved before the field is
                // overwritten so the event args can report it.
                if (value != this._stText)
                {
                    string stPrevious   = this._stText;
                    this._stText        = value;
                    OnTextChanged(new GfxCellTextChangedEventArgs(this, stPrevious, value));
                }
            }
        }


        public int Top
        {
            get
            {
                return this.Location.Y;
            }

            // Keeps X and goes through the Location setter.
            set
            {
                this.Location = new Point(this.Location.X, value);
            }        
        }


        /// <summary>
        /// Recurses up the Parent chain; a cell with no parent is its own top-level parent.
        /// </summary>
        public GfxCell TopLevelParent
        {
            get
            {
                if (this.Parent == null)
                    return this;

                return this.Parent.TopLevelParent;
            }
        }

        public abstract bool UserCanMove
        {
            get;
        }


        public abstract bool UserCanResize
        {
            get;
        }


        public abstract bool UserCanSelect
        {
            get;
        }


        /// <summary>
        /// Defaults to UserCanSelect; subclasses can narrow keyboard selection without changing
        /// mouse selection.
        /// </summary>
        public virtual bool UserCanSelectByKeyboard
        {
            get {return this.UserCanSelect;}
        }


        /// <summary>
        /// Like Enabled, hidden if any ancestor is hidden, whatever LocalVisible says.
        /// </summary>
        public bool Visible
        {
            get
            {
                if (this.Parent != null && this.Parent.Visible == false)
                    return false;

                return this._bVisible;
            }
        }


        public int Width
        {
            get
            {
                return this.Size.Width;
            }

            // Keeps the height and goes through the Size setter.
            set
            {
                this.Size = new Size(value, this.Size.Height);
            }
        }

        #endregion


        #region	Events

        /// <summary>
        /// Every event below stores its handlers in its own field through CombineUnique and Remove,
        /// and the matching On method invokes them with an array of this cell and the args.
        /// </summary>
        public event EventHandler AllAttributesChanged
        {
            add      {this._ehAllAttributesChanged = WeakMulticastDelegate.CombineUnique(this._ehAllAttributesChanged, value);}
            remove   {this._ehAllAttributesChanged = WeakMulticastDelegate.Remove(this._ehAllAttributesChanged, value);}
        }


        public event GfxCellAttributesEventHandler AttributeChanged
        {
            add      {this._ehAttributeChanged = WeakMulticastDelegate.CombineUnique(this._ehAttributeChanged, value);}
            remove   {this._ehAttributeChanged = WeakMulticastDelegate.Remove(this._ehAttributeChanged, value);}
        }


        public event GfxCellEventHandler CellAdded
        {
            add      {this._ehCellAdded = WeakMulticastDelegate.CombineUnique(this._ehCellAdded, value);}
            remove   {this._ehCellAdded = WeakMulticastDelegate.Remove(this._ehCellAdded, value);}
        }


        public event GfxCellEventHandler CellRemoved
        {
            add      {this._ehCellRemoved = WeakMulticastDelegate.CombineUnique(this._ehCellRemoved, value);}
            remove   {this._ehCellRemoved = WeakMulticastDelegate.Remove(this._ehCellRemoved, value);}
        }


        public event EventHandler Click
        {
            add      {this._ehClick = WeakMulticastDelegate.CombineUnique(this._ehClick, value);}
            remove   {this._ehClick = WeakMulticastDelegate.Remove(this._ehClick, value);}
        }


        public event EventHandler DoubleClick
        {
            add      {this._ehDoubleClick = WeakMulticastDelegate.CombineUnique(this._ehDoubleClick, value);}
            remove   {this._ehDoubleClick = WeakMulticastDelegate.Remove(this._ehDoubleClick, value);}
        }


        public event EventHandler EnabledChanged
        {
            add      {this._ehEnabledChanged = WeakMulticastDelegate.CombineUnique(this._ehEnabledChanged, value);}
            remove   {this._ehEnabledChanged = WeakMulticastDelegate.Remove(this._ehEnabledChanged, value);}
        }


        public event EventHandler Enter
        {
            add      {this._ehEnter = WeakMulticastDelegate.CombineUnique(this._ehEnter, value);}
            remove   {this._ehEnter = WeakMulticastDelegate.Remove(this._ehEnter, value);}
        }


        public event EventHandler GotFocus
        {
            add      {this._ehGotFocus = WeakMulticastDelegate.CombineUnique(this._ehGotFocus, value);}
            remove   {this._ehGotFocus = WeakMulticastDelegate.Remove(this._ehGotFocus, value);}
        }


        public event KeyEventHandler KeyDown
        {
            add      {this._ehKeyDown = WeakMulticastDelegate.CombineUnique(this._ehKeyDown, value);}
            remove   {this._ehKeyDown = WeakMulticastDelegate.Remove(this._ehKeyDown, value);}
        }


        public event KeyPressEventHandler KeyPress
        {
            add      {this._ehKeyPress = WeakMulticastDelegate.CombineUnique(this._ehKeyPress, value);}
            remove   {this._ehKeyPress = WeakMulticastDelegate.Remove(this._ehKeyPress, value);}
        }


        public event KeyEventHandler KeyUp
        {
            add      {this._ehKeyUp = WeakMulticastDelegate.CombineUnique(this._ehKeyUp, value);}
            remove   {this._ehKeyUp = WeakMulticastDelegate.Remove(this._ehKeyUp, value);}
        }


        public event EventHandler Leave
        {
            add      {this._ehLeave = WeakMulticastDelegate.CombineUnique(this._ehLeave, value);}
            remove   {this._ehLeave = WeakMulticastDelegate.Remove(this._ehLeave, value);}
        }


        public event EventHandler LocationChanged
        {
            add      {this._ehLocationChanged = WeakMulticastDelegate.CombineUnique(this._ehLocationChanged, value);}
            remove   {this._ehLocationChanged = WeakMulticastDelegate.Remove(this._ehLocationChanged, value);}
        }


        public event EventHandler LostFocus
        {
            add      {this._ehLostFocus = WeakMulticastDelegate.CombineUnique(this._ehLostFocus, value);}
            remove   {this._ehLostFocus = WeakMulticastDelegate.Remove(this._ehLostFocus, value);}
        }


        public event MouseEventHandler MouseDown
        {
            add      {this._ehMouseDown = WeakMulticastDelegate.CombineUnique(this._ehMouseDown, value);}
            remove   {this._ehMouseDown = WeakMulticastDelegate.Remove(this._ehMouseDown, value);}
        }


        public event EventHandler MouseEnter
        {
            add      {this._ehMouseEnter = WeakMulticastDelegate.CombineUnique(this._ehMouseEnter, value);}
            remove   {this._ehMouseEnter = WeakMulticastDelegate.Remove(this._ehMouseEnter, value);}
        }


        public event EventHandler MouseLeave
        {
            add      {this._ehMouseLeave = WeakMulticastDelegate.CombineUnique(this._ehMouseLeave, value);}
            remove   {this._ehMouseLeave = WeakMulticastDelegate.Remove(this._ehMouseLeave, value);}
        }


        public event MouseEventHandler MouseMove
        {
            add      {this._ehMouseMove = WeakMulticastDelegate.CombineUnique(this._ehMouseMove, value);}
            remove   {this._ehMouseMove = WeakMulticastDelegate.Remove(this._ehMouseMove, value);}
        }


        public event MouseEventHandler MouseUp
        {
            add      {this._ehMouseUp = WeakMulticastDelegate.CombineUnique(this._ehMouseUp, value);}
            remove   {this._ehMouseUp = WeakMulticastDelegate.Remove(this._ehMouseUp, value);}
        }


        public event EventHandler NameChanged
        {
            add      {this._ehNameChanged = WeakMulticastDelegate.CombineUnique(this._ehNameChanged, value);}
            remove   {this._ehNameChanged = WeakMulticastDelegate.Remove(this._ehNameChanged, value);}
        }

 
        public event PaintEventHandler PaintAboveCellLayer
        {
            add      {this._ehPaintAboveCellLayer = WeakMulticastDelegate.CombineUnique(this._ehPaintAboveCellLayer, value);}
            remove   {this._ehPaintAboveCellLayer = WeakMulticastDelegate.Remove(this._ehPaintAboveCellLayer, value);}
        }


        public event PaintEventHandler PaintBelowCellLayer
        {
            add      {this._ehPaintBelowCellLayer = WeakMulticastDelegate.CombineUnique(this._ehPaintBelowCellLayer, value);}
            remove   {this._ehPaintBelowCellLayer = WeakMulticastDelegate.Remove(this._ehPaintBelowCellLayer, value);}
        }


        public event PaintEventHandler PaintCellLayer
        {
            add      {this._ehPaintCellLayer = WeakMulticastDelegate.CombineUnique(this._ehPaintCellLayer, value);}
            remove   {this._ehPaintCellLayer = WeakMulticastDelegate.Remove(this._ehPaintCellLayer, value);}
        }


        public event EventHandler ParentChanged
        {
            add      {this._ehParentChanged = WeakMulticastDelegate.CombineUnique(this._ehParentChanged, value);}
            remove   {this._ehParentChanged = WeakMulticastDelegate.Remove(this._ehParentChanged, value);}
        }


        public event EventHandler SelectedChanged
        {
            add      {this._ehSelectedChanged = WeakMulticastDelegate.CombineUnique(this._ehSelectedChanged, value);}
            remove   {this._ehSelectedChanged = WeakMulticastDelegate.Remove(this._ehSelectedChanged, value);}
        }


        public event EventHandler SizeChanged
        {
            add      {this._ehSizeChanged = WeakMulticastDelegate.CombineUnique(this._ehSizeChanged, value);}
            remove   {this._ehSizeChanged = WeakMulticastDelegate.Remove(this._ehSizeChanged, value);}
        }

        
        public event EventHandler TagChanged
        {
            add      {this._ehTagChanged = WeakMulticastDelegate.CombineUnique(this._ehTagChanged, value);}
            remove   {this._ehTagChanged = WeakMulticastDelegate.Remove(this._ehTagChanged, value);}
        }


        /// <summary>
        /// Uses the generic EventHandler with GfxCellTextChangedEventArgs, so handlers receive the
        /// old and new text together.
        /// </summary>
        public event EventHandler<GfxCellTextChangedEventArgs> TextChanged
        {
            add      {this._ehTextChanged = WeakMulticastDelegate.CombineUnique(this._ehTextChanged, value);}
            remove   {this._ehTextChanged = WeakMulticastDelegate.Remove(this._ehTextChanged, value);}
        }


        public event EventHandler VisibleChanged
        {
            add      {this._ehVisibleChanged = WeakMulticastDelegate.CombineUnique(this._ehVisibleChanged, value);}
            remove   {this._ehVisibleChanged = WeakMulticastDelegate.Remove(this._ehVisibleChanged, value);}
        }

        #endregion
    }

    #endregion
}
