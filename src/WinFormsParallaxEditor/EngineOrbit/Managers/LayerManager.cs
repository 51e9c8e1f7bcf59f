/*
 * Builds and maintains the orbit editor's image layers. Adding a file reads it into a bitmap,
 * uploads it as an OpenGL texture on the GL control's context, wraps both in a LayerData, and adds
 * a row to the tabs manager's layer list with blend, depth and scale inputs, a clickable file name
 * for swapping the image, and a delete button. The layers list and project metadata belong to the
 * caller and are changed in place. Each add, swap or delete refreshes the interest-layer dropdown
 * and layer-path UI from them and invalidates the GL control so the scene redraws.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Drawing;
using OpenTK.Graphics.OpenGL;
using OpenTK;
using WinFormsParallaxEditor.Shared;
using WinFormsParallaxEditor.Models.Engines;
using WinFormsParallaxEditor.UI;

namespace WinFormsParallaxEditor.EngineOrbit.Managers
{
    public class LayerManager
    {
        private readonly OrbitEditorControl editor;
        private readonly TabsManager tabsManager;
        private readonly GLControl glControl;
        /// <summary>
        /// The caller's list, held by reference, so adds and removals here are seen by everything
        /// else holding it.
        /// </summary>
        private readonly List<LayerData> layers;
        /// <summary>
        /// Its Animation.CustomLayerPaths is trimmed by index when a layer is deleted, keeping it
        /// aligned with layers.
        /// </summary>
        private readonly OrbitProjectMetadata projectMetadata;

        public LayerManager(
            OrbitEditorControl editor,
            TabsManager tabsManager,
            GLControl glControl,
            List<LayerData> layers,
            OrbitProjectMetadata projectMetadata)
        {
            this.editor = editor;
            this.tabsManager = tabsManager;
            this.glControl = glControl;
            this.layers = layers;
            this.projectMetadata = projectMetadata;
        }

        /// <summary>
        /// Files are added in the order the dialog returns them, so each one takes the next default
        /// depth and scale slot.
        /// </summary>
        public void OpenLayerPicker()
        {
            using (var dialog = new OpenFileDialog { Filter = "Image Files|*.png;*.webp", Multiselect = true })
            {
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    foreach (var file in dialog.FileNames)
                        AddLayerEntry(file);
                }
            }
        }

        /// <summary>
        /// The current layer count picks the default slot, so the first layer gets
        /// DefaultZPositions[0] and DefaultScales[0].
        /// </summary>
        public void AddLayerEntry(string filePath)
        {
            // Past the end of the defaults a fixed 5.0 is used; for example, with three default
            // depths and three layers already present, Count is 3, which is not below 3, so z is
            // 5.0.
            float z = layers.Count < editor.DefaultZPositions.Length ? editor.DefaultZPositions[layers.Count] : 5.0f;
            // Same fallback rule as depth, with 3.0 as the scale past the end of DefaultScales.
            float scale = layers.Count < editor.DefaultScales.Length ? editor.DefaultScales[layers.Count] : 3.0f;
            CreateLayerUIEntry(filePath, z, scale);
        }

        /// <summary>
        /// Four failure checks come before any real row is built: a missing file, a throwing or
        /// null load, a throwing upload and a texture name of zero or less. Each adds a red "(Not
        /// Found)" row to LayerList and returns without touching layers. Such a row has no
        /// LayerData and no delete button, and CustomLayerPaths indices are unaffected.
        /// </summary>
        public void CreateLayerUIEntry(string assetFilePath, float depth, float scale, BlendMode blendMode = BlendMode.Normal)
        {
            if (!File.Exists(assetFilePath))
            {
                var errorPanel = new Panel { Width = tabsManager.LayerList.Width - 30, Height = 40, Margin = new Padding(5) };
                var errorLayout = new FlowLayoutPanel { Width = tabsManager.LayerList.Width - 30, Height = 40, Margin = new Padding(5), FlowDirection = FlowDirection.LeftToRight, WrapContents = false, BackColor = Color.Green };
                var errorFileNameLabel = new Label { Text = Path.GetFileName(assetFilePath) + " (Not Found)", ForeColor = Color.Red, AutoSize = false, Width = 200, TextAlign = ContentAlignment.MiddleLeft, Cursor = Cursors.Default };
                errorLayout.Controls.Add(errorFileNameLabel);
                errorPanel.Controls.Add(errorLayout);
                tabsManager.LayerList.Controls.Add(errorPanel);
                return;
            }

            Bitmap bitmap;
            // A load that throws is treated the same as a null bitmap, so both reach the single
            // check below.
            try
            {
                bitmap = Utils.LoadBitmapFromAsset(assetFilePath);
            }
            catch
            {
                bitmap = null;
            }
            if (bitmap == null)
            {
                var errorPanel = new Panel { Width = tabsManager.LayerList.Width - 30, Height = 40, Margin = new Padding(5) };
                var errorLayout = new FlowLayoutPanel { Width = tabsManager.LayerList.Width - 30, Height = 40, Margin = new Padding(5), FlowDirection = FlowDirection.LeftToRight, WrapContents = false, BackColor = Color.Green };
                var errorFileNameLabel = new Label { Text = Path.GetFileName(assetFilePath) + " (Not Found)", ForeColor = Color.Red, AutoSize = false, Width = 200, TextAlign = ContentAlignment.MiddleLeft, Cursor = Cursors.Default };
                errorLayout.Controls.Add(errorFileNameLabel);
                errorPanel.Controls.Add(errorLayout);
                tabsManager.LayerList.Controls.Add(errorPanel);
                return;
            }

            int textureId;
            try
            {
                textureId = LoadTexture(bitmap);
            }
            catch
            {
                // The bitmap is released here because no LayerData will take ownership of it on
                // this path.
                bitmap.Dispose();
                var errorPanel = new Panel { Width = tabsManager.LayerList.Width - 30, Height = 40, Margin = new Padding(5) };
                var errorLayout = new FlowLayoutPanel { Width = tabsManager.LayerList.Width - 30, Height = 40, Margin = new Padding(5), FlowDirection = FlowDirection.LeftToRight, WrapContents = false };
                var errorFileNameLabel = new Label { Text = Path.GetFileName(assetFilePath) + " (Not Found)", ForeColor = Color.Red, AutoSize = false, Width = 200, TextAlign = ContentAlignment.MiddleLeft, Cursor = Cursors.Default };
                errorLayout.Controls.Add(errorFileNameLabel);
                errorPanel.Controls.Add(errorLayout);
                tabsManager.LayerList.Controls.Add(errorPanel);
                return;
            }

            // LoadTexture returns 0, rather than throwing, when no texture name could be
            // generated.
            if (textureId <= 0)
            {
                bitmap.Dispose();
                var errorPanel = new Panel { Width = tabsManager.LayerList.Width - 30, Height = 40, Margin = new Padding(5) };
                var errorLayout = new FlowLayoutPanel { Width = tabsManager.LayerList.Width - 30, Height = 40, Margin = new Padding(5), FlowDirection = FlowDirection.LeftToRight, WrapContents = false, BackColor = Color.Green };
                var errorFileNameLabel = new Label { Text = Path.GetFileName(assetFilePath) + " (Not Found)", ForeColor = Color.Red, AutoSize = false, Width = 200, TextAlign = ContentAlignment.MiddleLeft, Cursor = Cursors.Default };
                errorLayout.Controls.Add(errorFileNameLabel);
                errorPanel.Controls.Add(errorLayout);
                tabsManager.LayerList.Controls.Add(errorPanel);
                return;
            }

            // The row is 10 pixels narrower than the list, and its 5-pixel top margin spaces
            // consecutive rows.
            var panel = new RoundedPanelDoubleBuffered
            {
                Width = tabsManager.LayerList.Width - 10,
                Height = 30,
                Margin = new Padding(0, 5, 0, 0)
            };

            var table = new DoubleBufferedTableLayoutPanel
            {
                Dock = DockStyle.Fill,
                ColumnCount = 5, // Last column is 10px
                RowCount = 1,
                BackColor = ColorTranslator.FromHtml("#3d3d3d")
            };
            // The widths are fixed in pixels: 70 for the file name, 70 for blend, 60 for depth and
            // 60 for scale.
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 70));
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 70));
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 60));
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 60));
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 10)); // Delete button: 10px
            table.RowStyles.Add(new RowStyle(SizeType.Percent, 100));

            var fileNameLabel = new Label
            {
                Text = Path.GetFileName(assetFilePath),
                Dock = DockStyle.Fill,
                TextAlign = ContentAlignment.MiddleLeft,
                Cursor = Cursors.Hand,
                ForeColor = Color.Wheat
            };

            var blendCombo = new ComboBox
            {
                DropDownStyle = ComboBoxStyle.DropDownList,
                FlatStyle = FlatStyle.Flat,
                Width = 70,
                Font = new Font("Segoe UI", 9F, FontStyle.Regular)
            };
            // The item order must match the BlendMode values 0 to 3, because the selection index
            // and the enum are cast directly into each other.
            blendCombo.Items.AddRange(new object[] { "Normal", "Add", "Multiply", "Screen" });
            // This picks the item at the enum's value, so Multiply (2) selects "Multiply". The
            // change handler is attached later, so this assignment does not run it.
            blendCombo.SelectedIndex = (int)blendMode;

            var containerBlend = UIComponents.CreateInputRoundedContainer();
            containerBlend.Controls.Add(blendCombo);
            // Centers the combo box in its container whenever the container resizes; for a 60-wide
            // container and a 40-wide box, Left becomes (60 - 40) / 2 = 10.
            containerBlend.Resize += (s, e) => {
                blendCombo.Left = (containerBlend.Width - blendCombo.Width) / 2;
                blendCombo.Top = (containerBlend.Height - blendCombo.Height) / 2;
            };

            // Depth is shown with one decimal place, so 2.25 displays as "2.3". The box itself is
            // kept on the LayerData, so later reads of the value go through this control.
            var depthBox = new CustomRoundedTextBox
            {
                Text = depth.ToString("0.0"),
                TextAlign = HorizontalAlignment.Center,
                BorderStyle = BorderStyle.None,
                ForeColor = Color.White
            };
            var containerDepth = UIComponents.CreateInputRoundedContainer();
            containerDepth.Controls.Add(depthBox);
            containerDepth.Resize += (s, e) => {
                depthBox.Left = (containerDepth.Width - depthBox.Width) / 2;
                depthBox.Top = (containerDepth.Height - depthBox.Height) / 2;
            };

            var scaleBox = new CustomRoundedTextBox
            {
                Text = scale.ToString("0.0"),
                TextAlign = HorizontalAlignment.Center,
                BorderStyle = BorderStyle.None
            };
            var containerScale = UIComponents.CreateInputRoundedContainer();
            containerScale.Controls.Add(scaleBox);
            containerScale.Resize += (s, e) => {
                scaleBox.Left = (containerScale.Width - scaleBox.Width) / 2;
                scaleBox.Top = (containerScale.Height - scaleBox.Height) / 2;
            };
            var deleteButton = new Button
            {
                Text = "X",
                FlatStyle = FlatStyle.Flat,
                BackColor = Color.Transparent,
                ForeColor = Color.Red,
                Dock = DockStyle.Fill,
                TabStop = false,
                Cursor = Cursors.Hand
            };
            deleteButton.Font = new Font("Segoe UI", 9f, FontStyle.Bold);
            deleteButton.FlatAppearance.BorderSize = 0;
            deleteButton.FlatAppearance.MouseOverBackColor = Color.Transparent;
            deleteButton.FlatAppearance.MouseDownBackColor = Color.Transparent;

            // The LayerData takes ownership of the bitmap and texture from here on. Delete and
            // swap are the places that release them.
            var data = new LayerData
            {
                FilePath = assetFilePath,
                DepthBox = depthBox,
                ScaleBox = scaleBox,
                Bitmap = bitmap,
                TextureId = textureId,
                BlendMode = blendMode
            };

            // The label's click handler reads the layer back from Tag rather than capturing data.
            fileNameLabel.Tag = data;

            blendCombo.SelectedIndexChanged += (s, e) =>
            {
                switch (blendCombo.SelectedIndex)
                {
                    case 1: data.BlendMode = WinFormsParallaxEditor.Models.Engines.BlendMode.Add; break;
                    case 2: data.BlendMode = WinFormsParallaxEditor.Models.Engines.BlendMode.Multiply; break;
                    case 3: data.BlendMode = WinFormsParallaxEditor.Models.Engines.BlendMode.Screen; break;
                    // The default branch covers index 0 and also -1, when nothing is selected, and
                    // both map to Normal.
                    default: data.BlendMode = WinFormsParallaxEditor.Models.Engines.BlendMode.Normal; break;
                }
            };

            deleteButton.Click += (s, e) =>
            {
                // This runs while the layer and its row are still present, before either is
                // removed.
                tabsManager.ApplyUIToOrbitProjectMetadata(projectMetadata, layers);
                // The lookup is by reference. A -1 result, meaning the entry is not in the list,
                // skips both list removals but still tears the row down.
                int idx = layers.IndexOf(data);
                if (idx >= 0)
                {
                    layers.RemoveAt(idx);
                    // The guard allows CustomLayerPaths to be shorter than layers. Position idx in
                    // the paths list is taken to belong to layer idx.
                    if (idx < projectMetadata.Animation.CustomLayerPaths.Count)
                        projectMetadata.Animation.CustomLayerPaths.RemoveAt(idx);
                }
                // Removing the panel raises LayerList.ControlRemoved, which the event binder
                // treats as an unsaved change.
                tabsManager.LayerList.Controls.Remove(panel);
                panel.Dispose();
                // The texture and bitmap are released only after the row is detached, so no UI
                // still refers to this layer.
                GL.DeleteTexture(data.TextureId);
                data.Bitmap?.Dispose();
                // The refreshes run after the removal so the dropdown and path UI no longer list
                // the deleted layer.
                tabsManager.RefreshInterestLayerDropdown(tabsManager.OrbitComboBox, layers);
                tabsManager.RefreshLayerPathsUI(layers, projectMetadata.Animation.CustomLayerPaths);
                glControl.Invalidate();
            };

            // Clicking the file name replaces this layer's image while keeping its depth, scale,
            // blend mode and list position.
            fileNameLabel.Click += (s, e) =>
            {
                var lbl = (Label)s;
                var layerToUpdate = (LayerData)lbl.Tag;

                using (var dialog = new OpenFileDialog { Filter = "Image Files|*.png;*.webp", Multiselect = false })
                {
                    if (dialog.ShowDialog() == DialogResult.OK)
                    {
                        string newPath = dialog.FileName;
                        // As on the add path, a file that cannot be read counts as no bitmap.
                        Bitmap loaded;
                        try
                        {
                            loaded = Utils.LoadBitmapFromAsset(newPath);
                        }
                        catch
                        {
                            loaded = null;
                        }
                        if (loaded != null)
                        {
                            // The UI is applied to the metadata before the texture swap, matching
                            // the order used by delete.
                            tabsManager.ApplyUIToOrbitProjectMetadata(projectMetadata, layers);
                            int newTextureId = LoadTexture(loaded);
                            // The old texture and bitmap are released, and the path, texture and
                            // label change, only when the upload gives a valid texture name.
                            if (newTextureId > 0)
                            {
                                GL.DeleteTexture(layerToUpdate.TextureId);
                                layerToUpdate.Bitmap?.Dispose();
                                layerToUpdate.FilePath = newPath;
                                layerToUpdate.TextureId = newTextureId;
                                layerToUpdate.Bitmap = loaded;
                                lbl.Text = Path.GetFileName(newPath);
                                glControl.Invalidate();
                            }
                            else
                                loaded.Dispose();
                            // These refreshes run whenever a bitmap was loaded, even if the upload
                            // failed and nothing changed.
                            tabsManager.RefreshInterestLayerDropdown(tabsManager.OrbitComboBox, layers);
                            tabsManager.RefreshLayerPathsUI(layers, projectMetadata.Animation.CustomLayerPaths);
                        }
                    }
                }
            };

            // The column indices match the ColumnStyles order above: name, blend, depth, scale,
            // delete.
            table.Controls.Add(fileNameLabel, 0, 0);
            table.Controls.Add(containerBlend, 1, 0);
            table.Controls.Add(containerDepth, 2, 0);
            table.Controls.Add(containerScale, 3, 0);
            table.Controls.Add(deleteButton, 4, 0);

            panel.Controls.Add(table);
            // Adding the row raises LayerList.ControlAdded, which marks the project unsaved.
            tabsManager.LayerList.Controls.Add(panel);
            // The layer joins the shared list only after its row exists, and before the refreshes
            // below, so they include it.
            layers.Add(data);

            tabsManager.RefreshInterestLayerDropdown(tabsManager.OrbitComboBox, layers);
            tabsManager.RefreshLayerPathsUI(layers, projectMetadata.Animation.CustomLayerPaths);
            // Requests a repaint of the GL view so the new layer is drawn.
            glControl.Invalidate();
        }

        /// <summary>Creates an OpenGL texture from Bitmap, making the GL context current if needed.</summary>
        private int LoadTexture(Bitmap bitmap)
        {
            // Zero-size and null bitmaps throw instead of returning 0. The add path catches this,
            // while the swap path does not wrap this call.
            if (bitmap == null || bitmap.Width == 0 || bitmap.Height == 0)
                throw new ArgumentException("Invalid bitmap provided.");

            // GL calls act on whichever context is current, so the control's context is bound
            // first.
            if (!glControl.Context.IsCurrent)
                glControl.MakeCurrent();

            int texture = GL.GenTexture();
            // A name of zero or less is reported in a message box and returned as 0, which callers
            // treat as failure.
            if (texture <= 0)
            {
                MessageBox.Show("Failed to generate texture ID.", "Texture Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return 0;
            }
            GL.BindTexture(TextureTarget.Texture2D, texture);

            // Locking as Format32bppArgb gives 32-bit pixels whose bytes lie in memory as blue,
            // green, red, alpha, which is why the upload below declares Bgra.
            var bitmapData = bitmap.LockBits(
                new Rectangle(0, 0, bitmap.Width, bitmap.Height),
                System.Drawing.Imaging.ImageLockMode.ReadOnly,
                System.Drawing.Imaging.PixelFormat.Format32bppArgb);

            // The finally block unlocks the bitmap even if the upload throws, so the bitmap can
            // still be used or disposed.
            try
            {
                GL.TexImage2D(
                    TextureTarget.Texture2D,
                    0,
                    PixelInternalFormat.Rgba,
                    bitmapData.Width,
                    bitmapData.Height,
                    0,
                    PixelFormat.Bgra,
                    PixelType.UnsignedByte,
                    bitmapData.Scan0);
            }
            finally
            {
                bitmap.UnlockBits(bitmapData);
            }

            // No mipmaps are built, and OpenGL's default minification filter expects them. Setting
            // Linear here is what lets the texture sample at all.
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMinFilter, (int)TextureMinFilter.Linear);
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMagFilter, (int)TextureMagFilter.Linear);
            return texture;
        }
    }
}
