/*
 * Hosts an OpenGL view of stacked image layers next to a 320-pixel settings panel, and turns
 * left-button drags into camera yaw and pitch that can spring back to zero. InitializeUI builds
 * the GL control and the TabsManager panels, and wires each input either straight into
 * projectMetadata.Camera or into the static shader and animation managers. The first Paint makes
 * the context current, compiles shaders and loads the project through LoadScene. Every later paint
 * hands the layers, angles, camera settings and overlay to Renderer3D. Save and Export first copy
 * the UI back into the metadata, and edits reach the host through MarkUnsaved and
 * ProjectStatusChanged.
 */
using OpenTK;
using OpenTK.Graphics;
using OpenTK.Graphics.OpenGL;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using WinFormsParallaxEditor.Managers;
using WinFormsParallaxEditor.Models;
using WinFormsParallaxEditor.Models.Engines;
using WinFormsParallaxEditor.Shared;
using WinFormsParallaxEditor.UI;
using WinFormsParallaxEditor.EngineOrbit.Managers;
using WinFormsParallaxEditor.EngineOrbit;




namespace WinFormsParallaxEditor.EngineOrbit
{
    /// <summary>
    /// Cleanup must be called before the control is dropped, because the render timer, the Idle
    /// spring-back handler and the GL context otherwise stay alive.
    /// </summary>
    public class OrbitEditorControl : UserControl, IEditorEngineControl, ICleanableEditor
    {
        public event Action ExitRequested;
        /// <summary>
        /// Raised by UpdateProjectStatusDisplay with the formatted status text and the saved flag,
        /// so the host can show it without reading the control's fields.
        /// </summary>
        public event Action<string, bool> ProjectStatusChanged;
        public float[] DefaultZPositions => defaultZPositions;
        public float[] DefaultScales => defaultScales;
        /// <summary>
        /// Set to true at the start of LoadScene and back to false once the loaded metadata has
        /// been pushed into the UI.
        /// </summary>
        bool isSettingsLoading = true; // Start loading
        public string CurrentProjectPath { get; private set; }
        /// <summary>
        /// Shown in the status text; LoadScene sets it to the project path's file name without
        /// extension, so it reads "No Project" until a scene has loaded.
        /// </summary>
        string currentProjectName = "No Project";
        /// <summary>
        /// Cleared by MarkUnsaved on any tracked edit, and set again by Save and at the end of
        /// LoadScene.
        /// </summary>
        bool isProjectSaved = true;
        /// <summary>
        /// Holds copies of the project's custom layer paths, made in LoadScene and passed to
        /// RefreshLayerPathsUI.
        /// </summary>
        List<LayerPathSettings> layerPathSettings = new List<LayerPathSettings>();
        /// <summary>
        /// One list instance is handed to LayerManager, Renderer3D calls and export. Code here
        /// empties it with Clear rather than replacing it, so every holder keeps seeing the same
        /// live layers.
        /// </summary>
        private List<LayerData> layers = new List<LayerData>();
        private LayerManager layerManager;
        private OverlayManager overlayManager;
        /// <summary>
        /// LoadScene replaces this object with the loaded project and then builds new LayerManager
        /// and OverlayManager instances around the new object.
        /// </summary>
        private OrbitProjectMetadata projectMetadata = new OrbitProjectMetadata();
        /// <summary>
        /// Filled from the UI by Save and Export. Its title and tags are copied into
        /// projectMetadata, and its author and contact fields go to the local user info on save.
        /// </summary>
        private ProjectMetadata coreMetadata = new ProjectMetadata();
        /// <summary>
        /// Five default depth slots run from 25 down to 5 in steps of 5, each paired by index with
        /// a scale from 15 down to 3 in steps of 3.
        /// </summary>
        private readonly float[] defaultZPositions = new float[] { 25f, 20f, 15f, 10f, 5f };
        private readonly float[] defaultScales = new float[] { 15f, 12f, 9f, 6f, 3f };

        // Scene color state (normalized 0..1)
        private float _sceneColorR = 0.5f;
        private float _sceneColorG = 0.2f;
        private float _sceneColorB = 0.09f;
        private float _sceneColorA = 1.0f;

        // Debug / diagnostics
        private bool _shaderInitFailed = false;

        private Label projectStatusLabel;


        /// <summary>
        /// Drawn after the scene each frame with a fixed target aspect.
        /// </summary>
        private SafeZoneOverlayRenderer safeZoneOverlay = new SafeZoneOverlayRenderer();


        /// <summary>
        /// Stays false until a Paint compiles the shaders and loads the scene, and Cleanup sets it
        /// false again. While it is false, each paint repeats the init block.
        /// </summary>
        private bool _glInitialized = false;

        private OpenTK.GLControl glControl;
        private Timer renderTimer;
        private float angle = 0f;
        /// <summary>
        /// True only between a left MouseDown and the next left MouseUp; MouseMove ignores movement
        /// while it is false.
        /// </summary>
        private bool isDragging = false;
        private Point lastMousePos;
        /// <summary>
        /// Both angles are in degrees and are passed to Renderer3D.Draw every frame. MouseMove sets
        /// them from the drag, and the spring-back handler eases them to zero.
        /// </summary>
        private float yawDeg = 0f;   // horizontal
        private float pitchDeg = 0f;

        private float rawOffsetX = 0f;
        private float rawOffsetY = 0f;
        private float smoothedOffsetX = 0f;
        private float smoothedOffsetY = 0f;
        private DoubleBufferedPanel rightControlPanel;
        private DoubleBufferedPanel topContainer;
        private TabsManager tabsManager;
        private ProjectManagerControl projectManagerControl;
        private DoubleBufferedPanel loadingOverlay;

        private DoubleBufferedPanel mainContainer;
        private MenuStrip menuStrip;
        private LayerAnimationManager _layerAnimManager;
        private bool _cameraUseSmoothing = true;
        private float _cameraSmoothingFactor = 0.15f;
        private float _cameraFactorX = 1.0f;
        private float _cameraFactorY = 1.0f;
        bool _isDragging = false;

        // Drag-relative displacement
        private bool _skipFirstMove = false; // لتخطي أول حركة بعد الـ MouseDown
        private Point _mouseStart; // نقطة الماوس عند الضغط
        private EventHandler _resetHandler; // the auto reset still running, if any

        // قيم مرتبطة عند بداية السحب
        private float _anchorYaw;  // نقطة ارتكاز أفقي
        private float _anchorPitch; // نقطة ارتكاز عمودي

        // حساب الهزات والتنعيم
        private float _rawOffsetX = 0f;
        private float _rawOffsetY = 0f;

