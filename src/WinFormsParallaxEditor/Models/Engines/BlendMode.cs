/*
 * Layer blend modes; the explicit values equal their positions in LayerManager's blend combo box.
 */
namespace WinFormsParallaxEditor.Models.Engines
{
    public enum BlendMode
    {
        Normal = 0,
        Add = 1,
        Multiply = 2,
        Screen = 3
    }
}
