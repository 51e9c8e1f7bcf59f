/*
 * These tests work in a new orbit project's editor. They add layers through the file picker or
 * LayerManager.AddLayerEntry, and they read private editor state through Ui.Get by field name. For
 * each edit they check that the change appears everywhere it should: the layer list, the row
 * controls, the orbit combo, the path inputs, the project metadata and the saved scene file.
 * Camera drags are sent straight to the GL control's mouse handlers, so the yaw and pitch
 * arithmetic can be checked exactly.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using OpenTK;
using WinFormsParallaxEditor.EngineOrbit.Managers;
using WinFormsParallaxEditor.Models.Engines;
using Xunit;

namespace WinFormsParallaxEditor.Tests
{
    /// <summary>Layers, camera and overlay in a new orbit project.</summary>
    public class EditorTests
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so this reset runs before every test.
        /// </summary>
        public EditorTests() => Ui.ResetUserFolders();

        [Fact]
        public void LayersAddedFromThePickerGetRowsAndTextures()
        {
            string png = Ui.Image("red.png", Color.Red);
            string webp = Ui.Image("blue.webp", Color.Blue);
            using (var form = Ui.StartNewOrbitProject("Layers"))
            {
                var editor = Ui.Editor(form);
                var tabs = Ui.Tabs(editor);
                foreach (var path in new[] { png, webp })
                {
                    // The picker's answer is set up before the button opens the Open dialog.
                    Ui.ChooseFile("Open", path);
                    tabs.AddLayerButton.PerformClick();
                }

                var layers = Ui.Get<List<LayerData>>(editor, "layers");
                // Layers keep the order in which they were added.
                Assert.Equal(new[] { "red.png", "blue.webp" }, layers.Select(l => Path.GetFileName(l.FilePath)));
                Assert.Equal(2, tabs.LayerList.Controls.Count);
                // The first layer gets depth 25 and the second 20.
                Assert.Equal(new[] { 25f, 20f }, layers.Select(l => l.Depth));
                // Both layers have a texture id above zero.
                Assert.All(layers, l => Assert.True(l.TextureId > 0));
                var webpPixel = layers[1].Bitmap.GetPixel(10, 10);
                // Lossy WebP compression allows near-blue rather than exact blue, hence the
                // thresholds.
                Assert.True(webpPixel.B > 240 && webpPixel.R < 16, "WebP is lossy, but the layer must be blue");
                // Orbit combo items read "index - file name without extension".
                Assert.Equal(new[] { "0 - red", "1 - blue" }, tabs.OrbitComboBox.Items.Cast<string>());
                // There is one path input row per layer.
                Assert.Equal(2, tabs.LayerPathInputs.Count);
            }
        }

        [Fact]
        public void AMissingFileGetsANotFoundRowAndNoLayer()
        {
            using (var form = Ui.StartNewOrbitProject("Missing"))
            {
                var editor = Ui.Editor(form);
                var tabs = Ui.Tabs(editor);
                // A path that does not exist adds no layer, but it still gets a row, labelled with
                // the file name and "(Not Found)".
                Ui.Get<LayerManager>(editor, "layerManager").AddLayerEntry("/tmp/no-such-folder/gone.png");
                Assert.Empty(Ui.Get<List<LayerData>>(editor, "layers"));
                Assert.Equal("gone.png (Not Found)", Ui.Find<Label>(tabs.LayerList).Text);
            }
        }

        [Fact]
        public void ALayerRowEditsDeletesAndReplacesItsLayer()
        {
            string red = Ui.Image("red.png", Color.Red);
            string green = Ui.Image("green.png", Color.Lime);
            using (var form = Ui.StartNewOrbitProject("Edit"))
            {
                var editor = Ui.Editor(form);
                var tabs = Ui.Tabs(editor);
                var layerManager = Ui.Get<LayerManager>(editor, "layerManager");
                layerManager.AddLayerEntry(red);
                layerManager.AddLayerEntry(red);
                var layers = Ui.Get<List<LayerData>>(editor, "layers");

                // A depth typed into the row is the live depth, which orbiting around the layer and Save use.
                layers[0].DepthBox.Text = "7.5";
                tabs.OrbitComboBox.SelectedIndex = 0;
                // The pivot Z is the depth negated, so a typed 7.5 becomes -7.5.
                Assert.Equal(-7.5f, Ui.Get<OrbitProjectMetadata>(editor, "projectMetadata").Camera.PivotZ);
                Ui.Menu(form, "Save");
                var saved = JObject.Parse(File.ReadAllText(Path.Combine(editor.CurrentProjectPath, "scene.eseerprj")));
                // Save writes the typed depth as StoredDepth in scene.eseerprj.
                Assert.Equal(7.5f, (float)saved["Layers"][0]["StoredDepth"]);

                var secondRow = tabs.LayerList.Controls[1];
                // The X button in the second row deletes that row's layer.
                Ui.Find<Button>(secondRow, b => b.Text == "X").PerformClick();
                // Deleting removes the layer from the list, its row, its path input and its combo
                // item.
                Assert.Single(layers);
                Assert.Single(tabs.LayerList.Controls.Cast<Control>());
                Assert.Single(tabs.LayerPathInputs);
                Assert.Equal(new[] { "0 - red" }, tabs.OrbitComboBox.Items.Cast<string>());

                int oldTexture = layers[0].TextureId;
                Ui.ChooseFile("Open", green);
                var label = Ui.Find<Label>(tabs.LayerList, l => l.Tag == layers[0]);
                // Clicking the row's label swaps the layer for the file set up in the picker.
                Ui.ClickControl(label);
                Assert.Equal(green, layers[0].FilePath);
                Assert.Equal("green.png", label.Text);
                // The bitmap is reloaded from the new file, and the combo item takes the new name.
                Assert.Equal(Color.Lime.ToArgb(), layers[0].Bitmap.GetPixel(1, 1).ToArgb());
                Assert.NotEqual(0, layers[0].TextureId);
                Assert.Equal(new[] { "0 - green" }, tabs.OrbitComboBox.Items.Cast<string>());

                // A file that is not an image leaves the layer as it was.
                string notAnImage = Path.Combine(Path.GetDirectoryName(green), "notes.png");
                File.WriteAllText(notAnImage, "not an image");
                Ui.ChooseFile("Open", notAnImage);
                Ui.ClickControl(label);
                Assert.Equal(green, layers[0].FilePath);
                Assert.Equal("green.png", label.Text);

                // Nor does one that another program holds locked.
                using (new FileStream(red, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                {
                    Ui.ChooseFile("Open", red);
                    Ui.ClickControl(label);
                }
                Assert.Equal(green, layers[0].FilePath);
            }
        }

        [Fact]
        public void OrbitAroundALayerAndCustomOrbitExcludeEachOther()
        {
            using (var form = Ui.StartNewOrbitProject("Orbit"))
            {
                var editor = Ui.Editor(form);
                var tabs = Ui.Tabs(editor);
                var camera = Ui.Get<OrbitProjectMetadata>(editor, "projectMetadata").Camera;

                // The offset is typed before the box is checked.
                tabs.CustomOrbitTextBox.Text = "-30";
                tabs.CustomOrbitCheckBox.Checked = true;
                // Checking custom orbit clears orbiting around a layer.
                Assert.False(tabs.OrbitCheckBox.Checked);
                Assert.Equal(CameraSettings.OrbitMode.Custom, camera.CurrentOrbitMode);
                tabs.CustomOrbitTextBox.Text = "-35";
                // Later edits to the box update PivotZ while custom orbit is on.
                Assert.Equal(-35f, camera.PivotZ);

                tabs.OrbitCheckBox.Checked = true;
                // Checking layer orbit clears custom orbit in return.
                Assert.False(tabs.CustomOrbitCheckBox.Checked);
                Assert.Equal(CameraSettings.OrbitMode.Layer, camera.CurrentOrbitMode);
                Assert.True(camera.OrbitEnabled);
            }
        }

        [Fact]
        public void TheMainTabShowsEveryRowOfItsSettingsBlock()
        {
            using (var form = Ui.StartNewOrbitProject("Settings"))
            {
                Ui.Editor(form);
                var autoReset = Ui.Find<CheckBox>(form, c => c.Text == "Auto Reset Camera");
                // The checkbox's parent is its row, and the row's parent is the settings block.
                var row = autoReset.Parent;
                var block = row.Parent;
                // Every row must fit inside the block's display area, and the checkbox must lie
                // inside the window's client area.
                Assert.All(block.Controls.Cast<Control>(), r => Assert.True(block.DisplayRectangle.Contains(r.Bounds), r.Bounds + " outside " + block.DisplayRectangle));
                var box = form.RectangleToClient(autoReset.RectangleToScreen(autoReset.ClientRectangle));
                Assert.True(form.ClientRectangle.Contains(box), box + " outside the window");
            }
        }

        [Fact]
        public void ADragTurnsTheCameraAndItSpringsBackOnRelease()
        {
            using (var form = Ui.StartNewOrbitProject("Drag"))
            {
                var editor = Ui.Editor(form);
                var glControl = Ui.Get<GLControl>(editor, "glControl");
                MouseEventArgs At(int x, int y) => new MouseEventArgs(MouseButtons.Left, 1, x, y, 0);
                // Offsets are measured against half the control's width or height.
                int w = glControl.Width, h = glControl.Height;

                Ui.Call(editor, "GlControl_MouseDown", glControl, At(10, 10));
                // The first move only sets the start point.
                Ui.Call(editor, "GlControl_MouseMove", glControl, At(10, 10));
                // Moving a quarter of the width is half of the half-width, an offset of 0.5.
                Ui.Call(editor, "GlControl_MouseMove", glControl, At(10 + w / 4, 10));
                // Half of the half-width is an offset of 0.5: 0.5 * FactorX 1 * 15 degrees.
                Assert.Equal(7.5f, Ui.Get<float>(editor, "yawDeg"), 1);
                // A move of half the width gives a raw offset of 1.0 before smoothing.
                Ui.Call(editor, "GlControl_MouseMove", glControl, At(10 + w / 2, 10));
                // Smoothed 0.5 * 0.7 + 1.0 * 0.3 = 0.65 of 15 degrees.
                Assert.Equal(9.75f, Ui.Get<float>(editor, "yawDeg"), 1);
                Ui.Call(editor, "GlControl_MouseMove", glControl, At(10 + w / 2, 10 + 100 * h));
                // A move far below the control holds pitch at 89 degrees.
                Assert.Equal(89f, Ui.Get<float>(editor, "pitchDeg"));

                Ui.Call(editor, "GlControl_MouseUp", glControl, At(10 + w / 2, 10));
                // After release, yaw and pitch both spring back to exactly zero within 3 seconds.
                Ui.Pump(() => Ui.Get<float>(editor, "yawDeg") == 0f && Ui.Get<float>(editor, "pitchDeg") == 0f, 3000);
            }
        }

        [Fact]
        public void AnOverlayIsAddedAndCleared()
        {
            // The overlay is a half-transparent white image of 90 by 160.
            string frame = Ui.Image("frame.png", Color.FromArgb(128, Color.White), 90, 160);
            using (var form = Ui.StartNewOrbitProject("Overlay"))
            {
                var editor = Ui.Editor(form);
                var tabs = Ui.Tabs(editor);
                var metadata = Ui.Get<OrbitProjectMetadata>(editor, "projectMetadata");

                Ui.ChooseFile("Open", frame);
                tabs.AddOverlayButton.PerformClick();
                var overlay = Ui.Get<OverlayManager>(editor, "overlayManager").CurrentOverlay;
                Assert.True(overlay.TextureId > 0);
                // The add button shows the overlay's file name, and the delete button appears.
                Assert.Equal("frame.png", tabs.AddOverlayButton.Text);
                Assert.True(tabs.AddOverlayDeleteButton.Visible);
                // The overlay path is recorded in the project metadata.
                Assert.Equal(frame, metadata.OverlayPath);

                // Deleting removes the overlay, resets the button to "Add...", hides delete and
                // clears the metadata path.
                tabs.AddOverlayDeleteButton.PerformClick();
                Assert.False(Ui.Get<OverlayManager>(editor, "overlayManager").HasOverlay);
                Assert.Equal("Add...", tabs.AddOverlayButton.Text);
                Assert.False(tabs.AddOverlayDeleteButton.Visible);
                Assert.Null(metadata.OverlayPath);
            }
        }
    }
}