        private float _smoothedOffsetX = 0f;
        private float _smoothedOffsetY = 0f;

        // الدوران النهائي
        private float _yawDeg = 0f;
        private float _pitchDeg = 0f;


        /// <summary>
        /// Only stores the path and host containers and builds the UI. The project itself loads
        /// later, in the first Paint, once a GL context is current.
        /// </summary>
        public OrbitEditorControl(string projectPath, DoubleBufferedPanel mainContainerRef, DoubleBufferedPanel topContainerRef)
        {
            CurrentProjectPath = projectPath;
            mainContainer = mainContainerRef;
            topContainer = topContainerRef;

            InitializeUI();
        }

        /// <summary>
        /// Copies every setting into the metadata, renders preview.jpg into the project folder,
        /// stores the user info, and writes the project file. The saved flag is set only after all
        /// of these complete, so an exception partway leaves the project shown as unsaved.
        /// </summary>
        public void Save()
        {
            if (string.IsNullOrEmpty(CurrentProjectPath))
            {
                Utils.ShowInfo("No project is loaded.", "Info");
                return;
            }

            // === COLLECT ALL SETTINGS FROM UI ===
            tabsManager.ApplyUIToOrbitProjectMetadata(projectMetadata, layers);
            tabsManager.ApplyUIToMainProjectMetadata(coreMetadata);

            // A null overlay manager or no current overlay stores a null path.
            projectMetadata.OverlayPath = overlayManager?.CurrentOverlay?.FilePath;
            SyncCameraOrbitModeFromUI();

            // Layers are rebuilt from the live list on every save; clearing first keeps repeated
            // saves from duplicating entries. Each entry stores the layer's current Depth and
            // Scale as StoredDepth and StoredScale.
            projectMetadata.Layers.Clear();
            foreach (var layer in layers)
            {
                projectMetadata.Layers.Add(new LayerData
                {
                    FilePath = layer.FilePath,
                    StoredDepth = layer.Depth,
                    StoredScale = layer.Scale,
                    BlendMode = layer.BlendMode
                });
            }
            // === SAVE ===
            // === AUTO-SAVE PREVIEW ON SAVE ===
            string outputPreviewPath = Path.Combine(CurrentProjectPath, "preview.jpg");

            // Rendered from the live layers and the just-collected camera and scene settings,
            // before the project file itself is written.
            Renderer3D.SaveSceneSnapshot(
                glControl,
                layers,
                projectMetadata.Camera,
                projectMetadata.Scene,
                0f,
                0f,
                outputPreviewPath
            );
            // Author and contact details are saved apart from the project, and LoadScene reads
            // them back for whatever project is opened.
            Utils.SaveUserInfo(new Utils.LocalUserInfo
            {
                Author = coreMetadata.Author,
                Website = coreMetadata.Website,
                Socials = coreMetadata.Socials,
                SocialUrls = coreMetadata.SocialUrls,
                StoreLink = coreMetadata.StoreLink
            });
            // Title and tags come from the main tab's metadata, so the project file carries them
            // too.
            projectMetadata.Title = coreMetadata.Title;
            projectMetadata.Tags = coreMetadata.Tags;

            Utils.SaveProject(CurrentProjectPath, projectMetadata);
            // Saved is shown only once the snapshot and the project file are written.
            isProjectSaved = true;
            UpdateProjectStatusDisplay();
        }

        /// <summary>
        /// Collects the UI into both metadata objects exactly as Save does, but writes nothing. It
        /// then opens a modal export dialog on the live layer list.
        /// </summary>
        public void Export()
        {
            tabsManager.ApplyUIToOrbitProjectMetadata(projectMetadata, layers);
            tabsManager.ApplyUIToMainProjectMetadata(coreMetadata);

            projectMetadata.OverlayPath = overlayManager?.CurrentOverlay?.FilePath;
            SyncCameraOrbitModeFromUI();



            BinExportForm exportForm = new BinExportForm(layers, projectMetadata, coreMetadata);
            exportForm.ShowDialog();
        }


        /// <summary>
        /// The timer is stopped first so no Tick can invalidate a disposed control. Then the
        /// spring-back handler is detached, and the context is made current before the GL control
        /// is disposed. Any exception is written to the console and not rethrown, so the caller
        /// continues.
        /// </summary>
        public void Cleanup()
        {
            try
            {
                renderTimer?.Stop();
                renderTimer?.Dispose();
                renderTimer = null;
                // Removing a handler that is null or no longer subscribed does nothing, so this is
                // harmless when no spring-back is running.
                Application.Idle -= _resetHandler;

                glControl?.MakeCurrent();
                glControl?.Dispose();
                glControl = null;

                layers.Clear();

                // With the flag false, a repaint would run the whole init block again.
                _glInitialized = false;

                Renderer3D.DisposeResources();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Cleanup error: " + ex.Message);
            }
        }

        /// <summary>
        /// Called after Save, at the end of LoadScene, and by every MarkUnsaved.
        /// </summary>
        void UpdateProjectStatusDisplay()
        {
            // Format: "My Awesome Project   ● Saved"  or  "... ● Unsaved"
            string statusText = $"{currentProjectName}   ● {(isProjectSaved ? "Saved" : "Unsaved")}";

            // Invoke event so HomeControl can update the Label
            ProjectStatusChanged?.Invoke(statusText, isProjectSaved);
        }

        /// <summary>
        /// Only records the new path; it neither clears nor loads layers.
        /// </summary>
        public void ReloadProject(string path)
        {
            CurrentProjectPath = path;
        }



