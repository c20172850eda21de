// Stand-in for DirectShowLib with DirectShow behind it: neither exists under Mono. It holds only
// what TaskNotifier's DShowPlayer calls. The filter graph checks the file and keeps the state of
// the graph and of its video window; it decodes and draws nothing.
namespace DirectShowLib
{
    using System;
    using System.IO;

    public enum OABool
    {
        False = 0,
        True = -1
    }

    [Flags]
    public enum WindowStyle
    {
        ClipChildren = 0x02000000,
        ClipSiblings = 0x04000000,
        Child = 0x40000000
    }

    public interface IGraphBuilder
    {
        int RenderFile(string lpcwstrFile, string lpcwstrPlayList);
    }

    public interface IMediaControl
    {
        int Run();
        int Pause();
        int Stop();
    }

    public interface IMediaPosition
    {
        int put_CurrentPosition(double pllTime);
    }

    public interface IVideoWindow
    {
        int put_Owner(IntPtr Owner);
        int put_WindowStyle(WindowStyle WindowStyle);
        int SetWindowPosition(int Left, int Top, int Width, int Height);
        int put_MessageDrain(IntPtr Drain);
        int put_Visible(OABool Visible);
        int put_FullScreenMode(OABool FullScreenMode);
        int get_FullScreenMode(out OABool FullScreenMode);
    }

    /// <summary>
    /// A filter graph: running, paused or stopped once a file is rendered; its video window
    /// exists only then.
    /// </summary>
    public class FilterGraph : IGraphBuilder, IMediaControl, IMediaPosition, IVideoWindow
    {
        private const int S_OK = 0;
        private const int VFW_E_NOT_CONNECTED = unchecked((int)0x80040209);
        private const int HRESULT_FILE_NOT_FOUND = unchecked((int)0x80070002);

        private enum FilterState { Stopped, Paused, Running }

        private string file;
        private FilterState state = FilterState.Stopped;
        private double position;
        private IntPtr owner;
        private IntPtr drain;
        private WindowStyle style;
        private int left, top, width, height;
        private bool visible;
        private bool fullScreen;

        /// <summary>
        /// This stub only checks that the file exists and keeps its name. DirectShow instead builds
        /// and connects decoding and rendering filters, and it fails on files it cannot render even
        /// when they exist.
        /// </summary>
        public int RenderFile(string lpcwstrFile, string lpcwstrPlayList)
        {
            if (!File.Exists(lpcwstrFile))
                return HRESULT_FILE_NOT_FOUND;
            file = lpcwstrFile;
            return S_OK;
        }

        /// <summary>
        /// This stub switches state at once and always returns S_OK, even with no rendered file.
        /// DirectShow can return S_FALSE while the graph is still changing state.
        /// </summary>
        public int Run()
        {
            state = FilterState.Running;
            return S_OK;
        }

        public int Pause()
        {
            state = FilterState.Paused;
            return S_OK;
        }

        public int Stop()
        {
            state = FilterState.Stopped;
            return S_OK;
        }

        public int put_CurrentPosition(double pllTime)
        {
            if (file == null)
                return VFW_E_NOT_CONNECTED;
            position = pllTime;
            return S_OK;
        }

        public int put_Owner(IntPtr Owner)
        {
            if (file == null)
                return VFW_E_NOT_CONNECTED;
            owner = Owner;
            return S_OK;
        }

        public int put_WindowStyle(WindowStyle WindowStyle)
        {
            if (file == null)
                return VFW_E_NOT_CONNECTED;
            style = WindowStyle;
            return S_OK;
        }

        /// <summary>
        /// This stub only records the numbers. No video window is created or moved, unlike with
        /// DirectShow's renderer.
        /// </summary>
        public int SetWindowPosition(int Left, int Top, int Width, int Height)
        {
            if (file == null)
                return VFW_E_NOT_CONNECTED;
            left = Left;
            top = Top;
            width = Width;
            height = Height;
            return S_OK;
        }

        public int put_MessageDrain(IntPtr Drain)
        {
            if (file == null)
                return VFW_E_NOT_CONNECTED;
            drain = Drain;
            return S_OK;
        }

        public int put_Visible(OABool Visible)
        {
            if (file == null)
                return VFW_E_NOT_CONNECTED;
            visible = Visible == OABool.True;
            return S_OK;
        }

        public int put_FullScreenMode(OABool FullScreenMode)
        {
            if (file == null)
                return VFW_E_NOT_CONNECTED;
            fullScreen = FullScreenMode == OABool.True;
            return S_OK;
        }

        public int get_FullScreenMode(out OABool FullScreenMode)
        {
            FullScreenMode = fullScreen ? OABool.True : OABool.False;
            return file == null ? VFW_E_NOT_CONNECTED : S_OK;
        }
    }
}
