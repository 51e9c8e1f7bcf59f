/*
 * Contract for editor engine controls exposing parameterless Save and Export operations.
 */
namespace WinFormsParallaxEditor
{
    public interface IEditorEngineControl
    {
        void Save();
        void Export();
    }
}