        /// <summary>
        /// Builds the GL view and panels, connects each settings input to the camera metadata or
        /// the animation and shader managers, starts the render timer, then pushes the initial
        /// orbit state and attaches unsaved-change tracking.
        /// </summary>
        void InitializeUI()
        {
            tabsManager = new TabsManager();
            // Asks for 32-bit colour, a 24-bit depth buffer, no stencil and 4 multisample samples,
            // on an OpenGL 3.2 context.
            var mode = new GraphicsMode(32, 24, 0, 4);
            glControl = new GLControl(mode, 3, 2, GraphicsContextFlags.Default);

            // Registered with Renderer3D before either manager receives the control.
            Renderer3D.SetActiveGLControl(glControl);
            layerManager = new LayerManager(this, tabsManager, glControl, layers, projectMetadata);
            overlayManager = new OverlayManager(this, tabsManager, glControl, projectMetadata);


            // The Resize handler below subtracts this fixed width when it sizes the GL view.
            rightControlPanel = new DoubleBufferedPanel
            {
                Dock = DockStyle.Right,
                Width = 320,
                BackColor = Color.LightGray
            };
            mainContainer.Controls.Add(rightControlPanel);

            // === FUNCTION CONNECTIONS ===
            tabsManager.AddLayerButton.Click += (s, e) => { layerManager.OpenLayerPicker(); };

            tabsManager.SceneColorInput.TextChanged += (s, e) => { SetSceneColorFromInput(); };

            // Overlay Actions
            tabsManager.AddOverlayButton.Click += (s, e) => { overlayManager.OpenOverlayPicker(); UpdateOverlayButtons(); MarkUnsaved(s, e); };
            tabsManager.AddOverlayDeleteButton.Click += (s, e) => { overlayManager.ClearOverlay(); UpdateOverlayButtons(); MarkUnsaved(s, e); };

            // Orbit Connection
            tabsManager.OrbitCheckBox.CheckedChanged += (s, e) =>
            {
                projectMetadata.Camera.OrbitEnabled = tabsManager.OrbitCheckBox.Checked;

                if (tabsManager.OrbitCheckBox.Checked)
                {
                    // Apply mode state
                    projectMetadata.Camera.CurrentOrbitMode =
                        CameraSettings.OrbitMode.Layer;

                    projectMetadata.Camera.CustomOrbitEnabled = false;

                    int layerIndex = tabsManager.OrbitComboBox.SelectedIndex;

                    projectMetadata.Camera.OrbitAroundLayerIndex = layerIndex;

                    // Update orbit pivot if possible
                    if (layerIndex >= 0 && layerIndex < layers.Count)
                    {
                        projectMetadata.Camera.PivotZ = -layers[layerIndex].Depth;
                    }
                }

                glControl.Invalidate();
            };

            // Update orbit when dropdown layer changes
            tabsManager.OrbitComboBox.SelectedIndexChanged += (s, e) =>
            {
                // The selected index is always stored, but the pivot moves only in Layer mode; in
                // Custom mode it comes from the text box.
                int selectedIndex = tabsManager.OrbitComboBox.SelectedIndex;

                projectMetadata.Camera.OrbitAroundLayerIndex = selectedIndex;

                if (projectMetadata.Camera.CurrentOrbitMode == CameraSettings.OrbitMode.Layer)
                {
                    if (selectedIndex >= 0 && selectedIndex < layers.Count)
                    {
                        projectMetadata.Camera.PivotZ =
                            -layers[selectedIndex].Depth;
                    }
                }

                glControl.Invalidate();
            };

            // Both flags follow this checkbox. Unchecking therefore also turns orbit off, whatever
            // the layer orbit checkbox shows, until SyncCameraOrbitModeFromUI recomputes the flags
            // at save or export.
            tabsManager.CustomOrbitCheckBox.CheckedChanged += (s, e) =>
            {
                // تحديث حالة التشغيل فوق
                projectMetadata.Camera.OrbitEnabled = tabsManager.CustomOrbitCheckBox.Checked;

                // تحديث الحالة
                projectMetadata.Camera.CustomOrbitEnabled = tabsManager.CustomOrbitCheckBox.Checked;

                if (tabsManager.CustomOrbitCheckBox.Checked)
                {

                    projectMetadata.Camera.CurrentOrbitMode =
                        CameraSettings.OrbitMode.Custom;
                }
                else
                {
                    // لو تم الغاء الـ Custom نرجع لوضع الـ Layer
                    projectMetadata.Camera.CurrentOrbitMode =
                        CameraSettings.OrbitMode.Layer;
                }

                glControl.Invalidate();
            };

            tabsManager.CustomOrbitTextBox.TextChanged += (s, e) =>
            {
                // هذا الحدث يعمل فقط عندما تكون النقطة مخصصة ويتم تعديلها يدوياً
                if (projectMetadata.Camera.CurrentOrbitMode == CameraSettings.OrbitMode.Custom)
                {
                    // A failed parse leaves newPivotZ at 0, so text that is not a number moves the
                    // custom pivot to 0.
                    float.TryParse(tabsManager.CustomOrbitTextBox.Text, out float newPivotZ);
                    projectMetadata.Camera.PivotZ = newPivotZ;
                }

                glControl.Invalidate();
            };

            // Camera Settings Connection
            tabsManager.AutoResetCameraCheckbox.CheckedChanged += (s, e) =>
            {
                // No special logic needed, the MouseUp handles the animation call
                glControl.Invalidate();
            };

            tabsManager.FovTrackbar.ValueChanged += (s, e) =>
            {
                // The trackbar value goes straight into FOV. LoadScene clamps stored values into
                // the trackbar range before assigning them.
                projectMetadata.Camera.FOV = tabsManager.FovTrackbar.Value;
                tabsManager.FovLabelValue.Text = tabsManager.FovTrackbar.Value.ToString();
                glControl.Invalidate();
            };
            // The X and Y limit inputs are editable only while custom limits are on; the same rule
            // is applied once below for the starting state.
            tabsManager.ScreenLimitCheckbox.CheckedChanged += (s, e) =>
            {
                projectMetadata.Camera.UseCustomLimits = tabsManager.ScreenLimitCheckbox.Checked;
                tabsManager.XLimitInputContainer.Enabled = tabsManager.ScreenLimitCheckbox.Checked;
                tabsManager.YLimitInputContainer.Enabled = tabsManager.ScreenLimitCheckbox.Checked;
            };

            // Initial state setup for screen limit controls
            tabsManager.XLimitInputContainer.Enabled = tabsManager.ScreenLimitCheckbox.Checked;
            tabsManager.YLimitInputContainer.Enabled = tabsManager.ScreenLimitCheckbox.Checked;

            // Events for X and Y Limit Inputs
            tabsManager.XLimitInput.TextChanged += (s, e) =>
            {
                // Text that is not a number sets the limit to 0 instead of keeping the old value.
                if (float.TryParse(tabsManager.XLimitInput.Text, out float limitX))
                {
                    projectMetadata.Camera.LimitX = limitX;
                }
                else
                {
                    projectMetadata.Camera.LimitX = 0f;
                }
                glControl.Invalidate();
            };

            tabsManager.YLimitInput.TextChanged += (s, e) =>
            {
                if (float.TryParse(tabsManager.YLimitInput.Text, out float limitY))
                {
                    projectMetadata.Camera.LimitY = limitY;
                }
                else
                {
                    projectMetadata.Camera.LimitY = 0f;
                }
                glControl.Invalidate();
            };

            // --- Camera Factor Connection (for real-time update from UI to Renderer3D) ---
            tabsManager.XFactorInput.TextChanged += (s, e) =>
            {
                // These factors scale the drag rotation in MouseMove. Text that is not a number
                // resets X to 1.0, while Y falls back to 0.5.
                if (float.TryParse(tabsManager.XFactorInput.Text, out float factorX))
                {
                    projectMetadata.Camera.FactorX = factorX;
                }
                else
                {
                    projectMetadata.Camera.FactorX = 1.0f; // Default value
                }
                glControl.Invalidate();
            };

            tabsManager.YFactorInput.TextChanged += (s, e) =>
            {
                if (float.TryParse(tabsManager.YFactorInput.Text, out float factorY))
                {
                    projectMetadata.Camera.FactorY = factorY;
                }
                else
                {
                    projectMetadata.Camera.FactorY = 0.5f; // Default value
                }
                glControl.Invalidate();
            };

            tabsManager.SmoothingFactorInput.TextChanged += (s, e) =>
            {
                // Used as the lerp weight in MouseMove. Higher values follow the pointer more
                // closely, and text that is not a number falls back to 0.3.
                if (float.TryParse(tabsManager.SmoothingFactorInput.Text, out float smoothingFactor))
                {
                    projectMetadata.Camera.SmoothFactor = smoothingFactor;
                }
                else
                {
                    projectMetadata.Camera.SmoothFactor = 0.3f; // Default value
                }
                glControl.Invalidate();
            };


            // Animation Connections

            tabsManager.CustomLayerCheckbox.CheckedChanged += (s, e) =>
            {
                // The per-layer start inputs are editable only while custom layer paths are
                // selected.
                tabsManager.CustomLayerPathPanel.Enabled = tabsManager.CustomLayerCheckbox.Checked;
            };

            tabsManager.CustomLayerPathPanel.Enabled = tabsManager.CustomLayerCheckbox.Checked;

            tabsManager.CustomCameraCheckBox.CheckedChanged += (s, e) =>
            {
                // A custom camera path replaces the preset, so the preset dropdown is disabled
                // while the box is checked.
                tabsManager.PresetDropdown.Enabled = !tabsManager.CustomCameraCheckBox.Checked;
            };
            // The shader entry fade starts first, then either the layer animations or a reset of
            // layer offsets, then the custom camera path or a preset. Nothing happens while a
            // camera animation is still running, so repeated clicks don't stack.
            tabsManager.PlayAnimationButton.Click += (s, e) =>
            {
                if (CameraAnimationManager.IsAnimating)
                    return;

                // The effect is switched on only if the shader manager already reports it primed.
                ShaderManager.EffectEnabled = ShaderManager.IsEffectPrimed;
                ShaderManager.IsAnimationPlaying = true;

                ShaderManager.IsAnimationPlaying = true; // Force UI to settle at 0.18 strength

                // قراءة الـ Shader Effect فوراً لنقله إلى الـ ShaderManager
                string selectedEffect = tabsManager.ShaderEffectDropdown.SelectedItem?.ToString() ?? "Parallax";
                ShaderManager.ShaderEffect mappedEffect = selectedEffect switch
                {
                    "Glitch" => ShaderManager.ShaderEffect.Glitch,
                    "ChromaticTV" or "Chromatic TV" => ShaderManager.ShaderEffect.ChromaticTV,
                    "Minimal" => ShaderManager.ShaderEffect.Minimal,
                    _ => ShaderManager.ShaderEffect.Basic
                };

                // After the 1200 ms fade, the effect returns to Basic and the playing flag clears.
                // The callback uses glControl?. because it can fire after Cleanup has nulled the
                // control.
                ShaderManager.StartEntryEffectFade(mappedEffect, 1200, () =>
                {
                    ShaderManager.CurrentEffect = ShaderManager.ShaderEffect.Basic;
                    ShaderManager.IsAnimationPlaying = false;
                    glControl?.Invalidate();
                });
                glControl.Invalidate();

                // The duration is in milliseconds; text that is not a number gives 1000.
                int speed = int.TryParse(tabsManager.AnimationSpeedInput.Text, out int parsedSpeed) ? parsedSpeed : 1000;
                CameraAnimationManager.CurrentEasing = CameraAnimationManager.ParseEasing(tabsManager.EaseDropdown.SelectedItem?.ToString() ?? "Linear");
                string preset = tabsManager.PresetDropdown.SelectedItem?.ToString() ?? "None";

                if (tabsManager.CustomLayerCheckbox.Checked)
                {
                    StartLayerAnimations();
                }
                else
                {
                    // Without custom paths, every layer offset is zeroed so layers appear at their
                    // resting positions.
                    foreach (var layer in layers)
                        layer.OffsetX = layer.OffsetY = layer.OffsetZ = 0f;

                    glControl.Invalidate();
                }

                // Unparsable custom coordinates become 0.
                if (tabsManager.CustomCameraCheckBox.Checked)
                {
                    CameraAnimationManager.StartCustomPathAnimation(
                        () => { glControl?.Invalidate(); },
                        float.TryParse(tabsManager.XCustomCameraInput.Text, out float x) ? x : 0f,
                        float.TryParse(tabsManager.YCustomCameraInput.Text, out float y) ? y : 0f,
                        float.TryParse(tabsManager.ZCustomCameraInput.Text, out float z) ? z : 0f,
                        speed,
                        CameraAnimationManager.CurrentEasing);
                }
                else
                {
                    // Only "Zoom Out" starts a camera animation here; any other preset name starts
                    // none.
                    switch (preset)
                    {
                        case "Zoom Out":
                            CameraAnimationManager.StartVerticalAnimation(
                                () => { glControl?.Invalidate(); },
                                speed);
                            break;
                        case "Slide In":
                            break;
                        case "Orbit Swing":
                            // Placeholder
                            break;
                    }
                }
            };

            // === CONNECTIONS & RESIZE ===
            rightControlPanel.Controls.Add(tabsManager.TabsContainer);
            rightControlPanel.Controls.Add(tabsManager.MainPanel);
            rightControlPanel.Controls.Add(tabsManager.ShaderPanel);
            rightControlPanel.Controls.Add(tabsManager.EntryAnimPanel);
            rightControlPanel.Controls.Add(tabsManager.ExtrasPanel);
            // The GL view fills whatever this control's width leaves beside the panel: a
            // 1280-pixel-wide client area gives a 960-pixel view.
            this.Resize += (s, e) =>
            {
                int newWidth = this.ClientSize.Width - rightControlPanel.Width;
                int newHeight = this.ClientSize.Height;
                glControl.Size = new Size(newWidth, newHeight);   // fixed size constructor

            };

            // The GL control goes into the host's main container, not into this UserControl's own
            // Controls.
            mainContainer.Controls.Add(glControl);
            glControl.Focus();
            glControl.MouseDown += GlControl_MouseDown;
            glControl.MouseMove += GlControl_MouseMove;
            glControl.MouseUp += GlControl_MouseUp;
            glControl.Paint += GlControl_Paint;

            // Invalidates about every 16 ms, near 60 frames a second, so the view keeps redrawing
            // while animations and the shader fade run.
            renderTimer = new Timer { Interval = 16 };
            renderTimer.Tick += (s, e) =>
            {
                angle += 1f;
                glControl.Invalidate();
            };
            renderTimer.Start();

            rightControlPanel.ResumeLayout(false);
            rightControlPanel.PerformLayout();

            mainContainer.ResumeLayout(false);
            mainContainer.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

            // Force initial state of camera UI controls
            OnOrbitCheckBoxChanged();

            // Connect project-change tracking on all controls
            OrbitEditorEventBinder.BindProjectChangeTrackingEvents(tabsManager, MarkUnsaved);

            // Special: also track FOV trackbar value changes
            tabsManager.FovTrackbar.ValueChanged += MarkUnsaved;
            tabsManager.CustomCameraCheckBox.CheckedChanged += MarkUnsaved;
        }


