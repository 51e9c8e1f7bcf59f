using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using WinFormsParallaxEditor.EngineOrbit;
using WinFormsParallaxEditor.Shared;
using Xunit;

// Parallel test classes that build forms crash Mono's WinForms.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WinFormsParallaxEditor.Tests
{
    /// <summary>
    /// Drives the program from a test as its user would: pumps messages, finds controls, answers
    /// dialogs. HOME is set by test.runsettings, so the projects and per-user files are the
    /// test's own.
    /// </summary>
    internal static class Ui
    {
        public static void ResetUserFolders()
        {
            foreach (var form in Application.OpenForms.Cast<Form>().ToList())
                form.Dispose();
            string home = Environment.GetEnvironmentVariable("HOME");
            Assert.StartsWith("/tmp/", home);
            Directory.CreateDirectory(home);
            foreach (var dir in Directory.GetDirectories(home))
                Directory.Delete(dir, true);
            foreach (var file in Directory.GetFiles(home))
                File.Delete(file);
        }

        /// <summary>
        /// Runs a modal loop on an off-screen form until the condition holds. Application.DoEvents
        /// would never return here: under Mono it drains the queue, and the editor's 16 ms redraw
        /// timer refills it faster than llvmpipe paints.
        /// </summary>
        public static void Pump(Func<bool> until, int timeoutMs = 15000)
        {
            if (until())
                return;
            var watch = Stopwatch.StartNew();
            bool timedOut = false;
            using (var waiter = new Form { ShowInTaskbar = false, StartPosition = FormStartPosition.Manual, Location = new Point(-3000, -3000), Size = new Size(1, 1) })
            using (var timer = new System.Windows.Forms.Timer { Interval = 20 })
            {
                timer.Tick += (s, e) =>
                {
                    bool done = until();
                    timedOut = !done && watch.ElapsedMilliseconds > timeoutMs;
                    if (done || timedOut)
                    {
                        timer.Stop();
                        waiter.Close();
                    }
                };
                waiter.Shown += (s, e) => timer.Start();
                waiter.ShowDialog();
            }
            if (timedOut)
                throw new TimeoutException("UI did not reach the expected state");
        }

        public static void Wait(int ms)
        {
            var watch = Stopwatch.StartNew();
            Pump(() => watch.ElapsedMilliseconds >= ms, ms + 5000);
        }

        public static IEnumerable<Control> All(Control root)
        {
            foreach (Control child in root.Controls)
            {
                yield return child;
                foreach (var grandChild in All(child))
                    yield return grandChild;
            }
        }

        public static T Find<T>(Control root, Func<T, bool> match = null) where T : Control
        {
            return All(root).OfType<T>().FirstOrDefault(c => match == null || match(c));
        }

        public static T Get<T>(object target, string name)
        {
            return (T)target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);
        }

        public static object Call(object target, string name, params object[] args)
        {
            return target.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, args);
        }

        /// <summary>
        /// Waits, on a timer, for an open form that matches and acts on it once; a dialog's own
        /// message loop keeps the timer ticking. The returned list gets each handled form's title
        /// and, for a message box, its text.
        /// </summary>
        public static List<string> OnForm(Func<Form, bool> match, Action<Form> act)
        {
            var seen = new List<string>();
            var timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                var form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && match(f));
                if (form == null)
                    return;
                timer.Stop();
                var message = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                seen.Add(form.Text + (message != null ? ": " + message.GetValue(form) : ""));
                act(form);
            };
            timer.Start();
            return seen;
        }

        /// <summary>Raises Click on a control that is not a button, as a mouse click would.</summary>
        public static void ClickControl(Control control)
        {
            typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { EventArgs.Empty });
        }

        /// <summary>Clicks the button with this text on the next form that has one.</summary>
        public static List<string> Click(string button, Action<Form> fill = null)
        {
            return OnForm(f => !(f is MainFormClean) && Find<Button>(f, b => b.Text == button) != null, f =>
            {
                fill?.Invoke(f);
                Find<Button>(f, b => b.Text == button).PerformClick();
            });
        }

        /// <summary>Answers Mono's file dialog with a full path typed into its file-name box.</summary>
        public static List<string> ChooseFile(string button, string path)
        {
            return Click(button, f => Find<ComboBox>(f, c => c.GetType() == typeof(ComboBox) && c.DropDownStyle == ComboBoxStyle.DropDown).Text = path);
        }

        public static MainFormClean Start()
        {
            var form = new MainFormClean();
            form.Show();
            Pump(() => Find<ProjectManagerControl>(form) != null || Find<UserControl>(form, c => c is IEditorEngineControl) != null);
            return form;
        }

        /// <summary>Waits for the orbit editor's first paint, which compiles the shaders and loads the scene.</summary>
        public static OrbitEditorControl Editor(MainFormClean form)
        {
            OrbitEditorControl editor = null;
            Pump(() => (editor = Find<OrbitEditorControl>(form)) != null && Get<bool>(editor, "_glInitialized"));
            Wait(200);
            return editor;
        }

        public static TabsManager Tabs(OrbitEditorControl editor) => Get<TabsManager>(editor, "tabsManager");

        public static void Menu(MainFormClean form, string item)
        {
            form.MainMenuStrip.Items.Cast<ToolStripMenuItem>()
                .SelectMany(menu => menu.DropDownItems.Cast<ToolStripItem>())
                .First(i => i.Text == item).PerformClick();
        }

        public static MainFormClean StartNewOrbitProject(string name)
        {
            Utils.SaveLastProjectPath(Utils.CreateProjectStructure(name, "orbit"));
            return Start();
        }

        public static string Image(string name, Color color, int width = 64, int height = 64)
        {
            string dir = Path.Combine(Environment.GetEnvironmentVariable("HOME"), "images");
            Directory.CreateDirectory(dir);
            string path = Path.Combine(dir, name);
            if (path.EndsWith(".webp"))
            {
                using (var image = new SixLabors.ImageSharp.Image<SixLabors.ImageSharp.PixelFormats.Rgba32>(width, height, new SixLabors.ImageSharp.PixelFormats.Rgba32(color.R, color.G, color.B, color.A)))
                    SixLabors.ImageSharp.ImageExtensions.SaveAsWebp(image, path);
            }
            else
            {
                using (var bitmap = new Bitmap(width, height))
                {
                    using (var g = Graphics.FromImage(bitmap))
                        g.Clear(color);
                    bitmap.Save(path, System.Drawing.Imaging.ImageFormat.Png);
                }
            }
            return path;
        }
    }
}
