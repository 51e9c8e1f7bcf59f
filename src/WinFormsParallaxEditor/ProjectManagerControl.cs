/*
 * Builds a project picker with two parts: a dark left column holding a name box, two engine tiles
 * and a Create button, and a scrolling area of thumbnails, one for each project folder that has a
 * preview.jpg. Clicking an engine tile stores its lowercased label in selectedEngine and
 * highlights that tile. Create trims the name and builds the folder through
 * Utils.CreateProjectStructure, while clicking a thumbnail uses that folder. Both paths raise
 * ProjectChosen with the folder path and the current engine key. Reload rescans the base folder
 * and rebuilds the thumbnails.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using WinFormsParallaxEditor.Shared;
using WinFormsParallaxEditor.UI;

namespace WinFormsParallaxEditor
{
    public class ProjectManagerControl : UserControl
    {
        /// <summary>
        /// The first argument is a project folder path and the second is the engine key current
        /// when the event is raised.
        /// </summary>
        public event Action<string, string> ProjectChosen;
        public UI.RoundedButton CreateButton => _createProjectButton;
        /// <summary>
        /// Holds the lowercased tile label ("orbit" or "depth") and starts as "orbit" before any
        /// tile is clicked; it is passed with every ProjectChosen, whether the project is new or
        /// existing.
        /// </summary>
        private string selectedEngine = "orbit";

        private DoubleBufferedPanel leftPanel;
        private DoubleBufferedPanel leftButtonContainerPanel;
        private DoubleBufferedPanel rightPanel;

        private DoubleBufferedPanel contentPanel;
        private DoubleBufferedFlowLayoutPanel previewsPanel;

        private TextBox txtProjectName;
        private ComboBox cmbRecentProjects;
        private Button btnCreate;
        private Button btnLoad;
        private Panel orbitSelectorPanel;
        private Panel depthSelectorPanel;

        /// <summary>
        /// Assigned through the out parameter of UIComponents.CreateCenteredRoundedButtonRow in
        /// BuildUi and null until then; CreateButton exposes the same instance.
        /// </summary>
        public UI.RoundedButton _createProjectButton;

        private System.ComponentModel.IContainer components;

        public ProjectManagerControl()
        {
            // InitializeComponent must run first, because it creates the components container that
            // Dispose releases.
            InitializeComponent();
            BuildUi();
        }

        public void Reload()
        {
            LoadProjectPreviews();
        }

        private void BuildUi()
        {
            BackColor = Color.LightGray;
            leftPanel = new DoubleBufferedPanel()
            {
                Dock = DockStyle.Left,
                Width = 300,
                BackColor = ColorTranslator.FromHtml("#181818")
            };
            // This panel is not docked, so it sits by absolute position; its Top is reset further
            // down to sit below the engine tiles.
            leftButtonContainerPanel = new DoubleBufferedPanel()
            {
                Top = 100,
                Width = 300,
                BackColor = ColorTranslator.FromHtml("#181818")
            };

            var lblEngine = new Label { Text = "Select Engine:", Left = 10, Top = 70, Width = 100, ForeColor = Color.White };
            // Each tile is 120 wide, so a tile at x 10 ends at 130 and leaves a 20 px gap before
            // the tile at x 150.
            orbitSelectorPanel = CreateEngineSelectorPanel("Orbit", 10, 100);
            depthSelectorPanel = CreateEngineSelectorPanel("Depth", 150, 100);
      // Create a panel to hold previews
rightPanel = new DoubleBufferedPanel
{
    Dock = DockStyle.Fill, // Take up the remainder
    BackColor = Color.FromArgb(40, 40, 40),
};
previewsPanel = new DoubleBufferedFlowLayoutPanel
{
    Dock = DockStyle.Fill, // Fill the entire rightPanel
    AutoScroll = true,
    BackColor = Color.FromArgb(40, 40, 40),
};
rightPanel.Controls.Add(previewsPanel);
rightPanel = new DoubleBufferedPanel
{
    Dock = DockStyle.Fill, // Take up the remainder
    BackColor = Color.FromArgb(40, 40, 40),
};
previewsPanel = new DoubleBufferedFlowLayoutPanel
{
    Dock = DockStyle.Fill, // Fill the entire rightPanel
    AutoScroll = true,
    BackColor = Color.FromArgb(40, 40, 40),
};
rightPanel.Controls.Add(previewsPanel);

            var lblProjectName = new Label { Text = "Project Name:", Left = 10, Top = 10, Width = 100, ForeColor = Color.White };
            txtProjectName = new TextBox { Left = 10, Top = 35, Width = 280 };
            btnLoad = new Button { Text = "Load", Left = 200, Top = 95, Width = 80 };
            btnLoad.Click += OnLoadClicked;
            leftButtonContainerPanel.Controls.Add(UIComponents.CreateCenteredRoundedButtonRow("Create", out _createProjectButton, DockStyle.Top));
            leftPanel.Controls.AddRange(new Control[] { lblProjectName, txtProjectName, btnCreate });
            leftPanel.Controls.Add(lblEngine);
            leftPanel.Controls.Add(orbitSelectorPanel);
            leftPanel.Controls.Add(depthSelectorPanel);

            // depthSelectorPanel.Bottom is 100 + 80 = 180, so the button container starts at y
            // 200.
            leftButtonContainerPanel.Top = depthSelectorPanel.Bottom + 20;

            _createProjectButton.Click += OnCreateClicked;

            // WinForms docks from the last-added control backwards, so leftPanel claims the left
            // 300 px before rightPanel fills the rest. The undocked button container, added first,
            // lies on top of leftPanel at x 0.
            Controls.Add(leftButtonContainerPanel);
            Controls.Add(rightPanel);
            Controls.Add(leftPanel);

            // Fills the thumbnails during construction, so existing projects show without a call
            // to Reload.
            LoadProjectPreviews();
        }

        /// <summary>
        /// Each call rebuilds the thumbnail list from scratch, and folders without a preview.jpg
        /// get no thumbnail. Directory.GetDirectories throws if the base project folder does not
        /// exist. The loop below casts every child to PictureBox with no check, so only picture
        /// boxes may be added to previewsPanel.
        /// </summary>
        private void LoadProjectPreviews()
        {
            // Clear does not dispose the old thumbnails, so they and their bitmaps are released
            // first.
            for (int i = previewsPanel.Controls.Count - 1; i >= 0; i--)
            {
                ((PictureBox)previewsPanel.Controls[i]).Image?.Dispose();
                // Disposing the control removes it from previewsPanel, which is why the loop walks
                // backwards from the end of the list.
                previewsPanel.Controls[i].Dispose();
            }
            previewsPanel.Controls.Clear();
            var dirs = Directory.GetDirectories(Utils.GetBaseProjectFolder());
            foreach (var dir in dirs)
            {
                // Only a preview.jpg directly inside the project folder counts, and subfolders are
                // not searched.
                var previewPath = Path.Combine(dir, "preview.jpg");
                if (File.Exists(previewPath))
                {
                    // Use FileShare.ReadWrite so other processes can still read/write the file while we display it
                    using (var fs = new FileStream(previewPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        // Copy the decoded image so the Bitmap no longer depends on the stream,
                        // which is closed at the end of this block.
                        Bitmap img;
                        // A Bitmap built from a stream needs that stream for its whole lifetime,
                        // so it is decoded into a copy before the file is released.
                        using (var loaded = new Bitmap(fs))
                            img = new Bitmap(loaded);

                        // Now create the preview PictureBox
                        var pb = new RoundedPictureBox
                        {
                            Image = img,
                            SizeMode = PictureBoxSizeMode.Zoom,
                            Width = 100,
                            Height = 180,
                            Margin = new Padding(10),
                            Cursor = Cursors.Hand,
                            Tag = dir
                        };

                        // Every thumbnail's image is disposed before the event is raised, so the
                        // boxes stay blank until Reload rebuilds them. The folder comes from the
                        // clicked box's Tag.
                        pb.Click += (s, e) =>
                        {
                            // Release all preview images
                            foreach (Control c in previewsPanel.Controls)
                                if (c is PictureBox pictureBox && pictureBox.Image != null)
                                {
                                    pictureBox.Image.Dispose();
                                    pictureBox.Image = null;
                                }

                            var chosenPath = (string)((PictureBox)s).Tag;
                            // The engine passed is whichever tile is selected now, not one stored
                            // with the project.
                            ProjectChosen?.Invoke(chosenPath, selectedEngine);
                        };

                        previewsPanel.Controls.Add(pb);
                    }
                }
            }
        }


        /// <summary>
        /// Returns a 120x80 tile whose label fills it, so the click handler is attached to both the
        /// panel and the label; otherwise clicks landing on the text would not select the engine.
        /// </summary>
        private Panel CreateEngineSelectorPanel(string label, int left, int top)
        {
            var panel = new Panel
            {
                Width = 120,
                Height = 80,
                Left = left,
                Top = top,
                BackColor = Color.FromArgb(60, 60, 60),
                BorderStyle = BorderStyle.FixedSingle,
                Cursor = Cursors.Hand
            };

            var lbl = new Label
            {
                Text = label,
                ForeColor = Color.White,
                AutoSize = false,
                Dock = DockStyle.Fill,
                TextAlign = ContentAlignment.MiddleCenter,
                Font = new Font("Segoe UI", 11, FontStyle.Bold)
            };

            panel.Controls.Add(lbl);

            // The label is lowercased to form the engine key, so "Orbit" becomes "orbit".
            panel.Click += (s, e) => OnEngineSelected(label.ToLowerInvariant());
            lbl.Click += (s, e) => OnEngineSelected(label.ToLowerInvariant());

            return panel;
        }

        /// <summary>
        /// Only the tile matching the key turns blue, and a key matching neither tile resets both
        /// to the default grey.
        /// </summary>
        private void OnEngineSelected(string engine)
        {
            selectedEngine = engine;
            orbitSelectorPanel.BackColor = engine == "orbit" ? Color.DodgerBlue : Color.FromArgb(60, 60, 60);
            depthSelectorPanel.BackColor = engine == "depth" ? Color.DodgerBlue : Color.FromArgb(60, 60, 60);
        }

        private void CenterContentPanel()
        {
            // With integer division, a client width of 801 and a panel width of 300 give a Left of
            // 250.
            contentPanel.Left = (ClientSize.Width - contentPanel.Width) / 2;
            contentPanel.Top = (ClientSize.Height - contentPanel.Height) / 2;
        }

        private void OnCreateClicked(object s, EventArgs e)
        {
            var name = txtProjectName.Text.Trim();
            // Because the name is trimmed first, a name made only of spaces is rejected here; the
            // method warns and returns without raising ProjectChosen.
            if (string.IsNullOrWhiteSpace(name))
            {
                MessageBox.Show("Enter a project name.", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // The returned folder path becomes the event argument, together with the engine the
            // project was created for.
            var path = Utils.CreateProjectStructure(name, selectedEngine);
            ProjectChosen?.Invoke(path, selectedEngine);
        }

        private void OnLoadClicked(object s, EventArgs e)
        {
            if (cmbRecentProjects.SelectedItem == null)
            {
                MessageBox.Show("Select a recent project.", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            var name = cmbRecentProjects.SelectedItem.ToString();
            // The path is the base project folder joined with the selected item's text, so that
            // text must be the folder name.
            var path = Path.Combine(Utils.GetBaseProjectFolder(), name);
            ProjectChosen?.Invoke(path, selectedEngine);
        }

        protected override void Dispose(bool disposing)
        {
            // components holds only what InitializeComponent added; child controls are disposed by
            // base.Dispose.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            AutoScaleMode = AutoScaleMode.Font;
        }
    }
}
