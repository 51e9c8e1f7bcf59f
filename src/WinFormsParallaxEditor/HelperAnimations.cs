/*
 * Drives time-based animations on WinForms timers: a static camera animator that tweens shared eye
 * coordinates, and a per-instance manager that slides a set of layers from their start offsets to
 * zero. Both compute progress from a Stopwatch rather than from tick counts, pass it through
 * ApplyEasing, write the result into shared positions, then invoke a render callback supplied by
 * the caller. The camera side allows one animation at a time through IsAnimating. The layer
 * manager must be built from a list and then started with StartAll before any tick moves a layer.
 */
using OpenTK;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;
using WinFormsParallaxEditor.EngineOrbit;

namespace WinFormsParallaxEditor
{
    public static class CameraAnimationManager
    {
        #region Camera Animation State
        /// <summary>
        /// Eye position written by the animations below; the vertical animation changes only EyeY
        /// and leaves EyeX and EyeZ as they were.
        /// </summary>
        public static float EyeX = 0f;
        public static float EyeY = 0f;
        public static float EyeZ = 0f;
        /// <summary>
        /// True from a start call until the final tick; while it is set, further start calls return
        /// without doing anything rather than queuing.
        /// </summary>
        public static bool IsAnimating { get; private set; } = false;
        /// <summary>
        /// Shared by both camera animations, which works because IsAnimating keeps them from
        /// overlapping.
        /// </summary>
        private static readonly Stopwatch stopwatch = new Stopwatch();
        private static Timer animationTimer;
        private static Action requestRenderCallback;
        #endregion

        #region Easing Functions
        /// <summary>
        /// Read on every tick of the vertical animation, so changing it mid-animation changes the
        /// remaining curve; the custom path animation uses its own easing parameter instead.
        /// </summary>
        public static EasingType CurrentEasing { get; set; } = EasingType.EaseInOut;

        /// <summary>
        /// Maps linear progress t, expected in 0..1, to eased progress; every curve gives 0 at t=0
        /// and 1 at t=1. For EaseInOut, t=0.25 gives 2*0.0625=0.125 and t=0.75 gives
        /// -1+(4-1.5)*0.75=0.875, symmetric about the middle.
        /// </summary>
        public static float ApplyEasing(float t, EasingType easing)
        {
            switch (easing)
            {
                case EasingType.EaseIn:
                    return t * t;
                case EasingType.EaseOut:
                    return t * (2 - t);
                case EasingType.EaseInOut:
                    return t < 0.5f ? 2 * t * t : -1 + (4 - 2 * t) * t;
                case EasingType.EaseOutCubic:
                    return 1 - (float)Math.Pow(1 - t, 3);
                case EasingType.EaseOutQuart:
                    return 1 - (float)Math.Pow(1 - t, 4);
                case EasingType.EaseOutQuint:
                    return 1 - (float)Math.Pow(1 - t, 5);
                case EasingType.EaseOutExpo:
                    // Without the t==1 case the curve would end at 1-2^-10, about 0.999, and never
                    // land exactly on the target.
                    return t == 1f ? 1f : 1f - (float)Math.Pow(2, -10 * t);
                case EasingType.EaseOutCirc:
                    return (float)Math.Sqrt(1 - Math.Pow(t - 1, 2));
                case EasingType.EaseOutBack:
                    {
                        // EaseOutBack overshoots before settling: at t=0.5 it gives 1 +
                        // 2.70158*(-0.125) + 1.70158*0.25, about 1.088, so positions briefly pass
                        // the end value.
                        const float c1 = 1.70158f;
                        const float c3 = c1 + 1f;
                        return 1 + c3 * (float)Math.Pow(t - 1, 3) + c1 * (float)Math.Pow(t - 1, 2);
                    }
                case EasingType.Linear:
                default:
                    return t;
            }
        }

        /// <summary>
        /// Names must match exactly, including spaces and case; any unknown or null name falls back
        /// to Linear.
        /// </summary>
        public static EasingType ParseEasing(string easingName)
        {
            switch (easingName)
            {
                case "Ease In": return EasingType.EaseIn;
                case "Ease Out": return EasingType.EaseOut;
                case "Ease In Out": return EasingType.EaseInOut;
                case "Ease Out Cubic": return EasingType.EaseOutCubic;
                case "Ease Out Quart": return EasingType.EaseOutQuart;
                case "Ease Out Quint": return EasingType.EaseOutQuint;
                case "Ease Out Expo": return EasingType.EaseOutExpo;
                case "Ease Out Circ": return EasingType.EaseOutCirc;
                case "Ease Out Back": return EasingType.EaseOutBack;
                case "Linear": return EasingType.Linear;
                default: return EasingType.Linear;
            }
        }
        #endregion