        /// <summary>
        /// Has the EventHandler signature so it can be subscribed directly to control events.
        /// </summary>
        private void MarkUnsaved(object sender, EventArgs e)
        {
            isProjectSaved = false;
            UpdateProjectStatusDisplay();
        }

        /// <summary>
        /// Detaches itself first so it runs on a single Idle event only. It then hides the loading
        /// overlay and starts the same layer and camera animations as the play button.
        /// </summary>
        void OnApplicationIdle(object sender, EventArgs e)
        {
            Application.Idle -= OnApplicationIdle;
            loadingOverlay.Visible = false;

            int speed = int.TryParse(tabsManager.AnimationSpeedInput.Text, out int s) ? s : 1000;
            if (tabsManager.CustomLayerCheckbox.Checked)
            {
                StartLayerAnimations();
            }
            else
            {
                foreach (var layer in layers)
                    layer.OffsetX = layer.OffsetY = layer.OffsetZ = 0f;
                glControl.Invalidate();
            }

            if (tabsManager.CustomCameraCheckBox.Checked)
            {
                CameraAnimationManager.StartCustomPathAnimation(
                    () => { glControl.Invalidate(); },
                    float.Parse(tabsManager.XCustomCameraInput.Text),
                    float.Parse(tabsManager.YCustomCameraInput.Text),
                    float.Parse(tabsManager.ZCustomCameraInput.Text),
                    speed,
                    CameraAnimationManager.CurrentEasing);
            }
        }

