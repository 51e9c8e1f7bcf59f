// Stand-in for OpenTK.GLControl, the WinForms OpenGL control of the OpenTK.GLControl package,
// which no package registry serves. It keeps only what the editor calls: the constructor,
// MakeCurrent, SwapBuffers and Context. The context is a real OpenGL context of the requested
// version, made by OpenTK 2.0.0's GraphicsContext on the control's own window (X11 under Mono,
// Win32 on Windows).
using System;
using System.Reflection;
using System.Windows.Forms;
using OpenTK.Graphics;
using OpenTK.Platform;

namespace OpenTK
{
    public class GLControl : UserControl
    {
        private readonly GraphicsMode mode;
        private readonly int major;
        private readonly int minor;
        private readonly GraphicsContextFlags flags;
        private IWindowInfo windowInfo;

        public IGraphicsContext Context { get; private set; }

        public GLControl(GraphicsMode mode, int major, int minor, GraphicsContextFlags flags)
        {
            this.mode = mode;
            this.major = major;
            this.minor = minor;
            this.flags = flags;
            // GL paints every pixel, so WinForms draws no background under it.
            SetStyle(ControlStyles.Opaque | ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint, true);
            DoubleBuffered = false;
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            Toolkit.Init(new ToolkitOptions { Backend = PlatformBackend.PreferNative });
            windowInfo = Configuration.RunningOnWindows ? Utilities.CreateWindowsWindowInfo(Handle) : CreateX11WindowInfo();
            Context = new GraphicsContext(mode, windowInfo, major, minor, flags);
            Context.MakeCurrent(windowInfo);
            // GL entry points are loaded only on request.
            ((IGraphicsContextInternal)Context).LoadAll();
        }

        /// <summary>
        /// Mono's X11 driver keeps the display, root window and screen in private static fields.
        /// </summary>
        private IWindowInfo CreateX11WindowInfo()
        {
            var x11 = Type.GetType("System.Windows.Forms.XplatUIX11, System.Windows.Forms");
            object Field(string name) => x11.GetField(name, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            return Utilities.CreateX11WindowInfo((IntPtr)Field("DisplayHandle"), (int)Field("ScreenNo"), Handle, (IntPtr)Field("RootWindow"), IntPtr.Zero);
        }

        protected override void OnHandleDestroyed(EventArgs e)
        {
            Context?.Dispose();
            Context = null;
            windowInfo?.Dispose();
            windowInfo = null;
            base.OnHandleDestroyed(e);
        }

        public void MakeCurrent()
        {
            Context.MakeCurrent(windowInfo);
        }

        public void SwapBuffers()
        {
            Context.SwapBuffers();
        }
    }
}