        #region Camera Animations
        /// <summary>
        /// Moves EyeY from -15 to 0 over durationMs. Progress is elapsed stopwatch time divided by
        /// the duration and clamped at 1, so tick jitter does not change the total length. With the
        /// default 1000 ms and EaseInOut, a tick at 500 ms gives t=0.5, eased 0.5 and EyeY=-7.5.
        /// </summary>
        public static void StartVerticalAnimation(Action renderCallback, float durationMs = 1000f)
        {
            if (IsAnimating) return;
            IsAnimating = true;
            requestRenderCallback = renderCallback;
            float startEyeY = -15.0f;
            float endEyeY = 0.0f;
            stopwatch.Restart();
            // A new timer is created for each animation. It stops itself on the tick where t
            // reaches 1, after that tick has rendered the final position.
            animationTimer = new Timer { Interval = 8 };
            animationTimer.Tick += (s, e) =>
            {
                float elapsed = stopwatch.ElapsedMilliseconds;
                float t = Math.Min(elapsed / durationMs, 1f);
                float easedT = ApplyEasing(t, CurrentEasing);
                EyeY = startEyeY + (endEyeY - startEyeY) * easedT;
                requestRenderCallback?.Invoke();
                if (t >= 1f)
                {
                    animationTimer.Stop();
                    IsAnimating = false;
                }
            };
            animationTimer.Start();
        }    
        /// <summary>
        /// Same scheme as the vertical animation, but it tweens all three eye coordinates from the
        /// given start point to the origin, using the easing passed in rather than CurrentEasing.
        /// </summary>
        public static void StartCustomPathAnimation(Action requestRenderCallback, float startX, float startY, float startZ, float durationMs, EasingType easing)
        {
            if (IsAnimating) return;
            IsAnimating = true;
            // The parameter hides the static field of the same name, so the class name is needed
            // to store it.
            CameraAnimationManager.requestRenderCallback = requestRenderCallback;
            float endX = 0f;
            float endY = 0f;
            float endZ = 0f;
            stopwatch.Restart();
            animationTimer = new Timer { Interval = 8 };
            animationTimer.Tick += (s, e) =>
            {
                float elapsed = stopwatch.ElapsedMilliseconds;
                float t = Math.Min(elapsed / durationMs, 1f);
                float easedT = ApplyEasing(t, easing);
                EyeX = startX + (endX - startX) * easedT;
                EyeY = startY + (endY - startY) * easedT;
                EyeZ = startZ + (endZ - startZ) * easedT;
                CameraAnimationManager.requestRenderCallback?.Invoke();
                if (t >= 1f)
                {
                    animationTimer.Stop();
                    IsAnimating = false;
                }
            };
            animationTimer.Start();
        }
        #endregion
    }

    /// <summary>
    /// Works on its own copies of the given animations in a new list, so StartAll and the ticks
    /// never modify the caller's list itself.
    /// </summary>
    public class LayerAnimationManager
    {
        private readonly List<LayerAnimation> _anims;
        private readonly Timer _timer;
        private readonly Action _requestRender;

        public LayerAnimationManager(List<LayerAnimation> animations, Action requestRenderCallback)
        {
            // Each entry gets a fresh Stopwatch and a cleared completion flag; the stopwatches
            // only start in StartAll.
            _anims = new List<LayerAnimation>(animations.Count);
            foreach (var a in animations)
            {
                var copy = a;
                copy.Stopwatch = new Stopwatch();
                copy.IsCompleted = false;
                _anims.Add(copy);
            }
            _requestRender = requestRenderCallback;
            _timer = new Timer { Interval = 8 };
            _timer.Tick += OnTimerTick;
        }

        /// <summary>
        /// Restarts every stopwatch and snaps each layer to its start offset before the timer
        /// starts, so layers sit at their start offsets even before the first tick. Calling it
        /// again replays all animations from the beginning.
        /// </summary>
        public void StartAll()
        {

            for (int i = 0; i < _anims.Count; i++)
            {
                var a = _anims[i];
                a.Stopwatch.Restart();
                a.IsCompleted = false;
                a.Layer.OffsetX = a.StartX;
                a.Layer.OffsetY = a.StartY;
                a.Layer.OffsetZ = a.StartZ;
                _anims[i] = a;
            }
            _timer.Start();
        }

        /// <summary>
        /// Each tick puts every unfinished layer in one of three phases by elapsed time. Before
        /// DelayMs it holds the start offset; during DurationMs it scales the start offset by
        /// 1-eased; after that it is set to exactly zero and marked complete. With StartX=100,
        /// DelayMs=200, DurationMs=400 and Linear easing, a tick at 400 ms gives t=0.5 and
        /// OffsetX=50.
        /// </summary>
        private void OnTimerTick(object sender, EventArgs e)
        {
            bool running = false;
            for (int i = 0; i < _anims.Count; i++)
            {
                var anim = _anims[i];
                if (anim.IsCompleted) continue;
                float elapsed = anim.Stopwatch.ElapsedMilliseconds;
                if (elapsed < anim.DelayMs)
                {
                    anim.Layer.OffsetX = anim.StartX;
                    anim.Layer.OffsetY = anim.StartY;
                    anim.Layer.OffsetZ = anim.StartZ;
                    running = true;
                }
                else if (elapsed < anim.DelayMs + anim.DurationMs)
                {
                    // Reached only when elapsed is at least DelayMs and below DelayMs+DurationMs,
                    // so t stays in 0..1. A DurationMs of 0 never enters this branch, so there is
                    // no division by zero and the layer jumps straight to zero.
                    float t = (elapsed - anim.DelayMs) / anim.DurationMs;
                    float eased = CameraAnimationManager.ApplyEasing(t, anim.Easing);
                    anim.Layer.OffsetX = anim.StartX * (1 - eased);
                    anim.Layer.OffsetY = anim.StartY * (1 - eased);
                    anim.Layer.OffsetZ = anim.StartZ * (1 - eased);
                    running = true;
                }
                else
                {
                    anim.Layer.OffsetX = 0;
                    anim.Layer.OffsetY = 0;
                    anim.Layer.OffsetZ = 0;
                    anim.IsCompleted = true;
                }
                // Writing the local back into the list keeps the updated IsCompleted flag for the
                // next tick.
                _anims[i] = anim;
            }
            // Render runs even on the tick where everything completes, so the final zero offsets
            // are drawn before the timer stops. With an empty list this is the only render, and
            // the timer stops on the first tick.
            _requestRender();
            if (!running) _timer.Stop();
        }
    }
}
