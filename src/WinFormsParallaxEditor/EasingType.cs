/*
 * Named easing curves chosen per LayerAnimation; the curve math is not defined here.
 */
namespace WinFormsParallaxEditor
{
    public enum EasingType
    {
        Linear,
        EaseIn,
        EaseOut,
        EaseInOut,
        EaseOutCubic,
        EaseOutQuart,
        EaseOutQuint,
        EaseOutExpo,
        EaseOutCirc,
        EaseOutBack
    }
}
