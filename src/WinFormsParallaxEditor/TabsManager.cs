/*
 * Builds the controls for a four-tab side panel and copies values between those controls and the
 * project metadata objects. The constructor creates the tab strip and the tab bodies. ShowTab
 * picks which body is visible, and each tab button calls it on click. Most inputs come from
 * UIComponents helpers through out parameters and are exposed as read-only properties, so other
 * code can wire events to them and read them. ApplyOrbitProjectMetadataToUI and ApplyUserInfoToUI
 * push loaded data into the controls, and ApplyUIToOrbitProjectMetadata and
 * ApplyUIToMainProjectMetadata parse the controls back, using fixed defaults when text does not
 * parse. RefreshLayerPathsUI rebuilds one input group per layer on the EntryAnim tab, and
 * ApplyUIToOrbitProjectMetadata later reads those groups as custom layer paths.
 */
using WinFormsParallaxEditor.Shared;
using WinFormsParallaxEditor.Models;
using WinFormsParallaxEditor.Models.Engines;
using WinFormsParallaxEditor.UI.Tabs;
using WinFormsParallaxEditor.UI.General;
using WinFormsParallaxEditor.UI;

using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

using Newtonsoft.Json;
using System.IO;
using System.Linq;
using Label = System.Windows.Forms.Label;
using Path = System.IO.Path;

namespace WinFormsParallaxEditor
{
    /// <summary>
    /// Holds every control it builds; this class gives none of TabsContainer or the four tab panels
    /// a parent, so the host form places them in its own layout.
    /// </summary>
    public class TabsManager
    {
        /// <summary>
        /// Strip of tab buttons, one per name in InitializeTabs; clicking a button recolours it and
        /// calls ShowTab with the button's Tag.
        /// </summary>
        public DoubleBufferedFlowLayoutPanel TabsContainer { get; private set; }

        /// <summary>
        /// Main tab body: a settings block docked at the bottom, the Add layers button row, a
        /// column header and LayerList.
        /// </summary>
        public DoubleBufferedPanel MainPanel { get; private set; }
        /// <summary>
        /// G.Effect tab body, built by CreateSimplePanel as a single centred label.
        /// </summary>
        public DoubleBufferedPanel ShaderPanel { get; private set; }
        /// <summary>
        /// EntryAnim tab body with Animation and Effects sub-views, the layer path inputs and the
        /// Play Animation button.
        /// </summary>
        public DoubleBufferedPanel EntryAnimPanel { get; private set; }
        /// <summary>
        /// Extras tab body holding the title, author, tags, website and social inputs.
        /// </summary>
        public DoubleBufferedPanel ExtrasPanel { get; private set; }
        /// <summary>
        /// Scrollable top-down list on the Main tab; a Resize handler in CreateMainPanel keeps its
        /// size in step with the content panel that holds it.
        /// </summary>
        public DoubleBufferedFlowLayoutPanel LayerList { get; private set; }
        public CheckBox HighlightLayersCheckbox { get; private set; }

        private RoundedButton _addLayerButton;
        public RoundedButton AddLayerButton
        {
            get { return _addLayerButton; }
        }

        private TextBox _fovInputBox;
        public TextBox FovInputBox
        {
            get { return _fovInputBox; }
        }
        private CustomRoundedTextBox _animationSpeedInput;
        public CustomRoundedTextBox AnimationSpeedInput
        {
            get { return _animationSpeedInput; }
        }

        private RoundedPanelDoubleBuffered _animationSpeedInputContainer;

        /// <summary>
        /// Exposed both as this public field and as FovTrackbar. Its range is set by
        /// CreateLabeledSlider, and ApplyOrbitProjectMetadataToUI clamps incoming FOV values into
        /// that range.
        /// </summary>
        public TrackBar _fovSliderTrackbar;
        public TrackBar FovTrackbar
        {
            get { return _fovSliderTrackbar; }
        }

        public Label _fovLabelValue;
        public Label FovLabelValue
        {
            get { return _fovLabelValue; }
        }

        private CustomRoundedTextBox _smoothingFactor;
        public CustomRoundedTextBox SmoothingFactorInput
        {
            get { return _smoothingFactor; }
        }

        private RoundedPanelDoubleBuffered _smoothingInputContainer;
        public RoundedPanelDoubleBuffered SmoothingInputContainer
        {
            get { return _smoothingInputContainer; }
        }

        private CustomRoundedTextBox _xFactorInput;
        private CustomRoundedTextBox _yFactorInput;
        public CustomRoundedTextBox XFactorInput
        {
            get { return _xFactorInput; }
        }
        public CustomRoundedTextBox YFactorInput
        {
            get { return _yFactorInput; }
        }

        private RoundedPanelDoubleBuffered _xFactorInputContainer;
        private RoundedPanelDoubleBuffered _yFactorInputContainer;
        public RoundedPanelDoubleBuffered XFactorInputContainer
        {
            get { return _xFactorInputContainer; }
        }
        public RoundedPanelDoubleBuffered YFactorInputContainer
        {
            get { return _yFactorInputContainer; }
        }

        private CheckBox _limitCheckbox;
        public CheckBox ScreenLimitCheckbox
        {
            get { return _limitCheckbox; }
        }
        private CustomRoundedTextBox _xLimitInput;
        private CustomRoundedTextBox _yLimitInput;
        public CustomRoundedTextBox XLimitInput
        {
            get { return _xLimitInput; }
        }
        public CustomRoundedTextBox YLimitInput
        {
            get { return _yLimitInput; }
        }
        private RoundedPanelDoubleBuffered _xLimitInputContainer;
        private RoundedPanelDoubleBuffered _yLimitInputContainer;
        public RoundedPanelDoubleBuffered XLimitInputContainer
        {
            get { return _xLimitInputContainer; }
        }
        public RoundedPanelDoubleBuffered YLimitInputContainer
        {
            get { return _yLimitInputContainer; }
        }

        private CheckBox _resetCamCheckBox;
        public CheckBox AutoResetCameraCheckbox
        {
            get { return _resetCamCheckBox; }
        }

        private CheckBox _orbitCheckBox;
        public CheckBox OrbitCheckBox
        {
            get { return _orbitCheckBox; }
        }
        private CustomFlatComboBox _orbitComboBox;
        public CustomFlatComboBox OrbitComboBox
        {
            get { return _orbitComboBox; }
        }
        public bool _useCustomOrbit;

        public float _customOrbitZ = -45;

        private CheckBox _customOrbitCheckBox;
        public CheckBox CustomOrbitCheckBox
        {
            get {  return _customOrbitCheckBox; }
        }
        private TextBox _customOrbitTextBox;
        public TextBox CustomOrbitTextBox
        {
            get {  return _customOrbitTextBox; }
        }

        /// <summary>
        /// The tab button currently painted in the active colour; the click handler repaints this
        /// one inactive before it is replaced.
        /// </summary>
        private Button _selectedTabButton;

        private ComboBox _presetCameraDropdown;
        private ComboBox _presetEaseDropdown;
        public ComboBox PresetDropdown
        {
            get {  return _presetCameraDropdown; }
        }

        public ComboBox EaseDropdown
        {
            get {  return _presetEaseDropdown; }
        }

        public RoundedButton _playAnimationButton;
        public RoundedButton PlayAnimationButton
        {
            get { return _playAnimationButton; }
        }

