/*
 * Stands in as the depth-engine editor view: a dark, full-size control with a centered notice and
 * a bottom button that raises ExitRequested so the host can leave the editor. Save and Export only
 * show a not-yet-implemented message.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Newtonsoft.Json;
using WinFormsParallaxEditor.Models;
using WinFormsParallaxEditor.Models.Engines;

namespace WinFormsParallaxEditor
{
    public class DepthEditorControl : UserControl, IEditorEngineControl
    {
        private Label placeholder;

        public string CurrentProjectPath { get; private set; }

        /// <summary>
        /// Raised by the back button; with no subscriber the click does nothing.
        /// </summary>
        public event Action ExitRequested;

        public DepthEditorControl(string projectPath)
        {
            // Kept exactly as passed in and exposed read-only to the host.
            CurrentProjectPath = projectPath;
            BuildUi();
            LoadScene(projectPath);
        }

        private void BuildUi()
        {
            Dock = DockStyle.Fill;
            BackColor = System.Drawing.Color.FromArgb(30, 30, 30);

            placeholder = new Label
            {
                Text = "Depth editor coming soon...",
                ForeColor = System.Drawing.Color.White,
                Font = new System.Drawing.Font("Segoe UI", 24),
                AutoSize = false,
                TextAlign = System.Drawing.ContentAlignment.MiddleCenter,
                Dock = DockStyle.Fill
            };

            // Кнопка выхода
            Button backBtn = new Button
            {
                Text = "⮐ Back to Project Manager",
                Dock = DockStyle.Bottom,
                Height = 40
            };
            backBtn.Click += (s, e) => ExitRequested?.Invoke();

            // The fill label is added before the bottom-docked button, so the button keeps its
            // strip and the label fills the rest.
            Controls.Add(placeholder);
            Controls.Add(backBtn);
        }

        private void LoadScene(string path)
        {
            var sceneFile = Path.Combine(path, "scene.eseerprj");
            if (File.Exists(sceneFile))
            {
                string json = File.ReadAllText(sceneFile);
            }
        }

        public void Save()
        {
            MessageBox.Show("Saving is not yet implemented for Depth engine.", "Coming Soon");
        }

        public void Export()
        {
            MessageBox.Show("Exporting is not yet implemented for Depth engine.", "Coming Soon");
        }
    }
}
