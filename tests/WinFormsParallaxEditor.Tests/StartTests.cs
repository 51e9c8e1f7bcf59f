using System.IO;
using WinFormsParallaxEditor.EngineOrbit;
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
        public void ALastProjectWhoseFolderIsGoneShowsTheChooser()
        {
            string path = Utils.CreateProjectStructure("Gone", "orbit");
            Utils.SaveLastProjectPath(path);
            Directory.Delete(path, true);
            using (var form = Ui.Start())
                Assert.NotNull(Ui.Find<ProjectManagerControl>(form));
        }
    }
}