        private CustomRoundedTextBox _sceneColorInput;
        public CustomRoundedTextBox SceneColorInput
        {
            get { return _sceneColorInput; }
        }
        private RoundedPanelDoubleBuffered _sceneColorInputContainer;
        public RoundedPanelDoubleBuffered SceneColorInputContainer
        {
            get { return _sceneColorInputContainer; }
        }

        private Button _addOverlayButton;
        public Button AddOverlayButton
        {
            get { return _addOverlayButton; }
        }
        private RoundedPanelDoubleBuffered _addOverlayButtonContainer;
        public RoundedPanelDoubleBuffered AddOverlayButtonContainer
        {
            get { return _addOverlayButtonContainer; }
        }

        private Button _addOverlayDeleteButton;
        public Button AddOverlayDeleteButton
        {
            get { return _addOverlayDeleteButton; }
        }
        private RoundedPanelDoubleBuffered _addOverlayDeleteButtonContainer;
        public RoundedPanelDoubleBuffered AddOverlayDeleteButtonContainer
        {
            get { return _addOverlayDeleteButtonContainer; }
        }

        private ComboBox _overlayBlendModeDropdown;
        public ComboBox OverlayBlendModeDropdown
        {
            get {  return _overlayBlendModeDropdown; }
        }

        private CheckBox _customCameraCheckBox;
        public CheckBox CustomCameraCheckBox
        {
            get { return _customCameraCheckBox; } 
        }

        private CustomRoundedTextBox _xCustomCamera;
        private CustomRoundedTextBox _yCustomCamera;
        private CustomRoundedTextBox _zCustomCamera;
        public CustomRoundedTextBox XCustomCameraInput { get { return _xCustomCamera; } }
        public CustomRoundedTextBox YCustomCameraInput { get { return _yCustomCamera; } }
        public CustomRoundedTextBox ZCustomCameraInput { get { return _zCustomCamera; } }

        private CheckBox _customLayerCheckbox;
        public CheckBox CustomLayerCheckbox { get { return _customLayerCheckbox; } }

        private NoNativeScrollPanel _layerPathsPanel;

        private CustomScrollBar customVScrollBar;
        private DoubleBufferedPanel innerContentPanel;
        private DoubleBufferedPanel layerPathsWrapper;

        /// <summary>
        /// One tuple of start X, Y, Z and delay inputs per layer, in ascending layer index order.
        /// RefreshLayerPathsUI rebuilds it and ApplyUIToOrbitProjectMetadata reads it by position
        /// to fill CustomLayerPaths.
        /// </summary>
        private List<(CustomRoundedTextBox startX, CustomRoundedTextBox startY, CustomRoundedTextBox startZ, TextBox delayBox)> _layerPathInputs = new List<(CustomRoundedTextBox startX, CustomRoundedTextBox startY, CustomRoundedTextBox startZ, TextBox delayBox)>();
        public NoNativeScrollPanel CustomLayerPathPanel { get { return _layerPathsPanel; } }
        public IReadOnlyList<(CustomRoundedTextBox startX, CustomRoundedTextBox startY, CustomRoundedTextBox startZ, TextBox delayBox)> LayerPathInputs { get { return _layerPathInputs; } }

        private CheckBox _enableEffectCheckBox;
        private CustomFlatComboBox _shaderEffectDropdown;
        public CheckBox EnableEffectCheckBox { get { return _enableEffectCheckBox; } }
        public CustomFlatComboBox ShaderEffectDropdown { get { return _shaderEffectDropdown; } }

        /// <summary>
        /// Set to RecalculateScrollbar at the end of CreateAnimPanel, so it is null until that
        /// builder has run.
        /// </summary>
        public Action UpdateCustomScrollbar { get; private set; }

        /// <summary>
        /// Receives the delay input container of each row CreateLayerPathRow builds, so after a
        /// refresh it refers to the container of the last row built.
        /// </summary>
        private RoundedPanelDoubleBuffered _delayBoxInputContainer;

        private TextBox _titleTextBox;
        private TextBox _authorTextBox;
        private TextBox _tagsTextBox;
        private TextBox _websiteTextBox;
        /// <summary>
        /// Keyed by social network name. Both dictionaries are replaced by the ones
        /// CreateUserMetadataUI returns through out parameters, so these initial empty instances do
        /// not survive construction.
        /// </summary>
        private Dictionary<string, TextBox> _socialTextBoxes = new Dictionary<string, TextBox>();
        private Dictionary<string, TextBox> _socialUrlTextBoxes = new Dictionary<string, TextBox>();

        public TextBox TitleTextBox { get { return _titleTextBox; } }
        public TextBox AuthorTextBox { get { return _authorTextBox; } }
        public TextBox TagsTextBox { get { return _tagsTextBox; } }
        public TextBox WebsiteTextBox { get { return _websiteTextBox; } }
        public Dictionary<string, TextBox> SocialTextBoxes { get { return _socialTextBoxes; } }
        public Dictionary<string, TextBox> SocialUrlTextBoxes { get { return _socialUrlTextBoxes; } }

        /// <summary>
        /// All controls are created here, and the event handlers close over locals from the builder
        /// methods.
        /// </summary>
        public TabsManager()
        {
            InitializeTabs();
        }

        /// <summary>
        /// Creates the tab strip, wires each button to ShowTab, marks Main as the selected tab and
        /// builds the tab bodies.
        /// </summary>
        private void InitializeTabs()
        {
            // Initialize TabsContainer
            TabsContainer = new DoubleBufferedFlowLayoutPanel
            {
                Dock = DockStyle.Top,
                Height = 30,
                BackColor = ColorTranslator.FromHtml("#303030"),
                AutoScroll = false,   // Prevent scrollbars
                FlowDirection = FlowDirection.LeftToRight,
                WrapContents = false
            };
            // Each name is used as the button text, the button Tag and the key ShowTab compares
            // against, so renaming a tab means changing ShowTab to match.
            string[] tabNames = new[] { "Main", "G.Effect", "EntryAnim", "Extras" };

            foreach (var tabName in tabNames)
            {
                // Width is 320 / 4 = 80 px per button, which spreads the four tabs across 320 px.
                var tabButton = new Button
                {
                    Text = tabName,
                    Width = 320 / tabNames.Length,
                    Height = 35,
                    Margin = new Padding(0),
                    FlatStyle = FlatStyle.Flat,
                    BackColor = ColorTranslator.FromHtml("#2a2a2a"),
                    ForeColor = Color.White,
                    Cursor = Cursors.Hand,
                    Tag = tabName
                };
                // Passes focus on to the Add layers button's parent, so a tab button does not keep
                // keyboard focus after it is clicked or tabbed to.
                tabButton.GotFocus += (s, e) =>
                {
                    AddLayerButton.Parent.Focus();
                };

                tabButton.FlatAppearance.BorderSize = 0;
                // Repaints the previously active button in the inactive colour, marks this one
                // active, then shows the tab named by its Tag.
                tabButton.Click += (s, e) =>
                {
                    if (_selectedTabButton != null)
                    {
                        _selectedTabButton.BackColor = ColorTranslator.FromHtml("#2a2a2a"); // Inactive tab color
                    }

                    _selectedTabButton = tabButton;
                    _selectedTabButton.BackColor = ColorTranslator.FromHtml("#303030"); // Active tab color

                    ShowTab((string)tabButton.Tag);
                };

                TabsContainer.Controls.Add(tabButton);

                // Set initial state
                if (tabName == "Main")
                {
                    // Main starts highlighted without a click, so the first click on another tab
                    // has a previous button to reset.
                    _selectedTabButton = tabButton;
                    _selectedTabButton.BackColor = ColorTranslator.FromHtml("#303030");
                }

                MainPanel = CreateMainPanel();
                ShaderPanel = CreateSimplePanel("Soon...");
                EntryAnimPanel = CreateAnimPanel();
                ExtrasPanel = CreateUserMetadataPanel();
                // Leaves only MainPanel visible, which matches the Main button highlighted above.
                ShowTab("Main");
            }
        }

