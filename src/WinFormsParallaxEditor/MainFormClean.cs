/*
 * Main borderless window that hosts either the project chooser or one engine editor inside
 * mainContainer, below a top bar holding a draggable custom title bar and a menu. A splash overlay
 * covers everything until the first idle after the window is shown. By then Shown has reopened the
 * last saved project if its folder still exists, or else shown the chooser. OpenProject tears down
 * any previous editor, records the path and builds an orbit or depth editor from the engine
 * string, while the editors' ExitRequested events lead back through ShowProjectManager. The Save
 * and export menu items act on whichever direct child of mainContainer implements
 * IEditorEngineControl.
 */
using OpenTK;
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using WinFormsParallaxEditor;
using WinFormsParallaxEditor.Shared;

namespace WinFormsParallaxEditor
{
    public class MainFormClean : Form
    {
        #region Fields
        private Label projectStatusLabel;
        private bool _glInitialized = false;
        private GLControl glControl;
        private Timer renderTimer;
        private float angle = 0f;
        private Point lastMousePos = Point.Empty;
        /// <summary>
        /// Path of the open project; set from the saved last path on Shown and by OpenProject, and
        /// read by the Open project folder menu item.
        /// </summary>
        private string CurrentProjectPath;
        private DoubleBufferedPanel rightControlPanel;
        private DoubleBufferedPanel topContainer;
        private ProjectManagerControl projectManagerControl;
        private DoubleBufferedPanel loadingOverlay;
        private bool isSettingsLoading = true;
        private DoubleBufferedPanel mainContainer;
        private Control currentEditorControl;
        /// <summary>
        /// The editor the form currently owns. It may be detached from mainContainer while the
        /// chooser is shown, and is cleaned up and disposed in OpenProject or when the form closes.
        /// </summary>
        private Control _activeEditor;
        private string currentProjectName = "No Project";
        private bool isProjectSaved = true;
        #endregion
        #region Constructor
        public MainFormClean()
        {
            this.Icon = RalsaZo.Properties.Resources.logowhitde;
            this.DoubleBuffered = true;
            this.SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            this.SuspendLayout();
            topContainer = new DoubleBufferedPanel
            {
                Dock = DockStyle.Top,
                Height = 60,
                BackColor = Color.Black
            };
            var titlebar = CreateCustomTitlebar();
            var menuStrip = CreateMenuStrip();
            // Adding the menu first and the titlebar second places the titlebar at the top edge
            // with the menu under it, since WinForms docks the last-added control first.
            topContainer.Controls.Add(menuStrip);
            topContainer.Controls.Add(titlebar);
            // Placed under the 60-pixel top bar, sized to fill the rest of the client area and
            // anchored on all edges, so it keeps filling that area when ClientSize becomes
            // 1200x800 below and on later resizes.
            mainContainer = new DoubleBufferedPanel
            {
                Location = new Point(0, topContainer.Bottom),
                Size = new Size(this.ClientSize.Width, this.ClientSize.Height - topContainer.Height),
                Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right
            };
            this.Controls.Add(topContainer);
            this.Controls.Add(mainContainer);
            InitializeUI();
            projectManagerControl = new ProjectManagerControl { Dock = DockStyle.Fill };
            projectManagerControl.ProjectChosen += (path, engine) =>
            {
                this.OpenProject(path, engine);
            };
            // The chooser is shown first; Shown may replace it with the last project.
            mainContainer.Controls.Add(projectManagerControl);
            // Added after the other controls and brought to front, so it covers the whole window
            // until OnApplicationIdle hides it.
            CreateLoadingOverlay();
            this.Controls.Add(loadingOverlay);
            loadingOverlay.BringToFront();
            this.Text = "SYROTIX Galileo";
            // With no system border the window has no native caption, so it is moved through the
            // title bar drag handler and closed with the X button or File > Exit.
            this.FormBorderStyle = FormBorderStyle.None;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.SizeGripStyle = SizeGripStyle.Hide;
            this.ClientSize = new Size(1200, 800);
            this.BackColor = Color.Black;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Shown += MainForm_Shown;
            // An editor left for the chooser is no longer a child of the form, so it is released
            // here.
            this.FormClosed += (s, e) => { (_activeEditor as ICleanableEditor)?.Cleanup(); _activeEditor?.Dispose(); };
            this.ResumeLayout();
        }
        /// <summary>
        /// Runs once, when the form is first displayed. It reopens the saved project when its
        /// folder still exists, reading the engine from the project, and otherwise shows the
        /// chooser, including when the saved path is empty.
        /// </summary>
        private void MainForm_Shown(object sender, EventArgs e)
        {
            CurrentProjectPath = Utils.LoadLastProjectPath();
            if (!string.IsNullOrEmpty(CurrentProjectPath) && Directory.Exists(CurrentProjectPath))
            {
                string engine = Utils.TryGetEngineFromProject(CurrentProjectPath);
                OpenProject(CurrentProjectPath, engine);
            }
            else
            {
                ShowProjectManager();
            }
            // Subscribed after the editor is built, so the idle handler finds it; Idle fires once
            // the messages queued by showing the form have been handled.
            Application.Idle += OnApplicationIdle;

        }

