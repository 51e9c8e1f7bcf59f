/*
 * These tests check the orbit editor's entry animation. Layers start at offsets and return to zero
 * after per-layer delays, the camera moves back to the origin, the easing curves keep their shape,
 * and the shader effect fades and is picked correctly. The first two tests drive a real editor
 * through the EntryAnim tab and read the result from the static CameraAnimationManager and
 * ShaderManager. Because that state is static, those tests first wait until nothing is animating
 * or fading. The other tests call LayerAnimationManager, the easing functions and ShaderManager
 * directly, without a project.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using OpenTK.Graphics.OpenGL;
using WinFormsParallaxEditor.EngineOrbit.Managers;
using WinFormsParallaxEditor.Managers;
using WinFormsParallaxEditor.Models.Engines;
using Xunit;

namespace WinFormsParallaxEditor.Tests
{
    public class AnimationTests
    {
        /// <summary>
        /// xUnit creates a new instance of the class for each test, so this reset runs before every
        /// test.
        /// </summary>
        public AnimationTests() => Ui.ResetUserFolders();

        [Fact]
        public void PlayRunsLayersFromTheirStartsAfterTheirDelaysAndTheCameraToTheOrigin()
        {
            string png = Ui.Image("red.png", System.Drawing.Color.Red);
            using (var form = Ui.StartNewOrbitProject("Play"))
            {
                var editor = Ui.Editor(form);
                var tabs = Ui.Tabs(editor);
                var layerManager = Ui.Get<LayerManager>(editor, "layerManager");
                layerManager.AddLayerEntry(png);
                layerManager.AddLayerEntry(png);
                var layers = Ui.Get<List<LayerData>>(editor, "layers");
                // Play must start from idle, so the later IsAnimating and CurrentEffect checks can
                // only reflect the Play click.
                Ui.Pump(() => !CameraAnimationManager.IsAnimating && !ShaderManager.EntryEffectIsFading);

                tabs.ShowTab("EntryAnim");
                tabs.CustomLayerCheckbox.Checked = true;
                // This speed is the duration layer 0 uses to get home, well inside the 2500 ms
                // wait below.
                tabs.AnimationSpeedInput.Text = "300";
                tabs.LayerPathInputs[0].startX.Text = "4";
                tabs.LayerPathInputs[1].startX.Text = "-6";
                tabs.LayerPathInputs[1].startZ.Text = "2";
                // A 3000 ms delay keeps layer 1 at its start of (-6, 2) long after layer 0 has
                // reached zero, and the asserts after the first wait depend on that gap.
                tabs.LayerPathInputs[1].delayBox.Text = "3000";
                tabs.CustomCameraCheckBox.Checked = true;
                tabs.XCustomCameraInput.Text = "2";
                tabs.ZCustomCameraInput.Text = "5";
                // An empty box counts as 0.
                tabs.YCustomCameraInput.Text = "";
                tabs.ShaderEffectDropdown.SelectedItem = "ChromaticTV";

                tabs.PlayAnimationButton.PerformClick();
                // Play puts each layer at its start offset at once, before any tick runs.
                Assert.Equal(4f, layers[0].OffsetX);
                Assert.Equal(-6f, layers[1].OffsetX);
                Assert.True(CameraAnimationManager.IsAnimating);
                Assert.Equal(ShaderManager.ShaderEffect.ChromaticTV, ShaderManager.CurrentEffect);

                // MakeCurrent is needed because GL.GetUniform reads from whichever OpenGL context
                // is current on this thread.
                Ui.Pump(() => layers[0].OffsetX == 0f, 2500);
                // The frames drawn with the effect gave its shader the resolution its scanlines use.
                Ui.Get<OpenTK.GLControl>(editor, "glControl").MakeCurrent();
                int program = ShaderManager.ChromTVShader.ProgramId;
                var resolution = new float[2];
                GL.GetUniform(program, GL.GetUniformLocation(program, "u_Resolution"), resolution);
                Assert.Equal(new[] { 1024f, 1024f }, resolution);
                // Layer 1 is still inside its delay, so it holds its start on both axes.
                Assert.Equal(-6f, layers[1].OffsetX);
                Assert.Equal(2f, layers[1].OffsetZ);

                // The 8000 ms limit covers the 3000 ms delay plus layer 1's run and the camera's
                // return.
                Ui.Pump(() => layers[1].OffsetX == 0f && !CameraAnimationManager.IsAnimating, 8000);
                Assert.Equal(0f, layers[1].OffsetZ);
                // The camera ends at the origin on all three axes, with the empty Y box counted as
                // 0.
                Assert.Equal(new[] { 0f, 0f, 0f }, new[] { CameraAnimationManager.EyeX, CameraAnimationManager.EyeY, CameraAnimationManager.EyeZ });
                // After the animation, the effect goes back to Basic on its own.
                Ui.Pump(() => ShaderManager.CurrentEffect == ShaderManager.ShaderEffect.Basic, 3000);
            }
        }

        [Fact]
        public void ChromaticTVKeepsATranslucentLayerGrey()
        {
            // The layer image is white at alpha 128.
            string glass = Ui.Image("glass.png", System.Drawing.Color.FromArgb(128, System.Drawing.Color.White));
            using (var form = Ui.StartNewOrbitProject("Glass"))
            {
                var editor = Ui.Editor(form);
                var tabs = Ui.Tabs(editor);
                Ui.Get<LayerManager>(editor, "layerManager").AddLayerEntry(glass);
                // A black background under the half-transparent layer makes the expected blend a
                // mid grey.
                tabs.SceneColorInput.Text = "#000000";
                Ui.Pump(() => !CameraAnimationManager.IsAnimating && !ShaderManager.EntryEffectIsFading);
                tabs.ShowTab("EntryAnim");
                tabs.ShaderEffectDropdown.SelectedItem = "ChromaticTV";
                tabs.PlayAnimationButton.PerformClick();

                var glControl = Ui.Get<OpenTK.GLControl>(editor, "glControl");
                // Refresh forces a paint, so the capture holds a frame drawn with ChromaticTV.
                glControl.Refresh();
                using (var frame = Renderer3D.CaptureGLControl(glControl))
                {
                    // Half-transparent white over black is a grey, not a magenta.
                    var middle = frame.GetPixel(frame.Width / 2, frame.Height / 2);
                    // Grey means R, G and B within 20 of each other; a magenta would show R and B
                    // far above G.
                    Assert.True(Math.Abs(middle.R - middle.G) < 20 && Math.Abs(middle.B - middle.G) < 20, "drawn as " + middle);
                }
            }
        }

        [Fact]
        public void ALayerHoldsItsStartDuringItsDelayThenSnapsToZero()
        {
            var early = new LayerData();
            var late = new LayerData();
            // Every path starts at (10, -4, 3) and uses EaseOutBack; only the delay and duration
            // differ.
            LayerAnimation Path(LayerData layer, int delayMs, int durationMs) => new LayerAnimation
            {
                Layer = layer, StartX = 10, StartY = -4, StartZ = 3, DelayMs = delayMs, DurationMs = durationMs, Easing = EasingType.EaseOutBack
            };
            int renders = 0;
            // The callback counts the renders the manager asks for, which shows when ticks happen
            // and when they stop.
            var manager = new LayerAnimationManager(new List<LayerAnimation> { Path(early, 0, 0), Path(late, 400, 100) }, () => renders++);
            manager.StartAll();
            // StartAll places every layer at its start immediately, even one that is still waiting
            // out its delay.
            Assert.Equal((10f, -4f, 3f), (late.OffsetX, late.OffsetY, late.OffsetZ));

            // No duration: the first tick after the delay snaps the layer to zero.
            Ui.Pump(() => renders > 0, 2000);
            Assert.Equal((0f, 0f, 0f), (early.OffsetX, early.OffsetY, early.OffsetZ));
            // At this point the late layer is still inside its 400 ms delay.
            Assert.Equal((10f, -4f, 3f), (late.OffsetX, late.OffsetY, late.OffsetZ));

            Ui.Pump(() => late.OffsetX == 0f, 3000);
            // EaseOutBack overshoots on the way, but the layer still ends exactly at zero.
            Assert.Equal((0f, 0f, 0f), (late.OffsetX, late.OffsetY, late.OffsetZ));
            // Once every path has finished, no more renders are asked for during the next 100 ms.
            int finalRenders = renders;
            Ui.Wait(100);
            Assert.Equal(finalRenders, renders);
        }

        [Fact]
        public void EasingCurvesStartAtZeroAndEndAtOne()
        {
            // The check runs over every EasingType value. The start only has to match to 4 decimal
            // places, but the end must be exactly 1.
            foreach (EasingType easing in Enum.GetValues(typeof(EasingType)))
            {
                Assert.Equal(0f, CameraAnimationManager.ApplyEasing(0f, easing), 4);
                Assert.Equal(1f, CameraAnimationManager.ApplyEasing(1f, easing));
            }
            // For EaseIn, 0.5 gives 0.25, which matches t squared.
            Assert.Equal(0.25f, CameraAnimationManager.ApplyEasing(0.5f, EasingType.EaseIn));
            // For EaseOut, 0.5 gives 1 - 0.5 * 0.5 = 0.75.
            Assert.Equal(0.75f, CameraAnimationManager.ApplyEasing(0.5f, EasingType.EaseOut));
            // EaseInOut is 2t² below the midpoint: 2 * 0.0625 = 0.125. Above the midpoint it
            // mirrors that: 1 - 0.5² / 2 = 0.875.
            Assert.Equal(0.125f, CameraAnimationManager.ApplyEasing(0.25f, EasingType.EaseInOut));
            Assert.Equal(0.875f, CameraAnimationManager.ApplyEasing(0.75f, EasingType.EaseInOut));
            // For EaseOutCubic, 0.5 gives 1 - 0.5³ = 0.875.
            Assert.Equal(0.875f, CameraAnimationManager.ApplyEasing(0.5f, EasingType.EaseOutCubic));
            // EaseOutBack overshoots past 1 before settling.
            Assert.True(CameraAnimationManager.ApplyEasing(0.8f, EasingType.EaseOutBack) > 1f);
            Assert.Equal(0.3f, CameraAnimationManager.ApplyEasing(0.3f, EasingType.Linear));
        }

        [Fact]
        public void EveryEaseInTheDropdownParsesToItsCurve()
        {
            // A bare TabsManager is enough here, because the dropdown's items exist without an
            // editor.
            var items = new TabsManager().EaseDropdown.Items.Cast<string>().ToList();
            Assert.Equal("None", items[0]);
            Assert.Equal(EasingType.Linear, CameraAnimationManager.ParseEasing(items[0]));
            // The list after "None" follows the enum's order: Linear, Ease In, ... Ease Out Back.
            for (int i = 1; i < items.Count; i++)
                Assert.Equal((EasingType)(i - 1), CameraAnimationManager.ParseEasing(items[i]));
            // A null name falls back to Linear.
            Assert.Equal(EasingType.Linear, CameraAnimationManager.ParseEasing(null));
            // This lower-case spelling is not matched, so it also falls back to Linear.
            Assert.Equal(EasingType.Linear, CameraAnimationManager.ParseEasing("ease in"));
        }

        [Fact]
        public void TheEntryEffectFadesOutThenReportsFullIntensity()
        {
            bool done = false;
            // The fade lasts 300 ms, and its callback sets done.
            ShaderManager.StartEntryEffectFade(ShaderManager.ShaderEffect.ChromaticTV, 300, () => done = true);
            Assert.Equal(ShaderManager.ShaderEffect.ChromaticTV, ShaderManager.CurrentEffect);
            Assert.True(ShaderManager.EffectEnabled);
            Ui.Wait(120);
            float midway = ShaderManager.GetEffectIntensity();
            // After 120 ms of a 300 ms fade, the intensity must be strictly partway.
            Assert.InRange(midway, 0.01f, 0.9f);
            Ui.Pump(() => done, 2000);
            Assert.False(ShaderManager.EntryEffectIsFading);
            // The stored intensity ends at 0, but once no fade is running the getter reports full
            // intensity.
            Assert.Equal(0f, ShaderManager.CurrentEffectIntensity);
            Assert.Equal(1f, ShaderManager.GetEffectIntensity());
        }

        [Fact]
        public void TheEffectChoicePicksTheShader()
        {
            using (var form = Ui.StartNewOrbitProject("Shaders"))
            {
                // Only the editor being shown matters here; the returned control is not used.
                Ui.Editor(form);
                var primed = new CheckBox { Checked = true };
                var dropdown = new ComboBox();
                // "Other" names no effect.
                dropdown.Items.AddRange(new object[] { "Parallax", "Glitch", "ChromaticTV", "Other" });

                dropdown.SelectedItem = "Glitch";
                // With the box checked, applying the UI state primes the selected effect.
                ShaderManager.ApplyUIState(primed, dropdown);
                Assert.Equal(ShaderManager.ShaderEffect.Glitch, ShaderManager.CurrentEffect);
                // Primed but not enabled until an entry fade starts.
                Assert.Same(ShaderManager.ParallaxShader, ShaderManager.GetActiveShader());
                // Setting EffectEnabled by hand does what starting an entry fade would, so
                // GetActiveShader now returns the effect's shader.
                ShaderManager.EffectEnabled = true;
                Assert.Same(ShaderManager.GlitchShader, ShaderManager.GetActiveShader());

                dropdown.SelectedItem = "ChromaticTV";
                ShaderManager.ApplyUIState(primed, dropdown);
                ShaderManager.EffectEnabled = true;
                Assert.Same(ShaderManager.ChromTVShader, ShaderManager.GetActiveShader());

                dropdown.SelectedItem = "Other";
                ShaderManager.ApplyUIState(primed, dropdown);
                // An unknown dropdown entry falls back to Basic.
                Assert.Equal(ShaderManager.ShaderEffect.Basic, ShaderManager.CurrentEffect);
                primed.Checked = false;
                dropdown.SelectedItem = "Glitch";
                ShaderManager.ApplyUIState(primed, dropdown);
                // With the box unchecked, Glitch is ignored, the effect is Basic and nothing is
                // primed.
                Assert.Equal(ShaderManager.ShaderEffect.Basic, ShaderManager.CurrentEffect);
                Assert.False(ShaderManager.IsEffectPrimed);
                Assert.NotNull(ShaderManager.ParallaxShader);
            }
        }
    }
}
