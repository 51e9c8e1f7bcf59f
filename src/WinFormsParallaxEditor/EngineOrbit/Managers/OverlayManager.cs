using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using OpenTK;
using OpenTK.Graphics.OpenGL;
using WinFormsParallaxEditor.Models.Engines;
using WinFormsParallaxEditor.Shared;

namespace WinFormsParallaxEditor.EngineOrbit.Managers
{
    /// <summary>
    /// Manages a single overlay image:
    /// - loads bitmap (asset-aware)
    /// - creates & deletes OpenGL texture
    /// The GLControl context is made current before GL calls.
    /// </summary>
    public class OverlayManager
    {
        /// <summary>
        /// Holds at most one overlay at a time. Loading a new one always frees the previous texture
        /// and bitmap first.
        /// </summary>
        private readonly OrbitEditorControl editor;
        private readonly TabsManager tabsManager;
        private readonly GLControl glControl;
        private readonly OrbitProjectMetadata projectMetadata;

        // Internal overlay state
        private OverlayData _currentOverlay;

        public OverlayManager(
            OrbitEditorControl editor,
            TabsManager tabsManager,
            GLControl glControl,
            OrbitProjectMetadata projectMetadata)
        {
            this.editor = editor;
            this.tabsManager = tabsManager;
            this.glControl = glControl;
            this.projectMetadata = projectMetadata;
        }

        #region Public API

        /// <summary>Current overlay data (may be null).</summary>
        public OverlayData CurrentOverlay => _currentOverlay;

        /// <summary>True when an overlay is loaded.</summary>
        public bool HasOverlay => _currentOverlay != null;

        /// <summary>Current overlay file name (only the file name) or empty string if none.</summary>
        public string CurrentOverlayFileName
        {
            get
            {
                if (_currentOverlay == null) return string.Empty;
                return Path.GetFileName(_currentOverlay.FilePath);
            }
        }

        /// <summary>Open an image picker and load chosen image as overlay.</summary>
        public void OpenOverlayPicker()
        {
            using (var dlg = new OpenFileDialog { Filter = "Image Files|*.png;*.webp", Multiselect = false })
            {
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    LoadOverlayFromFile(dlg.FileName);
                }
            }
        }

