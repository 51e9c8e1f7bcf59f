/*
 * Contract requiring one parameterless Cleanup method; implementers decide what it does.
 */
namespace WinFormsParallaxEditor
{
    public interface ICleanableEditor
    {
        void Cleanup();
    }
}
