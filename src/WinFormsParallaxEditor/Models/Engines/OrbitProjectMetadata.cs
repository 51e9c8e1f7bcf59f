/*
 * Holds the orbit scene in the shape it is saved to and loaded from JSON. One root record owns the
 * background colour, the camera, the animation settings, the ordered layer list and an optional
 * overlay. Each nested section and list is created by its property initializer, so a new record
 * never has a null section. When a file leaves a section's key out, that section keeps these
 * defaults after Newtonsoft.Json builds the object.
 */
using System.Collections.Generic;
using System.Drawing;
using Newtonsoft.Json;

namespace WinFormsParallaxEditor.Models.Engines
{
    /// <summary>
    /// The orbit scene as saved in the project folder. A new one holds the values the side panel
    /// is built with.
    /// </summary>
    public class OrbitProjectMetadata
    {
        public string Title { get; set; }
        public List<string> Tags { get; set; } = new List<string>();
        public SceneSettings Scene { get; set; } = new SceneSettings();
        public CameraSettings Camera { get; set; } = new CameraSettings();
        public AnimationSettings Animation { get; set; } = new AnimationSettings();
        public List<LayerData> Layers { get; set; } = new List<LayerData>();
        public string OverlayPath { get; set; }
        /// <summary>
        /// ExportOrbitBuilder copies this value unchanged into the exported overlay, and only when
        /// the overlay file exists.
        /// </summary>
        public float OverlayOpacity { get; set; } = 1.0f;
        public BlendMode OverlayBlendMode { get; set; }
    }

    public class CameraSettings
    {
        public enum OrbitMode
        {
            Layer,
            Custom
        }

        public int FOV { get; set; } = 30;
        public float SmoothFactor { get; set; } = 0.3f;
        public float FactorX { get; set; } = 1.0f;
        public float FactorY { get; set; } = 0.5f;
        public bool UseCustomLimits { get; set; }
        public float LimitX { get; set; }
        public float LimitY { get; set; }
        public bool OrbitEnabled { get; set; } = true;
        public int OrbitAroundLayerIndex { get; set; } = 3;
        public bool CustomOrbitEnabled { get; set; }
        public float PivotZ { get; set; } = -45f;
        public bool UseSmoothing { get; set; } = true;
        /// <summary>
        /// A new scene starts in Layer mode, with OrbitEnabled on and CustomOrbitEnabled off.
        /// </summary>
        public OrbitMode CurrentOrbitMode { get; set; } = OrbitMode.Layer;
    }

    /// <summary>
    /// The colour is kept as hex without its '#'. The 0..1 channels are read from it.
    /// </summary>
    public class SceneSettings
    {
        /// <summary>
        /// Six hex digits with no alpha pair, so a parsed colour is opaque.
        /// </summary>
        public string BackgroundColorHtml { get; set; } = "1a1a1a";

        /// <summary>
        /// Each channel is a byte scaled to 0..1. For example, the default "1a1a1a" gives 26 / 255
        /// ≈ 0.102 for R, G and B and 1.0 for A.
        /// </summary>
        [JsonIgnore] public float BackgroundColorR => Color.R / 255f;
        [JsonIgnore] public float BackgroundColorG => Color.G / 255f;
        [JsonIgnore] public float BackgroundColorB => Color.B / 255f;
        [JsonIgnore] public float BackgroundColorA => Color.A / 255f;

        /// <summary>
        /// Parsed again on every read, so reading all four channels parses the string four times.
        /// </summary>
        private Color Color
        {
            get
            {
                try
                {
                    return ColorTranslator.FromHtml("#" + BackgroundColorHtml);
                }
                catch
                {
                    // Any string that does not parse gives opaque black, so the channels read 0,
                    // 0, 0, 1 and never throw.
                    return Color.Black;
                }
            }
        }
    }

    public class AnimationSettings
    {
        public string CameraPathPreset { get; set; }
        public string Shader { get; set; }
        public string Easing { get; set; }
        /// <summary>
        /// A new scene starts at 1000 ms.
        /// </summary>
        public int AnimationSpeedMs { get; set; } = 1000;
        public bool CustomCameraEnabled { get; set; }
        public float CameraStartX { get; set; }
        public float CameraStartY { get; set; }
        public float CameraStartZ { get; set; }
        public bool CustomLayerPathsEnabled { get; set; }
        /// <summary>
        /// Starts empty, and nothing here keeps its count in step with Layers.
        /// </summary>
        public List<LayerPathSettings> CustomLayerPaths { get; set; } = new List<LayerPathSettings>();
    }

    /// <summary>Where one layer starts its entry animation, and how long it waits first.</summary>
    public class LayerPathSettings
    {
        public float StartX { get; set; }
        public float StartY { get; set; }
        public float StartZ { get; set; }
        public int DelayMs { get; set; }
    }
}