        /// <summary>Load overlay from an existing file path.</summary>
        public void LoadOverlayFromFile(string filePath)
        {
            if (string.IsNullOrEmpty(filePath) || !File.Exists(filePath))
            {
                MessageBox.Show("Overlay file not found.", "Overlay", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // Dispose existing overlay before loading new one
            ClearOverlayInternal();

            // Load bitmap (asset-aware)
            Bitmap bitmap = null;
            try
            {
                bitmap = Utils.LoadBitmapFromAsset(filePath);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Failed to load overlay bitmap:\n" + ex.Message, "Overlay", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            if (bitmap == null)
            {
                MessageBox.Show("Overlay bitmap is null.", "Overlay", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // Create GL texture (make sure context is current)
            int textureId = 0;
            try
            {
                textureId = LoadTexture(bitmap);
            }
            catch (Exception ex)
            {
                // The texture failed, so nothing will own the bitmap. It is released before
                // returning.
                bitmap.Dispose();
                MessageBox.Show("Failed to create overlay texture:\n" + ex.Message, "Overlay", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            if (textureId <= 0)
            {
                bitmap.Dispose();
                MessageBox.Show("OpenGL returned an invalid texture id for overlay.", "Overlay", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // A fresh load always starts at full opacity, and the metadata is set to match.
            _currentOverlay = new OverlayData
            {
                FilePath = filePath,
                Bitmap = bitmap,
                TextureId = textureId,
                Opacity = 1.0f
            };

            // Keep metadata in sync (persisted fields)
            projectMetadata.OverlayPath = filePath;
            projectMetadata.OverlayOpacity = _currentOverlay.Opacity;

            glControl.Invalidate();
        }

        /// <summary>Clear overlay and delete internal texture.</summary>
        public void ClearOverlay()
        {
            ClearOverlayInternal();

            // Clear persisted metadata as well
            projectMetadata.OverlayPath = null;
            projectMetadata.OverlayOpacity = 1.0f;

            glControl.Invalidate();
        }

        /// <summary>Load overlay based on OrbitProjectMetadata values (call when loading a project).</summary>
        public void LoadOverlayFromMetadata(string projectFolder)
        {
            if (projectMetadata == null)
                return;

            if (string.IsNullOrEmpty(projectMetadata.OverlayPath))
                return;

            string fullPath;
            try
            {
                // Path.Combine returns the second path unchanged when it is rooted. It throws on
                // illegal path characters, and in that case the stored path is tried as it is.
                fullPath = Path.Combine(projectFolder, projectMetadata.OverlayPath);
            }
            catch
            {
                fullPath = projectMetadata.OverlayPath; // fallback (maybe it's absolute)
            }

            // A missing file is skipped silently here, unlike a direct load, which shows a
            // warning.
            if (File.Exists(fullPath))
            {
                // The nested load resets the metadata to the full path at full opacity, so the
                // saved values are put back.
                float savedOpacity = projectMetadata.OverlayOpacity;
                string savedPath = projectMetadata.OverlayPath;
                LoadOverlayFromFile(fullPath);
                if (_currentOverlay != null)
                {
                    _currentOverlay.Opacity = projectMetadata.OverlayOpacity = savedOpacity;
                    projectMetadata.OverlayPath = savedPath;
                }
            }
        }

        #endregion

        #region Internal helpers

        private void ClearOverlayInternal()
        {
            if (_currentOverlay == null)
                return;

            // GL failures are swallowed so the bitmap is still disposed and the state still
            // cleared.
            try
            {
                // The GL call is skipped once the control is disposed, because its context can no
                // longer be made current.
                if (_currentOverlay.TextureId > 0 && glControl != null && !glControl.IsDisposed)
                {
                    if (!glControl.Context.IsCurrent)
                        glControl.MakeCurrent();

                    GL.DeleteTexture(_currentOverlay.TextureId);
                }
            }
            catch
            {
                // ignore GL errors here
            }

            try
            {
                _currentOverlay.Bitmap?.Dispose();
            }
            catch
            {
                // ignore
            }

            // The overlay is set to null last, so HasOverlay stays true until both resources have
            // been released.
            _currentOverlay = null;
        }

        /// <summary>
        /// Creates an OpenGL texture from the bitmap, making the GL context current if needed.
        /// Throws on failure.
        /// </summary>
        private int LoadTexture(Bitmap bitmap)
        {
            if (bitmap == null || bitmap.Width == 0 || bitmap.Height == 0)
                throw new ArgumentException("Invalid bitmap provided for overlay.");

            if (!glControl.Context.IsCurrent)
                glControl.MakeCurrent();

            int texture = GL.GenTexture();
            // Unlike the layer version, this throws instead of returning 0, and the caller's catch
            // reports it.
            if (texture <= 0)
                throw new InvalidOperationException("Failed to generate overlay texture id.");

            GL.BindTexture(TextureTarget.Texture2D, texture);

            var bitmapData = bitmap.LockBits(
                new Rectangle(0, 0, bitmap.Width, bitmap.Height),
                ImageLockMode.ReadOnly,
                System.Drawing.Imaging.PixelFormat.Format32bppArgb);

            try
            {
                GL.TexImage2D(
                    TextureTarget.Texture2D,
                    0,
                    PixelInternalFormat.Rgba,
                    bitmapData.Width,
                    bitmapData.Height,
                    0,
                    OpenTK.Graphics.OpenGL.PixelFormat.Bgra,
                    PixelType.UnsignedByte,
                    bitmapData.Scan0);
            }
            finally
            {
                bitmap.UnlockBits(bitmapData);
            }

            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMinFilter, (int)TextureMinFilter.Linear);
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMagFilter, (int)TextureMagFilter.Linear);

            return texture;
        }

        #endregion
    }
}
