using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Newtonsoft.Json;
using SixLabors.ImageSharp;
using WinFormsParallaxEditor.Models;
using WinFormsParallaxEditor.Models.Engines;

namespace WinFormsParallaxEditor.Shared
{
    /// <summary>
    /// Project folders live under the user's Documents folder, one subfolder a project. The last
    /// project and the author's details are kept per user in the application-data folder.
    /// </summary>
    public static class Utils
    {
        private const string AppFolderName = "WinFormsParallaxEditor";
        private const string CoreFileName = "project.json";
        private const string SceneFileName = "scene.eseerprj";

        /// <summary>Author details kept across projects.</summary>
        public class LocalUserInfo
        {
            public string Author { get; set; }
            public string Website { get; set; }
            public Dictionary<string, string> Socials { get; set; } = new Dictionary<string, string>();
            public Dictionary<string, string> SocialUrls { get; set; } = new Dictionary<string, string>();
            public string StoreLink { get; set; }
        }

        public static string GetBaseProjectFolder()
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), AppFolderName);
            Directory.CreateDirectory(folder);
            return folder;
        }

        public static string CreateProjectStructure(string name, string engine)
        {
            string projectPath = Path.Combine(GetBaseProjectFolder(), name);
            Directory.CreateDirectory(projectPath);
            var metadata = new ProjectMetadata { Title = name, Engine = engine };
            File.WriteAllText(Path.Combine(projectPath, CoreFileName), JsonConvert.SerializeObject(metadata, Formatting.Indented));
            return projectPath;
        }

        /// <summary>Null when the folder has no core file.</summary>
        public static string TryGetEngineFromProject(string projectPath)
        {
            string corePath = Path.Combine(projectPath, CoreFileName);
            if (!File.Exists(corePath))
                return null;
            return JsonConvert.DeserializeObject<ProjectMetadata>(File.ReadAllText(corePath))?.Engine;
        }

        private static string GetUserDataPath(string fileName)
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), AppFolderName);
            Directory.CreateDirectory(folder);
            return Path.Combine(folder, fileName);
        }

        public static void SaveLastProjectPath(string projectPath)
        {
            File.WriteAllText(GetUserDataPath("lastproject.txt"), projectPath);
        }

        /// <summary>Null when no project was ever opened.</summary>
        public static string LoadLastProjectPath()
        {
            string path = GetUserDataPath("lastproject.txt");
            return File.Exists(path) ? File.ReadAllText(path) : null;
        }

        public static void SaveUserInfo(LocalUserInfo info)
        {
            File.WriteAllText(GetUserDataPath("userinfo.json"), JsonConvert.SerializeObject(info, Formatting.Indented));
        }

        /// <summary>Never null: an empty record when none was saved.</summary>
        public static LocalUserInfo LoadUserInfo()
        {
            string path = GetUserDataPath("userinfo.json");
            return File.Exists(path)
                ? JsonConvert.DeserializeObject<LocalUserInfo>(File.ReadAllText(path)) ?? new LocalUserInfo()
                : new LocalUserInfo();
        }

        public static void SaveProject(string projectPath, OrbitProjectMetadata metadata)
        {
            File.WriteAllText(Path.Combine(projectPath, SceneFileName), JsonConvert.SerializeObject(metadata, Formatting.Indented));
        }

        /// <summary>A project that was never saved has no scene file and gets a new scene.</summary>
        public static OrbitProjectMetadata LoadProject(string projectPath)
        {
            string scenePath = Path.Combine(projectPath, SceneFileName);
            if (!File.Exists(scenePath))
                return new OrbitProjectMetadata();
            return JsonConvert.DeserializeObject<OrbitProjectMetadata>(File.ReadAllText(scenePath)) ?? new OrbitProjectMetadata();
        }

        /// <summary>
        /// Decodes the whole file into memory first, so the file is not held open. GDI+ cannot
        /// read WebP, so those files are decoded by ImageSharp and handed over as PNG. A file that
        /// cannot be decoded gives null.
        /// </summary>
        public static Bitmap LoadBitmapFromAsset(string path)
        {
            using (var stream = new MemoryStream())
            {
                try
                {
                    if (string.Equals(Path.GetExtension(path), ".webp", StringComparison.OrdinalIgnoreCase))
                    {
                        using (var image = SixLabors.ImageSharp.Image.Load(path))
                            image.SaveAsPng(stream);
                    }
                    else
                    {
                        using (var file = File.OpenRead(path))
                            file.CopyTo(stream);
                    }
                    stream.Position = 0;
                    using (var loaded = new Bitmap(stream))
                        return new Bitmap(loaded);
                }
                catch (Exception ex) when (ex is ArgumentException || ex is SixLabors.ImageSharp.ImageFormatException)
                {
                    return null;
                }
            }
        }

        public static void ShowInfo(string message, string title)
        {
            MessageBox.Show(message, title, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        public static float Clamp(float value, float min, float max)
        {
            return Math.Max(min, Math.Min(max, value));
        }
    }
}