        /// <summary>
        /// The first paint, or the first after Cleanup, makes the context current, logs driver
        /// strings, compiles shaders, sets the clear colour and loads the scene. Every paint then
        /// sets the viewport, maps the overlay blend choice, draws the scene and safe-zone frame,
        /// and swaps buffers.
        /// </summary>
        private void GlControl_Paint(object sender, PaintEventArgs e)
        {
            if (!_glInitialized)
            {
                // GL calls below act on the current context, so this must come before any of them.
                glControl.MakeCurrent();

                // Log renderer info for debugging
                string renderer = GL.GetString(StringName.Renderer);
                string version = GL.GetString(StringName.Version);
                string glsl = GL.GetString(StringName.ShadingLanguageVersion);
                Console.WriteLine($"Renderer: {renderer}");
                Console.WriteLine($"OpenGL Version: {version}");
                Console.WriteLine($"GLSL Version: {glsl}");

                try
                {
                    // Compile shaders — will throw if any shader fails to compile
                    ShaderManager.CompileAll();
                }
                catch (Exception ex)
                {
                    // Show a friendly but detailed error once on first failure
                    if (!_shaderInitFailed)
                    {
                        _shaderInitFailed = true;
                        // The message includes the driver strings and the full exception text.
                        MessageBox.Show(
                            $"Shader compile failed.\nRenderer: {renderer}\nOpenGL: {version}\nGLSL: {glsl}\n\n{ex}",
                            "Shader Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    // stop further rendering attempts this frame
                    return;
                }

                GL.ClearColor(_sceneColorR, _sceneColorG, _sceneColorB, _sceneColorA);
                GL.Viewport(0, 0, glControl.ClientSize.Width, glControl.ClientSize.Height);

                // Called only inside the init block, so the scene loads once per initialisation
                // and with the context already current.
                if (!string.IsNullOrEmpty(CurrentProjectPath))
                {
                    LoadScene(CurrentProjectPath);
                }

                // Set only after compile and load succeed; a failed compile returns before this,
                // so the next paint retries.
                _glInitialized = true;
            }

            // Set every frame so the viewport follows size changes.
            GL.Viewport(0, 0, glControl.ClientSize.Width, glControl.ClientSize.Height);

            
            bool orbitEnabled = tabsManager.OrbitCheckBox.Checked && layers.Count > 0;
            int layerIndex = orbitEnabled ? Math.Max(0, Math.Min(tabsManager.OrbitComboBox.SelectedIndex, layers.Count - 1)) : -1;

            if (tabsManager.OverlayBlendModeDropdown != null)
            {
                int selectedIndex = tabsManager.OverlayBlendModeDropdown.SelectedIndex;

                // Dropdown positions 1 to 3 map to Add, Multiply and Screen. Any other index,
                // including -1, means Normal. The result is written into the metadata each frame,
                // so Save stores what was last drawn.
                projectMetadata.OverlayBlendMode = selectedIndex switch
                {
                    1 => BlendMode.Add,
                    2 => BlendMode.Multiply,
                    3 => BlendMode.Screen,
                    _ => BlendMode.Normal
                };
            }
                Renderer3D.Draw(glControl, layers, yawDeg, pitchDeg, projectMetadata.Camera, _sceneColorR, _sceneColorG, _sceneColorB, _sceneColorA, overlayManager?.CurrentOverlay, projectMetadata.OverlayBlendMode);
            safeZoneOverlay.SetTargetSafeAspect(0.45f); // 1080×1350 (4:5); no-op if unchanged
            safeZoneOverlay.Draw(glControl);            // draws border+label only when enabled

            // Shows the finished frame; the failed-compile path returns without swapping.
            glControl.SwapBuffers();
        }


        /// <summary>
        /// A left press begins a new drag. It stops any spring-back, anchors to the current angles,
        /// and zeroes the offsets so smoothing starts fresh.
        /// </summary>
        void GlControl_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                isDragging = true;
                _skipFirstMove = true;
                // A new drag stops a spring-back that is still running.
                Application.Idle -= _resetHandler;

                // الموضع الأول والزاوية الأصلية
                _mouseStart = e.Location;
                _anchorYaw = yawDeg;
                _anchorPitch = pitchDeg;

                // تصفير الإحداثيات الخام والمحسوسة
                _rawOffsetX = 0;
                _rawOffsetY = 0;
                _smoothedOffsetX = 0;
                _smoothedOffsetY = 0;

            }
        }



