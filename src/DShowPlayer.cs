namespace TaskNotifier
{
    using System;
    using System.ComponentModel;
    using System.Windows.Forms;
    using DirectShowLib;

    public delegate void ZToggleFullScreenHandler(object o, ZToggleEventArgs e);

    /// <summary>
    /// Tells ToggleChange whether the video is now full screen.
    /// </summary>
    public class ZToggleEventArgs : EventArgs
    {
        private bool _isFullScreen;

        public ZToggleEventArgs(bool zIsFullScreen)
        {
            this._isFullScreen = zIsFullScreen;
        }

        public bool ZIsFullScreen
        {
            get { return this._isFullScreen; }
        }
    }

    public enum PlayState
    {
        Init,
        Stopped,
        Paused,
        Running
    }

    /// <summary>
    /// Plays a clip through a DirectShow filter graph, with its video window laid into this
    /// control at RectVideo. A double-click toggles full screen and raises ToggleChange.
    /// </summary>
    public class DShowPlayer : PictureBox
    {
        private IGraphBuilder graphBuilder = null;
        private IMediaControl mediaControl = null;
        private IMediaPosition mediaPosition = null;
        private IVideoWindow videoWindow = null;
        private PlayState currentState = PlayState.Init;
        private Win32.RGNRECT rectVideo = new Win32.RGNRECT();

        public event ZToggleFullScreenHandler ToggleChange = null;

        public DShowPlayer()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            ((ISupportInitialize)(this)).BeginInit();
            this.InitialImage = null;
            this.DoubleClick += new EventHandler(this.DShowPlayer_DoubleClick);
            ((ISupportInitialize)(this)).EndInit();
        }

        public PlayState CurrentState
        {
            get { return this.currentState; }
        }

        /// <summary>
        /// Where the video window sits in the player; an open clip's window follows at once.
        /// </summary>
        public Win32.RGNRECT RectVideo
        {
            get { return this.rectVideo; }
            set
            {
                this.rectVideo = value;
                if (videoWindow != null)
                    videoWindow.SetWindowPosition(rectVideo.x1, rectVideo.y1, rectVideo.Width, rectVideo.Height);
            }
        }

        /// <summary>
        /// Closes any open clip, builds the graph for strFile and runs it. A file that can't be
        /// rendered leaves the player closed.
        /// </summary>
        public void OpenClip(string strFile)
        {
            menuFileClose_Click(this, null);

            graphBuilder = (IGraphBuilder)new FilterGraph();
            if (graphBuilder.RenderFile(strFile, null) < 0)
            {
                graphBuilder = null;
                return;
            }
            mediaControl = (IMediaControl)graphBuilder;
            mediaPosition = (IMediaPosition)graphBuilder;
            videoWindow = (IVideoWindow)graphBuilder;

            videoWindow.put_Owner(this.Handle);
            videoWindow.put_WindowStyle(WindowStyle.Child | WindowStyle.ClipSiblings | WindowStyle.ClipChildren);
            videoWindow.SetWindowPosition(rectVideo.x1, rectVideo.y1, rectVideo.Width, rectVideo.Height);
            // Mouse messages on the video window come to the player, the double-click included.
            videoWindow.put_MessageDrain(this.Handle);
            videoWindow.put_Visible(OABool.True);

            if (mediaControl.Run() >= 0)
                currentState = PlayState.Running;
        }

        /// <summary>
        /// Pauses a running clip and runs a paused or stopped one.
        /// </summary>
        public void menuFilePause_Click(object sender, EventArgs e)
        {
            if (mediaControl == null)
                return;
            if (currentState == PlayState.Running)
            {
                if (mediaControl.Pause() >= 0)
                    currentState = PlayState.Paused;
            }
            else if (mediaControl.Run() >= 0)
                currentState = PlayState.Running;
        }

        /// <summary>
        /// Stops the clip and goes back to its start.
        /// </summary>
        public void menuFileStop_Click(object sender, EventArgs e)
        {
            if (mediaControl == null)
                return;
            mediaControl.Stop();
            mediaPosition.put_CurrentPosition(0);
            currentState = PlayState.Stopped;
        }

        /// <summary>
        /// Stops the clip, hides its video window and releases the graph.
        /// </summary>
        public void menuFileClose_Click(object sender, EventArgs e)
        {
            if (mediaControl != null)
                mediaControl.Stop();
            if (videoWindow != null)
            {
                videoWindow.put_Visible(OABool.False);
                videoWindow.put_Owner(IntPtr.Zero);
            }
            graphBuilder = null;
            mediaControl = null;
            mediaPosition = null;
            videoWindow = null;
            currentState = PlayState.Init;
        }

        private void DShowPlayer_DoubleClick(object sender, EventArgs e)
        {
            if (videoWindow == null)
                return;
            OABool fullScreen;
            videoWindow.get_FullScreenMode(out fullScreen);
            fullScreen = (fullScreen == OABool.True) ? OABool.False : OABool.True;
            videoWindow.put_FullScreenMode(fullScreen);
            if (ToggleChange != null)
                ToggleChange(this, new ZToggleEventArgs(fullScreen == OABool.True));
        }
    }
}
