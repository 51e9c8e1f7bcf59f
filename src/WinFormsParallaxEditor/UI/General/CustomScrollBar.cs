/*
 * A hand-painted vertical scroll bar. The thumb's size and position are worked out from the range
 * fields on every paint and mouse event. A click on the thumb starts a drag, and mouse moves then
 * map the pointer back to a Value. A click on the track pages by LargeChange. The setters only
 * store their value and repaint.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace WinFormsParallaxEditor.UI.General
{
    /// <summary>
    /// A slim vertical scroll bar drawn by hand. Value runs from Minimum to Maximum, and the thumb
    /// covers LargeChange out of Maximum - Minimum + LargeChange of the track. Scroll is raised
    /// only when the user drags the thumb or clicks the track.
    /// </summary>
    public class CustomScrollBar : Control
    {
        private int minimum;
        private int maximum = 100;
        private int value;
        private int largeChange = 10;
        private bool dragging;
        /// <summary>
        /// The distance from the thumb's top to the point where it was grabbed. Keeping it stops
        /// the thumb from jumping so its top sits under the pointer.
        /// </summary>
        private int dragOffset;

        public event EventHandler Scroll;

        public CustomScrollBar()
        {
            DoubleBuffered = true;
            SetStyle(ControlStyles.ResizeRedraw, true);
            BackColor = ColorTranslator.FromHtml("#2a2a2a");
            ForeColor = Color.Gray;
        }

        public int Minimum
        {
            get { return minimum; }
            set { minimum = value; Invalidate(); }
        }

        public int Maximum
        {
            get { return maximum; }
            // Changing Minimum or Maximum does not clamp the current Value again.
            set { maximum = value; Invalidate(); }
        }

        public int LargeChange
        {
            get { return largeChange; }
            // At least 1, so range + largeChange in ThumbBounds is never zero, even when Minimum
            // equals Maximum.
            set { largeChange = Math.Max(1, value); Invalidate(); }
        }

        /// <summary>Kept within Minimum..Maximum.</summary>
        public int Value
        {
            get { return value; }
            set { this.value = Math.Max(minimum, Math.Min(maximum, value)); Invalidate(); }
        }

        private Rectangle ThumbBounds
        {
            get
            {
                int range = Math.Max(0, maximum - minimum);
                // The thumb's share of the height is largeChange over range + largeChange, with at
                // least 20 px. For example, a height of 200, a range of 90 and a LargeChange of 10
                // give 200 * 10 / 100 = 20.
                int height = Math.Max(20, ClientSize.Height * largeChange / (range + largeChange));
                height = Math.Min(height, ClientSize.Height);
                // The thumb's top moves over the height the thumb leaves free. With the numbers
                // above and Value 45, the top is (200 - 20) * 45 / 90 = 90.
                int top = range == 0 ? 0 : (ClientSize.Height - height) * (value - minimum) / range;
                return new Rectangle(0, top, ClientSize.Width, height);
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            // A disabled bar paints only its background, with no thumb.
            if (!Enabled)
                return;
            using (var brush = new SolidBrush(ForeColor))
                e.Graphics.FillRectangle(brush, ThumbBounds);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (e.Button != MouseButtons.Left)
                return;
            Rectangle thumb = ThumbBounds;
            if (thumb.Contains(e.Location))
            {
                dragging = true;
                dragOffset = e.Y - thumb.Top;
                return;
            }
            // A click on the track pages one LargeChange toward the click.
            Value += e.Y < thumb.Top ? -largeChange : largeChange;
            // Scroll is raised even when clamping left Value where it was.
            Scroll?.Invoke(this, EventArgs.Empty);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            // The free travel is zero when the thumb fills the bar, and then dragging does
            // nothing.
            int travel = ClientSize.Height - ThumbBounds.Height;
            if (!dragging || travel <= 0)
                return;
            // This inverts ThumbBounds. With a travel of 180, a range of 90 and e.Y - dragOffset =
            // 90, Value becomes 45. Drags past either end are clamped by the setter.
            Value = minimum + (e.Y - dragOffset) * (maximum - minimum) / travel;
            Scroll?.Invoke(this, EventArgs.Empty);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            dragging = false;
        }
    }
}