        /// <summary>
        /// Rotation equals anchor + offset × factor × 15°. With an 800-pixel-wide view, a drag 200
        /// pixels right gives raw 200/400 = 0.5, so with FactorX 1 yaw moves 7.5° from the anchor.
        /// Only movement while dragging counts.
        /// </summary>
        void GlControl_MouseMove(object sender, MouseEventArgs e)
        {
            if (!isDragging) return;

            // تخطي أول حركة بعد الـ MouseDown
            if (_skipFirstMove)
            {
                // The first move only resets the start point to where the pointer actually is, so
                // any jump between the press and the first move is not applied.
                _skipFirstMove = false;
                _mouseStart = e.Location;
                return;
            }

            // Width and height are floored at 1 so a collapsed control never divides by zero.
            float viewWidth = Math.Max(1, glControl.Width);
            float viewHeight = Math.Max(1, glControl.Height);

            // الإزاحة الخام النسبية
            float dx = e.X - _mouseStart.X;
            float dy = e.Y - _mouseStart.Y;

            // Displacement is divided by half the view size, so reaching an edge from the centre
            // gives ±1 on that axis.
            _rawOffsetX = dx / (viewWidth * 0.5f);
            _rawOffsetY = dy / (viewHeight * 0.5f);

            // حساب التنعيم Lerp
            if (projectMetadata.Camera.UseSmoothing)
            {
                // اجعل البداية تساوي القيمة الخام في أول حركة
                if ((_smoothedOffsetX == 0 && _smoothedOffsetY == 0) && (_rawOffsetX != 0 || _rawOffsetY != 0))
                {
                    // The first non-zero move takes the raw value directly; without this seed the
                    // lerp would start from zero and lag.
                    _smoothedOffsetX = _rawOffsetX;
                    _smoothedOffsetY = _rawOffsetY;
                }
                else
                {
                    // An exponential lerp toward the raw offset: with factor 0.3, smoothed 0.2 and
                    // raw 0.5, the result is 0.2·0.7 + 0.5·0.3 = 0.29.
                    _smoothedOffsetX = _smoothedOffsetX * (1f - projectMetadata.Camera.SmoothFactor) + _rawOffsetX * projectMetadata.Camera.SmoothFactor;
                    _smoothedOffsetY = _smoothedOffsetY * (1f - projectMetadata.Camera.SmoothFactor) + _rawOffsetY * projectMetadata.Camera.SmoothFactor;
                }
            }

            // نسبة الخام بدون تنعيم
            float activeOffsetX = projectMetadata.Camera.UseSmoothing ? _smoothedOffsetX : _rawOffsetX;
            float activeOffsetY = projectMetadata.Camera.UseSmoothing ? _smoothedOffsetY : _rawOffsetY;

            float targetYawDeltaDeg = activeOffsetX * projectMetadata.Camera.FactorX * 15f; // 15 Degrees radius of rotation (Full arm movement)
            float targetPitchDeltaDeg = activeOffsetY * projectMetadata.Camera.FactorY * 15f; // 15 Degrees radius of rotation (Full arm movement)


            // Adding to the anchor, rather than to the last angle, keeps rotation tied to the
            // total drag distance.
            yawDeg = _anchorYaw + targetYawDeltaDeg;
            pitchDeg = _anchorPitch + targetPitchDeltaDeg;

            // Only pitch is clamped, to ±89°; yaw has no bound.
            pitchDeg = Utils.Clamp(pitchDeg, -89f, 89f);

            glControl.Invalidate();
        }
        /// <summary>
        /// When auto reset is on, releasing the left button starts a spring-back that eases yaw and
        /// pitch to zero over 500 ms on Application.Idle events.
        /// </summary>
        void GlControl_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                isDragging = false;

