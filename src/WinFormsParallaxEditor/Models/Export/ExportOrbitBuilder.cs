using System.Collections.Generic;
using System.IO;
using System.Linq;
using WinFormsParallaxEditor.Models.Engines;

namespace WinFormsParallaxEditor.Models.Export
{
    /// <summary>
    /// The "orbit" part of the .es header: what the phone player needs to rebuild the scene.
    /// Files are named as they are inside the package, by file name alone.
    /// </summary>
    public class ExportOrbitConfig
    {
        public string BackgroundColor { get; set; }
        public CameraSettings Camera { get; set; }
        public AnimationSettings Animation { get; set; }
        public List<ExportLayer> Layers { get; set; }
        public ExportOverlay Overlay { get; set; }
    }

    public class ExportLayer
    {
        public string FileName { get; set; }
        public float Depth { get; set; }
        public float Scale { get; set; }
        public BlendMode BlendMode { get; set; }
    }

    public class ExportOverlay
    {
        public string FileName { get; set; }
        public float Opacity { get; set; }
        public BlendMode BlendMode { get; set; }
    }

    public static class ExportOrbitBuilder
    {
        /// <summary>
        /// Layers keep their order. The overlay is described only when its file exists, the same
        /// test BinExportForm uses to put it into the package.
        /// </summary>
        public static ExportOrbitConfig BuildExportFromOrbitProject(OrbitProjectMetadata project)
        {
            bool hasOverlay = !string.IsNullOrEmpty(project.OverlayPath) && File.Exists(project.OverlayPath);
            return new ExportOrbitConfig
            {
                BackgroundColor = project.Scene.BackgroundColorHtml,
                Camera = project.Camera,
                Animation = project.Animation,
                Layers = project.Layers.Select(layer => new ExportLayer
                {
                    FileName = Path.GetFileName(layer.FilePath),
                    Depth = layer.StoredDepth,
                    Scale = layer.StoredScale,
                    BlendMode = layer.BlendMode
                }).ToList(),
                Overlay = hasOverlay ? new ExportOverlay
                {
                    FileName = Path.GetFileName(project.OverlayPath),
                    Opacity = project.OverlayOpacity,
                    BlendMode = project.OverlayBlendMode
                } : null
            };
        }
    }
}
