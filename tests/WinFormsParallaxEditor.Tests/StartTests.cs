/*
 * Tests what the main form shows at startup: the project chooser when no last project is stored or
 * its folder was deleted, and the orbit editor on that path when the folder exists. Another test
 * runs the form modally, as the program does, and checks that a saved scene's layer, custom path
 * and shader are in effect once the loading overlay hides. Each test starts from an empty HOME
 * through the constructor.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using WinFormsParallaxEditor.EngineOrbit;
using WinFormsParallaxEditor.Managers;
using WinFormsParallaxEditor.Models.Engines;
using WinFormsParallaxEditor.Shared;
using Xunit;

namespace WinFormsParallaxEditor.Tests
{
    public class StartTests
    {
        public StartTests() => Ui.ResetUserFolders();

        [Fact]
        public void WithNoLastProjectTheChooserShows()
        {
            using (var form = Ui.Start())
            {
                Assert.NotNull(Ui.Find<ProjectManagerControl>(form));
                // The chooser and the editor are not shown together.
                Assert.Null(Ui.Find<OrbitEditorControl>(form));
            }
        }

        [Fact]
        public void WithALastProjectThatExistsItsEditorOpens()
        {
            string path = Utils.CreateProjectStructure("Reopened", "orbit");
            Utils.SaveLastProjectPath(path);
            using (var form = Ui.Start())
            {
                Assert.Equal(path, Ui.Editor(form).CurrentProjectPath);
                Assert.Null(Ui.Find<ProjectManagerControl>(form));
            }
        }

        [Fact]
        public void TheSavedEntryAnimationPlaysWhenTheSplashHides()
        {
            string path = Utils.CreateProjectStructure("Entry", "orbit");
            var scene = new OrbitProjectMetadata();
            // The scene is written straight to disk with one layer and one custom path, then
            // stored as the last project.
            scene.Layers.Add(new LayerData { FilePath = Ui.Image("red.png", Color.Red), StoredDepth = 25f, StoredScale = 1f });
            scene.Animation.CustomLayerPathsEnabled = true;
            // StartX 5 gives the layer a non-zero start, so its offset shows whether the custom
            // path was applied.
            scene.Animation.CustomLayerPaths.Add(new LayerPathSettings { StartX = 5f });
            scene.Animation.Shader = "Glitch";
            scene.Animation.AnimationSpeedMs = 1500;
            Utils.SaveProject(path, scene);
            Utils.SaveLastProjectPath(path);
            // Run modally, as Application.Run runs the program, and look once the splash is gone.
            using (var form = new MainFormClean())
            using (var timer = new Timer { Interval = 20 })
            {
                List<LayerData> layers = null;
                float startX = 0f;
                // Starts at Basic, so the Glitch check passes only if the tick read the shader
                // after loading.
                var effect = ShaderManager.ShaderEffect.Basic;
                var watch = System.Diagnostics.Stopwatch.StartNew();
                timer.Tick += (s, e) =>
                {
                    // Bounded, so a splash that never hides fails the test instead of hanging the run.
                    if (Ui.Get<Control>(form, "loadingOverlay").Visible && watch.ElapsedMilliseconds < 15000)
                        return;
                    timer.Stop();
                    // A copy: closing the form cleans the editor up, which empties its list.
                    layers = new List<LayerData>(Ui.Get<List<LayerData>>(Ui.Find<OrbitEditorControl>(form), "layers"));
                    // Guarded so a wrong layer count leaves 0 here and fails the assertions below,
                    // not the timer handler.
                    startX = layers.Count == 1 ? layers[0].OffsetX : 0f;
                    effect = ShaderManager.CurrentEffect;
                    form.Close();
                };
                // The timer starts once the form is shown, so ticks run inside the dialog's own
                // message loop.
                form.Shown += (s, e) => timer.Start();
                // Blocks until the tick handler closes the form.
                form.ShowDialog();
                Assert.Single(layers);
                // The offset must be positive and no more than the path's StartX of 5.
                Assert.InRange(startX, 0.01f, 5f);
                Assert.Equal(ShaderManager.ShaderEffect.Glitch, effect);
            }
        }

        [Fact]
        public void ALastProjectWhoseFolderIsGoneShowsTheChooser()
        {
            string path = Utils.CreateProjectStructure("Gone", "orbit");
            Utils.SaveLastProjectPath(path);
            // The path stays stored while its folder is gone, so startup must notice the missing
            // folder.
            Directory.Delete(path, true);
            using (var form = Ui.Start())
                Assert.NotNull(Ui.Find<ProjectManagerControl>(form));
        }
    }
}
