/*
 * Tests that an orbit project saved from the editor reopens with the same state, that the save
 * writes a portrait preview image, that overlay opacity survives a load and save of
 * scene.eseerprj, and that Create .es writes a binary package or warns when the scene has no
 * layers. The package layout checked is a 4-byte big-endian JSON length, the UTF-8 JSON header, a
 * 4-byte big-endian file count, one 72-byte entry per file and then the files' bytes back to back.
 * Dialog handlers from Ui.Click, Ui.OnForm and Ui.ChooseFile are registered before the menu click
 * that opens a modal form, because that click does not return until the form closes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using WinFormsParallaxEditor.EngineOrbit.Managers;
using WinFormsParallaxEditor.Models.Engines;
using WinFormsParallaxEditor.Shared;
using Xunit;

namespace WinFormsParallaxEditor.Tests
{
    public class SaveExportTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts with no open forms and
        /// an empty HOME.
        /// </summary>
        public SaveExportTests() => Ui.ResetUserFolders();

        [Fact]
        public void ASavedProjectReopensWithItsSettingsLayersPathsAndUserInfo()
        {
            // One PNG and one WebP layer, so both file types go through save and reload.
            string red = Ui.Image("red.png", Color.Red);
            string blue = Ui.Image("blue.webp", Color.Blue);
            string projectPath;
            using (var form = Ui.StartNewOrbitProject("Reopen"))
            {
                var editor = Ui.Editor(form);
                projectPath = editor.CurrentProjectPath;
                var tabs = Ui.Tabs(editor);
                var layerManager = Ui.Get<LayerManager>(editor, "layerManager");
                layerManager.AddLayerEntry(red);
                layerManager.AddLayerEntry(blue);
                Ui.Get<List<LayerData>>(editor, "layers")[1].DepthBox.Text = "12.5";
                // The blend-mode dropdown is found inside the second control of the layer list by
                // its having a Screen item.
                Ui.Find<ComboBox>(tabs.LayerList.Controls[1], c => c.Items.Contains("Screen")).SelectedItem = "Screen";
                tabs.FovTrackbar.Value = 60;
                // Entered with a leading #; after reopening the box holds 336699 without it.
                tabs.SceneColorInput.Text = "#336699";
                tabs.XFactorInput.Text = "2";
                tabs.CustomLayerCheckbox.Checked = true;
                tabs.LayerPathInputs[1].startY.Text = "3";
                tabs.LayerPathInputs[1].delayBox.Text = "250";
                tabs.EaseDropdown.SelectedItem = "Ease Out Back";
                tabs.ShaderEffectDropdown.SelectedItem = "Glitch";
                tabs.TitleTextBox.Text = "Sky";
                tabs.TagsTextBox.Text = "a, b";
                tabs.AuthorTextBox.Text = "Ann";
                tabs.SocialTextBoxes["Instagram"].Text = "@ann";
                tabs.SocialUrlTextBoxes["Instagram"].Text = "https://example.com/ann";

                // The label joins the project name and the saved marker, so finding it shows the
                // save finished.
                Ui.Menu(form, "Save");
                Assert.NotNull(Ui.Find<Label>(form, l => l.Text == "Reopen   ● Saved"));
            }

            // The preview is a portrait crop of the scene: the blue layer sits nearest, in the middle,
            // and screens the red one under it to magenta.
            using (var preview = new Bitmap(Path.Combine(projectPath, "preview.jpg")))
            {
                Assert.True(preview.Height > preview.Width);
                var middle = preview.GetPixel(preview.Width / 2, preview.Height / 2);
                // Screening pure blue over pure red gives R and B near 255 and G near 0.
                Assert.True(middle.B > 200 && middle.R > 200 && middle.G < 60, "preview shows " + middle);
            }

            // StartNewOrbitProject stored this project as the last one, so a plain start reopens
            // it from disk.
            using (var form = Ui.Start())
            {
                var editor = Ui.Editor(form);
                var tabs = Ui.Tabs(editor);
                var layers = Ui.Get<List<LayerData>>(editor, "layers");
                // Layer order and depth come back as saved, the first layer still at its added
                // depth.
                Assert.Equal(new[] { red, blue }, layers.Select(l => l.FilePath));
                Assert.Equal(new[] { 25f, 12.5f }, layers.Select(l => l.Depth));
                Assert.Equal(BlendMode.Screen, layers[1].BlendMode);
                Assert.Equal(60, tabs.FovTrackbar.Value);
                Assert.Equal("336699", tabs.SceneColorInput.Text);
                Assert.Equal("2", tabs.XFactorInput.Text);
                Assert.True(tabs.CustomLayerCheckbox.Checked);
                Assert.Equal("Ease Out Back", tabs.EaseDropdown.SelectedItem);
                Assert.Equal("Glitch", tabs.ShaderEffectDropdown.SelectedItem);
                Assert.Equal(("Sky", "a, b", "Ann"), (tabs.TitleTextBox.Text, tabs.TagsTextBox.Text, tabs.AuthorTextBox.Text));
                Assert.Equal("@ann", tabs.SocialTextBoxes["Instagram"].Text);
                Assert.Equal("https://example.com/ann", tabs.SocialUrlTextBoxes["Instagram"].Text);
                Assert.Equal(("3", "250"), (tabs.LayerPathInputs[1].startY.Text, tabs.LayerPathInputs[1].delayBox.Text));

                // A layer added after reopening keeps the loaded paths.
                Ui.Get<LayerManager>(editor, "layerManager").AddLayerEntry(red);
                // Each layer gets one path input, so the third layer adds a third.
                Assert.Equal(3, tabs.LayerPathInputs.Count);
                Assert.Equal(("3", "250"), (tabs.LayerPathInputs[1].startY.Text, tabs.LayerPathInputs[1].delayBox.Text));
            }
        }

        [Fact]
        public void AnOverlayReopensWithItsSavedOpacityAndPath()
        {
            // The project is built on disk without the UI, with the overlay path stored relative
            // to the project folder that the image is copied into.
            string path = Utils.CreateProjectStructure("Faded", "orbit");
            File.Copy(Ui.Image("frame.png", Color.White, 9, 16), Path.Combine(path, "frame.png"));
            Utils.SaveProject(path, new OrbitProjectMetadata { OverlayPath = "frame.png", OverlayOpacity = 0.5f });
            Utils.SaveLastProjectPath(path);
            using (var form = Ui.Start())
            {
                var editor = Ui.Editor(form);
                var metadata = Ui.Get<OrbitProjectMetadata>(editor, "projectMetadata");
                Assert.Equal(("frame.png", 0.5f), (metadata.OverlayPath, metadata.OverlayOpacity));
                Assert.Equal(0.5f, Ui.Get<OverlayManager>(editor, "overlayManager").CurrentOverlay.Opacity);
                Ui.Menu(form, "Save");
                // Saving again writes back the opacity the overlay manager loaded rather than a
                // default.
                Assert.Equal(0.5f, (float)JObject.Parse(File.ReadAllText(Path.Combine(path, "scene.eseerprj")))["OverlayOpacity"]);
            }
        }

        /// <summary>
        /// Reads four bytes as a big-endian int, for example 00 00 01 2C gives 300.
        /// </summary>
        private static int BigEndian(byte[] data, int at) => (data[at] << 24) | (data[at + 1] << 16) | (data[at + 2] << 8) | data[at + 3];

        [Fact]
        public void CreateEsWritesTheDocumentedLayoutAndPreviewShowsItsHeader()
        {
            string red = Ui.Image("red.png", Color.Red);
            // The WebP layer and the 9x16 overlay differ in size from the 64x64 PNG, so each
            // entry's size differs.
            string blue = Ui.Image("blue.webp", Color.Blue, 40, 30);
            string frame = Ui.Image("frame.png", Color.White, 9, 16);
            // Written under HOME so the next test's reset removes it.
            string package = Path.Combine(Environment.GetEnvironmentVariable("HOME"), "out.es");
            using (var form = Ui.StartNewOrbitProject("Export"))
            {
                var editor = Ui.Editor(form);
                var tabs = Ui.Tabs(editor);
                var layerManager = Ui.Get<LayerManager>(editor, "layerManager");
                layerManager.AddLayerEntry(red);
                layerManager.AddLayerEntry(blue);
                Ui.Get<OverlayManager>(editor, "overlayManager").LoadOverlayFromFile(frame);
                tabs.OverlayBlendModeDropdown.SelectedIndex = 3;
                tabs.TitleTextBox.Text = "Dunes";

                string previewJson = null;
                // The next form with a Preview JSON button is clicked, then the preview window's
                // text is captured and closed.
                Ui.Click("Preview JSON");
                Ui.OnForm(f => f is MetadataPreviewForm, f => { previewJson = Ui.Find<TextBox>(f).Text; f.Close(); });
                // Waiting for previewJson orders the steps, so the package is created only after
                // the preview text is in hand.
                Ui.OnForm(f => f is BinExportForm && previewJson != null, f => Ui.Find<Button>(f, b => b.Text == "Create .es Package").PerformClick());
                // Mono's save dialog gets the full package path typed into its file-name box.
                Ui.ChooseFile("Save", package);
                var success = Ui.Click("OK");
                // This blocks while the export form runs modally; the timers registered above
                // drive it to the end.
                Ui.Menu(form, "Create .es");
                // The handled form's title and message-box text are joined with a colon.
                Assert.Equal(new[] { "Success: .es package created successfully!" }, success);

                byte[] data = File.ReadAllBytes(package);
                int jsonLength = BigEndian(data, 0);
                string json = Encoding.UTF8.GetString(data, 4, jsonLength);
                // The header written to the package matches the preview text exactly.
                Assert.Equal(previewJson, json);
                var header = JObject.Parse(json);
                Assert.Equal(("orbit", 1, "Dunes"), ((string)header["engine"], (int)header["wallpaperVersion"], (string)header["title"]));
                var orbit = header["orbit"];
                Assert.Equal(new[] { "red.png", "blue.webp" }, orbit["layers"].Select(l => (string)l["fileName"]));
                Assert.Equal(20f, (float)orbit["layers"][1]["depth"]);
                Assert.Equal(("frame.png", (int)BlendMode.Screen), ((string)orbit["overlay"]["fileName"], (int)orbit["overlay"]["blendMode"]));

                // The file count follows the header directly.
                int at = 4 + jsonLength;
                Assert.Equal(3, BigEndian(data, at));
                at += 4;
                // Data starts after three 72-byte entries (64-byte name, 4-byte offset, 4-byte
                // size); with a 500-byte header, at is 508 and the first file starts at 724.
                int expectedOffset = at + 3 * 72;
                // Entries list the two layers in order and then the overlay.
                foreach (var source in new[] { red, blue, frame })
                {
                    // Names are padded to 64 bytes with zero bytes, which the trim removes.
                    string name = Encoding.UTF8.GetString(data, at, 64).TrimEnd('\0');
                    int offset = BigEndian(data, at + 64), size = BigEndian(data, at + 68);
                    Assert.Equal(Path.GetFileName(source), name);
                    Assert.Equal(expectedOffset, offset);
                    // Offsets count from the start of the package, and each file's bytes are
                    // copied unchanged.
                    Assert.Equal(File.ReadAllBytes(source), data.Skip(offset).Take(size).ToArray());
                    expectedOffset += size;
                    at += 72;
                }
                // The last file ends the package, with no trailing bytes.
                Assert.Equal(expectedOffset, data.Length);
            }
        }

        [Fact]
        public void CreateEsWithNoLayersWarnsAndWritesNothing()
        {
            using (var form = Ui.StartNewOrbitProject("Empty"))
            {
                Ui.Editor(form);
                // Clicks Create .es Package on the export form and then OK on the warning box it
                // raises.
                Ui.Click("Create .es Package");
                var warning = Ui.Click("OK");
                // The export form is closed only after the warning was seen, which lets the
                // blocking menu call below return.
                Ui.OnForm(f => f is BinExportForm && warning.Count > 0, f => f.Close());
                Ui.Menu(form, "Create .es");
                Assert.Equal(new[] { "Warning: No layers to export!" }, warning);
                // No .es file appears anywhere under HOME.
                Assert.Empty(Directory.GetFiles(Environment.GetEnvironmentVariable("HOME"), "*.es", SearchOption.AllDirectories));
            }
        }
    }
}
