using System;
using System.Collections.Generic;

namespace WinFormsParallaxEditor.Models
{
    /// <summary>
    /// The project's core record: who made the wallpaper and how to reach them. It is written to
    /// the project's core file when the project is created and into the header of an exported .es
    /// package. A new record describes a new orbit wallpaper.
    /// </summary>
    public class ProjectMetadata
    {
        public string Title { get; set; }
        public string Author { get; set; }
        public string Website { get; set; }
        public List<string> Tags { get; set; } = new List<string>();
        public Dictionary<string, string> Socials { get; set; } = new Dictionary<string, string>();
        public Dictionary<string, string> SocialUrls { get; set; } = new Dictionary<string, string>();
        public string StoreLink { get; set; }
        public int WallpaperVersion { get; set; } = 1;
        public string Engine { get; set; } = "orbit";
        public DateTime CreationDate { get; set; } = DateTime.Now;
        public bool ForceSettings { get; set; }
    }
}
