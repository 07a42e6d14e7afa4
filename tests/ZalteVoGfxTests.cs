/*
 * Drives a GfxEdControl with real cells but no window. The nested Editor feeds mouse events
 * through the protected handlers, and Cell places a cell into any cell collection. The tests cover
 * hit testing, zoom mapping, selection and its change event, removal, rubber-band selection,
 * neighbor search, inline text editing and paged printing.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using ZalteVo;

namespace Tests
{
    /// <summary>
    /// Each test builds its own editor, so no state carries over between tests.
    /// </summary>
    public class ZalteVoGfxTests
    {
        // The mouse reaches the editor through its protected handlers, as WinForms calls them.
        class Editor : GfxEdControl
        {
            public void Press(Point p) { OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, p.X, p.Y, 0)); }
            public void Drag(Point p) { OnMouseMove(new MouseEventArgs(MouseButtons.Left, 0, p.X, p.Y, 0)); }
            public void Release(Point p) { OnMouseUp(new MouseEventArgs(MouseButtons.Left, 1, p.X, p.Y, 0)); }
            /// <summary>
            /// A click is a press and a release at the same point, with no move in between.
            /// </summary>
            public void Click(Point p) { Press(p); Release(p); }
        }

        /// <summary>
        /// Bounds are relative to the collection's owner: a child at 10,10 inside a box at 20,20
        /// sits at 30,30 in absolute terms.
        /// </summary>
        static T Cell<T>(GfxCellCollection into, int x, int y, int w, int h) where T : GfxCell, new()
        {
            T cell = new T();
            cell.Bounds = new Rectangle(x, y, w, h);
            into.Add(cell);
            return cell;
        }

        [Fact]
        public void ClickSelectsAndFocusesTheCellUnderThePointerAtAnyZoom()
        {
            var editor = new Editor { Size = new Size(400, 300) };
            GfxBoxCell box = Cell<GfxBoxCell>(editor.Cells, 20, 20, 150, 80);
            // In absolute terms the text spans x 30 to 160 and y 55 to 85 inside the box at 20 to
            // 170 by 20 to 100.
            GfxTextCell text = Cell<GfxTextCell>(box.Cells, 10, 35, 130, 30);
            int changes = 0;
            editor.SelectionChanged += (s, e) => changes++;
            editor.ZoomFactor = 2f;

            // Canvas point 50,70 is mapped through PointToControl at zoom 2, so it lands inside
            // the text cell.
            editor.Click(editor.PointToControl(new Point(50, 70)));
            Assert.Equal(new GfxCell[] { text }, editor.SelectedCells.ToArray());
            Assert.Same(text, editor.FocusedCell);
            // Focus marks the box as containing focus without selecting it.
            Assert.True(text.Selected && text.Focused && box.ContainsFocus && !box.Selected);
            Assert.Equal(1, changes);

            // Canvas point 190,120 lies outside the box, so the click clears selection and focus
            // and raises one more change.
            editor.Click(editor.PointToControl(new Point(190, 120)));
            Assert.Empty(editor.SelectedCells);
            Assert.Null(editor.FocusedCell);
            Assert.Equal(2, changes);
        }

        [Fact]
        public void HitTestFindsTheDeepestFrontmostVisibleCell()
        {
            var editor = new Editor();
            GfxBoxCell back = Cell<GfxBoxCell>(editor.Cells, 20, 20, 100, 100);
            GfxBoxCell child = Cell<GfxBoxCell>(back.Cells, 10, 10, 20, 20);
            GfxBoxCell front = Cell<GfxBoxCell>(editor.Cells, 70, 70, 100, 100);

            Assert.Equal(new Rectangle(30, 30, 20, 20), child.AbsoluteBounds);
            Assert.Same(child, editor.GetCellAt(new Point(35, 35)));
            Assert.Same(front, editor.GetCellAt(new Point(80, 80)));
            // The cell added later is in front and is listed first; the child at 30 to 50 does not
            // contain 80,80.
            Assert.Equal(new GfxCell[] { front, back }, editor.GetAllCellsAt(new Point(80, 80)).ToArray());
            Assert.Null(editor.GetCellAt(new Point(10, 10)));

            front.LocalVisible = false;
            Assert.Same(back, editor.GetCellAt(new Point(80, 80)));
            // Hiding the parent hides its child as well, so the child is no longer hit.
            back.LocalVisible = false;
            Assert.False(child.Visible);
            Assert.Null(editor.GetCellAt(new Point(35, 35)));
        }

        [Fact]
        public void ZoomScalesTheCanvasAndRejectsNonPositiveFactors()
        {
            var editor = new Editor { Size = new Size(400, 300) };
            GfxBoxCell box = Cell<GfxBoxCell>(editor.Cells, 100, 100, 300, 100);
            Cell<GfxBoxCell>(box.Cells, 300, 100, 100, 100);
            int zoomed = 0;
            editor.ZoomFactorChanged += (s, e) => zoomed++;

            editor.ZoomFactor = 1.5f;
            // The cells extend to 500 by 300, since the child at 300,100 inside the box at 100,100
            // ends at 500,300. Scaled by 1.5 that is 750 by 450, and the expected size is 48 more
            // on each axis.
            Assert.Equal(new Size(798, 498), editor.AutoScrollMinSize);
            Point origin = editor.PointToControl(Point.Empty);
            Point p = editor.PointToControl(new Point(30, 40));
            // 30 and 40 times 1.5 give offsets of 45 and 60 from the origin, and PointToCanvas
            // maps the point back.
            Assert.Equal(new Point(origin.X + 45, origin.Y + 60), p);
            Assert.Equal(new Point(30, 40), editor.PointToCanvas(p));
            Assert.Equal(1, zoomed);

            // A zero factor throws and leaves both the factor and the event count unchanged.
            Assert.Throws<ArgumentOutOfRangeException>(() => editor.ZoomFactor = 0f);
            Assert.Equal(1.5f, editor.ZoomFactor);
            Assert.Equal(1, zoomed);
        }

        [Fact]
        public void SelectionChangedIsRaisedOncePerRealChangeOrOmittedBlock()
        {
            var editor = new Editor();
            GfxBoxCell a = Cell<GfxBoxCell>(editor.Cells, 0, 0, 50, 50);
            GfxBoxCell b = Cell<GfxBoxCell>(editor.Cells, 100, 0, 50, 50);
            int changes = 0;
            editor.SelectionChanged += (s, e) => changes++;

            editor.SelectCell(a, true);
            editor.SelectCell(a, true);
            editor.SelectCell(b, false);
            // Selecting a twice counts once, and deselecting b, which was not selected, raises
            // nothing.
            Assert.Equal(1, changes);

            editor.BeginOmitSelectionChangedEvent();
            editor.SelectCell(b, true);
            editor.SelectCell(a, false);
            // The two changes inside the block are held back and raised as a single event at End.
            Assert.Equal(1, changes);
            editor.EndOmitSelectionChangedEvent();
            Assert.Equal(2, changes);
            Assert.Equal(new GfxCell[] { b }, editor.SelectedCells.ToArray());

            a.Selected = true;
            editor.DeselectAll();
            // Setting a.Selected directly raises the third event, and DeselectAll raises the
            // fourth.
            Assert.Equal(4, changes);
            Assert.Empty(editor.SelectedCells);
        }

        [Fact]
        public void RemovingACellDropsTheSelectionAndFocusOfItsSubtree()
        {
            var editor = new Editor();
            GfxBoxCell parent = Cell<GfxBoxCell>(editor.Cells, 0, 0, 100, 100);
            GfxTextCell child = Cell<GfxTextCell>(parent.Cells, 10, 10, 50, 20);
            child.Selected = true;
            child.Focus();
            Assert.Same(child, editor.FocusedCell);

            // Removing the parent drops its child's selection and focus too.
            editor.Cells.Remove(parent);
            Assert.Empty(editor.SelectedCells);
            Assert.Null(editor.FocusedCell);
            Assert.False(editor.HasCells);
        }

        [Fact]
        public void RubberBandSelectsSelectableTopLevelCellsInsideAndAClickNarrowsIt()
        {
            var editor = new Editor { Size = new Size(600, 400) };
            GfxBoxCell inside1 = Cell<GfxBoxCell>(editor.Cells, 20, 20, 50, 50);
            GfxBoxCell inside2 = Cell<GfxBoxCell>(editor.Cells, 100, 20, 50, 50);
            Cell<GfxBoxCell>(editor.Cells, 250, 20, 100, 50);
            GfxContainerCell group = Cell<GfxContainerCell>(editor.Cells, 20, 100, 150, 80);
            Cell<GfxBoxCell>(group.Cells, 10, 10, 50, 50);

            // The band from 10,10 to 300,200 encloses both small boxes. The box ending at x 350
            // lies partly outside; the container lies inside but is not selected, and its child is
            // not top-level.
            editor.Press(new Point(10, 10));
            editor.Drag(new Point(200, 200));
            editor.Drag(new Point(300, 200));
            editor.Release(new Point(300, 200));
            Assert.Equal(new GfxCell[] { inside1, inside2 }, editor.SelectedCells.OrderBy(c => c.Left).ToArray());

            // A press on a selected cell keeps the selection for dragging; the release narrows it.
            editor.Press(new Point(30, 30));
            Assert.Equal(2, editor.SelectedCells.Count);
            editor.Release(new Point(30, 30));
            Assert.Equal(new GfxCell[] { inside1 }, editor.SelectedCells.ToArray());

            // A click on a cell the user cannot select clears selection and focus.
            editor.Click(new Point(25, 105));
            Assert.Empty(editor.SelectedCells);
            Assert.Null(editor.FocusedCell);
        }

        [Fact]
        public void NeighborSearchPrefersOverlapThenDistanceAndYieldsToTheHandler()
        {
            var editor = new Editor();
            GfxBoxCell start = Cell<GfxBoxCell>(editor.Cells, 100, 100, 50, 50);
            GfxBoxCell offRow = Cell<GfxBoxCell>(editor.Cells, 160, 300, 50, 50);
            GfxBoxCell farInRow = Cell<GfxBoxCell>(editor.Cells, 400, 120, 50, 50);
            GfxBoxCell above = Cell<GfxBoxCell>(editor.Cells, 110, 0, 30, 30);
            Cell<GfxContainerCell>(editor.Cells, 200, 100, 50, 50);

            // farInRow overlaps start's rows 100 to 150 and wins over the nearer offRow; the
            // container at x 200 is skipped.
            Assert.Same(farInRow, editor.GetSelectableRightNeighborCell(start));
            Assert.Same(above, editor.GetSelectableTopNeighborCell(start));
            Assert.Same(offRow, editor.GetSelectableBottomNeighborCell(start));
            Assert.Null(editor.GetSelectableLeftNeighborCell(start));
            Assert.Same(start, editor.GetSelectableRightNeighborCell(null));

            GfxBoxCell nearInRow = Cell<GfxBoxCell>(editor.Cells, 300, 90, 50, 50);
            // nearInRow also overlaps start's rows and is closer than farInRow, so it now wins.
            Assert.Same(nearInRow, editor.GetSelectableRightNeighborCell(start));

            // A non-null result from the handler replaces the built-in choice; null keeps it.
            editor.NeighborCellHandler = (cell, direction, alternative) => direction == GfxDirection.Left ? above : null;
            Assert.Same(above, editor.GetSelectableLeftNeighborCell(start));
            Assert.Same(nearInRow, editor.GetSelectableRightNeighborCell(start));
        }

        [Fact]
        public void TextCellEditCommitsOrDiscardsTheInlineText()
        {
            var editor = new Editor();
            GfxTextCell text = Cell<GfxTextCell>(editor.Cells, 10, 10, 100, 20);
            text.Text = "old";

            Assert.True(text.BeginEdit());
            text.InlineTextBox.Text = "new";
            // EndEdit(false) commits the text and removes the inline TextBox from the editor.
            Assert.True(text.EndEdit(false));
            Assert.Equal("new", text.Text);
            Assert.Null(text.InlineTextBox);
            Assert.Empty(editor.Controls.OfType<TextBox>());

            text.BeginEdit();
            text.InlineTextBox.Text = "dropped";
            text.EndEdit(true);
            Assert.Equal("new", text.Text);

            // A cell that is not editable refuses BeginEdit.
            text.Editable = false;
            Assert.False(text.BeginEdit());
        }

        [Fact]
        public void PrintPagesCoverTheCellsRowByRow()
        {
            var editor = new Editor();
            Cell<GfxBoxCell>(editor.Cells, 0, 0, 2500, 2500);
            var print = new GfxEdPrint(editor);
            int columns, rows;
            // The 2500-unit cell split into 1000-unit pieces needs 3 columns and 3 rows, since
            // 2500 / 1000 rounds up to 3.
            print.GetPageCount(new Rectangle(0, 0, 1000, 1000), new Rectangle(0, 0, 1000, 800), out columns, out rows);
            Assert.Equal(3, columns);
            Assert.Equal(3, rows);

            // PrintPage returns true while more pages follow; starting the count at 1 includes the
            // final call, giving 3 × 3 = 9 pages.
            int pages = 1, consumed;
            using (var bitmap = new Bitmap(10, 10))
            using (Graphics g = Graphics.FromImage(bitmap))
                while (print.PrintPage(g, new Rectangle(0, 0, 1000, 1000), out consumed))
                    pages++;
            Assert.Equal(9, pages);

            // At half scale, the second page's part of the cells starts at the page's corner.
            print = new GfxEdPrint(editor);
            using (var bitmap = new Bitmap(10, 10))
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                print.PrintPage(g, new Rectangle(50, 50, 1000, 1000), 0.5f, out consumed);
                // Resetting between calls means the transform read afterwards belongs to the
                // second page alone.
                g.ResetTransform();
                print.PrintPage(g, new Rectangle(50, 50, 1000, 1000), 0.5f, out consumed);
                var corner = new[] { new PointF(1000, 0) };
                g.Transform.TransformPoints(corner);
                // At half scale, canvas point 1000,0 lands on the page corner 50,50, and the clip
                // covers the second 1000-unit column.
                Assert.Equal(new PointF(50, 50), corner[0]);
                Assert.Equal(new RectangleF(1000, 0, 1000, 1000), g.ClipBounds);
            }
        }
    }
}
