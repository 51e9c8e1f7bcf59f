/*
 * Clips controls to rounded rectangles through their Region property. A single helper builds the
 * region from four corner arcs. The panel, button and picture box rebuild it whenever their size
 * changes, and the panel and button also rebuild it when their radius changes. Pixels outside the
 * region are not painted, so the parent shows through the corners.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace WinFormsParallaxEditor.UI
{
    /// <summary>
    /// A double-buffered panel cut to a rounded rectangle, so its BackColor shows as a rounded
    /// fill and the parent shows through the corners.
    /// </summary>
    public class RoundedPanelDoubleBuffered : Panel
    {
        private int customBorderRadius = 5;

        public RoundedPanelDoubleBuffered()
        {
            DoubleBuffered = true;
        }

        public int CustomBorderRadius
        {
            get { return customBorderRadius; }
            // The region is rebuilt at once here and again in OnSizeChanged, so it always matches
            // the current size.
            set { customBorderRadius = value; Region = CreateRoundedRegion(Size, value); }
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            Region = CreateRoundedRegion(Size, customBorderRadius);
        }

        internal static Region CreateRoundedRegion(Size size, int radius)
        {
            // The diameter is capped at the shorter side and kept at 1 or more. For example, a
            // radius of 5 on an 8 by 30 control gives min(10, 8) = 8.
            int diameter = Math.Max(1, Math.Min(radius * 2, Math.Min(size.Width, size.Height)));
            using (var path = new GraphicsPath())
            {
                // The arcs are added clockwise from the top-left corner, and CloseFigure joins the
                // straight edges between them.
                path.AddArc(0, 0, diameter, diameter, 180, 90);
                path.AddArc(size.Width - diameter, 0, diameter, diameter, 270, 90);
                path.AddArc(size.Width - diameter, size.Height - diameter, diameter, diameter, 0, 90);
                path.AddArc(0, size.Height - diameter, diameter, diameter, 90, 90);
                path.CloseFigure();
                return new Region(path);
            }
        }
    }

    public class RoundedButton : Button
    {
        private int cornerRadius = 5;

        public int CornerRadius
        {
            get { return cornerRadius; }
            // Same rule as the panel: the region is rebuilt now and again on every resize.
            set { cornerRadius = value; Region = RoundedPanelDoubleBuffered.CreateRoundedRegion(Size, value); }
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            Region = RoundedPanelDoubleBuffered.CreateRoundedRegion(Size, cornerRadius);
        }
    }

    /// <summary>The project thumbnails in the chooser.</summary>
    public class RoundedPictureBox : PictureBox
    {
        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            // Uses a fixed radius of 10 with no property to change it.
            Region = RoundedPanelDoubleBuffered.CreateRoundedRegion(Size, 10);
        }
    }
}
