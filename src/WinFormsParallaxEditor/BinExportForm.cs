/*
 * Lists a project's layer files plus an optional overlay and packs them, together with the project
 * metadata as indented camelCase JSON, into one binary .es package; it can also show that JSON in
 * a preview window. The constructor stores the layers and both metadata objects and checks the
 * overlay once for the on-screen list, while CreateBin checks it again when writing. CreateBin and
 * ShowMetadataPreview each build the same anonymous metadata object from coreMetadata plus
 * ExportOrbitBuilder.BuildExportFromOrbitProject, so the preview shows what gets written only
 * while the two stay identical. MetadataPreviewForm is the read-only JSON viewer with a copy
 * button.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using WinFormsParallaxEditor.Models.Engines;
using WinFormsParallaxEditor.Models.Export;

namespace WinFormsParallaxEditor
{
    public class BinExportForm : Form
    {
        private List<LayerData> layers;
        private OrbitProjectMetadata projectMetadata;
        private WinFormsParallaxEditor.Models.ProjectMetadata coreMetadata;
        private ListBox fileList;
        private Button createButton;
        private Label infoLabel;
        /// <summary>
        /// True only when the overlay path is non-empty and the file existed when the form was
        /// built; it drives the extra list entry and the total count, not what gets exported.
        /// </summary>
        private bool hasOverlay;
        private string overlayPath;

        /// <summary>
        /// Holds references to the caller's layer list and metadata objects, so later changes to
        /// them reach the package and preview but not the list, which InitializeUI fills once.
        /// </summary>
        public BinExportForm(List<LayerData> loadedLayers, OrbitProjectMetadata metadata, WinFormsParallaxEditor.Models.ProjectMetadata coreMetadata)
        {
            Icon = RalsaZo.Properties.Resources.logowhitde;
            layers = loadedLayers;
            projectMetadata = metadata;
            this.coreMetadata = coreMetadata;
            overlayPath = projectMetadata.OverlayPath;
            hasOverlay = !string.IsNullOrEmpty(overlayPath) && File.Exists(overlayPath);

            InitializeUI();
        }

        private void InitializeUI()
        {
            Text = "Export .es Package";
            Width = 400;
            Height = 500;
            StartPosition = FormStartPosition.CenterParent;

            fileList = new ListBox
            {
                Top = 20,
                Left = 20,
                Width = 340,
                Height = 300
            };

            // Only file names are shown, so layers with the same name in different folders appear
            // as duplicate entries and are also stored under identical names in the package.
            foreach (var layer in layers)
            {
                fileList.Items.Add(Path.GetFileName(layer.FilePath));
            }
            if (hasOverlay)
            {
                fileList.Items.Add("[Overlay] " + Path.GetFileName(overlayPath));
            }

            // Counts the overlay only if it existed at construction; e.g. 3 layers plus an overlay
            // shows "Total Files: 4".
            infoLabel = new Label
            {
                Text = $"Total Files: {layers.Count + (hasOverlay ? 1 : 0)}",
                Top = 330,
                Left = 20,
                Width = 300
            };

            createButton = new Button
            {
                Text = "Create .es Package",
                Top = 370,
                Left = 100,
                Width = 180
            };
            createButton.Click += (s, e) => CreateBin();

            Button jsonButton = new Button
            {
                Text = "Preview JSON",
                Top = 420,
                Left = 100,
                Width = 180
            };
            jsonButton.Click += (s, e) => ShowMetadataPreview();

            Controls.Add(jsonButton);
            Controls.Add(fileList);
            Controls.Add(infoLabel);
            Controls.Add(createButton);
        }

        /// <summary>
        /// Writes three parts, all integers as 4-byte big-endian: the JSON length and UTF-8 JSON,
        /// then the file count and one 72-byte entry per file (64-byte name, offset, size), then
        /// each file's raw bytes in table order. Any exception is shown in an error box and the
        /// form stays open; on success the form closes.
        /// </summary>
        private void CreateBin()
        {
            // An overlay on its own is not enough; at least one layer is required.
            if (layers.Count == 0)
            {
                MessageBox.Show("No layers to export!", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            using var saveDialog = new SaveFileDialog
            {
                Filter = "RalsaZo files|*.es",
                Title = "Save .es Package",
                FileName = "assets_bigend.es"
            };
            if (saveDialog.ShowDialog() != DialogResult.OK) return;

            string binPath = saveDialog.FileName;

            try
            {
                using (var stream = new FileStream(binPath, FileMode.Create, FileAccess.Write))
                using (var writer = new BinaryWriter(stream))
                {
                    // ---- 1. Serialize metadata ----
                    ExportOrbitConfig exportConfig = ExportOrbitBuilder.BuildExportFromOrbitProject(projectMetadata);

                    var metaToSave = new
                    {
                        Version = 2,
                        coreMetadata.WallpaperVersion,
                        coreMetadata.Engine,
                        coreMetadata.Title,
                        coreMetadata.Author,
                        coreMetadata.Tags,
                        coreMetadata.Website,
                        coreMetadata.Socials,
                        coreMetadata.SocialUrls,
                        coreMetadata.CreationDate,
                        coreMetadata.ForceSettings,
                        Orbit = exportConfig
                    };

                    JsonSerializerSettings settings = new JsonSerializerSettings
                    {
                        ContractResolver = new CamelCasePropertyNamesContractResolver(),
                        Formatting = Newtonsoft.Json.Formatting.Indented
                    };

                    string jsonString = JsonConvert.SerializeObject(metaToSave, settings);
                    byte[] jsonBytes = System.Text.Encoding.UTF8.GetBytes(jsonString);
                    // HostToNetworkOrder swaps bytes on little-endian hosts and
                    // BitConverter.GetBytes then emits host order, so the four bytes come out
                    // big-endian on any machine. The length counts bytes, not characters.
                    writer.Write(BitConverter.GetBytes(System.Net.IPAddress.HostToNetworkOrder(jsonBytes.Length)));
                    writer.Write(jsonBytes);

                    // ---- 2. File descriptors ----
                    List<(string Name, string Path, int Offset, int Size)> files = new();
                    foreach (var layer in layers)
                    {
                        string filePath = layer.FilePath;
                        int size = (int)new FileInfo(filePath).Length;
                        files.Add((Path.GetFileName(filePath), filePath, 0, size));
                    }

                    // Checked again instead of using hasOverlay, so the overlay is included only
                    // if it exists at export time; when present it is always the last entry.
                    if (!string.IsNullOrEmpty(projectMetadata.OverlayPath) && File.Exists(projectMetadata.OverlayPath))
                    {
                        string overlayFilePath = projectMetadata.OverlayPath;
                        int size = (int)new FileInfo(overlayFilePath).Length;
                        files.Add((Path.GetFileName(overlayFilePath), overlayFilePath, 0, size));
                    }

                    writer.Write(BitConverter.GetBytes(System.Net.IPAddress.HostToNetworkOrder(files.Count)));

                    // Offsets are absolute from the start of the package: length prefix, JSON,
                    // count prefix, then 72 bytes per entry. E.g. 100 bytes of JSON and files of
                    // 10 and 20 bytes give offsets 4+100+4+144 = 252 and 262.
                    int offset = 4 + jsonBytes.Length + 4 + files.Count * 72;
                    for (int i = 0; i < files.Count; i++)
                    {
                        var f = files[i];
                        f.Offset = offset;
                        offset += f.Size;
                        // The tuple is a value type, so f is a copy; writing it back is what
                        // stores the new offset in the list.
                        files[i] = f;
                    }

                    foreach (var file in files)
                    {
                        byte[] nameBytes = System.Text.Encoding.UTF8.GetBytes(file.Name);
                        // Pads the UTF-8 name with zero bytes to exactly 64, or drops anything
                        // past 64 bytes, so every table entry has the same width.
                        Array.Resize(ref nameBytes, 64);
                        writer.Write(nameBytes);
                        writer.Write(BitConverter.GetBytes(System.Net.IPAddress.HostToNetworkOrder(file.Offset)));
                        writer.Write(BitConverter.GetBytes(System.Net.IPAddress.HostToNetworkOrder(file.Size)));
                    }

                    // ---- 3. Write file data ----
                    foreach (var file in files)
                    {
                        // Files are read again here, so their lengths must still match the sizes
                        // taken from FileInfo above for the offsets to line up.
                        byte[] data = File.ReadAllBytes(file.Path);
                        writer.Write(data);
                    }
                }

                // Reached only after the writer and stream are disposed, so the file is fully
                // flushed before success is reported.
                MessageBox.Show(".es package created successfully!", "Success", MessageBoxButtons.OK, MessageBoxIcon.Information);
                Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Export failed: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Builds the same object as CreateBin without writing anything, so the preview works even
        /// with no layers.
        /// </summary>
        private void ShowMetadataPreview()
        {
            ExportOrbitConfig exportConfig = ExportOrbitBuilder.BuildExportFromOrbitProject(projectMetadata);

            var metaToSave = new
            {
                Version = 2,
                coreMetadata.WallpaperVersion,
                coreMetadata.Engine,
                coreMetadata.Title,
                coreMetadata.Author,
                coreMetadata.Tags,
                coreMetadata.Website,
                coreMetadata.Socials,
                coreMetadata.SocialUrls,
                coreMetadata.CreationDate,
                coreMetadata.ForceSettings,
                Orbit = exportConfig
            };

            JsonSerializerSettings settings = new JsonSerializerSettings
            {
                ContractResolver = new CamelCasePropertyNamesContractResolver(),
                Formatting = Newtonsoft.Json.Formatting.Indented
            };

            string jsonString = JsonConvert.SerializeObject(metaToSave, settings);
            // Shown modally over this form and disposed once closed.
            using (MetadataPreviewForm previewForm = new MetadataPreviewForm(jsonString))
                previewForm.ShowDialog(this);
        }
    }

    /// <summary>
    /// Read-only, non-wrapping monospace view of the given JSON, with a button that copies the same
    /// text.
    /// </summary>
    public class MetadataPreviewForm : Form
    {
        public MetadataPreviewForm(string json)
        {
            this.Text = "Metadata Preview";
            this.Size = new System.Drawing.Size(800, 600);
            TextBox preview = new TextBox
            {
                Multiline = true,
                ScrollBars = ScrollBars.Both,
                ReadOnly = true,
                WordWrap = false,
                Dock = DockStyle.Fill,
                Font = new System.Drawing.Font("Consolas", 10),
                Text = json
            };
            // The fill text box is added before the bottom-docked button; WinForms docks
            // later-added controls first, so the button keeps its strip and the text box takes the
            // rest.
            this.Controls.Add(preview);

            Button copyButton = new Button
            {
                Text = "Copy to Clipboard",
                Dock = DockStyle.Bottom,
                Height = 40
            };
            copyButton.Click += (s, e) =>
            {
                Clipboard.SetText(json);
                // The label stays "Copied!" for the life of the window; nothing resets it.
                copyButton.Text = "Copied!";
            };
            this.Controls.Add(copyButton);
        }
    }
}
