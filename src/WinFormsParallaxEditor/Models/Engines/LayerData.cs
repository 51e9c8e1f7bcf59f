using System.Drawing;
using System.Windows.Forms;
using Newtonsoft.Json;
using WinFormsParallaxEditor.UI;

namespace WinFormsParallaxEditor.Models.Engines
{
    /// <summary>
    /// One layer of an orbit scene. The scene file keeps the path, the blend mode and the stored
    /// depth and scale; everything marked JsonIgnore lives only while the editor runs.
    /// </summary>
    public class LayerData
    {
        public string FilePath { get; set; }
        public BlendMode BlendMode { get; set; }
        public float StoredDepth { get; set; }
        public float StoredScale { get; set; }

        [JsonIgnore] public CustomRoundedTextBox DepthBox { get; set; }
        [JsonIgnore] public CustomRoundedTextBox ScaleBox { get; set; }
        [JsonIgnore] public Bitmap Bitmap { get; set; }
        [JsonIgnore] public int TextureId { get; set; }
        [JsonIgnore] public float OffsetX { get; set; }
        [JsonIgnore] public float OffsetY { get; set; }
        [JsonIgnore] public float OffsetZ { get; set; }

        /// <summary>
        /// The live depth: the number in the layer row's depth box, or StoredDepth when the layer
        /// has no row or the box does not hold a number.
        /// </summary>
        [JsonIgnore] public float Depth => ReadBox(DepthBox, StoredDepth);

        /// <summary>The live scale, read the same way from the scale box.</summary>
        [JsonIgnore] public float Scale => ReadBox(ScaleBox, StoredScale);

        private static float ReadBox(TextBox box, float stored)
        {
            return box != null && float.TryParse(box.Text, out float value) ? value : stored;
        }
    }
}
