/*
 * Shared dark colours and three styled controls built on them. The text box and the combo box take
 * their colours from UIConstants in their constructors. The combo box also paints its own items.
 * The menu renderer feeds a private colour table to the professional renderer and forces one text
 * colour on every item.
 */
using System.Drawing;
using System.Windows.Forms;

namespace WinFormsParallaxEditor.UI
{
    /// <summary>
    /// Static colours read by the input controls, so changing one here recolours every control that
    /// uses it.
    /// </summary>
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
            // Owner drawing makes WinForms call OnDrawItem for each item instead of painting the
            // items itself.
            DrawMode = DrawMode.OwnerDrawFixed;
        }

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            // The selected item gets the button colour, and the rest use the control's own
            // BackColor.
            bool selected = (e.State & DrawItemState.Selected) != 0;
            using (var back = new SolidBrush(selected ? UIConstants.ButtonBackground : BackColor))
                e.Graphics.FillRectangle(back, e.Bounds);
            // Index is -1 when there is no item to draw, and then only the background is filled.
            if (e.Index >= 0)
                TextRenderer.DrawText(e.Graphics, Items[e.Index].ToString(), Font, e.Bounds, ForeColor, TextFormatFlags.VerticalCenter | TextFormatFlags.Left);
        }
    }

    /// <summary>Dark colours for the main window's menu strip and its drop-downs.</summary>
    public class MyMenuRenderer : ToolStripProfessionalRenderer
    {
        private static readonly Color MenuText = ColorTranslator.FromHtml("#e2e2e2");

        /// <summary>
        /// The professional renderer takes every menu colour from the table passed here.
        /// </summary>
        public MyMenuRenderer() : base(new DarkMenuColors())
        {
        }

        protected override void OnRenderItemText(ToolStripItemTextRenderEventArgs e)
        {
            // The colour is set before the base call, so the base draws every menu item's text in
            // this one colour whatever the item's own ForeColor is.
            e.TextColor = MenuText;
            base.OnRenderItemText(e);
        }

        private class DarkMenuColors : ProfessionalColorTable
        {
            private static readonly Color Background = ColorTranslator.FromHtml("#181818");
            private static readonly Color Highlight = ColorTranslator.FromHtml("#3d3d3d");
            private static readonly Color Pressed = ColorTranslator.FromHtml("#2a2a2a");

            /// <summary>
            /// Each Begin/Middle/End gradient gets a single colour, so the gradients paint as flat
            /// fills.
            /// </summary>
            public override Color ToolStripDropDownBackground => Background;
            public override Color ImageMarginGradientBegin => Background;
            public override Color ImageMarginGradientMiddle => Background;
            public override Color ImageMarginGradientEnd => Background;
            public override Color MenuStripGradientBegin => Background;
            public override Color MenuStripGradientEnd => Background;
            public override Color MenuBorder => Highlight;
            public override Color MenuItemBorder => Highlight;
            public override Color MenuItemSelected => Highlight;
            public override Color MenuItemSelectedGradientBegin => Highlight;
            public override Color MenuItemSelectedGradientEnd => Highlight;
            public override Color MenuItemPressedGradientBegin => Pressed;
            public override Color MenuItemPressedGradientEnd => Pressed;
        }
    }
}
