/*
 * Three WinForms containers that differ from their base class only by turning on DoubleBuffered in
 * the constructor, so each repaint is drawn off screen before it shows.
 */
using System.Windows.Forms;

namespace WinFormsParallaxEditor.Shared
{
    public class DoubleBufferedPanel : Panel
    {
        public DoubleBufferedPanel()
        {
            DoubleBuffered = true;
        }
    }

    public class DoubleBufferedFlowLayoutPanel : FlowLayoutPanel
    {
        public DoubleBufferedFlowLayoutPanel()
        {
            DoubleBuffered = true;
        }
    }

    public class DoubleBufferedTableLayoutPanel : TableLayoutPanel
    {
        public DoubleBufferedTableLayoutPanel()
        {
            DoubleBuffered = true;
        }
    }
}