        /// <summary>
        /// Placeholder body: a fill-docked panel with one centred bold label showing the given
        /// text.
        /// </summary>
        private DoubleBufferedPanel CreateSimplePanel(string labelText)
        {
            var panel = new DoubleBufferedPanel
            {
                Dock = DockStyle.Fill,
                BackColor = ColorTranslator.FromHtml("#303030")
            };
            var label = new Label
            {
                Text = labelText,
                Dock = DockStyle.Fill,
                ForeColor = Color.White,
                Font = new Font("Segoe UI", 14, FontStyle.Bold),
                TextAlign = ContentAlignment.MiddleCenter
            };
            panel.Controls.Add(label);
            return panel;
        }


        /// <summary>
        /// Builds the Main tab. The 424 px settings block is docked to the bottom, and the Add
        /// layers row and a 30 px spacer are docked to the top. A column header sits at a fixed
        /// position, and LayerList sits inside a fill-docked content panel whose Resize handler
        /// sizes the list.
        /// </summary>
        private DoubleBufferedPanel CreateMainPanel()
        {
            var panel = new DoubleBufferedPanel
            {
                Dock = DockStyle.Fill,
                BackColor = ColorTranslator.FromHtml("#303030"),
                Padding = new Padding(7)
            };

            var settingsPanel = new RoundedPanelDoubleBuffered
            {
                Dock = DockStyle.Bottom,
                Height = 424,
                BackColor = ColorTranslator.FromHtml("#3d3d3d"),
                Padding = new Padding(7),
                Width = 200
            };

            // Properties cannot be passed as out arguments, so the checkbox goes into a local
            // first and is then stored in HighlightLayersCheckbox.
            settingsPanel.Controls.Add(UIComponents.CreateCheckboxRow("Highlight selected layers**TODO**", out CheckBox highlightLayersCheckbox, true));
            HighlightLayersCheckbox = highlightLayersCheckbox;
            settingsPanel.Controls.Add(UIComponents.CreateCheckboxRow("Auto Reset Camera", out _resetCamCheckBox, true));
            settingsPanel.Controls.Add(UIComponents.CreateSectionLabel("Preview Settings"));

            DoubleBufferedPanel customOrbitPanel = UIComponents.CreateCheckboxLabeledInput("Custom orbit (Z):", out _customOrbitCheckBox, out _customOrbitTextBox, "-45", false);
            DoubleBufferedPanel orbitPanel = UIComponents.CreateCheckboxDropdownRowOverride("Orbit Around:", out _orbitCheckBox, out _orbitComboBox, new string[] { "0", "1", "2", "3", "4" }, 3, true);
            settingsPanel.Controls.Add(customOrbitPanel);
            settingsPanel.Controls.Add(orbitPanel);
            customOrbitPanel.BackColor = Color.Transparent;
            orbitPanel.BackColor = Color.Transparent;

            // Smoothing Factor
            settingsPanel.Controls.Add(UIComponents.CreateLabeledSingleInputRow("Smoothing", out _smoothingFactor, out _smoothingInputContainer, "0.3"));

            // Factor X & Y
            settingsPanel.Controls.Add(UIComponents.CreateLabeledDoubleInputRow("Factors", out _xFactorInput, out _yFactorInput, out _xFactorInputContainer, out _yFactorInputContainer, "1", "0.5"));

            // Screen Limit with checkbox
            settingsPanel.Controls.Add(UIComponents.CreateCheckboxDoubleInputRow("Limits", out _limitCheckbox, out _xLimitInput, out _yLimitInput, out _xLimitInputContainer, out _yLimitInputContainer, "0", "0"));

            // FOV slider + value label
            settingsPanel.Controls.Add(UIComponents.CreateLabeledSlider("Field of View", 20, 120, 30, out _fovSliderTrackbar, out _fovLabelValue));

            // Label for scene settings
            settingsPanel.Controls.Add(UIComponents.CreateSectionLabel("Camera Settings"));

            // Scene color : Dark Grey
            settingsPanel.Controls.Add(UIComponents.CreateLabeledSingleInputRow("Scene Color", out _sceneColorInput, out _sceneColorInputContainer, "#1a1a1a"));

            // Overlay blend mode dropdown
            settingsPanel.Controls.Add(UIComponents.CreateLabelDropdownRow("Overlay blend mode:", out _overlayBlendModeDropdown, new[] { "Normal", "Add", "Multiply", "Screen" }, 0, false));

            // Add/Delete Custom Overlays
            settingsPanel.Controls.Add(UIComponents.CreateLabeledButtonRow("Custom Overlay", "Add...", out _addOverlayButton, out _addOverlayDeleteButton, out _addOverlayButtonContainer, out _addOverlayDeleteButtonContainer));

            // Add the settingsPanel FIRST so it's at the bottom (since docking bottom)
            panel.Controls.Add(settingsPanel);

            // Keeps the two orbit modes from being on together. Checking Orbit disables the custom
            // orbit panel and unchecks Custom orbit. That fires the handler below, which disables
            // the custom panel again and, because Orbit is still checked, changes nothing else.
            // Unchecking Orbit while Custom orbit is off re-enables both panels, so with both
            // boxes off both rows can be used.
            OrbitCheckBox.CheckedChanged += (s, e) =>
            {
                orbitPanel.Enabled = OrbitCheckBox.Checked;
                if (OrbitCheckBox.Checked)
                {
                    customOrbitPanel.Enabled = false;
                    if (CustomOrbitCheckBox.Checked)
                        CustomOrbitCheckBox.Checked = false;
                }
                else
                {
                    if (!(CustomOrbitCheckBox.Checked))
                    {
                        orbitPanel.Enabled = true;
                        customOrbitPanel.Enabled = true;
                    }
                }
            };
            // Mirror of the Orbit handler: checking Custom orbit disables the Orbit row and
            // unchecks Orbit. Unchecking it while Orbit is off re-enables both rows.
            CustomOrbitCheckBox.CheckedChanged += (s, e) =>
            {
                customOrbitPanel.Enabled = CustomOrbitCheckBox.Checked;
                if (CustomOrbitCheckBox.Checked)
                {
                    orbitPanel.Enabled = false;
                    if (OrbitCheckBox.Checked)
                        OrbitCheckBox.Checked = false;
                }
                else
                {
                    if (!(OrbitCheckBox.Checked))
                    {
                        orbitPanel.Enabled = true;
                        customOrbitPanel.Enabled = true;
                    }
                }
            };


            // Fill-docked area that hosts LayerList; its Resize event drives the list height.
            DoubleBufferedPanel contentPanel = new DoubleBufferedPanel
            {
                Dock = DockStyle.Fill,
                BackColor = ColorTranslator.FromHtml("#303030")
            };

            

            // Add the button row
            panel.Controls.Add(UIComponents.CreateCenteredRoundedButtonRow("Add layers", out _addLayerButton, DockStyle.Top));


            // 30 px top gap that is also subtracted in the LayerList height formula, so changing
            // its Height changes the list size.
            DoubleBufferedPanel spacerPanel =new DoubleBufferedPanel
            {
                Dock = DockStyle.Top,
                Height = 30,
                BackColor = Color.Transparent,
            };
            panel.Controls.Add(spacerPanel);

            // === Rounded Header Panel ===
            var headerPanel = new RoundedPanelDoubleBuffered
            {
                Width = 300,
                Height = 25,
                BackColor = ColorTranslator.FromHtml("#2a2a2a"),
                Anchor = AnchorStyles.Top | AnchorStyles.Left
            };

            // === Header Labels ===
            var headerLabels = new DoubleBufferedTableLayoutPanel
            {
                Dock = DockStyle.Fill,
                ColumnCount = 5,
                RowCount = 1,
                BackColor = ColorTranslator.FromHtml("#2a2a2a"),
                CellBorderStyle = TableLayoutPanelCellBorderStyle.None
            };
            // The column widths add up to 70 + 70 + 65 + 65 + 10 = 280 px inside the 300 px header
            // panel, which leaves 20 px of slack on the right.
            headerLabels.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 70)); // Label
            headerLabels.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 70)); // Blend
            headerLabels.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 65)); // Depth
            headerLabels.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 65)); // Scale
            headerLabels.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 10)); // Spacer
            
            headerLabels.Controls.Add(new Label
            {
                Text = "Label",
                ForeColor = Color.White,
                Dock = DockStyle.Fill,
                TextAlign = ContentAlignment.MiddleLeft,
                Font = new Font("Segoe UI", 7, FontStyle.Bold)
            }, 0, 0);
            headerLabels.Controls.Add(new Label
            {
                Text = "Blend",
                ForeColor = Color.White,
                Dock = DockStyle.Fill,
                TextAlign = ContentAlignment.MiddleCenter,
                Font = new Font("Segoe UI", 7, FontStyle.Bold)
            }, 1, 0);
            headerLabels.Controls.Add(new Label
            {
                Text = "Depth (z)",
                ForeColor = Color.White,
                Dock = DockStyle.Fill,
                TextAlign = ContentAlignment.MiddleCenter,
                Font = new Font("Segoe UI", 7, FontStyle.Bold)
            }, 2, 0);
            headerLabels.Controls.Add(new Label
            {
                Text = "Scale",
                ForeColor = Color.White,
                Dock = DockStyle.Fill,
                TextAlign = ContentAlignment.MiddleCenter,
                Font = new Font("Segoe UI", 7, FontStyle.Bold)
            }, 3, 0);
            headerLabels.Controls.Add(new Label
            {
                Text = "",
                Dock = DockStyle.Fill
            }, 4, 0);

            headerPanel.Controls.Add(headerLabels);

            // Now positioned just above the FlowLayout
            int headerX = 10;
            // The header is placed absolutely at (10, 90) rather than docked, so it does not move
            // when the docked rows above it change height.
            int headerY = 90;
            headerPanel.Location = new System.Drawing.Point(headerX, headerY);
            panel.Controls.Add(headerPanel);
            // Placed at y = 30 + 80 = 110 px, using the spacer height. The width stays 300 px,
            // matching the header above it.
            LayerList = new DoubleBufferedFlowLayoutPanel
            {
                Location = new System.Drawing.Point(10, spacerPanel.Height + 80),
                Size = new System.Drawing.Size(300, contentPanel.Height - AddLayerButton.Bottom - settingsPanel.Height - 20 - spacerPanel.Height - headerPanel.Height),
                AutoScroll = true,
                
                FlowDirection = FlowDirection.TopDown,
                WrapContents = false,
                BackColor = ColorTranslator.FromHtml("#303030"),
                Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right
            };

            // The height given at construction is computed before docking has sized contentPanel,
            // so it is recomputed on every resize. The list gets what is left after the Add layers
            // button, the 424 px settings panel, the 30 px spacer, the 25 px header and a 20 px
            // gap.
            contentPanel.Resize += (s, e) =>
            {
                LayerList.Size = new System.Drawing.Size(300, contentPanel.Height - AddLayerButton.Bottom - settingsPanel.Height - 20 - spacerPanel.Height - headerPanel.Height);
            };
            
            contentPanel.Controls.Add(LayerList);

            panel.Controls.Add(contentPanel);
            return panel;
        }


        /// <summary>
        /// Builds the EntryAnim tab. A two-button header switches between the animation settings
        /// block and the effects panel. The settings block holds a fixed-height wrapper around a
        /// scroll panel of layer path rows with a custom scrollbar, plus the camera, speed, ease
        /// and preset inputs. The Play Animation row is docked to the bottom.
        /// </summary>
        private DoubleBufferedPanel CreateAnimPanel()
        {
            var panel = new DoubleBufferedPanel
            {
                Dock = DockStyle.Fill,
                BackColor = ColorTranslator.FromHtml("#303030"),
                Padding = new Padding(7)
            };

            // === Custom Tab Header at TOP ===
            var viewTabHeader = new DoubleBufferedPanel
            {
                Dock = DockStyle.Top,
                Height = 40,
                BackColor = ColorTranslator.FromHtml("#2d2d2d"),
                Padding = new Padding(5)
            };

            // Starts in the active colours (#444444 and white), because the Animation view is the
            // one shown first.
            Button animTabButton = new Button
            {
                Text = "Animation",
                FlatStyle = FlatStyle.Flat,
                Dock = DockStyle.Fill,
                BackColor = ColorTranslator.FromHtml("#444444"),
                ForeColor = Color.White,
                Margin = new Padding(0),
                Height = 30
            };
            animTabButton.FlatAppearance.BorderSize = 0;
            
            // Starts in the inactive colours (#2d2d2d and light grey); the click handlers below
            // swap the two buttons' colours.
            Button shadersTabButton = new Button
            {
                Text = "Effects",
                FlatStyle = FlatStyle.Flat,
                Dock = DockStyle.Fill,
                BackColor = ColorTranslator.FromHtml("#2d2d2d"),
                ForeColor = Color.LightGray,
                Margin = new Padding(0),
                Height = 30
            };
            shadersTabButton.FlatAppearance.BorderSize = 0;

            // Two equal 50% columns, so each sub-tab button takes half the header width.
            var headerLayout = new TableLayoutPanel
            {
                Dock = DockStyle.Fill,
                ColumnCount = 2,
                RowCount = 1,
                BackColor = Color.Transparent
            };
            headerLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
            headerLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
            headerLayout.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
            headerLayout.Controls.Add(animTabButton, 0, 0);
            headerLayout.Controls.Add(shadersTabButton, 1, 0);

            viewTabHeader.Controls.Add(headerLayout);



            // === Playback spacer ===
            DoubleBufferedPanel playbackPanel = new DoubleBufferedPanel
            {
                Dock = DockStyle.Top,
                Height = 30,
            };
         
            // Fixed 500 px height; it is hidden whenever the Effects sub-tab is selected.
            var settingsPanel = new RoundedPanelDoubleBuffered
            {
                Dock = DockStyle.Top,
                Height = 500,  // Enough height for the settings + custom layer paths
                BackColor = ColorTranslator.FromHtml("#3d3d3d"),
                Padding = new Padding(7),
                Margin = new Padding(50),
            };


            // Hidden at first and shown only by the Effects button, which also hides
            // settingsPanel.
            var shadersPanel = new DoubleBufferedPanel
            {
                Dock = DockStyle.Fill,
                BackColor = ColorTranslator.FromHtml("#3d3d3d"),
                Padding = new Padding(7),
                Visible = false, // Initially hidden
                MinimumSize = new Size(0, 100)
            };

            // === Label inside the shaders panel ===
            var shadersLabelContainer = new TableLayoutPanel
            {
                Dock = DockStyle.Fill,
                BackColor = Color.Transparent
            };
            shadersLabelContainer.ColumnCount = 1;
            shadersLabelContainer.RowCount = 1;
            shadersLabelContainer.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            shadersLabelContainer.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
            var shadersLabel = new Label
            {
                Text = "Shaders Settings go here...",
                ForeColor = Color.White,
                AutoSize = true,
                Anchor = AnchorStyles.None // Lets TableLayoutPanel center it
            };
            shadersLabelContainer.Controls.Add(shadersLabel, 0, 0);

            // === Shader Settings UI (Top) ===
            var shaderSettingsUI = AnimShaderTabUI.CreateShaderSettingsUI(out _shaderEffectDropdown);
            shadersPanel.Controls.Add(shaderSettingsUI);

            shadersPanel.Controls.Add(shadersLabelContainer);



            // Holds off layout while the wrapper and the rows below are added; the matching
            // ResumeLayout(false) comes after the last row.
            settingsPanel.SuspendLayout();

            // === Layer Paths Panel ===
            _layerPathsPanel = new NoNativeScrollPanel
            {
                Dock = DockStyle.Fill,
                AutoScroll = true,
                BackColor = Color.Transparent,
                BorderStyle = BorderStyle.None
            };
            // The panel must be able to take focus to receive MouseWheel events in WinForms, so it
            // is made a tab stop and grabs focus when the pointer enters it.
            _layerPathsPanel.TabStop = true;

            _layerPathsPanel.MouseEnter += (s, e) =>
            {
                _layerPathsPanel.Focus();
            };

            // === Inner content panel ===
            innerContentPanel = new DoubleBufferedPanel
            {
                Dock = DockStyle.Top,
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                BackColor = Color.Transparent,
                BorderStyle = BorderStyle.None
            };
            _layerPathsPanel.Controls.Add(innerContentPanel);

            // === Custom Scrollbar ===
            customVScrollBar = new CustomScrollBar
            {
                Dock = DockStyle.Right,
                Width = 6
            };

            // === Wrapper panel ===
            layerPathsWrapper = new DoubleBufferedPanel
            {
                Dock = DockStyle.Top,
                Height = 300,
                BackColor = ColorTranslator.FromHtml("#3d3d3d"),
                BorderStyle = BorderStyle.None
            };
            layerPathsWrapper.Controls.Add(_layerPathsPanel);
            layerPathsWrapper.Controls.Add(customVScrollBar);

            // === Add to settings panel ===
            settingsPanel.Controls.Add(layerPathsWrapper);

            panel.Controls.Add(UIComponents.CreateCenteredRoundedButtonRow("Play Animation", out _playAnimationButton, DockStyle.Bottom));

            // === Scroll events ===
            customVScrollBar.Scroll += (s, e) =>
            {
                _layerPathsPanel.AutoScrollPosition = new Point(0, customVScrollBar.Value);
            };

            _layerPathsPanel.Scroll += (s, e) =>
            {
                // AutoScrollPosition reads back negative, so it is negated. For example, a read of
                // (0, -120) gives 120, which is then clamped into the bar's range before it is
                // assigned.
                int newPos = -_layerPathsPanel.AutoScrollPosition.Y;

                if (newPos < customVScrollBar.Minimum)
                    newPos = customVScrollBar.Minimum;
                if (newPos > customVScrollBar.Maximum)
                    newPos = customVScrollBar.Maximum;

                customVScrollBar.Value = newPos;
            };

            _layerPathsPanel.MouseWheel += (s, e) =>
            {
                // One wheel notch reports a Delta of 120, so one notch up gives scrollStep 1 and
                // moves the bar 20 px toward 0. A Delta of -240 moves it 40 px down. Because this
                // is integer division, a Delta smaller than 120 in size gives 0 and does not
                // scroll.
                int scrollStep = e.Delta / 120;
                int pixelsPerStep = 20;
                int newScrollValue = customVScrollBar.Value - scrollStep * pixelsPerStep;

                if (newScrollValue < customVScrollBar.Minimum)
                    newScrollValue = customVScrollBar.Minimum;
                if (newScrollValue > customVScrollBar.Maximum)
                    newScrollValue = customVScrollBar.Maximum;

                // The bar and the panel are both set to the clamped value, so they stay in sync
                // without waiting for a Scroll event.
                customVScrollBar.Value = newScrollValue;
                customVScrollBar.Invalidate();
                _layerPathsPanel.AutoScrollPosition = new Point(0, newScrollValue);
            };

            // === Resize Handler ===
            _layerPathsPanel.Resize += (s, e) =>
            {
                RecalculateScrollbar();
            };

            // === Inner panel events ===
            innerContentPanel.ControlAdded += (s, e) => RecalculateScrollbar();
            innerContentPanel.ControlRemoved += (s, e) => RecalculateScrollbar();

            // === Tab Switching Events ===
            animTabButton.Click += (s, e) =>
            {
                // Highlight Animate tab
                animTabButton.BackColor = ColorTranslator.FromHtml("#444444");
                animTabButton.ForeColor = Color.White;

                // Reset shaders tab
                shadersTabButton.BackColor = ColorTranslator.FromHtml("#2d2d2d");
                shadersTabButton.ForeColor = Color.LightGray;

                // Show animate content, hide shaders content
                settingsPanel.Visible = true;
                shadersPanel.Visible = false;
            };

            // The reverse of the Animation click: Effects becomes active and visible, and the
            // settings block is hidden.
            shadersTabButton.Click += (s, e) =>
            {
                shadersTabButton.BackColor = ColorTranslator.FromHtml("#444444");
                shadersTabButton.ForeColor = Color.White;
                animTabButton.BackColor = ColorTranslator.FromHtml("#2d2d2d");
                animTabButton.ForeColor = Color.LightGray;

                settingsPanel.Visible = false;
                shadersPanel.Visible = true;
            };

            // The big checkbox for easier access to the feature
            settingsPanel.Controls.Add(UIComponents.CreateCheckboxRow("Enable Custom Layer Paths", out _customLayerCheckbox, false));

            // Use Custom Camera Preset
            DoubleBufferedPanel cameraStartPanel = UIComponents.CreateLabeledTripleInputRow("Camera Start:", out _xCustomCamera, out _yCustomCamera, out _zCustomCamera, "0", "0", "0");
            // Defaults 0, 0, 0. These three inputs are written to CameraStartX/Y/Z and are only
            // editable while Enable Custom Camera Path is checked.
            settingsPanel.Controls.Add(cameraStartPanel);
            cameraStartPanel.BackColor = Color.Transparent;

            // Checkbox for Use custom camera path
            settingsPanel.Controls.Add(UIComponents.CreateCheckboxRow("Enable Custom Camera Path", out _customCameraCheckBox, false));

            // Input: Animation Speed (ms)
            settingsPanel.Controls.Add(UIComponents.CreateLabeledSingleInputRow("Speed (ms):", out _animationSpeedInput, out _animationSpeedInputContainer, "1000"));

            // Dropdown: Animation Ease
            settingsPanel.Controls.Add(UIComponents.CreateLabelDropdownRow("Ease :", out _presetEaseDropdown, new[] { "None", "Linear", "Ease In", "Ease Out", "Ease In Out", "Ease Out Cubic", "Ease Out Quart", "Ease Out Quint", "Ease Out Expo", "Ease Out Circ", "Ease Out Back" }, 0, false));

            // Dropdown: Animation Camera preset
            settingsPanel.Controls.Add(UIComponents.CreateLabelDropdownRow("Camera preset:", out _presetCameraDropdown, new[] { "None" }, 0, false));

            // Label for animation settings
            settingsPanel.Controls.Add(UIComponents.CreateSectionLabel("Animation Settings"));
            
            // Passing false resumes without forcing a layout pass right away.
            settingsPanel.ResumeLayout(false);

            // Disable camerastart
            _customCameraCheckBox.CheckedChanged += (s, e) => { 
                cameraStartPanel.Enabled = _customCameraCheckBox.Checked;
            };
            // CheckedChanged fires only on a change, so the starting enabled state is set
            // directly; with the box unchecked the row starts disabled.
            cameraStartPanel.Enabled = _customCameraCheckBox.Checked;
            // === Finish Up ===

            panel.Controls.Add(shadersPanel);

            panel.Controls.Add(settingsPanel);

            panel.Controls.Add(viewTabHeader);              // should be top
            panel.Controls.Add(playbackPanel);

            // === Expose RecalculateScrollbar ===
            UpdateCustomScrollbar = RecalculateScrollbar;

            panel.ResumeLayout(false);
            return panel;
        }

        /// <summary>
        /// Wraps the metadata form from UserMetadataTab in an auto-scrolling dark panel, and also
        /// fills the title, author, tags, website and social text box fields through out
        /// parameters.
        /// </summary>
        private DoubleBufferedPanel CreateUserMetadataPanel()
        {
            var panel = new DoubleBufferedPanel
            {
                Dock = DockStyle.Fill,
                AutoScroll = true,
                BackColor = ColorTranslator.FromHtml("#252525")
            };

            ExtrasPanel = UserMetadataTab.CreateUserMetadataUI(out _titleTextBox, out _authorTextBox, out _tagsTextBox,
                out _websiteTextBox, out _socialTextBoxes, out _socialUrlTextBoxes);
            
            panel.Controls.Add(ExtrasPanel);

            return panel;
        }

        /// <summary>
        /// Fits the custom bar to the content. For example, 700 px of rows in a 300 px viewport
        /// gives Maximum 400, LargeChange 300 and an enabled bar. With 200 px of rows, Maximum is
        /// 0, the bar is disabled and Value is pulled back to 0. It returns early if the panels are
        /// not built yet, since resize and ControlAdded events can arrive during construction.
        /// </summary>
        private void RecalculateScrollbar()
        {
            if (innerContentPanel == null || customVScrollBar == null || _layerPathsPanel == null)
                return;

            int totalHeight = innerContentPanel.Height;
            int visibleHeight = _layerPathsPanel.ClientSize.Height;

            int scrollableHeight = Math.Max(0, totalHeight - visibleHeight);

            customVScrollBar.Minimum = 0;
            customVScrollBar.Maximum = scrollableHeight;
            customVScrollBar.LargeChange = visibleHeight;

            customVScrollBar.Enabled = scrollableHeight > 0;

            if (customVScrollBar.Value > scrollableHeight)
                customVScrollBar.Value = scrollableHeight;
        }


        /// <summary>
        /// Shows the panel whose name matches and hides the other three. A name outside the four
        /// tab names hides all of them.
        /// </summary>
        public void ShowTab(string tabName)
        {
            MainPanel.Visible = (tabName == "Main");
            ShaderPanel.Visible = (tabName == "G.Effect");
            EntryAnimPanel.Visible = (tabName == "EntryAnim");
            ExtrasPanel.Visible = (tabName == "Extras");
        }

        /// <summary>
        /// Refills the combo box with one entry per layer, such as "2 - sky" for a third layer
        /// whose file is sky.png. Clearing the items also drops the current selection, so callers
        /// must set SelectedIndex again.
        /// </summary>
        public void RefreshInterestLayerDropdown(ComboBox comboBox, List<LayerData> layers)
        {
            if (comboBox == null)
                return;

            comboBox.Items.Clear();

            for (int i = 0; i < layers.Count; i++)
            {
                var layer = layers[i];
                string layerName = $"{i} - {Path.GetFileNameWithoutExtension(layer.FilePath)}";
                comboBox.Items.Add(layerName);
            }
        }

        /// <summary>
        /// Builds one layer group: a "Layer i: name" label, a Start (X,Y,Z) triple input and a
        /// Delay (ms) input, stacked in three auto-size rows. The defaults use the "0.##" format,
        /// so 1.5 becomes "1.5", 2 becomes "2" and 0.333 becomes "0.33".
        /// </summary>
        public DoubleBufferedTableLayoutPanel CreateLayerPathRow(
            int layerIndex,
            string layerName,
            out CustomRoundedTextBox startX,
            out CustomRoundedTextBox startY,
            out CustomRoundedTextBox startZ,
            out CustomRoundedTextBox delayBox,
            float defaultX = 0f,
            float defaultY = 0f,
            float defaultZ = 0f,
            int defaultDelay = 0)
        {
            DoubleBufferedTableLayoutPanel tableRow = new DoubleBufferedTableLayoutPanel
            {
                ColumnCount = 1,
                RowCount = 3,
                Dock = DockStyle.Top,
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                Padding = new Padding(0),
                Margin = new Padding(0),
                RowStyles =
    {
        new RowStyle(SizeType.AutoSize),  // Layer Name
        new RowStyle(SizeType.AutoSize),  // Start (X,Y,Z)
        new RowStyle(SizeType.AutoSize)   // Delay (ms)
    }
            };

            // === Row 0: Layer Name ===
            Label nameLabel = new Label
            {
                Text = $"Layer {layerIndex}: {layerName}",
                AutoSize = true,
                ForeColor = Color.White,
                TextAlign = ContentAlignment.MiddleLeft,
                Margin = new Padding(0, 0, 0, 4)
            };

            // === Row 1: Start (X,Y,Z)
            var startRow = UIComponents.CreateLabeledTripleInputRow(
                "Start (X,Y,Z):",
                out startX,
                out startY,
                out startZ,
                defaultX.ToString("0.##"),
                defaultY.ToString("0.##"),
                defaultZ.ToString("0.##")
            );

            // === Row 2: Delay (ms)
            var delayRow = UIComponents.CreateLabeledSingleInputRow(
                "Delay (ms):",
                out delayBox,
                out _delayBoxInputContainer,
                defaultDelay.ToString());

            // These margins set the vertical spacing: a negative bottom margin on the start row
            // and 15 px below the delay row, which separates this group from the next.
            startRow.Margin = new Padding(0, 0, 0, -25);
            delayRow.Margin = new Padding(0, 0, 0, 15);

            // === Put rows into layer group
            tableRow.Controls.Add(nameLabel, 0, 0);
            tableRow.Controls.Add(startRow, 0, 1);
            tableRow.Controls.Add(delayRow, 0, 2);

            return tableRow;
        }

        /// <summary>
        /// Replaces every layer path row with a fresh row per layer, prefilled from existingPaths
        /// where an entry exists at the same index. Edits made in the old rows are discarded, so
        /// callers must save them first through ApplyUIToOrbitProjectMetadata.
        /// </summary>
        public void RefreshLayerPathsUI(List<LayerData> layers, List<LayerPathSettings> existingPaths)
        {
            if (innerContentPanel == null)
                return;

            innerContentPanel.SuspendLayout();

            innerContentPanel.Controls.Clear();
            _layerPathInputs.Clear();

            // Walks the layers from last to first. For three layers the rows are built for 2, 1
            // and then 0.
            for (int i = layers.Count - 1; i >= 0; i--)
            {
                float sx = 0, sy = 0, sz = 0;
                int delay = 0;

                // Layers past the end of existingPaths, or all layers when it is null, start at 0,
                // 0, 0 with a delay of 0.
                if (existingPaths != null && i < existingPaths.Count)
                {
                    sx = existingPaths[i].StartX;
                    sy = existingPaths[i].StartY;
                    sz = existingPaths[i].StartZ;
                    delay = existingPaths[i].DelayMs;
                }

                CustomRoundedTextBox boxX, boxY, boxZ, boxDelay;

                var layerRow = CreateLayerPathRow(i, System.IO.Path.GetFileName(layers[i].FilePath),
                    out boxX, out boxY, out boxZ, out boxDelay, sx, sy, sz, delay);

                innerContentPanel.Controls.Add(layerRow);
                // Inserting at the front undoes the reversed loop. After i = 2, 1, 0 the list
                // reads (layer 0), (layer 1), (layer 2), so list position equals layer index,
                // which ApplyUIToOrbitProjectMetadata relies on.
                _layerPathInputs.Insert(0, (boxX, boxY, boxZ, boxDelay));
            }

            innerContentPanel.ResumeLayout(true);
            // Queued with BeginInvoke so the scrollbar is recomputed after the resumed layout has
            // given innerContentPanel its new height.
            layerPathsWrapper?.BeginInvoke(new Action(() => UpdateCustomScrollbar()));
        }


        /// <summary>
        /// Copies loaded project metadata into the controls. Setting the checkboxes here fires
        /// their CheckedChanged handlers, so the orbit rows and the Camera Start row are enabled or
        /// disabled as if the user had clicked. The layers argument is not read.
        /// </summary>
        public void ApplyOrbitProjectMetadataToUI(OrbitProjectMetadata metadata, List<LayerData> layers)
        {
            // Scene settings
            SceneColorInput.Text = metadata.Scene.BackgroundColorHtml;

            // Camera settings
            FovTrackbar.Value = Math.Min(Math.Max(metadata.Camera.FOV, FovTrackbar.Minimum), FovTrackbar.Maximum);

            if (FovInputBox != null)
            {
                FovInputBox.Text = metadata.Camera.FOV.ToString();
            }
            
            // The label shows the raw FOV, not the clamped one. An FOV of 150 leaves the trackbar
            // at its Maximum while the label reads 150.
            FovLabelValue.Text = metadata.Camera.FOV.ToString();

            // "0.##" keeps at most two decimals, so a smoothing of 0.345 shows as "0.35".
            SmoothingFactorInput.Text = metadata.Camera.SmoothFactor.ToString("0.##");
            XFactorInput.Text = metadata.Camera.FactorX.ToString("0.##");
            YFactorInput.Text = metadata.Camera.FactorY.ToString("0.##");

            ScreenLimitCheckbox.Checked = metadata.Camera.UseCustomLimits;
            XLimitInput.Text = metadata.Camera.LimitX.ToString("0.##");
            YLimitInput.Text = metadata.Camera.LimitY.ToString("0.##");

            // Animation settings
            string targetPreset = metadata.Animation.CameraPathPreset ?? "None";
            // IndexOf returns -1 for a name that is not in the list, and Math.Max turns that into
            // index 0, the first entry.
            int presetIndex = PresetDropdown.Items.IndexOf(targetPreset);
            PresetDropdown.SelectedIndex = Math.Max(0, presetIndex);

            string targetShader = metadata.Animation.Shader ?? "None";
            int shaderIndex = ShaderEffectDropdown.Items.IndexOf(targetShader);
            ShaderEffectDropdown.SelectedIndex = Math.Max(0, shaderIndex);

            // Easing dropdown
            string targetEasing = metadata.Animation.Easing ?? "Linear";
            // The fallback name is "Linear", but an easing missing from the list selects index 0,
            // which is "None".
            int easeIndex = EaseDropdown.Items.IndexOf(targetEasing);
            EaseDropdown.SelectedIndex = Math.Max(0, easeIndex);

            // Camera behavior
            OrbitCheckBox.Checked = metadata.Camera.OrbitEnabled;

            // Clamps the saved layer index into the list. With five items, 7 selects index 4 and
            // -1 selects index 0.
            if (OrbitComboBox.Items.Count > 0)
            {
                OrbitComboBox.SelectedIndex = Math.Max(0, Math.Min(metadata.Camera.OrbitAroundLayerIndex, OrbitComboBox.Items.Count - 1));
            }

            // This is set after OrbitCheckBox, so if both flags are true the mutual exclusion
            // handler unchecks Orbit and Custom orbit wins.
            CustomOrbitCheckBox.Checked = metadata.Camera.CustomOrbitEnabled;
            CustomOrbitTextBox.Text = metadata.Camera.PivotZ.ToString("0.##");

            AnimationSpeedInput.Text = metadata.Animation.AnimationSpeedMs.ToString();

            CustomCameraCheckBox.Checked = metadata.Animation.CustomCameraEnabled;
            XCustomCameraInput.Text = metadata.Animation.CameraStartX.ToString("0.##");
            YCustomCameraInput.Text = metadata.Animation.CameraStartY.ToString("0.##");
            ZCustomCameraInput.Text = metadata.Animation.CameraStartZ.ToString("0.##");

            CustomLayerCheckbox.Checked = metadata.Animation.CustomLayerPathsEnabled;

            // Maps the enum to the dropdown order Normal, Add, Multiply, Screen; Normal and any
            // other value select index 0.
            if (OverlayBlendModeDropdown != null)
            {
                int index;
                switch (metadata.OverlayBlendMode)
                {
                    case BlendMode.Add:
                        index = 1;
                        break;
                    case BlendMode.Multiply:
                        index = 2;
                        break;
                    case BlendMode.Screen:
                        index = 3;
                        break;
                    default:
                        index = 0;
                        break;
                }

                // Guards against a dropdown with fewer items than the mapped index by falling back
                // to the first item.
                if (index < 0 || index >= OverlayBlendModeDropdown.Items.Count)
                    index = 0;

                OverlayBlendModeDropdown.SelectedIndex = index;
            }


        }

        /// <summary>
        /// Reads the controls back into metadata. The scene colour is stored with its leading '#'
        /// removed, so "#1a1a1a" is saved as "1a1a1a" and written back to the input that way on the
        /// next load. Each numeric field that fails to parse falls back to a fixed default instead
        /// of throwing.
        /// </summary>
        public void ApplyUIToOrbitProjectMetadata(OrbitProjectMetadata metadata, List<LayerData> layers)
        {
            // Project metadata
            metadata.Title = TitleTextBox.Text.Trim();
            // Splits on commas, trims each piece and drops empty ones, so "sky, , night " gives
            // ["sky", "night"]; whitespace-only text gives an empty list.
            metadata.Tags = string.IsNullOrWhiteSpace(TagsTextBox.Text) ? new List<string>() :
                TagsTextBox.Text.Split(',').Select(t => t.Trim()).Where(t => !string.IsNullOrEmpty(t)).ToList();

            // Scene settings
            metadata.Scene.BackgroundColorHtml = SceneColorInput.Text.TrimStart('#');

            // Camera settings
            metadata.Camera.FOV = FovTrackbar.Value;

            float smoothing;
            // The fallbacks 0.3, 1 and 0.5 match the initial text the Smoothing and Factors inputs
            // are created with.
            metadata.Camera.SmoothFactor = float.TryParse(SmoothingFactorInput.Text, out smoothing) ? smoothing : 0.3f;

            float fx, fy;
            metadata.Camera.FactorX = float.TryParse(XFactorInput.Text, out fx) ? fx : 1f;
            metadata.Camera.FactorY = float.TryParse(YFactorInput.Text, out fy) ? fy : 0.5f;

            metadata.Camera.UseCustomLimits = ScreenLimitCheckbox.Checked;
            float lx, ly;
            metadata.Camera.LimitX = float.TryParse(XLimitInput.Text, out lx) ? lx : 0f;
            metadata.Camera.LimitY = float.TryParse(YLimitInput.Text, out ly) ? ly : 0f;

            metadata.Camera.OrbitEnabled = OrbitCheckBox.Checked;
            // SelectedIndex is -1 when nothing is selected, and that value is stored unchanged.
            metadata.Camera.OrbitAroundLayerIndex = OrbitComboBox.SelectedIndex;

            metadata.Camera.CustomOrbitEnabled = CustomOrbitCheckBox.Checked;
            float pz;
            // Text that does not parse gives a pivot of 15.
            metadata.Camera.PivotZ = float.TryParse(CustomOrbitTextBox.Text, out pz) ? pz : 15;

            metadata.Animation.Shader = ShaderEffectDropdown.SelectedItem?.ToString() ?? "None";
            metadata.Animation.CameraPathPreset = PresetDropdown.SelectedItem?.ToString() ?? "None";
            metadata.Animation.Shader = ShaderEffectDropdown.SelectedItem?.ToString() ?? "None";
            metadata.Animation.Easing = EaseDropdown.SelectedItem?.ToString() ?? "Linear";
            int animMs;
            // Text that does not parse gives 500 ms.
            metadata.Animation.AnimationSpeedMs = int.TryParse(AnimationSpeedInput.Text, out animMs) ? animMs : 500;

            metadata.Animation.CustomCameraEnabled = CustomCameraCheckBox.Checked;
            float cx, cy, cz;
            metadata.Animation.CameraStartX = float.TryParse(XCustomCameraInput.Text, out cx) ? cx : 0f;
            metadata.Animation.CameraStartY = float.TryParse(YCustomCameraInput.Text, out cy) ? cy : 0f;
            metadata.Animation.CameraStartZ = float.TryParse(ZCustomCameraInput.Text, out cz) ? cz : 0f;
            metadata.Animation.CustomLayerPathsEnabled = CustomLayerCheckbox.Checked;

            // Layers
            metadata.Layers.Clear();
            // Builds new LayerData objects, with the live Depth and Scale stored as StoredDepth
            // and StoredScale, so the metadata list does not share objects with the layers
            // argument.
            foreach (var layer in layers)
            {
                metadata.Layers.Add(new LayerData
                {
                    FilePath = layer.FilePath,
                    StoredDepth = layer.Depth,
                    StoredScale = layer.Scale,
                    BlendMode = layer.BlendMode
                });
            }

            // The reverse of the mapping in ApplyOrbitProjectMetadataToUI; index 0 and -1 both
            // give Normal.
            if (OverlayBlendModeDropdown != null)
            {
                switch (OverlayBlendModeDropdown.SelectedIndex)
                {
                    case 1:
                        metadata.OverlayBlendMode = BlendMode.Add;
                        break;
                    case 2:
                        metadata.OverlayBlendMode = BlendMode.Multiply;
                        break;
                    case 3:
                        metadata.OverlayBlendMode = BlendMode.Screen;
                        break;
                    default:
                        metadata.OverlayBlendMode = BlendMode.Normal;
                        break;
                }
            }

            // Custom Layer Paths
            metadata.Animation.CustomLayerPaths.Clear();
            // Writes one entry per row built by the last RefreshLayerPathsUI, so the count follows
            // that refresh rather than the current layers argument.
            for (int i = 0; i < _layerPathInputs.Count; i++)
            {
                var (boxX, boxY, boxZ, boxDelay) = _layerPathInputs[i];

                float sx, sy, sz;
                // TryParse sets its out value to 0 on failure and the result is ignored, so an
                // empty or invalid box is saved as 0.
                float.TryParse(boxX.Text, out sx);
                float.TryParse(boxY.Text, out sy);
                float.TryParse(boxZ.Text, out sz);
                int delay;
                int.TryParse(boxDelay.Text, out delay);

                metadata.Animation.CustomLayerPaths.Add(new LayerPathSettings
                {
                    StartX = sx,
                    StartY = sy,
                    StartZ = sz,
                    DelayMs = delay
                });
            }
        }


        /// <summary>
        /// Fills author, website and social inputs from the stored user info; a null userInfo
        /// leaves them untouched.
        /// </summary>
        public void ApplyUserInfoToUI(Utils.LocalUserInfo userInfo)
        {
            if (userInfo == null)
                return;

            AuthorTextBox.Text = userInfo.Author;
            WebsiteTextBox.Text = userInfo.Website;

            // Social keys that have no matching text box are skipped, and boxes whose key is
            // absent keep their current text.
            foreach (var pair in userInfo.Socials)
            {
                if (SocialTextBoxes.ContainsKey(pair.Key))
                    SocialTextBoxes[pair.Key].Text = pair.Value;
            }

            foreach (var pair in userInfo.SocialUrls)
            {
                if (SocialUrlTextBoxes.ContainsKey(pair.Key))
                    SocialUrlTextBoxes[pair.Key].Text = pair.Value;
            }
        }

        /// <summary>
        /// Copies the Extras tab inputs into the project metadata, trimming every value.
        /// </summary>
        public void ApplyUIToMainProjectMetadata(ProjectMetadata projectMeta)
        {
            projectMeta.Title = TitleTextBox.Text.Trim();
            projectMeta.Author = AuthorTextBox.Text.Trim();
            projectMeta.Website = WebsiteTextBox.Text.Trim();

            if (TagsTextBox != null)
            {
                string tagsText = TagsTextBox.Text.Trim();
                // RemoveEmptyEntries drops pieces between adjacent commas, and the Where drops
                // pieces that become empty after trimming, so "a,,b, " gives ["a", "b"].
                projectMeta.Tags = string.IsNullOrEmpty(tagsText)
                    ? new List<string>()
                    : new List<string>(tagsText.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                        .Select(tag => tag.Trim())
                        .Where(tag => !string.IsNullOrEmpty(tag)));
            }

            // Cleared first so a network whose box is now empty is removed; only non-empty trimmed
            // values are written back.
            projectMeta.Socials.Clear();
            foreach (var pair in SocialTextBoxes)
            {
                string val = pair.Value.Text.Trim();
                if (!string.IsNullOrEmpty(val))
                    projectMeta.Socials[pair.Key] = val;
            }

            projectMeta.SocialUrls.Clear();
            foreach (var pair in SocialUrlTextBoxes)
            {
                string val = pair.Value.Text.Trim();
                if (!string.IsNullOrEmpty(val))
                    projectMeta.SocialUrls[pair.Key] = val;
            }
        }

    }
}
