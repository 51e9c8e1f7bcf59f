/*
 * These tests check the project chooser. They cover creating orbit and depth projects from a name
 * and an engine label, the empty-name warning, thumbnails that open their project, the menu
 * actions with and without an editor, and switching projects during a layer animation.
 * CreateFromChooser types the name, clicks the engine label and presses Create. The tests then
 * check the folder, the stored engine, the last-project path and which control the form shows. The
 * explorer test puts a shell script named explorer.exe first on PATH and uses libc chmod, so it
 * needs a Unix-like system.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using WinFormsParallaxEditor.EngineOrbit.Managers;
using WinFormsParallaxEditor.Managers;
using WinFormsParallaxEditor.Models.Engines;
using WinFormsParallaxEditor.Shared;
using WinFormsParallaxEditor.UI;
using Xunit;

namespace WinFormsParallaxEditor.Tests
{
    public class ChooserTests
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so this reset runs before every test.
        /// </summary>
        public ChooserTests() => Ui.ResetUserFolders();

        // Marks the test's explorer.exe executable without starting and waiting for a process.
        [DllImport("libc")]
        private static extern int chmod(string path, int mode);

        /// <summary>
        /// This fills the chooser's first TextBox, clicks the Label whose text matches the engine,
        /// and presses Create. It returns the chooser so callers can check whether it stayed on the
        /// form.
        /// </summary>
        private static ProjectManagerControl CreateFromChooser(MainFormClean form, string name, string engineLabel)
        {
            var chooser = Ui.Find<ProjectManagerControl>(form);
            Ui.Find<TextBox>(chooser).Text = name;
            Ui.ClickControl(Ui.Find<Label>(chooser, l => l.Text == engineLabel));
            chooser.CreateButton.PerformClick();
            return chooser;
        }

        [Fact]
        public void CreatingAnOrbitProjectMakesItsFolderAndOpensTheEditor()
        {
            using (var form = Ui.Start())
            {
                // The padded name must give a folder named "Fresh", so surrounding spaces are
                // trimmed.
                CreateFromChooser(form, "  Fresh  ", "Orbit");
                var editor = Ui.Editor(form);
                string expected = Path.Combine(Utils.GetBaseProjectFolder(), "Fresh");
                Assert.Equal(expected, editor.CurrentProjectPath);
                // The engine is stored in lower case.
                Assert.Equal("orbit", Utils.TryGetEngineFromProject(expected));
                // Creating a project also records it as the last project.
                Assert.Equal(expected, Utils.LoadLastProjectPath());
            }
        }

        [Fact]
        public void OpenProjectFolderHandsExplorerTheProjectThatIsOpen()
        {
            string home = Environment.GetEnvironmentVariable("HOME");
            string explorer = Path.Combine(home, "bin", "explorer.exe");
            Directory.CreateDirectory(Path.GetDirectoryName(explorer));
            // The script writes its first argument to $HOME/opened.txt, so the test can read back
            // the folder it was given.
            File.WriteAllText(explorer, "#!/bin/sh\necho \"$1\" > \"$HOME/opened.txt\"\n");
            // The string "755" read in base 8 is 493, the usual rwxr-xr-x mode; chmod returns 0 on
            // success.
            Assert.Equal(0, chmod(explorer, Convert.ToInt32("755", 8)));
            // Putting the script's folder first on PATH means a PATH lookup of explorer.exe finds
            // the script.
            Environment.SetEnvironmentVariable("PATH", Path.GetDirectoryName(explorer) + ":" + Environment.GetEnvironmentVariable("PATH"));
            // "First" is saved as the last project, so the form starts in its editor.
            Utils.SaveLastProjectPath(Utils.CreateProjectStructure("First", "orbit"));
            using (var form = Ui.Start())
            {
                Ui.Editor(form);
                Ui.Pump(() => !ShaderManager.EntryEffectIsFading);
                Ui.Menu(form, "Create or load project");
                CreateFromChooser(form, "Second", "Orbit");
                string second = Ui.Editor(form).CurrentProjectPath;
                Ui.Menu(form, "Open project folder");
                string opened = Path.Combine(home, "opened.txt");
                Ui.Pump(() => File.Exists(opened) && File.ReadAllText(opened).Length > 0);
                // The folder handed over must be the project opened second, not the one saved as
                // last. Trim drops the newline that echo adds.
                Assert.Equal(second, File.ReadAllText(opened).Trim());
            }
        }

        [Fact]
        public void OpeningAnotherProjectWhileALayerAnimationPlaysThrowsNothingOnItsLaterTicks()
        {
            using (var form = Ui.StartNewOrbitProject("First"))
            {
                var editor = Ui.Editor(form);
                var tabs = Ui.Tabs(editor);
                Ui.Get<LayerManager>(editor, "layerManager").AddLayerEntry(Ui.Image("blue.webp", Color.Blue));
                var layer = Ui.Get<List<LayerData>>(editor, "layers")[0];
                Ui.Pump(() => !ShaderManager.EntryEffectIsFading);
                tabs.ShowTab("EntryAnim");
                tabs.CustomLayerCheckbox.Checked = true;
                // A 4000 ms run keeps the animation going while the project is switched.
                tabs.AnimationSpeedInput.Text = "4000";
                tabs.LayerPathInputs[0].startX.Text = "5";
                tabs.PlayAnimationButton.PerformClick();

                Ui.Menu(form, "Create or load project");
                CreateFromChooser(form, "Second", "Orbit");
                // Right after the switch, the old project's layer is still offset, so its
                // animation outlives the switch.
                Assert.NotEqual(0f, layer.OffsetX);
                // The old layer must still reach zero, and the new project must stay open while
                // those ticks run.
                Ui.Pump(() => layer.OffsetX == 0f && !ShaderManager.EntryEffectIsFading, 10000);
                Assert.Equal(Path.Combine(Utils.GetBaseProjectFolder(), "Second"), Ui.Editor(form).CurrentProjectPath);
            }
        }

        [Fact]
        public void AnEmptyNameWarnsAndMakesNothing()
        {
            using (var form = Ui.Start())
            {
                // The OK answer is set up before the click that raises the dialog. The list it
                // returns is compared with the dialog's text below.
                var answered = Ui.Click("OK");
                var chooser = CreateFromChooser(form, "   ", "Orbit");
                Assert.Equal(new[] { "Warning: Enter a project name." }, answered);
                // No project folder is created.
                Assert.Empty(Directory.GetDirectories(Utils.GetBaseProjectFolder()));
                // The chooser stays on the form.
                Assert.Contains(chooser, Ui.All(form));
            }
        }

        [Fact]
        public void AThumbnailOpensItsProject()
        {
            string path = Utils.CreateProjectStructure("Thumb", "orbit");
            // A 90 by 160 JPEG saved as preview.jpg gives "Thumb" a preview; "NoPreview" gets
            // none.
            using (var preview = new Bitmap(90, 160))
                preview.Save(Path.Combine(path, "preview.jpg"), ImageFormat.Jpeg);
            Utils.CreateProjectStructure("NoPreview", "orbit");
            using (var form = Ui.Start())
            {
                var thumbnail = Ui.Find<RoundedPictureBox>(form);
                // The thumbnail's Tag holds its project's folder.
                Assert.Equal(path, thumbnail.Tag);
                // Only one thumbnail exists, so the project without a preview gets none.
                Assert.Single(Ui.All(form), c => c is RoundedPictureBox);
                Ui.ClickControl(thumbnail);
                Assert.Equal(path, Ui.Editor(form).CurrentProjectPath);
            }
        }

        [Fact]
        public void ADepthProjectOpensThePlaceholderAndBackReturnsToTheChooser()
        {
            using (var form = Ui.Start())
            {
                CreateFromChooser(form, "Deep", "Depth");
                var depthEditor = Ui.Find<DepthEditorControl>(form);
                Assert.NotNull(depthEditor);
                // The project is stored with the engine "depth".
                Assert.Equal("depth", Utils.TryGetEngineFromProject(depthEditor.CurrentProjectPath));
                Ui.Find<Button>(depthEditor, b => b.Text.Contains("Back")).PerformClick();
                // Back restores the chooser and removes the depth editor.
                Assert.NotNull(Ui.Find<ProjectManagerControl>(form));
                Assert.Null(Ui.Find<DepthEditorControl>(form));
            }
        }

        [Fact]
        public void SaveAndCreateEsWithNoEditorOpenSaySo()
        {
            using (var form = Ui.Start())
            {
                // Each answer is set up before its menu click, because each message box waits for
                // an answer.
                var saveAnswer = Ui.Click("OK");
                Ui.Menu(form, "Save");
                var exportAnswer = Ui.Click("OK");
                Ui.Menu(form, "Create .es");
                Assert.Equal(new[] { "Error: No active project to save." }, saveAnswer);
                Assert.Equal(new[] { "Error: No active project to export." }, exportAnswer);
            }
        }
    }
}