        private void OnApplicationIdle(object sender, EventArgs e)
        {

            // Unsubscribes first, so the handler runs only on the first idle. It then lifts the
            // splash and starts the orbit editor's intro animations, and does nothing more for a
            // depth editor or the chooser.
            Application.Idle -= OnApplicationIdle;
            loadingOverlay.Visible = false;
            var editor = mainContainer.Controls.OfType<WinFormsParallaxEditor.EngineOrbit.OrbitEditorControl>().FirstOrDefault();
            if (editor != null)
            {
                editor.PlayInitialAnimations();
            }
        }
        #endregion
        #region UI Setup
        private void InitializeUI()
        {
        }
        #endregion
        #region UI Components
        private DoubleBufferedPanel CreateCustomTitlebar()
        {
            var titlebar = new DoubleBufferedPanel
            {
                Height = 30,
                Dock = DockStyle.Top,
                BackColor = Color.FromArgb(45, 45, 48),
                Cursor = Cursors.Default
            };

            var lblTitle = new Label
            {
                Text = "SYROTIX Galileo",
                ForeColor = Color.White,
                AutoSize = true,
                Location = new Point(10, 7),
                Font = new Font("Segoe UI", 9, FontStyle.Regular)
            };

            // Sits beside the title and shows the editor's save state. It is set by the orbit
            // editor's status event and cleared when the chooser is shown.
            projectStatusLabel = new Label
            {
                Text = "",
                ForeColor = Color.Silver,
                AutoSize = true,
                Location = new Point(120, 7),
                Anchor = AnchorStyles.Top | AnchorStyles.Left,
                Font = new Font("Segoe UI", 9, FontStyle.Italic)
            };

            titlebar.Controls.Add(lblTitle);
            titlebar.Controls.Add(projectStatusLabel);

            var btnClose = new Button
            {
                Text = "X",
                ForeColor = Color.White,
                BackColor = Color.Transparent,
                FlatStyle = FlatStyle.Flat,
                Size = new Size(30, 30),
                Dock = DockStyle.Right
            };
            btnClose.FlatAppearance.BorderSize = 0;
            btnClose.Click += (s, e) => this.Close();
            titlebar.Controls.Add(btnClose);

            // Releasing mouse capture and sending a non-client left-button-down with the caption
            // hit code makes Windows treat the press as one on a title bar, so dragging moves the
            // borderless form.
            titlebar.MouseDown += (s, e) =>
            {
                if (e.Button == MouseButtons.Left)
                {
                    NativeMethods.ReleaseCapture();
                    NativeMethods.SendMessage(this.Handle, NativeMethods.WM_NCLBUTTONDOWN, (IntPtr)NativeMethods.HTCAPTION, IntPtr.Zero);
                }
            };

            return titlebar;
        }
        private MenuStrip CreateMenuStrip()
        {
            MenuStrip menuStrip = new MenuStrip();
            menuStrip.Renderer = new WinFormsParallaxEditor.UI.MyMenuRenderer();
            menuStrip.ForeColor = System.Drawing.ColorTranslator.FromHtml("#e2e2e2");
            menuStrip.BackColor = System.Drawing.ColorTranslator.FromHtml("#181818");

            ToolStripMenuItem fileMenu = new ToolStripMenuItem("File");
            fileMenu.DropDownItems.Add("Create or load project", null, (s, e) => ShowProjectManager());
            fileMenu.DropDownItems.Add("Open project folder", null, (s, e) =>
            {
                if (!string.IsNullOrEmpty(CurrentProjectPath) && Directory.Exists(CurrentProjectPath))
                {
                    // Reached only when a path is recorded and the folder still exists.
                    System.Diagnostics.Process.Start("explorer.exe", CurrentProjectPath);
                }
                else
                {
                    MessageBox.Show("No project folder to open.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            });
            // Both Create .es and Save look only at direct children of mainContainer and use the
            // first editor found. While the chooser is shown no editor is found, so a message box
            // appears instead.
            fileMenu.DropDownItems.Add("Create .es", null, (s, e) =>
            {
                var editor = mainContainer.Controls.OfType<IEditorEngineControl>().FirstOrDefault();
                if (editor != null) editor.Export();
                else MessageBox.Show("No active project to export.", "Error");
            });
            fileMenu.DropDownItems.Add("Save", null, (s, e) =>
            {
                var editor = mainContainer.Controls.OfType<IEditorEngineControl>().FirstOrDefault();
                if (editor != null) editor.Save();
                else MessageBox.Show("No active project to save.", "Error");
            });
            fileMenu.DropDownItems.Add("Exit", null, (s, e) => this.Close());
            ToolStripMenuItem helpMenu = new ToolStripMenuItem("Help");
            helpMenu.DropDownItems.Add("About", null, (s, e) =>
            {
                NavShowAbout();
            });
            menuStrip.Items.Add(fileMenu);
            menuStrip.Items.Add(helpMenu);
            this.MainMenuStrip = menuStrip;
            return menuStrip;
        }

        /// <summary>
        /// Sized by hand rather than docked, so the Resize handler below keeps it matching
        /// ClientSize; scrollbars are turned off so the image never scrolls.
        /// </summary>
        private void CreateLoadingOverlay()
        {
            loadingOverlay = new DoubleBufferedPanel
            {
                Dock = DockStyle.None,
                Size = this.ClientSize,
                Location = new System.Drawing.Point(0, 0),
                BackColor = Color.Black,
                Visible = true
            };
            var loadingImage = new PictureBox
            {
                Image = RalsaZo.Properties.Resources.bgsplash2,
                SizeMode = PictureBoxSizeMode.CenterImage,
                Dock = DockStyle.Fill,
                BackColor = Color.Black,
                BorderStyle = BorderStyle.None
            };
            loadingOverlay.AutoScroll = false;
            loadingOverlay.HorizontalScroll.Enabled = false;
            loadingOverlay.HorizontalScroll.Visible = false;
            loadingOverlay.VerticalScroll.Enabled = false;
            loadingOverlay.VerticalScroll.Visible = false;
            loadingOverlay.Controls.Add(loadingImage);
            loadingOverlay.Layout += (s, e) =>
            {
                if (loadingImage.Image != null)
                {
                    loadingImage.Left = (loadingOverlay.Width - loadingImage.Width) / 2;
                    loadingImage.Top = (loadingOverlay.Height - loadingImage.Height) / 2;
                }
            };
            this.Resize += (s, e) =>
            {
                loadingOverlay.Size = this.ClientSize;
            };
        }

        #endregion
        #region Project Management and Event Handlers
        /// <summary>
        /// Teardown runs in a fixed order: Cleanup on the old editor, then Dispose, then removal,
        /// so the editor is released even if the chooser had already detached it. Clear then drops
        /// the chooser, which is kept for reuse rather than disposed. The path is saved as the last
        /// project before the editor is built, so the next launch reopens it. An engine other than
        /// orbit or depth leaves mainContainer empty.
        /// </summary>
        private void OpenProject(string projectPath, string engine)
        {
            CurrentProjectPath = projectPath;
            if (_activeEditor != null)
            {
                if (_activeEditor is ICleanableEditor cleanable)
                {
                    cleanable.Cleanup();
                }
                _activeEditor.Dispose();
                mainContainer.Controls.Remove(_activeEditor);
                _activeEditor = null;
            }
            mainContainer.Controls.Clear();



            Utils.SaveLastProjectPath(projectPath);

            if (engine == "orbit")
            {
                var orbitEditor = new WinFormsParallaxEditor.EngineOrbit.OrbitEditorControl(projectPath, mainContainer, topContainer);
                orbitEditor.Dock = DockStyle.Fill;
                orbitEditor.ExitRequested += () => ShowProjectManager();
                _activeEditor = orbitEditor;

                // The saved flag picks the status colour: lime green when saved, orange-red when
                // not.
                orbitEditor.ProjectStatusChanged += (statusText, isSaved) =>
                {
                    if (projectStatusLabel != null)
                    {
                        projectStatusLabel.Text = statusText;
                        projectStatusLabel.ForeColor = isSaved ? Color.LimeGreen : Color.OrangeRed;
                    }
                };
            }
            else if (engine == "depth")
            {
                var depthEditor = new DepthEditorControl(projectPath);
                depthEditor.Dock = DockStyle.Fill;
                // Unlike the orbit editor, no status handler is attached here, so the title bar
                // status label is not updated for depth projects.
                depthEditor.ExitRequested += () => ShowProjectManager();
                _activeEditor = depthEditor;
            }
            if (_activeEditor != null)
                mainContainer.Controls.Add(_activeEditor);
        }

        private void ShowProjectManager()
        {
            // Clear only detaches the editor. _activeEditor keeps it and is disposed on the next
            // OpenProject, or when the form closes.
            mainContainer.Controls.Clear();
            projectStatusLabel.Text = "";
            // The chooser is created in the constructor, so this branch only runs if the field is
            // null. The new instance gets the same ProjectChosen wiring.
            if (projectManagerControl == null)
            {
                projectManagerControl = new ProjectManagerControl { Dock = DockStyle.Fill };
                projectManagerControl.ProjectChosen += (path, engine) => OpenProject(path, engine);
            }
            // Reload runs every time the chooser is shown, not only when it is created.
            projectManagerControl.Reload();
            mainContainer.Controls.Add(projectManagerControl);
        }
        #endregion
        /// <summary>
        /// Shows About modally over this form; the using block disposes the dialog once it closes.
        /// </summary>
        private void NavShowAbout()
        {
            using (var aboutForm = new RalsaZo.Shared.AboutForm())
            {
                aboutForm.ShowDialog(this);
            }
        }
    }
}
