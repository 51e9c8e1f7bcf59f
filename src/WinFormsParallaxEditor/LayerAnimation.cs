/*
 * Per-layer animation state: start position, delay and duration in milliseconds, easing, plus an
 * internal stopwatch and completion flag.
 */
using WinFormsParallaxEditor.Models.Engines;
using System.Diagnostics;

namespace WinFormsParallaxEditor
{
    public struct LayerAnimation
    {
        public LayerData Layer;
        public float StartX, StartY, StartZ;
        public int DelayMs;
        public int DurationMs;
        public EasingType Easing;
        internal Stopwatch Stopwatch;
        internal bool IsCompleted;
    }
}
