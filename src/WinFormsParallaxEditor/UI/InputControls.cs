using System.Drawing;
using System.Windows.Forms;

namespace WinFormsParallaxEditor.UI
{
    public static class UIConstants
    {
        public static readonly Color InputBackground = ColorTranslator.FromHtml("#252525");
        public static readonly Color ButtonBackground = ColorTranslator.FromHtml("#3d3d3d");
        public static readonly Color TextPrimary = Color.White;
    }

    /// <summary>A borderless dark text box, centred inside a rounded input container.</summary>
    public class CustomRoundedTextBox : TextBox
    {
        public CustomRoundedTextBox()
        {
            BorderStyle = BorderStyle.None;
            BackColor = UIConstants.InputBackground;
            ForeColor = UIConstants.TextPrimary;
        }
    }

    /// <summary>A flat dark drop-down whose list items are drawn in the same colours.</summary>
    public class CustomFlatComboBox : ComboBox
    {
        public CustomFlatComboBox()
        {
            FlatStyle = FlatStyle.Flat;
            BackColor = UIConstants.InputBackground;
            ForeColor = UIConstants.TextPrimary;
            DrawMode = DrawMode.OwnerDrawFixed;
        }

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            bool selected = (e.State & DrawItemState.Selected) != 0;
            using (var back = new SolidBrush(selected ? UIConstants.ButtonBackground : BackColor))
                e.Graphics.FillRectangle(back, e.Bounds);
            if (e.Index >= 0)
                TextRenderer.DrawText(e.Graphics, Items[e.Index].ToString(), Font, e.Bounds, ForeColor, TextFormatFlags.VerticalCenter | TextFormatFlags.Left);
        }
    }

    /// <summary>Dark colours for the main window's menu strip and its drop-downs.</summary>
    public class MyMenuRenderer : ToolStripProfessionalRenderer
    {
        public MyMenuRenderer() : base(new DarkMenuColors())
        {
        }

        protected override void OnRenderItemText(ToolStripItemTextRenderEventArgs e)
        {
            e.TextColor = ColorTranslator.FromHtml("#e2e2e2");
            base.OnRenderItemText(e);
        }

        private class DarkMenuColors : ProfessionalColorTable
        {
            public override Color ToolStripDropDownBackground => ColorTranslator.FromHtml("#181818");
            public override Color ImageMarginGradientBegin => ColorTranslator.FromHtml("#181818");
            public override Color ImageMarginGradientMiddle => ColorTranslator.FromHtml("#181818");
            public override Color ImageMarginGradientEnd => ColorTranslator.FromHtml("#181818");
            public override Color MenuBorder => ColorTranslator.FromHtml("#3d3d3d");
            public override Color MenuItemBorder => ColorTranslator.FromHtml("#3d3d3d");
            public override Color MenuItemSelected => ColorTranslator.FromHtml("#3d3d3d");
            public override Color MenuItemSelectedGradientBegin => ColorTranslator.FromHtml("#3d3d3d");
            public override Color MenuItemSelectedGradientEnd => ColorTranslator.FromHtml("#3d3d3d");
            public override Color MenuItemPressedGradientBegin => ColorTranslator.FromHtml("#2a2a2a");
            public override Color MenuItemPressedGradientEnd => ColorTranslator.FromHtml("#2a2a2a");
            public override Color MenuStripGradientBegin => ColorTranslator.FromHtml("#181818");
            public override Color MenuStripGradientEnd => ColorTranslator.FromHtml("#181818");
        }
    }
}
