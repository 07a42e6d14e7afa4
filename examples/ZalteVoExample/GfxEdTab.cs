using System.Drawing;
using System.Windows.Forms;
using ZalteVo;

namespace ZalteVoExample
{
    /// <summary>
    /// The graphic editor's tab: boxes with text cells inside them, two of them in an unselectable
    /// container. Click a cell to select it (Ctrl or Shift adds to the selection; a second click
    /// on a text cell edits it), drag on empty canvas to select the top-level boxes inside the
    /// rectangle, and zoom with the button at the bottom right or Ctrl and the mouse wheel.
    /// </summary>
    static class GfxEdTab
    {
        public static TabPage Create()
        {
            GfxEdControl editor = new GfxEdControl();
            editor.Dock = DockStyle.Fill;
            editor.Cells.Add(Box("Sensor", 20, 20, Color.LightYellow));
            editor.Cells.Add(Box("Controller", 240, 20, Color.LightCyan));
            editor.Cells.Add(Box("Motor", 460, 20, Color.LightGreen));
            GfxContainerCell group = new GfxContainerCell();
            group.Bounds = new Rectangle(20, 140, 370, 110);
            group.Cells.Add(Box("Limit switch", 10, 10, Color.MistyRose));
            group.Cells.Add(Box("Display", 210, 10, Color.Lavender));
            editor.Cells.Add(group);
            TabPage page = new TabPage("Graphic editor");
            page.Controls.Add(editor);
            return page;
        }

        private static GfxCell Box(string name, int x, int y, Color color)
        {
            GfxBoxCell box = new GfxBoxCell();
            box.Bounds = new Rectangle(x, y, 150, 80);
            box.Attributes.Define(StandardCellAttributes.BACK_COLOR, color);
            GfxFramedTextCell title = new GfxFramedTextCell();
            title.Bounds = new Rectangle(0, 0, 150, 20);
            title.Text = name;
            title.Attributes.Define(StandardCellAttributes.BACK_COLOR, Color.White);
            box.Cells.Add(title);
            GfxTextCell value = new GfxTextCell();
            value.Bounds = new Rectangle(10, 35, 130, 30);
            value.Text = "0";
            value.Attributes.Define(StandardCellAttributes.BACK_COLOR, color);
            box.Cells.Add(value);
            return box;
        }
    }
}
