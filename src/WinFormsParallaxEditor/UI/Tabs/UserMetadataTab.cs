using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using WinFormsParallaxEditor.Shared;

namespace WinFormsParallaxEditor.UI.Tabs
{
    /// <summary>The Extras tab: the wallpaper's title and tags and the author's details.</summary>
    public static class UserMetadataTab
    {
        private static readonly string[] SocialNetworks = { "Instagram", "X", "YouTube", "TikTok" };

        /// <summary>
        /// The social boxes are keyed by network name: one for the handle and one for the URL.
        /// </summary>
        public static DoubleBufferedPanel CreateUserMetadataUI(out TextBox title, out TextBox author, out TextBox tags, out TextBox website, out Dictionary<string, TextBox> socials, out Dictionary<string, TextBox> socialUrls)
        {
            var rows = new List<Control>
            {
                UIComponents.CreateSectionLabel("Wallpaper"),
                UIComponents.CreateLabeledInput("Title", out title, ""),
                UIComponents.CreateLabeledInput("Tags (a, b)", out tags, ""),
                UIComponents.CreateSectionLabel("Author"),
                UIComponents.CreateLabeledInput("Author", out author, ""),
                UIComponents.CreateLabeledInput("Website", out website, "")
            };

            socials = new Dictionary<string, TextBox>();
            socialUrls = new Dictionary<string, TextBox>();
            rows.Add(UIComponents.CreateSectionLabel("Socials"));
            foreach (var network in SocialNetworks)
            {
                rows.Add(UIComponents.CreateLabeledInput(network, out TextBox handle, ""));
                rows.Add(UIComponents.CreateLabeledInput(network + " URL", out TextBox url, ""));
                socials[network] = handle;
                socialUrls[network] = url;
            }

            // The top padding clears the 30 px tab bar that the side panel docks over every tab,
            // as the spacers of the other tabs do.
            var panel = new DoubleBufferedPanel
            {
                Dock = DockStyle.Top,
                Padding = new Padding(7, 37, 7, 7),
                BackColor = ColorTranslator.FromHtml("#252525")
            };
            // Rows docked Top stack upward as they are added, so the last row goes in first.
            for (int i = rows.Count - 1; i >= 0; i--)
                panel.Controls.Add(rows[i]);
            panel.Height = rows.Sum(row => row.Height) + panel.Padding.Vertical;
            return panel;
        }
    }
}
