using System;
using System.Drawing;
using System.Windows.Forms;

namespace WinFormsParallaxEditor.UI.General
{
    /// <summary>
    /// Scrolls its content vertically without native scroll bars. The base panel's own scrolling
    /// stays off; instead the area its docked children are laid out in is moved up by the scroll
    /// offset. A custom bar beside it drives AutoScrollPosition.
    /// </summary>
    public class NoNativeScrollPanel : Panel
    {
        private int scrollY;

        /// <summary>Turns this panel's scrolling on; the base panel never shows its bars.</summary>
        public new bool AutoScroll { get; set; }

        /// <summary>
        /// Like a Panel's: it reads back a negative offset and is set with a positive one, kept
        /// within the content. A change raises Scroll.
        /// </summary>
        public new Point AutoScrollPosition
        {
            get { return new Point(0, -scrollY); }
            set
            {
                int contentHeight = 0;
                foreach (Control child in Controls)
                    contentHeight = Math.Max(contentHeight, child.Bottom + scrollY);
                int maxScroll = Math.Max(0, contentHeight - ClientSize.Height);
                int newScrollY = AutoScroll ? Math.Max(0, Math.Min(value.Y, maxScroll)) : 0;
                if (newScrollY == scrollY)
                    return;
                int oldScrollY = scrollY;
                scrollY = newScrollY;
                PerformLayout();
                Invalidate(true);
                OnScroll(new ScrollEventArgs(ScrollEventType.ThumbPosition, oldScrollY, newScrollY, ScrollOrientation.VerticalScroll));
            }
        }

        public override Rectangle DisplayRectangle
        {
            get
            {
                Rectangle area = base.DisplayRectangle;
                area.Y -= scrollY;
                area.Height += scrollY;
                return area;
            }
        }
    }
}
