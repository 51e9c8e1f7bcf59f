using System.Drawing;

namespace WinFormsParallaxEditor.EngineOrbit.Managers
{
    /// <summary>
    /// Holds runtime overlay data for the orbit editor. 
    /// This is separate from OrbitProjectMetadata (which stores persisted fields like OverlayPath & OverlayOpacity).
    /// </summary>
    public class OverlayData
    {
        /// <summary>
        /// TextureId is the OpenGL name. Values of 0 or below are treated as no texture.
        /// </summary>
        public string FilePath { get; set; }
        public Bitmap Bitmap { get; set; }
        public int TextureId { get; set; }
        public float Opacity { get; set; } = 1.0f;
    }
}