                if (tabsManager.AutoResetCameraCheckbox.Checked)
                {
                    var stopwatch = new System.Diagnostics.Stopwatch();
                    stopwatch.Start();

                    // يعمل مع كل Frame حتى تنتهي العودة
                    EventHandler resetHandler = null;
                    resetHandler = (_, __) =>
                    {
                        // نسبة التقدم الكلي، يجب أن تكون بين 0 و 1
                        float progress = Math.Min(stopwatch.ElapsedMilliseconds / 500f, 1f); 

                        // Smoothstep / Ease-In-Out
                        float smoothProgress = progress * progress * (3f - 2f * progress);

                        // Each tick scales the already-reduced angle again rather than
                        // interpolating from the release angle. The decay is therefore steeper
                        // than the smoothstep alone, and the final step forces exact zeros.
                        yawDeg = (1f - smoothProgress) * yawDeg;
                        pitchDeg = (1f - smoothProgress) * pitchDeg;

                        glControl.Invalidate();

                        // عند الانتهاء (progress >= 1) نوقف كل شيء
                        if (progress >= 1f)
                        {
                            yawDeg = 0f;
                            pitchDeg = 0f;
                            Application.Idle -= resetHandler;
                        }
                    };
                    // The handler is also stored in the field so MouseDown and Cleanup can detach
                    // a spring-back that is still running.
                    Application.Idle += resetHandler;
                    _resetHandler = resetHandler;
                }
            }
        }


        /// <summary>
        /// Unlike the checkbox lambda, this leaves CustomOrbitEnabled unchanged. An out-of-range or
        /// -1 index keeps the current pivot.
        /// </summary>
        void OnOrbitCheckBoxChanged()
        {
            projectMetadata.Camera.OrbitEnabled = tabsManager.OrbitCheckBox.Checked;
            if (tabsManager.OrbitCheckBox.Checked)
            {
                projectMetadata.Camera.CurrentOrbitMode = CameraSettings.OrbitMode.Layer;
                int layerIndex = tabsManager.OrbitComboBox.SelectedIndex;
                projectMetadata.Camera.OrbitAroundLayerIndex = layerIndex;
                if (layerIndex >= 0 && layers.Count > layerIndex)
                {
                    projectMetadata.Camera.PivotZ = -layers[layerIndex].Depth;
                }
            }
            glControl.Invalidate();
        }



        /// <summary>
        /// Replaces the metadata with the loaded project and rebuilds the layer and overlay
        /// managers around it. It then recreates layer entries from stored relative paths, pushes
        /// camera, shader, credit and path settings into the UI, and reports the project as saved.
        /// </summary>
        void LoadScene(string projectPath)
        {
            if (string.IsNullOrEmpty(projectPath)) return;

            isSettingsLoading = true; // ---- START MUTE ----
            CurrentProjectPath = projectPath;
            currentProjectName = Path.GetFileNameWithoutExtension(projectPath);



            // Load project
            projectMetadata = Utils.LoadProject(projectPath);
            // The new metadata object needs a new layer manager built around it, still sharing the
            // same layers list.
            layerManager = new LayerManager(this, tabsManager, glControl, layers, projectMetadata);

            // Clear layers
            tabsManager.LayerList.Controls.Clear();
            // Existing layer UI and the live list are emptied before entries are recreated, so
            // nothing from a previous project stays.
            layers.Clear();

            // Load layers from metadata
            if (projectMetadata.Layers != null)
            {
                foreach (var layerData in projectMetadata.Layers)
                {
                    // Stored file paths are relative to the project folder and are combined with
                    // it here.
                    layerManager.CreateLayerUIEntry(
                        Path.Combine(projectPath, layerData.FilePath),
                        layerData.Depth,
                        layerData.Scale,
                        layerData.BlendMode);
                }
            }

            // Load overlay if exists
            overlayManager = new OverlayManager(this, tabsManager, glControl, projectMetadata);
            overlayManager.LoadOverlayFromMetadata(projectPath);

            UpdateOverlayButtons();

            // The dropdown is refilled before its index is set, so the stored index can exist.
            tabsManager.RefreshInterestLayerDropdown(tabsManager.OrbitComboBox, layers);

            // Apply camera settings
            tabsManager.OrbitCheckBox.Checked = projectMetadata.Camera.OrbitEnabled;
            // A stored index outside the rebuilt list leaves the dropdown's selection unchanged.
            if (projectMetadata.Camera.OrbitAroundLayerIndex >= 0 && projectMetadata.Camera.OrbitAroundLayerIndex < layers.Count)
            {
                tabsManager.OrbitComboBox.SelectedIndex = projectMetadata.Camera.OrbitAroundLayerIndex;
            }
            // FOV Trackbar
            tabsManager.FovTrackbar.Value = Math.Min(Math.Max(projectMetadata.Camera.FOV, tabsManager.FovTrackbar.Minimum), tabsManager.FovTrackbar.Maximum);

            tabsManager.ApplyOrbitProjectMetadataToUI(projectMetadata, layers);
            var userInfo = Utils.LoadUserInfo();  // Correctly loads static credits
            tabsManager.ApplyUserInfoToUI(userInfo);

            // The author shown comes from the local user info, not from the project file.
            tabsManager.AuthorTextBox.Text = userInfo.Author;
            tabsManager.TitleTextBox.Text = projectMetadata.Title;
            // Tags are joined with ", ", and null or empty tags give an empty box.
            tabsManager.TagsTextBox.Text = projectMetadata.Tags != null && projectMetadata.Tags.Count > 0
        ? string.Join(", ", projectMetadata.Tags)
        : "";
            // Window title
            this.Text = "SYROTIX Galileo – " + Path.GetFileName(projectPath);

            isSettingsLoading = false; // ---- UNMUTE ----
            // Setting controls above can fire MarkUnsaved through tracked events such as
            // FovTrackbar.ValueChanged; resetting the flag here means a fresh load always shows
            // Saved.
            isProjectSaved = true;

            // Copy of the per-layer path settings used by the layer paths UI
            layerPathSettings = projectMetadata.Animation.CustomLayerPaths.Select(p => new LayerPathSettings
            {
                StartX = p.StartX,
                StartY = p.StartY,
                StartZ = p.StartZ,
                DelayMs = p.DelayMs
            }).ToList();

            // The per-layer path inputs are rebuilt for the loaded layers before the status is
            // reported.
            tabsManager.RefreshLayerPathsUI(layers, layerPathSettings);
            UpdateProjectStatusDisplay();

        }


        void UpdateOverlayButtons()
        {
            // With an overlay, the add button shows its file name and the delete button appears;
            // without one, the button reads "Add..." and delete is hidden.
            if (overlayManager.HasOverlay)
            {
                tabsManager.AddOverlayButton.Text = overlayManager.CurrentOverlayFileName;
                tabsManager.AddOverlayDeleteButton.Visible = true;
            }
            else
            {
                tabsManager.AddOverlayButton.Text = "Add...";
                tabsManager.AddOverlayDeleteButton.Visible = false;
            }
        }

        // ==================== ANIMATION FUNCTIONS ====================

        void StartLayerAnimations()
        {
            // 1. قراءة السرعة
            int speed = projectMetadata.Animation.AnimationSpeedMs;
            // Text in the speed box overrides the project's stored speed; text that is not a
            // number keeps the stored value.
            if (int.TryParse(tabsManager.AnimationSpeedInput.Text, out int spd)) speed = spd;

            // 2. قراءة الـ Easing
            EasingType easing = CameraAnimationManager.ParseEasing(
                tabsManager.EaseDropdown.SelectedItem?.ToString() ?? "Linear");

            // 3. LayerPathInputs
            var pathInputs = tabsManager.LayerPathInputs;

            // 4. جمع الـ Animations
            var anims = new List<LayerAnimation>();

            // Relies on LayerPathInputs having an entry for each layer, with position i matching
            // layer i.
            for (int i = 0; i < layers.Count; i++)
            {
                var layer = layers[i];
                var (xBox, yBox, zBox, delayBox) = pathInputs[i];

                // Any start value or delay that is not a number becomes 0, so that layer starts
                // from its resting position with no delay.
                float startX = float.TryParse(xBox.Text, out float sx) ? sx : 0f;
                float startY = float.TryParse(yBox.Text, out float sy) ? sy : 0f;
                float startZ = float.TryParse(zBox.Text, out float sz) ? sz : 0f;
                int delayMs = int.TryParse(delayBox.Text, out int dd) ? dd : 0;

                anims.Add(new LayerAnimation
                {
                    Layer = layer,
                    StartX = startX,
                    StartY = startY,
                    StartZ = startZ,
                    DelayMs = delayMs,
                    DurationMs = speed,
                    Easing = easing
                });
            }

            // 5. تشغيل الـ Animations
            // This and the other animation callbacks outlive Cleanup, which sets glControl to
            // null; a tick after that draws nothing.
            _layerAnimManager = new LayerAnimationManager(anims, () =>
            {
                glControl?.Invalidate();
            });

            // A new manager replaces the previous reference on every call.
            _layerAnimManager.StartAll();
        }

        /// <summary>
        /// Parses the scene colour box into the four normalised colour fields. A bare 6- or
        /// 8-character value gets a "#" prefix, so "ff8000" becomes R 1.0, G ≈0.502, B 0 with alpha
        /// 1.0.
        /// </summary>
        void SetSceneColorFromInput()
        {
            string hex = tabsManager.SceneColorInput.Text.Trim();
            if (!hex.StartsWith("#"))
            {
                if (hex.Length == 6 || hex.Length == 8)
                    hex = "#" + hex;
            }

            try
            {
                // ColorTranslator.FromHtml throws on text it cannot read, and the catch then
                // leaves the previous colour unchanged.
                var c = ColorTranslator.FromHtml(hex);

                // Save into the control's fields (not projectMetadata)
                _sceneColorR = c.R / 255f;
                _sceneColorG = c.G / 255f;
                _sceneColorB = c.B / 255f;
                _sceneColorA = c.A / 255f;

                // Tell OpenGL view to redraw with new color
                glControl.Invalidate();
            }
            catch
            {
                // Invalid HEX format, ignore
            }
        }

        // ==================== PUBLIC API FOR HOME ====================

        /// <summary>
        /// Auto-play initial animations — like the play animation button but without UI context
        /// </summary>
        public void PlayInitialAnimations()
        {
            // Does nothing while a camera animation is running, matching the play button.
            if (CameraAnimationManager.IsAnimating)
                return;

            // The first paint loads the scene and the EntryAnim settings read below.
            glControl.Refresh();
            // Refresh, unlike Invalidate, paints immediately, so on a first call the scene and its
            // settings are loaded before the dropdowns below are read.
            ShaderManager.EffectEnabled = ShaderManager.IsEffectPrimed;
            ShaderManager.IsAnimationPlaying = true; // Force UI to settle at 0.18 strength

            string selectedEffect = tabsManager.ShaderEffectDropdown.SelectedItem?.ToString() ?? "Parallax";
            ShaderManager.ShaderEffect mappedEffect = selectedEffect switch
            {
                "Glitch" => ShaderManager.ShaderEffect.Glitch,
                "ChromaticTV" or "Chromatic TV" => ShaderManager.ShaderEffect.ChromaticTV,
                "Minimal" => ShaderManager.ShaderEffect.Minimal,
                _ => ShaderManager.ShaderEffect.Basic
            };

            // On completion the effect returns to Basic and the playing flag clears; the callback
            // may run after Cleanup, hence glControl?..
            ShaderManager.StartEntryEffectFade(mappedEffect, 1200, () =>
            {
                ShaderManager.CurrentEffect = ShaderManager.ShaderEffect.Basic;
                ShaderManager.IsAnimationPlaying = false;
                glControl?.Invalidate();
            });
            glControl.Invalidate();

            // Speed text that is not a number gives 1000 ms, and easing defaults to "Linear" when
            // nothing is selected.
            int speed = int.TryParse(tabsManager.AnimationSpeedInput.Text, out int s) ? s : 1000;
            CameraAnimationManager.CurrentEasing = CameraAnimationManager.ParseEasing(tabsManager.EaseDropdown.SelectedItem?.ToString() ?? "Linear");
            if (tabsManager.CustomLayerCheckbox.Checked)
            {
                StartLayerAnimations();
            }
            else
            {
                foreach (var layer in layers)
                    layer.OffsetX = layer.OffsetY = layer.OffsetZ = 0f;
                glControl.Invalidate();
            }

            string preset = tabsManager.PresetDropdown.SelectedItem?.ToString() ?? "None";

            // A custom camera path returns early, so no preset runs. Coordinates that fail to
            // parse stay 0.
            if (tabsManager.CustomCameraCheckBox.Checked)
            {
                float x = 0f, y = 0f, z = 0f;
                float.TryParse(tabsManager.XCustomCameraInput.Text, out x);
                float.TryParse(tabsManager.YCustomCameraInput.Text, out y);
                float.TryParse(tabsManager.ZCustomCameraInput.Text, out z);

                CameraAnimationManager.StartCustomPathAnimation(
                    () => { glControl?.Invalidate(); },
                    x, y, z,
                    speed,
                    CameraAnimationManager.CurrentEasing);
                return;
            }

            // Only "Zoom Out" starts a preset animation; other names start none.
            switch (preset)
            {
                case "Zoom Out":
                    CameraAnimationManager.StartVerticalAnimation(
                        () => { glControl?.Invalidate(); },
                        speed);
                    break;
                case "Slide In":
                    break;
                case "Orbit Swing":
                    // Placeholder
                    break;
            }
        }

        /// <summary>
        /// Recomputes the orbit flags and mode from both checkboxes. Custom orbit takes precedence
        /// over layer orbit, and neither checked turns orbit off in Layer mode. A custom pivot is
        /// replaced only when its text parses, and a layer pivot only when the selected index is in
        /// range.
        /// </summary>
        void SyncCameraOrbitModeFromUI()
        {
            if (tabsManager.CustomOrbitCheckBox.Checked)
            {
                projectMetadata.Camera.OrbitEnabled = true;
                projectMetadata.Camera.CustomOrbitEnabled = true;

                projectMetadata.Camera.CurrentOrbitMode =
                    CameraSettings.OrbitMode.Custom;

                if (float.TryParse(tabsManager.CustomOrbitTextBox.Text, out float customPivotZ))
                {
                    projectMetadata.Camera.PivotZ = customPivotZ;
                }
            }
            else if (tabsManager.OrbitCheckBox.Checked)
            {
                projectMetadata.Camera.OrbitEnabled = true;
                projectMetadata.Camera.CustomOrbitEnabled = false;

                projectMetadata.Camera.CurrentOrbitMode =
                    CameraSettings.OrbitMode.Layer;

                int layerIndex = tabsManager.OrbitComboBox.SelectedIndex;

                projectMetadata.Camera.OrbitAroundLayerIndex = layerIndex;

                if (layerIndex >= 0 && layerIndex < layers.Count)
                {
                    projectMetadata.Camera.PivotZ = -layers[layerIndex].Depth;
                }
            }
            else
            {
                projectMetadata.Camera.OrbitEnabled = false;
                projectMetadata.Camera.CustomOrbitEnabled = false;

                projectMetadata.Camera.CurrentOrbitMode =
                    CameraSettings.OrbitMode.Layer;
            }
        }
    }
}
