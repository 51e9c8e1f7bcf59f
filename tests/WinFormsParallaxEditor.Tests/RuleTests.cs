/*
 * These tests check the rules behind the side panel and the renderer. They cover input validation
 * colours, metadata surviving a round trip through TabsManager, fallbacks for unknown saved names,
 * eye limiting around the pivot, the portrait crop used for previews, and paging in the layer path
 * list. Most tests build a bare TabsManager or call Renderer3D directly. Only the scroll test
 * opens an editor, so only it resets user folders itself.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using WinFormsParallaxEditor.EngineOrbit;
using WinFormsParallaxEditor.EngineOrbit.Managers;
using WinFormsParallaxEditor.Models.Engines;
using WinFormsParallaxEditor.UI;
using WinFormsParallaxEditor.UI.General;
using Xunit;

namespace WinFormsParallaxEditor.Tests
{
    /// <summary>The rules the side panel and the renderer rest on.</summary>
    public class RuleTests
    {
        /// <summary>
        /// Colours are compared through ToArgb, because Color equality also compares naming state,
        /// not only channel values.
        /// </summary>
        private static readonly Color Red = Color.FromArgb(155, 0, 0);
        private static readonly Color Amber = Color.FromArgb(160, 120, 0);

        [Fact]
        public void ValidationColoursBadValuesRedAndOutOfRangeAmber()
        {
            var tabs = new TabsManager();
            // Validation runs through the bound change events, so the change handler can do
            // nothing.
            OrbitEditorEventBinder.BindProjectChangeTrackingEvents(tabs, (s, e) => { });

            // The 'z' makes the hex invalid, so both the box and its container turn red.
            tabs.SceneColorInput.Text = "#12345z";
            Assert.Equal(Red.ToArgb(), tabs.SceneColorInputContainer.BackColor.ToArgb());
            Assert.Equal(Red.ToArgb(), tabs.SceneColorInput.BackColor.ToArgb());
            // A colour without '#' is accepted and restores the normal background.
            tabs.SceneColorInput.Text = "a0b0c0";
            Assert.Equal(UIConstants.InputBackground, tabs.SceneColorInputContainer.BackColor);

            // 3.5 parses but is out of range, so it is amber. Empty is red, and 3 is fine.
            tabs.XFactorInput.Text = "3.5";
            Assert.Equal(Amber.ToArgb(), tabs.XFactorInputContainer.BackColor.ToArgb());
            tabs.XFactorInput.Text = "";
            Assert.Equal(Red.ToArgb(), tabs.XFactorInputContainer.BackColor.ToArgb());
            tabs.XFactorInput.Text = "3";
            Assert.Equal(UIConstants.InputBackground, tabs.XFactorInputContainer.BackColor);

            // A smoothing factor of 0.05 is amber.
            tabs.SmoothingFactorInput.Text = "0.05";
            Assert.Equal(Amber.ToArgb(), tabs.SmoothingInputContainer.BackColor.ToArgb());
        }

        [Fact]
        public void ProjectSettingsSurviveTheRoundTripThroughThePanel()
        {
            var tabs = new TabsManager();
            var saved = new OrbitProjectMetadata();
            saved.Scene.BackgroundColorHtml = "abcdef";
            saved.Camera.FOV = 75;
            saved.Camera.SmoothFactor = 0.5f;
            saved.Camera.FactorX = 2f;
            saved.Camera.FactorY = 1.5f;
            saved.Camera.UseCustomLimits = true;
            saved.Camera.LimitX = 3f;
            saved.Camera.LimitY = 4f;
            saved.Camera.OrbitEnabled = false;
            saved.Camera.OrbitAroundLayerIndex = 1;
            saved.Camera.CustomOrbitEnabled = true;
            saved.Camera.PivotZ = -20f;
            saved.Animation.Shader = "ChromaticTV";
            saved.Animation.Easing = "Ease Out Quint";
            saved.Animation.AnimationSpeedMs = 750;
            saved.Animation.CustomCameraEnabled = true;
            saved.Animation.CameraStartX = 1f;
            saved.Animation.CameraStartY = 2f;
            saved.Animation.CameraStartZ = 3f;
            saved.Animation.CustomLayerPathsEnabled = true;
            saved.OverlayBlendMode = BlendMode.Multiply;

            // The saved metadata goes into the panel and then into a fresh object. Every field
            // must come back unchanged.
            tabs.ApplyOrbitProjectMetadataToUI(saved, new List<LayerData>());
            var back = new OrbitProjectMetadata();
            tabs.ApplyUIToOrbitProjectMetadata(back, new List<LayerData>());

            Assert.Equal("abcdef", back.Scene.BackgroundColorHtml);
            Assert.Equal((75, 0.5f, 2f, 1.5f), (back.Camera.FOV, back.Camera.SmoothFactor, back.Camera.FactorX, back.Camera.FactorY));
            Assert.Equal((true, 3f, 4f), (back.Camera.UseCustomLimits, back.Camera.LimitX, back.Camera.LimitY));
            Assert.Equal((false, 1, true, -20f), (back.Camera.OrbitEnabled, back.Camera.OrbitAroundLayerIndex, back.Camera.CustomOrbitEnabled, back.Camera.PivotZ));
            // The preset was never set, yet it comes back as "None".
            Assert.Equal(("None", "ChromaticTV", "Ease Out Quint", 750), (back.Animation.CameraPathPreset, back.Animation.Shader, back.Animation.Easing, back.Animation.AnimationSpeedMs));
            Assert.Equal((true, 1f, 2f, 3f, true), (back.Animation.CustomCameraEnabled, back.Animation.CameraStartX, back.Animation.CameraStartY, back.Animation.CameraStartZ, back.Animation.CustomLayerPathsEnabled));
            Assert.Equal(BlendMode.Multiply, back.OverlayBlendMode);
        }

        [Fact]
        public void UnknownNamesAndModesFallBackToTheFirstItem()
        {
            var tabs = new TabsManager();
            // No blend dropdown item matches 7, so index 0 is chosen and read back as Normal.
            var saved = new OrbitProjectMetadata { OverlayBlendMode = (BlendMode)7 };
            saved.Animation.CameraPathPreset = "Zoom Out";
            saved.Animation.Shader = "Sepia";
            saved.Camera.OrbitAroundLayerIndex = 9;
            tabs.ApplyOrbitProjectMetadataToUI(saved, new List<LayerData>());

            // Unknown preset and shader names select "None".
            Assert.Equal("None", tabs.PresetDropdown.SelectedItem);
            Assert.Equal("None", tabs.ShaderEffectDropdown.SelectedItem);
            // A missing easing is Linear, not the first item.
            Assert.Equal("Linear", tabs.EaseDropdown.SelectedItem);
            Assert.Equal(0, tabs.OverlayBlendModeDropdown.SelectedIndex);
            Assert.Equal(4, tabs.OrbitComboBox.SelectedIndex);

            var back = new OrbitProjectMetadata();
            tabs.ApplyUIToOrbitProjectMetadata(back, new List<LayerData>());
            Assert.Equal(BlendMode.Normal, back.OverlayBlendMode);
        }

        [Fact]
        public void TheEyeIsHeldWithinTheLimitsAroundThePivot()
        {
            // The private static method is reached through reflection. The arguments after x and y
            // are an eye Z of 3, a pivot X of 1 and a pivot Y of 0.
            var limit = typeof(Renderer3D).GetMethod("LimitEyePositionXY", BindingFlags.NonPublic | BindingFlags.Static);
            (float, float, float) Limit(float x, float y, float? maxX, float? maxY) =>
                ((float, float, float))limit.Invoke(null, new object[] { x, y, 3f, 1f, 0f, maxX, maxY });

            // X 7 with pivot X 1 and limit 5 is held to 1 + 5 = 6. A Y limit of 0 leaves Y at -9,
            // and Z stays 3.
            Assert.Equal((6f, -9f, 3f), Limit(7f, -9f, 5f, 0f));
            // X -7 is held to 1 - 5 = -4, and Y 2 with limit 1 around pivot Y 0 is held to 1.
            Assert.Equal((-4f, 1f, 3f), Limit(-7f, 2f, 5f, 1f));
            // A null X limit and a negative Y limit both leave their axis free.
            Assert.Equal((7f, -9f, 3f), Limit(7f, -9f, null, -2f));
        }

        [Fact]
        public void PreviewsAreCroppedToACentredPortrait()
        {
            using (var wide = new Bitmap(1920, 1080))
            using (var tall = new Bitmap(400, 800))
            using (var g = Graphics.FromImage(wide))
            {
                g.Clear(Color.Black);
                g.FillRectangle(Brushes.White, 960, 0, 960, 1080);
                using (var fromWide = Renderer3D.CropToPortrait(wide))
                using (var fromTall = Renderer3D.CropToPortrait(tall))
                {
                    // Crops keep a 9:16 shape, with pixel sizes truncated. 1080 * 9 / 16 = 607.5
                    // gives a width of 607, and 400 * 16 / 9 = 711.1 gives a height of 711.
                    Assert.Equal(new Size(607, 1080), fromWide.Size);
                    Assert.Equal(new Size(400, 711), fromTall.Size);
                    // The crop starts at x 656, so the white half begins 304 pixels in.
                    Assert.Equal(Color.Black.ToArgb(), fromWide.GetPixel(302, 500).ToArgb());
                    Assert.Equal(Color.White.ToArgb(), fromWide.GetPixel(305, 500).ToArgb());
                }
            }
        }

        [Fact]
        public void TheLayerPathListScrollsWithItsBar()
        {
            // This class has no per-test reset, so the one test that opens an editor resets
            // folders itself.
            Ui.ResetUserFolders();
            string png = Ui.Image("red.png", Color.Red);
            using (var form = Ui.StartNewOrbitProject("Scroll"))
            {
                var editor = Ui.Editor(form);
                var tabs = Ui.Tabs(editor);
                var layerManager = Ui.Get<LayerManager>(editor, "layerManager");
                // Eight layers overflow the path list, which gives the bar a Maximum above zero.
                for (int i = 0; i < 8; i++)
                    layerManager.AddLayerEntry(png);
                tabs.ShowTab("EntryAnim");
                var bar = Ui.Get<CustomScrollBar>(tabs, "customVScrollBar");
                // Waiting for layout ensures the bar has a range before its Maximum is used.
                Ui.Pump(() => bar.Maximum > 0);
                var firstRow = tabs.LayerPathInputs[0].startX.Parent;
                // The first row's screen top is taken before scrolling.
                int top = firstRow.PointToScreen(Point.Empty).Y;

                // A click on the track below the thumb pages down.
                Ui.Call(bar, "OnMouseDown", new System.Windows.Forms.MouseEventArgs(System.Windows.Forms.MouseButtons.Left, 1, 2, bar.Height - 2, 0));
                int scrolled = -tabs.CustomLayerPathPanel.AutoScrollPosition.Y;
                // One page moves by LargeChange, capped at Maximum. The bar's Value and the
                // panel's scroll position agree.
                Assert.Equal(System.Math.Min(bar.LargeChange, bar.Maximum), scrolled);
                Assert.Equal(scrolled, bar.Value);
                // The first row moves up by the scrolled amount.
                Assert.Equal(top - scrolled, firstRow.PointToScreen(Point.Empty).Y);
            }
        }
    }
}
