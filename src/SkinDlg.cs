/*
 * Shows a borderless, skin-shaped popup window whose background, outline, embedded browser and
 * video player all follow the selected skin, and places or animates it at the edge of the screen's
 * working area. SetSkin records the skin's bitmap, region and page sources and a base size.
 * UpdateSkin then stretches the background to the form, stores the form-to-bitmap scale factors,
 * and clips the form, browser and player with scaled region data through File2RgnStretch or
 * Res2RgnStretch. SetGripBitmap, SetCloseBitmap and CalculateMouseRectangles reuse those scale
 * factors, so they must run after UpdateSkin. Show stores the texts and timings, derives slide
 * steps from the static rectSkin that the region code fills, and either places the window or
 * starts the timer whose OnTimer handler walks the TaskbarStates. Mouse handlers keep hover flags
 * that the paint helpers and OnMouseUp read, while the browser's Navigating handler and the
 * script-callable public methods let skin pages drive the window.
 */
namespace TaskNotifier
{
    using System;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Windows.Forms;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Resources;
    using System.Security.Permissions;
    using System.Threading;

    /// <summary>
    /// ComVisible is needed because the constructor sets this form as the browser's
    /// ObjectForScripting, which WinForms accepts only for COM-visible objects; skin page script
    /// then reaches the public members through window.external. The second attribute demands the
    /// FullTrust permission set for code that uses this class.
    /// </summary>
    [ComVisible(true)] 
    [PermissionSetAttribute(SecurityAction.Demand, Name = "FullTrust")]
    public class SkinDlg : System.Windows.Forms.Form
    {
        /// <summary>
        /// Creates the browser, the video player and a context menu with one item, then lays them
        /// out: the player starts hidden at 121,76 with size 500x319, the browser is docked to
        /// fill, and the form is borderless with a 743x471 client size. SuspendLayout/ResumeLayout
        /// and the player's BeginInit/EndInit defer layout and initialization until every property
        /// is set. The player is added to Controls before the browser, which puts it above the
        /// browser in z-order.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.cmsSkin = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.testToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.dShowPlayer1= new TaskNotifier.DShowPlayer();
            this.extendedWebBrowser1 = new ExtendedWebBrowser2.ExtendedWebBrowser();
            cmsSkin.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dShowPlayer1)).BeginInit();
            this.SuspendLayout();
            // 
            // cmsSkin
            // 
            this.cmsSkin.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { this.testToolStripMenuItem});
            this.cmsSkin.Name = "cmsSkin";
            this.cmsSkin.Size = new System.Drawing.Size(97, 26);

            //
            // testToolStripMenuItem
            //
            this.testToolStripMenuItem.Name = "testToolStripMenuItem";
            this.testToolStripMenuItem.Size = new System.Drawing.Size(96, 22);
            this.testToolStripMenuItem.Text = "Test";

            //
            // dShowPlayer1
            //
            this.dShowPlayer1.BackColor = System.Drawing.Color.Maroon;
            this.dShowPlayer1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.dShowPlayer1.InitialImage = null;
            this.dShowPlayer1.Location = new System.Drawing.Point(121, 76);
            this.dShowPlayer1.Name = "dShowPlayer1";
            this.dShowPlayer1.Size = new System.Drawing.Size(500, 319);
            this.dShowPlayer1.TabIndex = 4;
            this.dShowPlayer1.TabStop = false;
            this.dShowPlayer1.Visible = false;
            //
            // extendedWebBrowser1
            //
            this.extendedWebBrowser1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.extendedWebBrowser1.Location = new System.Drawing.Point(0, 0);
            this.extendedWebBrowser1.MinimumSize = new System.Drawing.Size(20, 20);
            this.extendedWebBrowser1.Name = "extendedWebBrowser1";
            this.extendedWebBrowser1.Size = new System.Drawing.Size(743, 471);
            this.extendedWebBrowser1.TabIndex = 2;
            //
            // SkinDlg
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.ClientSize = new System.Drawing.Size(743, 471);
            this.Controls.Add(this.dShowPlayer1);
            this.Controls.Add(this.extendedWebBrowser1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "SkinDlg";
            this.Text = "SkinDlg";
            this.Load += new System.EventHandler(this.Form1_Load);
            cmsSkin.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dShowPlayer1)).EndInit();
            this.ResumeLayout(false);
        }



        /// <summary>
        /// Stages of the slide animation: Show moves a hidden popup to appearing, OnTimer advances
        /// appearing to visible to disappearing, and Hide returns it to hidden. The fixed placement
        /// actions in Show also set appearing but stop the timer, so they stay there until hidden.
        /// </summary>
        public enum TaskbarStates
        {
            hidden = 0,
            appearing = 1,
            visible = 2,
            disappearing = 3
        }

        public enum TaskbarSkin
        {
            skin1 = 1,
            skin2 = 2,
            skin3 = 3
        }

        /// <summary>
        /// Container created with the context menu in InitializeComponent; Dispose releases it and
        /// everything registered in it.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Window and class style bits applied in CreateParams: the caption and sizing frame are
        /// removed and the window class gets a drop shadow.
        /// </summary>
        private const int WS_THICKFRAME = 0x00040000;
        private const int WS_CAPTION = 0x00C00000;
        private const int CS_DROPSHADOW = 0x00020000;
        private ExtendedWebBrowser2.ExtendedWebBrowser extendedWebBrowser1;
        private ContextMenuStrip cmsSkin;
        private ToolStripMenuItem testToolStripMenuItem;
        private DShowPlayer dShowPlayer1;

        /// <summary>
        /// Poll step, in milliseconds, for NavigateAndWaitForLoad; the wait budget is divided by it
        /// to get the number of polls.
        /// </summary>
        private const int sleepTimeMiliseconds = 5;
        /// <summary>
        /// mouse_event flag bits; DoMouseClick ORs the left down and up bits so that one call makes
        /// a full click.
        /// </summary>
        private const int MOUSEEVENTF_LEFTDOWN = 0x2;
        private const int MOUSEEVENTF_LEFTUP = 0x4;
        private const int MOUSEEVENTF_RIGHTDOWN = 0x8;
        private const int MOUSEEVENTF_RIGHTUP = 0x10;

        /// <summary>
        /// Releases the designer container when managed resources are being disposed, then lets
        /// Form release the window and its controls.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if(components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

         /// <summary>
         /// WinForms reads this when the window handle is created, so these bits take effect at
         /// handle creation, not when other properties change later. Clearing WS_CAPTION and
         /// WS_THICKFRAME keeps the window free of a title bar and sizing border, and CS_DROPSHADOW
         /// asks Windows to draw a shadow under it.
         /// </summary>
         protected override CreateParams CreateParams
        {
            get
            {
                CreateParams cp = base.CreateParams;
                cp.ClassStyle |= CS_DROPSHADOW;
                cp.Style &= ~WS_CAPTION;
                cp.Style &= ~WS_THICKFRAME;
                return cp;
            }
        }


        private void Form1_Load(object sender, EventArgs e)
        {
        }


        private void extendedWebBrowser1_NewWindow(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }

        private void extendedWebBrowser1_DocumentCompleted(
            object sender,
            WebBrowserDocumentCompletedEventArgs e)
        {
            try
            {
                string zsTitle = extendedWebBrowser1.Document.Title;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Calls a named script function in doc and, when pushDownIntoFrames is set, in each
        /// frame's document, recursively and depth first. Script failures are reported in a message
        /// box and the walk goes on. The value returned is the last one assigned: with no frames it
        /// is doc's result, but each frame's recursive result, which the final step keeps from
        /// being null, replaces it. For example, a page with two frames returns the second frame's
        /// result, or an empty string.
        /// </summary>
        public Object _ExecuteBrowserScript(
            HtmlDocument doc,
            string scriptFunctionName,
            Object[] scriptFunctionArgs,
            Boolean pushDownIntoFrames)
        {
            Object i_exeBrowScriptRetVal = null;

            if(doc != null) // Null doc for /same/ HTML origin only.
            {
                try
                {
                    i_exeBrowScriptRetVal =
                        doc.InvokeScript(scriptFunctionName, scriptFunctionArgs);
                }
                catch (System.Exception ex)
                {
                    // Report error and continue.
                    String errorMessage =
                        ":JScript function " +
                        scriptFunctionName +
                        " failed: " + ex.Message;

                    // The message names the function and the exception text; once it is dismissed
                    // the method moves on to the frames, and this document contributes an empty
                    // string.
                    MessageBox.Show(
                        errorMessage,
                        "JScript Error",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Exclamation
                    );
                }
            }

            if(pushDownIntoFrames && doc != null)
            {
                foreach (HtmlWindow frame in doc.Window.Frames)
                {
                    i_exeBrowScriptRetVal =
                        _ExecuteBrowserScript(
                            frame.Document,
                            scriptFunctionName,
                            scriptFunctionArgs,
                            pushDownIntoFrames);
                }
            }

            // A null result from InvokeScript, a null doc and a failed call all become an empty
            // string, so callers always receive a non-null object.
            if (null == i_exeBrowScriptRetVal)
            {
                i_exeBrowScriptRetVal = "";
            }
            
            return i_exeBrowScriptRetVal;
        }


        /// <summary>
        /// Skin pages send commands by navigating to pseudo URLs of the form
        /// "event:COMMAND[:argument]". E.g. "event:MSG:hello" gives zsProtocol "event", zsCommand
        /// "MSG" and zsArgument "hello". Any other scheme returns without cancelling, so ordinary
        /// navigation proceeds.
        /// </summary>
        private void extendedWebBrowser1_Navigating(object sender, System.Windows.Forms.WebBrowserNavigatingEventArgs e)
        {
            string zsUrl = string.Empty;
            string zsProtocol = string.Empty;
            string zsCommand = string.Empty;
            string zsArgument = string.Empty;
            string zsMode = string.Empty;
            // ':' separates scheme, command and argument; '?' separates a trailing part that goes
            // into zsMode.
            char[] zdelConn = { ':' };
            char[] zdelDir = { '?' };
            // A parse failure, such as a null Url, leaves the fields empty; the scheme test below
            // then returns without cancelling.
            try
            {
                zsUrl = e.Url.ToString();
                string[] words = zsUrl.Split(zdelConn);
                if (words.Length > 1)
                {
                    zsProtocol = words[0]; //protocol
                    zsCommand = words[1]; //command
                }
                if (words.Length > 2)
                    zsArgument = words[2];
                string[] words2 = zsUrl.Split(zdelDir);
                if (words2.Length > 1)
                {
                    zsMode = words2[1]; //other commands
                }
            }
            catch
            {
            }
            // Upper-casing makes the scheme test case-insensitive, so "Event:" and "EVENT:" both
            // count as commands.
            zsProtocol = zsProtocol.ToUpper();
            if (zsProtocol != "EVENT")
                return;
            
            try
            {
                // Commands are matched case-insensitively too. Each recognized branch sets
                // e.Cancel, so the browser never tries to load the pseudo URL and the skin page
                // stays on screen; an unrecognized command under the event scheme sets nothing, so
                // that navigation goes ahead.
                zsCommand = zsCommand.ToUpper();
                if (zsCommand == "DRAG")
                {
                    e.Cancel = true;
                    // Releasing the mouse capture and then sending a non-client left press on the
                    // caption makes Windows run its own window-move loop, which is how the
                    // borderless form is dragged from a spot in the page.
                    Win32.ReleaseCapture();
                    Win32.SendMessage(this.Handle, Win32.WM_NCLBUTTONDOWN, Win32.HTCAPTION, 0);
                }
                else if (zsCommand== "PLAYFILE")
                {
                    e.Cancel = true;
                    dShowPlayer1.menuFilePause_Click(this, null);
                }
                else if (zsCommand == "PAUSEFILE")
                {
                    e.Cancel = true;
                    dShowPlayer1.menuFilePause_Click(this, null);
                }
                else if (zsCommand == "STOPFILE")
                {
                    e.Cancel = true;
                    dShowPlayer1.menuFileStop_Click(this, null);
                }
                else if (zsCommand == "CLOSEPLAYER")
                {
                    e.Cancel = true;
                    // Closes the clip and hides the popup through this class's Hide, which also
                    // stops the animation timer.
                    dShowPlayer1.menuFileClose_Click(this, null);
                    this.Hide();
                }
                else if (zsCommand == "HIDEVIDEO")
                {
                    e.Cancel = true;
                    dShowPlayer1.menuFileClose_Click(this, null);
                    this.Hide();
                }
                else if (zsCommand == "GETMEDIA")
                {
                    e.Cancel = true;
                    // The current clip is closed before the file dialog opens, so cancelling the
                    // dialog leaves no clip loaded; a chosen file is stored in ZMediaSource and
                    // opened.
                    dShowPlayer1.menuFileClose_Click(this, null);

                    using (OpenFileDialog ofd = new OpenFileDialog())
                    {
                        if (ofd.ShowDialog() == DialogResult.OK)
                        {
                            this.ZMediaSource = ofd.FileName;
                            dShowPlayer1.OpenClip(this.ZMediaSource);
                        }
                    }
                }
                else if (zsCommand == "GETSKIN")
                {
                    e.Cancel = true;
                    dShowPlayer1.menuFileClose_Click(this, null);

                    // Toggles between the "stone" and "stargate" skins; any skin other than
                    // "stargate" switches to "stargate". The Show call below belongs to neither
                    // branch and runs after both, placing the window again with the action, texts
                    // and timings stored by the last Show.
                    if (this.ZSkinName == "stargate")
                        this.SetSkin("stone", true);
                    else
                        this.SetSkin("stargate", true);
                        Show(
                            this.ZAction,
                            this.titleText,
                            this.contentText,
                            this.timeToShow,
                            this.nVisibleEvents,
                            this.timeToHide);
                }
                else if (zsCommand == "MCLOSE")
                {
                    e.Cancel = true;
                    dShowPlayer1.menuFileClose_Click(this, null);
                    this.Hide();
                }
                else if (zsCommand == "CLOSE")
                {
                    e.Cancel = true;
                    dShowPlayer1.menuFileClose_Click(this, null);
                    this.Hide();
                }
                else if (zsCommand == "CANCEL")
                {
                    e.Cancel = true;
                    // Hides the popup but, unlike CLOSE, leaves the player's clip open.
                    this.Hide();
                }
                else if (zsCommand == "SHELL")
                {
                    e.Cancel = true;
                    // Opens a fixed web address through the shell in a maximized window; the popup
                    // itself is left as it is.
                    Win32.ShellExecute(IntPtr.Zero,
                                "open",
                                "http://www.CalmeBex.com/",
                                "",
                                "",
                                Win32.ShowCommands.SW_SHOWMAXIMIZED);
                }
                else if (zsCommand == "MSG")
                {
                    e.Cancel = true;
                    // Shows the argument text, which is empty when the URL has no second colon, as
                    // in "event:MSG".
                    MessageBox.Show(zsArgument);
                }
                else if (zsCommand == "LSK")
                {
                    // LSK here and AUTOUPDATE below are recognized with no action beyond
                    // cancelling, so their pseudo URLs are simply swallowed.
                    e.Cancel = true;
                }
                else if (zsCommand == "AUTOUPDATE")
                {
                    e.Cancel = true;
                }
            }
            catch
            {
                // A command that throws still cancels, so a failed command does not leave the
                // browser navigating to the pseudo URL.
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Invalidate marks the browser control for repainting whenever its size changes or a page
        /// arrives.
        /// </summary>
        void extendedWebBrowser1_ClientSizeChanged(object sender, EventArgs e)
        {
            extendedWebBrowser1.Invalidate();
        }

        private void extendedWebBrowser1_Navigated(object sender, WebBrowserNavigatedEventArgs e)
        {
            extendedWebBrowser1.Invalidate();
        }
        private void extendedWebBrowser1_Navigating_1(object sender, WebBrowserNavigatingEventArgs e)
        {
            extendedWebBrowser1.Invalidate();
        }

        private void extendedWebBrowser1_SizeChanged(object sender, EventArgs e)
        {
            extendedWebBrowser1.Invalidate();
        }



        /// <summary>
        /// Starts navigation and pumps the message queue until the page reports Complete or the
        /// budget runs out, returning silently in either case. Each poll sleeps 5 ms and runs
        /// Application.DoEvents, so other event handlers, this form's included, can run during the
        /// wait. For example, waitTime 1000 allows 1000 / 5 = 200 polls and returns on the 201st; a
        /// waitTime under 5 gives a limit of 0 and returns after one poll.
        /// </summary>
        public void NavigateAndWaitForLoad(
            WebBrowser wb, string link, int waitTime)
        {
            wb.Navigate(link);
            int i = 0;

            while (wb.ReadyState != WebBrowserReadyState.Complete)
            {
                Thread.Sleep(sleepTimeMiliseconds);
                Application.DoEvents();
                i++;
                if (i > waitTime / sleepTimeMiliseconds) return;
            }
        }

        /// <summary>
        /// Forces a full collection and waits for finalizers so released objects are freed first.
        /// Then, on NT-based Windows, it passes -1 for both working-set limits, which asks Windows
        /// to trim as many pages as it can from the process working set.
        /// </summary>
        public void FlushMemory()
        {
            System.GC.Collect();
            System.GC.WaitForPendingFinalizers();
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                Win32.SetProcessWorkingSetSize(System.Diagnostics.Process.
                    GetCurrentProcess().Handle,-1,-1);
            }
        }

        /// <summary>
        /// Loads a GDI region saved as raw RGNDATA bytes in a file, scales it from bitmap size to
        /// target size, and applies it to hWnd. The target decides the side effects: for the form
        /// itself rectSkin is updated from the region bounds, for the player the control is first
        /// laid over the whole form, and any other window, such as the browser UpdateSkin passes,
        /// just gets the region. For example, a 484x330 background shown at 726x495 scales the
        /// region by 1.5 on both axes.
        /// </summary>
        private void File2RgnStretch(
           IntPtr hWnd, string strRgnFile, int bmpWidth, int bmpHeight, int rgnWidth, int rgnHeight)
        {
            // The file opens read-only and shares read access, so other readers of the skin files
            // are not blocked; the outer finally disposes it.
            FileStream fs = new FileStream(strRgnFile, FileMode.Open, FileAccess.Read, FileShare.Read);
            try
            {
                BinaryReader br = new System.IO.BinaryReader(fs);
                // The whole file is read as one RGNDATA block, and ExtCreateRegion with a null
                // transform builds the region from it unchanged.
                byte[] rgnBytes = br.ReadBytes((int)fs.Length);
                IntPtr hRgnData = Win32.ExtCreateRegion(0, rgnBytes.Length, rgnBytes);
                // FromHrgn copies the region, so the handle it was made from is deleted.
                System.Drawing.Region r = System.Drawing.Region.FromHrgn(hRgnData);
                Win32.DeleteObject(hRgnData);
                try
                {
                    // Scale factors from bitmap space to window space; for example, rgnWidth 726
                    // over bmpWidth 484 gives 1.5.
                    float ratioStretchX = (float)rgnWidth / (float)bmpWidth;
                    float ratioStretchY = (float)rgnHeight / (float)bmpHeight;

                    // A pure scale: eM11 and eM22 stretch X and Y while the shear terms and
                    // offsets are zero, so the region keeps its origin at the window's top-left.
                    Win32.XFORM flStretch;
                    flStretch.eDx = 0;
                    flStretch.eDy = 0;
                    flStretch.eM11 = ratioStretchX;
                    flStretch.eM12 = 0f;
                    flStretch.eM21 = 0f;
                    flStretch.eM22 = ratioStretchY;
                    r.Transform((Matrix)flStretch);

                    Graphics g = this.CreateGraphics();

                    // GetHrgn makes a new GDI handle from the transformed Region; it must either
                    // be handed to a window or be released.
                    IntPtr hRgn = r.GetHrgn(g);
                    int nRgnSet = 0;
                    // For the form, rectSkin takes the scaled region bounds plus 30 px of width,
                    // and plus 10 px of height for every skin except skin1, skin2 and skin3. For
                    // example, bounds of 484x330 on "stone" give rectSkin 514x340, while 240x150
                    // on "skin1" give 270x150. Show and OnTimer size the popup from rectSkin.
                    if (this.Handle == hWnd)
                    {
                        RectangleF RGN_Rect = r.GetBounds(g);
                        rectSkin.Width = Convert.ToInt32(RGN_Rect.Width) + 30;
                        if(ZSkinName == "skin1" || ZSkinName == "skin2" || ZSkinName == "skin3")
                            rectSkin.Height = Convert.ToInt32(RGN_Rect.Height);
                        else
                            rectSkin.Height = Convert.ToInt32(RGN_Rect.Height) + 10;
                            
                        nRgnSet = Win32.SetWindowRgn(hWnd, hRgn, false);
                    }
                    else if (dShowPlayer1.Handle == hWnd)
                    {
                        // For the player, anchoring and docking are turned off and the control is
                        // moved to the form's origin at the form's full size, so the scaled
                        // region, which is in form coordinates, lines up with the video area. The
                        // bounds are passed to the player as RectVideo, and the anchor is restored
                        // to Left|Top afterwards.
                        rectVideo = new Win32.RGNRECT();

                        // save current video region values
                        rectVideo.x1 = 0;
                        rectVideo.y1 = 0;
                        rectVideo.Width = this.Width;
                        rectVideo.Height = this.Height;

                        dShowPlayer1.RectVideo = rectVideo;
                        dShowPlayer1.Visible = true;
                        dShowPlayer1.Anchor = 0;
                        dShowPlayer1.Dock = DockStyle.None;
                        dShowPlayer1.SetBounds(rectVideo.x1, rectVideo.y1, rectVideo.Width, rectVideo.Height);
                        nRgnSet = Win32.SetWindowRgn(dShowPlayer1.Handle, hRgn, true);
                        dShowPlayer1.Anchor = AnchorStyles.Left | AnchorStyles.Top;
                    }   
                    else
                        nRgnSet = Win32.SetWindowRgn(hWnd, hRgn, false);

                    // The window owns hRgn once SetWindowRgn succeeds, so it is released only on failure.
                    if (nRgnSet == 0)
                        r.ReleaseHrgn(hRgn);
                    g.Dispose();
                }
                finally
                {
                    if (r != null) r.Dispose(); 
                }
            }
            finally
            {
                if (fs != null) fs.Dispose(); 
            }
        }

        /// <summary>
        /// Follows the same steps as File2RgnStretch, but the RGNDATA bytes come from a named entry
        /// in the project resources, which must hold a byte array. GetObject returns null for a
        /// missing name, and reading Length then throws.
        /// </summary>
        private void Res2RgnStretch(
           IntPtr hWnd, string strRgnRes, int bmpWidth, int bmpHeight, int rgnWidth, int rgnHeight)
        {
            ResourceManager rm = new ResourceManager(typeof(Properties.Resources));
            byte[] rgnBytes = (byte[])rm.GetObject(strRgnRes);
            
            IntPtr hRgnData = Win32.ExtCreateRegion(0, rgnBytes.Length, rgnBytes);
            System.Drawing.Region r = System.Drawing.Region.FromHrgn(hRgnData);
            Win32.DeleteObject(hRgnData);
            try
            {
                float ratioStretchX = (float)rgnWidth / (float)bmpWidth;
                float ratioStretchY = (float)rgnHeight / (float)bmpHeight;

                Win32.XFORM flStretch;
                flStretch.eDx = 0;
                flStretch.eDy = 0;
                flStretch.eM11 = ratioStretchX;
                flStretch.eM12 = 0f;
                flStretch.eM21 = 0f;
                flStretch.eM22 = ratioStretchY;
                r.Transform((Matrix)flStretch);

                Graphics g = this.CreateGraphics();

                IntPtr hRgn = r.GetHrgn(g);
                int nRgnSet = 0;
                if (this.Handle == hWnd)
                {
                    RectangleF RGN_Rect = r.GetBounds(g);
                    rectSkin.Width = Convert.ToInt32(RGN_Rect.Width) + 30;
                    if (ZSkinName == "skin1" || ZSkinName == "skin2" || ZSkinName == "skin3")
                        rectSkin.Height = Convert.ToInt32(RGN_Rect.Height);
                    else
                        rectSkin.Height = Convert.ToInt32(RGN_Rect.Height) + 10;

                    nRgnSet = Win32.SetWindowRgn(hWnd, hRgn, false);
                }
                else if (dShowPlayer1.Handle == hWnd)
                {
                    rectVideo = new Win32.RGNRECT();

                    // save current video region values
                    rectVideo.x1 = 0;
                    rectVideo.y1 = 0;
                    rectVideo.Width = this.Width;
                    rectVideo.Height = this.Height;

                    dShowPlayer1.RectVideo = rectVideo;
                    dShowPlayer1.Visible = true;
                    dShowPlayer1.Anchor = 0;
                    dShowPlayer1.Dock = DockStyle.None;
                    dShowPlayer1.SetBounds(rectVideo.x1, rectVideo.y1, rectVideo.Width, rectVideo.Height);
                    nRgnSet = Win32.SetWindowRgn(dShowPlayer1.Handle, hRgn, true);
                    dShowPlayer1.Anchor = AnchorStyles.Left | AnchorStyles.Top;
                }
                else
                    nRgnSet = Win32.SetWindowRgn(hWnd, hRgn, false);

                // The window owns hRgn once SetWindowRgn succeeds, so it is released only on failure.
                if (nRgnSet == 0)
                    r.ReleaseHrgn(hRgn);
                g.Dispose();
            }
            finally
            {
                if (r != null) r.Dispose(); 
            }
        }




        /// <summary>
        /// Builds a region from every pixel whose color differs from transparencyColor. Each row is
        /// scanned left to right, and each run of opaque pixels becomes one 1-pixel-high rectangle:
        /// a row reading T T X X X T at y 4 adds Rectangle(2, 4, 3, 1). Color equality also
        /// compares names, so a named key such as Color.Magenta never equals the unnamed colors
        /// GetPixel returns; build the key with Color.FromArgb.
        /// </summary>
        protected Region BitmapToRegion(Bitmap bitmap, Color transparencyColor)
        {
            if (bitmap == null)
            throw new ArgumentNullException("Bitmap", "Bitmap cannot be null!");
            
            int Height = bitmap.Height;
            int Width = bitmap.Width;
            
            GraphicsPath GrPath = new GraphicsPath();
            for (int j = 0; j < Height; j++)
            for (int i = 0; i < Width; i++)
            {
                if (bitmap.GetPixel(i, j) == transparencyColor)
                continue;
                
                int x0 = i;
                
                // The inner loop walks i to the end of the run; the for loop's own i++ then steps
                // past the transparent pixel that ended it, which needs no test.
                while ((i < Width) && (bitmap.GetPixel(i, j) != transparencyColor))
                    i++;

                GrPath.AddRectangle(new Rectangle(x0, j, (i - x0), 1));
            }
            Region region = new Region(GrPath);
            GrPath.Dispose();
            return region;
        }

        /// <summary>
        /// Uses the same row-run scan as BitmapToRegion, but a pixel counts as transparent when
        /// each of its R, G and B values is within tolerance of the key; alpha is ignored. For
        /// example, key (255, 0, 255) with tolerance 10 treats (250, 5, 250) as transparent but
        /// (240, 0, 255) as opaque.
        /// </summary>
        public Region Bmp2Rgn(Bitmap inputBmp, Color transperancyKey, int tolerance)
        {
            GraphicsPath path = new GraphicsPath();
            for (int y = 0; y < inputBmp.Height; y++)
            {
                for (int x = 0; x < inputBmp.Width; x++)
                {
                    // if the color at the current point is not a colourKey color (is a color of the image)
                    if (!colorsMatch(inputBmp.GetPixel(x, y), transperancyKey, tolerance))
                    {
                        int FirstImgPixel = x;

                        // advance x to the next color that is the transparent color (end of this image part)
                        while ((x < inputBmp.Width) && !colorsMatch(inputBmp.GetPixel(x, y), transperancyKey, tolerance)) { x++; }
                        // now add this visible piece into our new region
                        path.AddRectangle(new Rectangle(FirstImgPixel, y, x - FirstImgPixel, 1));
                    }
                }
            }
            //create a region off the path.
            Region regShape = new Region(path);
            //dispose the path, it is no longer needed.
            path.Dispose();
            return regShape;
        }

        /// <summary>
        /// Per-channel test; a negative tolerance is clamped to 0, which demands an exact RGB
        /// match.
        /// </summary>
        private static bool colorsMatch(Color color1, Color color2, int tolerance)
        {
            if (tolerance < 0) tolerance = 0;
            return (Math.Abs(color1.R - color2.R) <= tolerance) && (Math.Abs(color1.G - color2.G) <= tolerance) && (Math.Abs(color1.B - color2.B) <= tolerance);
        }

        /// <summary>
        /// Sets the flag that OnTimer reads to hold or reshow the popup under the pointer, then
        /// repaints at once.
        /// </summary>
        protected override void OnMouseEnter(EventArgs ea)
        {
            base.OnMouseEnter(ea);
            bIsMouseOverPopup = true;
            this.Refresh();
        }

        /// <summary>
        /// Clears every hover flag, the grip's included, so a resize press that leaves the form no
        /// longer counts in OnMouseUp; the repaint restores the normal close frame and fonts.
        /// </summary>
        protected override void OnMouseLeave(EventArgs ea)
        {
            base.OnMouseLeave(ea);
            bIsMouseOverPopup = false;
            bIsMouseOverClose = false;
            bIsMouseOverTitle = false;
            bIsMouseOverContent = false;
            bIsMouseOverGrip = false;
            this.Refresh();
        }

        /// <summary>
        /// Hit-tests the pointer in a fixed order: grip, close button, content, title. The
        /// comparisons are strict, so a point on a bitmap's edge misses it, and the close, content
        /// and title tests also need their Clickable flag. The close, content and title branches
        /// change flags and repaint only on entry, but the grip branch repaints on every move
        /// inside it. For example, a 30x30 grip at (330,186) catches x from 331 to 359.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            bool result = false;
            if (e.X > GripBitmapLocation.X &&
                e.X < GripBitmapLocation.X + GripBitmapSize.Width &&
                e.Y > GripBitmapLocation.Y &&
                e.Y < GripBitmapLocation.Y + GripBitmapSize.Height)
            {
                bIsMouseOverGrip = true;
                bIsMouseOverClose = false;
                bIsMouseOverTitle = false;
                bIsMouseOverContent = false;
                this.Cursor = Cursors.SizeNWSE;
                result = true;
            }
            else if (e.X > CloseBitmapLocation.X &&
                e.X < CloseBitmapLocation.X + CloseBitmapSize.Width &&
                e.Y > CloseBitmapLocation.Y &&
                e.Y < CloseBitmapLocation.Y + CloseBitmapSize.Height && CloseClickable)
            {
                if (!bIsMouseOverClose)
                {
                    bIsMouseOverGrip = false;
                    bIsMouseOverClose = true;
                    bIsMouseOverTitle = false;
                    bIsMouseOverContent = false;
                    this.Cursor = Cursors.Hand;
                    result = true;
                }
            }
            else if (RealContentRectangle.Contains(new Point(e.X, e.Y)) && ContentClickable)
            {
                if (!bIsMouseOverContent)
                {
                    bIsMouseOverGrip = false;
                    bIsMouseOverClose = false;
                    bIsMouseOverTitle = false;
                    bIsMouseOverContent = true;
                    this.Cursor = Cursors.Hand;
                    result = true;
                }
            }
            else if (RealTitleRectangle.Contains(new Point(e.X, e.Y)) && TitleClickable)
            {
                if (!bIsMouseOverTitle)
                {
                    bIsMouseOverGrip = false;
                    bIsMouseOverClose = false;
                    bIsMouseOverTitle = true;
                    bIsMouseOverContent = false;
                    this.Cursor = Cursors.Hand;
                    result = true;
                }
            }
            else
            {
                // Leaving the close button, title or content clears its flag, so a later press
                // elsewhere is no click. The grip flag stays set, because only OnMouseLeave and the
                // grip mouse-up clear it: a grip drag that ends outside the grip still reaches the
                // resize branch in OnMouseUp.
                if (bIsMouseOverClose || bIsMouseOverTitle || bIsMouseOverContent)
                {
                    bIsMouseOverClose = false;
                    bIsMouseOverTitle = false;
                    bIsMouseOverContent = false;
                    result = true;
                }
                if (bIsMouseOverGrip)
                {
                    this.Cursor = Cursors.SizeNWSE;
                }
                else
                    this.Cursor = Cursors.Default;
            }
            if (result) this.Refresh();
        }

        /// <summary>
        /// Marks the button as down, which DrawCloseButton uses to pick the pressed frame. With the
        /// left button over the close button it only repaints, and on the grip it records the start
        /// point for the resize done in OnMouseUp. Anywhere else, title and content included, it
        /// starts a system window move by faking a caption press.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            bIsMouseDown = true;
            if (e.Button == MouseButtons.Left)
            {
                if (bIsMouseOverClose)
                {
                    this.Refresh();
                }
                else
                {
                    if (!bIsMouseOverGrip)
                    {
                        Win32.ReleaseCapture();
                        Win32.SendMessage(this.Handle, Win32.WM_NCLBUTTONDOWN, Win32.HTCAPTION, 0);
                    }
                    else
                    {
                        if (bIsMouseOverGrip)
                        {
                            nMouseStartX = e.X;
                            nMouseStartY = e.Y;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Acts on whichever hover flag is set at release. Close hides the popup and then raises
        /// CloseClick, and title raises TitleClick. Content raises ContentClick with "skin2" for
        /// that skin and a fixed message otherwise. On the grip, the mouse travel since the press
        /// resizes the form: a press at (230,130) and a release at (280,160) give nMoveW 50 and
        /// nMoveH 30.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            bIsMouseDown = false;

            if (bIsMouseOverClose)
            {
                Hide();
                if (CloseClick != null)
                    CloseClick(this, new EventArgs());
            }
            else if (bIsMouseOverTitle)
            {
                if (TitleClick != null)
                    TitleClick(this, new EventArgs());
            }
            else if (bIsMouseOverContent)
            {
                string zdata = string.Empty;
                if (ZSkinName == "skin2")
                    zdata = "skin2";
                else
                    zdata = "You clicked content!";
                if (ContentClick != null)
                    ContentClick(this, new ZClickEventArgs(zdata, 0));
            }
            else if (bIsMouseOverGrip)
            {
                bIsMouseOverGrip = false;
                this.Cursor = Cursors.Default;
                // Travel since OnMouseDown recorded the start point; zero travel returns after the
                // grip flag and cursor have already been reset.
                int nMoveW = e.X - nMouseStartX;
                int nMoveH = e.Y - nMouseStartY;
                if (nMoveW == 0 && nMoveH == 0)
                    return;
                // For each skin the order matters. SetWindowPos changes the size first, then
                // UpdateSkin stretches the background and regions again and recomputes the scale
                // factors, and only after that are the grip, close button and text rectangles
                // rescaled from the new factors. The three resource skins take width and height
                // from the travel independently and hide the browser and player.
                if (ZSkinName == "skin1")
                {
                    Win32.SetWindowPos(
                        this.Handle,
                        (IntPtr)Win32.SWP_FLAGS.HWND_TOPMOST,
                        this.Location.X,
                        this.Location.Y,
                        this.Width + nMoveW,
                        this.Height + nMoveH,
                        0x0040);
                    UpdateSkin();
                    SetGripBitmap(Properties.Resources.skin1_grip, Color.FromArgb(255, 0, 255), new Point(220, 124));
                    SetCloseBitmap(Properties.Resources.close1, Color.FromArgb(255, 0, 255), new Point(220, 8));

                    CalculateMouseRectangles();
                    extendedWebBrowser1.Visible = false;
                    dShowPlayer1.Visible = false;
                }
                if (ZSkinName == "skin2")
                {
                    Win32.SetWindowPos(
                        this.Handle,
                        (IntPtr)Win32.SWP_FLAGS.HWND_TOPMOST,
                        this.Location.X,
                        this.Location.Y,
                        this.Width + nMoveW,
                        this.Height + nMoveH,
                        0x0040);
                    UpdateSkin();
                    SetGripBitmap(Properties.Resources.skin2_grip, Color.FromArgb(255, 0, 255), new Point(323, 86));
                    SetCloseBitmap(Properties.Resources.close2, Color.FromArgb(255, 0, 255), new Point(347, 26));

                    CalculateMouseRectangles();
                    extendedWebBrowser1.Visible = false;
                    dShowPlayer1.Visible = false;
                }
                if (ZSkinName == "skin3")
                {
                    Win32.SetWindowPos(
                        this.Handle,
                        (IntPtr)Win32.SWP_FLAGS.HWND_TOPMOST,
                        this.Location.X,
                        this.Location.Y,
                        this.Width + nMoveW,
                        this.Height + nMoveH,
                        0x0040);
                    UpdateSkin();
                    SetGripBitmap(Properties.Resources.skin3_grip, Color.FromArgb(255, 0, 255), new Point(262, 120));
                    SetCloseBitmap(Properties.Resources.close1, Color.FromArgb(255, 0, 255), new Point(280, 57));

                    CalculateMouseRectangles();
                    extendedWebBrowser1.Visible = false;
                    dShowPlayer1.Visible = false;
                }
                if (ZSkinName == "door")
                {
                    // This skin keeps its 373:294 shape: only the width follows the mouse and the
                    // height is derived from it. For example, width 373 plus 50 gives 294 * 423 /
                    // 373 = 333.4, rounded to 333.
                    double h = (294 * (this.Width + nMoveW)) / 373.0;
                    Win32.SetWindowPos(
                        this.Handle,
                        (IntPtr)Win32.SWP_FLAGS.HWND_TOPMOST,
                        this.Location.X,
                        this.Location.Y,
                        this.Width + nMoveW,
                        Convert.ToInt32(h),
                        0x0040);
                    UpdateSkin();
                    // Page zoom follows the horizontal scale: if the background bitmap is 373
                    // wide, the 423-wide form has sizeFactorX of about 1.134 and the page is
                    // zoomed to 113 percent.
                    double z = 100 * sizeFactorX;
                    extendedWebBrowser1.Zoom(Convert.ToInt32(z));
                    SetGripBitmap(Properties.Resources.door_grip, Color.FromArgb(255, 0, 255), new Point(266, 254));
                    this.extendedWebBrowser1.Refresh();
                    dShowPlayer1.Visible = false;
                }
                if (ZSkinName == "stone")
                {
                    // Uses the same width-driven sizing with a 484:330 shape; for example, width
                    // 534 gives 330 * 534 / 484 = 364.1, set as 364.
                    double h = (330 * (this.Width + nMoveW)) / 484.0;
                    Win32.SetWindowPos(
                        this.Handle,
                        (IntPtr)Win32.SWP_FLAGS.HWND_TOPMOST,
                        this.Location.X,
                        this.Location.Y,
                        this.Width + nMoveW,
                       Convert.ToInt32(h),
                        0x0040);
                    UpdateSkin();
                    double z = 100 * sizeFactorX;
                    extendedWebBrowser1.Zoom(Convert.ToInt32(z));
                    SetGripBitmap(Properties.Resources.stone_grip, Color.FromArgb(255, 0, 255), new Point(409, 279));
                }
                if (ZSkinName == "stargate")
                {
                    // Uses the same sizing with a 372:380 shape, so the form is slightly taller
                    // than wide; for example, width 422 gives 380 * 422 / 372 = 431.1, set as 431.
                    double h = (380 * (this.Width + nMoveW)) / 372.0;
                    Win32.SetWindowPos(
                        this.Handle,
                        (IntPtr)Win32.SWP_FLAGS.HWND_TOPMOST,
                        this.Location.X,
                        this.Location.Y,
                        this.Width + nMoveW,
                       Convert.ToInt32(h),
                        0x0040);
                    UpdateSkin();
                    double z = 100 * sizeFactorX;
                    extendedWebBrowser1.Zoom(Convert.ToInt32(z));
                    SetGripBitmap(Properties.Resources.stargate_grip, Color.FromArgb(255, 0, 255), new Point(270, 320));
                }

                this.Invalidate();
                SetCursorPos(this.Width + nMoveW + 100, this.Height + nMoveH + 100);
            }
        }

        /// <summary>
        /// Sends a left press and release at the pointer's current position; with dx and dy at 0
        /// and no move flag, the pointer does not move.
        /// </summary>
        public static void DoMouseClick()
        {
            mouse_event(MOUSEEVENTF_LEFTDOWN | MOUSEEVENTF_LEFTUP, 0, 0, 0, UIntPtr.Zero);
        }

        /// <summary>
        /// Moves the pointer to a point in screen coordinates, not form coordinates.
        /// </summary>
        public static void MoveCursorToPoint(int x, int y)
        {
            SetCursorPos(x, y);
        }

        /// <summary>
        /// Paints the whole surface in one step: the stretched skin, then the grip, the close
        /// button and the text are composed into an offscreen bitmap and drawn at the origin, so
        /// later items sit on top. The base background is not painted, so the form paints nothing
        /// here before UpdateSkin creates m_alphaBitmap.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
            if(m_alphaBitmap != null)
            {
                Graphics grmain = e.Graphics;
                grmain.PageUnit = GraphicsUnit.Pixel;

                Bitmap bmp = new Bitmap(m_alphaBitmap.Width, m_alphaBitmap.Height);
                Graphics grfx = Graphics.FromImage(bmp);
                if(m_alphaBitmap != null)
                {
                    grfx.DrawImage(m_alphaBitmap, 0, 0, m_alphaBitmap.Width, m_alphaBitmap.Height);
                }
                DrawGrip(grfx);
                DrawCloseButton(grfx);
                DrawText(grfx);
                grmain.DrawImage(bmp, 0, 0);
                grfx.Dispose();
                bmp.Dispose();
            }
        }

        /// <summary>
        /// Draws the whole scaled grip bitmap at its scaled location; source and target are the
        /// same size, so no further scaling happens.
        /// </summary>
        protected void DrawGrip(Graphics grfx)
        { 
            if (GripBitmap != null)
            {
                Rectangle rect1 = new Rectangle(GripBitmapLocation, GripBitmapSize);
                Rectangle rect2 = new Rectangle(new Point(0, 0), GripBitmapSize);
                grfx.DrawImage(GripBitmap, rect1, rect2, GraphicsUnit.Pixel);
            }
        }

        /// <summary>
        /// Scales the grip image by the factors UpdateSkin stored and turns the key color
        /// transparent, so it must run after UpdateSkin for the current size. The unrounded scaled
        /// values are kept in the dGrip fields. For example, a 20x20 image at (220,124) with
        /// factors of 1.5 becomes a 30x30 bitmap at (330,186), which is the rectangle OnMouseMove
        /// tests.
        /// </summary>
        public void SetGripBitmap(Image image, Color transparencyColor, Point position)
        {
            dGripBitmapW = image.Width*sizeFactorX;
            dGripBitmapH = image.Height * sizeFactorY;
            dGripBitmapX = position.X*sizeFactorX;
            dGripBitmapY = position.Y*sizeFactorY;

            GripBitmap = null; 
            GripBitmap = new Bitmap(Convert.ToInt32(dGripBitmapW),Convert.ToInt32(dGripBitmapH));
            Graphics grfx = Graphics.FromImage(GripBitmap);
            grfx.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.None;
            grfx.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
            grfx.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBilinear;

            grfx.DrawImage(image, new Rectangle(0, 0, Convert.ToInt32(dGripBitmapW),Convert.ToInt32(dGripBitmapH)), new Rectangle(0, 0, image.Width, image.Height), GraphicsUnit.Pixel);
            grfx.Dispose();
            
            GripBitmap.MakeTransparent(transparencyColor); 
            GripBitmapSize = new Size(GripBitmap.Width, GripBitmap.Height);
            GripBitmapLocation = new Point(Convert.ToInt32(dGripBitmapX), Convert.ToInt32(dGripBitmapY));
        }

        /// <summary>
        /// Loads the close-button strip from a file and scales it as SetGripBitmap does. The strip
        /// holds three equal frames side by side (normal, hover and pressed), so CloseBitmapSize is
        /// one third of the width: a 60x20 strip at factor 1.5 becomes 90x30 with 30x30 frames.
        /// </summary>
        public void SetCloseBitmap(string strFilename, Color transparencyColor, Point position)
        {
            Bitmap img = new Bitmap(strFilename);
            dCloseBitmapW = img.Width * sizeFactorX;
            dCloseBitmapH = img.Height * sizeFactorY;
            dCloseBitmapX = position.X * sizeFactorX;
            dCloseBitmapY = position.Y * sizeFactorY;

            CloseBitmap = null;
            CloseBitmap = new Bitmap(Convert.ToInt32(dCloseBitmapW), Convert.ToInt32(dCloseBitmapH));
            Graphics grfx = Graphics.FromImage(CloseBitmap);
            grfx.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.None;
            grfx.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
            grfx.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBilinear;

            grfx.DrawImage(img, new Rectangle(0, 0, Convert.ToInt32(dCloseBitmapW), Convert.ToInt32(dCloseBitmapH)), new Rectangle(0, 0, img.Width, img.Height), GraphicsUnit.Pixel);
            grfx.Dispose();
            // The loaded file image is disposed once it has been copied into the scaled strip.
            img.Dispose();

            CloseBitmap.MakeTransparent(transparencyColor);
            CloseBitmapSize = new Size(CloseBitmap.Width / 3, CloseBitmap.Height);
            CloseBitmapLocation = new Point(Convert.ToInt32(dCloseBitmapX), Convert.ToInt32(dCloseBitmapY));
        }

        /// <summary>
        /// Works like the file overload but takes an in-memory image, which is not disposed here; a
        /// null image leaves the previous close button unchanged. rectCloseBitmap ends up as one
        /// frame at the scaled position.
        /// </summary>
        public void SetCloseBitmap(Image image, Color transparencyColor, Point position)
        {
            if (image == null)
                return;
            dCloseBitmapW = image.Width * sizeFactorX;
            dCloseBitmapH = image.Height * sizeFactorY;
            dCloseBitmapX = position.X * sizeFactorX;
            dCloseBitmapY = position.Y * sizeFactorY;

            CloseBitmap = null;
            CloseBitmap = new Bitmap(Convert.ToInt32(dCloseBitmapW), Convert.ToInt32(dCloseBitmapH));
            Graphics grfx = Graphics.FromImage(CloseBitmap);
            grfx.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.None;
            grfx.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
            grfx.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBilinear;

            grfx.DrawImage(image, new Rectangle(0, 0, Convert.ToInt32(dCloseBitmapW), Convert.ToInt32(dCloseBitmapH)), new Rectangle(0, 0, image.Width, image.Height), GraphicsUnit.Pixel);
            grfx.Dispose();

            rectCloseBitmap.Width = CloseBitmap.Width;
            rectCloseBitmap.Height = CloseBitmap.Height;
            rectCloseBitmap.X = Convert.ToInt32(dCloseBitmapX);
            rectCloseBitmap.Y = Convert.ToInt32(dCloseBitmapY);

            CloseBitmap.MakeTransparent(transparencyColor);
            CloseBitmapSize = new Size(CloseBitmap.Width / 3, CloseBitmap.Height);
            CloseBitmapLocation = new Point(Convert.ToInt32(dCloseBitmapX), Convert.ToInt32(dCloseBitmapY));
            rectCloseBitmap = new Rectangle(new Point(Convert.ToInt32(dCloseBitmapX), Convert.ToInt32(dCloseBitmapY)), CloseBitmapSize);
        }
        
        
        /// <summary>
        /// Switches the popup to a named skin. It stops the timer and hides the browser and player
        /// first, then sets ZSkinName. With bFirst set it also loads the skin's sources and base
        /// size. skin1, skin2 and skin3 come from project resources and carry title and content
        /// rectangles, while door, stone and stargate come from files under the application's skins
        /// folder and show a browser page; stone and stargate also open a media clip. For an
        /// unknown name nothing more happens after ZSkinName is set.
        /// </summary>
        public void SetSkin(string sSkinName, bool bFirst)
        {
            timer.Enabled = false;
            extendedWebBrowser1.Stop();
            extendedWebBrowser1.Visible = false;
            dShowPlayer1.Visible = false;
            
            ZSkinName = sSkinName;
            switch (sSkinName)
            {
                case "skin1":
                    if (bFirst)
                    {
                        this.ZSkinBackBmp = "skin1";
                        this.ZRgnSkin = "skin1rgn";
                        this.ZRgnBrowser = string.Empty;
                        this.ZRgnVideo = string.Empty;
                        this.ZSkinUrl = string.Empty;
                        this.ZMediaSource = string.Empty;

                        // Base size for this skin; fTitle and fContent are in bitmap coordinates,
                        // and CalculateMouseRectangles scales them by sizeFactorX and sizeFactorY.
                        this.Size = new Size(240, 150); 
                        fTitle = new RectangleF(60, 8, 70, 25); 
                        fContent = new RectangleF(60, 8, 150, 140); 
                    }
                    // UpdateSkin runs before the grip and close bitmaps are set because it
                    // computes the scale factors they use.
                    UpdateSkin();
                    SetGripBitmap(Properties.Resources.skin1_grip, Color.FromArgb(255, 0, 255), new Point(220, 124));
                    SetCloseBitmap(Properties.Resources.close1, Color.FromArgb(255, 0, 255), new Point(220, 8));

                    CalculateMouseRectangles();
                    break;

                case "skin2":
                    if (bFirst)
                    {
                        this.ZSkinBackBmp = "skin2";
                        this.ZRgnSkin = "skin2rgn";
                        this.ZRgnBrowser = string.Empty;
                        this.ZRgnVideo = string.Empty;
                        this.ZSkinUrl = string.Empty;
                        this.ZMediaSource = string.Empty;

                        this.Size = new Size(373, 136);
                        fTitle = new Rectangle(130, 36, 176, 16);
                        fContent = new Rectangle(130, 60, 197, 40);
                    }
                    UpdateSkin();
                    SetGripBitmap(Properties.Resources.skin2_grip, Color.FromArgb(255, 0, 255), new Point(323, 86));
                    SetCloseBitmap(Properties.Resources.close2, Color.FromArgb(255, 0, 255), new Point(347, 26));

                    CalculateMouseRectangles();
                    break;

                case "skin3":
                    if (bFirst)
                    {
                        this.ZSkinBackBmp = "skin3";
                        this.ZRgnSkin = "skin3rgn";
                        this.ZRgnBrowser = string.Empty;
                        this.ZRgnVideo = string.Empty;
                        this.ZSkinUrl = string.Empty;
                        this.ZMediaSource = string.Empty;

                        this.Size = new Size(302, 161);
                        fTitle = new RectangleF(158, 50, 125, 28);
                        fContent = new RectangleF(75, 92, 215, 55);
                    }
                    UpdateSkin();
                    SetGripBitmap(Properties.Resources.skin3_grip, Color.FromArgb(255, 0, 255), new Point(262, 120));
                    SetCloseBitmap(Properties.Resources.close1, Color.FromArgb(255, 0, 255), new Point(280, 57));
                    CalculateMouseRectangles();
                    break;

                case "door":
                    if (bFirst)
                    {
                        this.ZSkinBackBmp = System.Windows.Forms.Application.StartupPath + @"\skins\door\door.bmp";
                        this.ZRgnSkin = System.Windows.Forms.Application.StartupPath + @"\skins\door\door_skin.rgn";
                        this.ZRgnBrowser = System.Windows.Forms.Application.StartupPath + @"\skins\door\door_browser.rgn";
                        this.ZRgnVideo = string.Empty;
                        this.ZSkinUrl = System.Windows.Forms.Application.StartupPath + @"\skins\door\door.htm";
                        this.ZMediaSource = string.Empty;

                        this.Size = new Size(373, 294);
                        // The page zoom is reset to 100 percent only when the browser is idle; a
                        // busy browser keeps its current zoom.
                        if (!extendedWebBrowser1.IsBusy)
                            this.extendedWebBrowser1.Zoom(100);
                    }
                    UpdateSkin();
                    SetGripBitmap(Properties.Resources.door_grip, Color.FromArgb(255, 0, 255), new Point(266, 254));
                    this.extendedWebBrowser1.Visible = true;
                    // The skin page loads into the region-clipped browser, and its event: links
                    // reach extendedWebBrowser1_Navigating.
                    this.extendedWebBrowser1.Navigate(ZSkinUrl);
                    dShowPlayer1.Visible = false;
                    break;

                case "stone":
                    if (bFirst)
                    {
                        this.ZSkinBackBmp = System.Windows.Forms.Application.StartupPath + @"\skins\stone\stone.bmp";
                        this.ZRgnSkin = System.Windows.Forms.Application.StartupPath + @"\skins\stone\stone_skin.rgn";
                        this.ZRgnBrowser = System.Windows.Forms.Application.StartupPath + @"\skins\stone\stone_browser.rgn";
                        this.ZRgnVideo = System.Windows.Forms.Application.StartupPath + @"\skins\stone\stone_video.rgn";
                        this.ZSkinUrl = System.Windows.Forms.Application.StartupPath + @"\skins\stone\stone.htm";
                        this.ZMediaSource = System.Windows.Forms.Application.StartupPath + @"\media\fish.mpg";

                        this.Size = new Size(484, 330);
                        if (!extendedWebBrowser1.IsBusy)
                            this.extendedWebBrowser1.Zoom(100);
                    }
                    UpdateSkin();
                    SetGripBitmap(Properties.Resources.stone_grip, Color.FromArgb(255, 0, 255), new Point(409, 279));
                    this.extendedWebBrowser1.Visible = true;
                    this.extendedWebBrowser1.Navigate(ZSkinUrl);
                    dShowPlayer1.Visible = true;
                    // The player is shown and opens the default clip; UpdateSkin has already set
                    // its region from ZRgnVideo.
                    dShowPlayer1.OpenClip(ZMediaSource);
                    break;

                case "stargate":
                    if (bFirst)
                    {
                        this.ZSkinBackBmp = System.Windows.Forms.Application.StartupPath + @"\skins\stargate\stargate.bmp";
                        this.ZRgnSkin = System.Windows.Forms.Application.StartupPath + @"\skins\stargate\stargate_skin.rgn";
                        this.ZRgnBrowser = System.Windows.Forms.Application.StartupPath + @"\skins\stargate\stargate_browser.rgn";
                        this.ZRgnVideo = System.Windows.Forms.Application.StartupPath + @"\skins\stargate\stargate_video.rgn";
                        this.ZSkinUrl = System.Windows.Forms.Application.StartupPath + @"\skins\stargate\stargate.htm";
                        this.ZMediaSource = System.Windows.Forms.Application.StartupPath + @"\media\fish.mpg";

                        this.Size = new Size(372, 380);
                        if (!extendedWebBrowser1.IsBusy)
                            this.extendedWebBrowser1.Zoom(100);
                    }
                    UpdateSkin();
                    SetGripBitmap(Properties.Resources.stargate_grip, Color.FromArgb(255, 0, 255), new Point(270, 320));
                    this.extendedWebBrowser1.Visible = true;
                    this.extendedWebBrowser1.Navigate(ZSkinUrl);
                    dShowPlayer1.Visible = true;
                    dShowPlayer1.OpenClip(ZMediaSource);
                    break;
            }
            bFirst = false;
        }




        /// <summary>
        /// Loads the skin background, stretches it to the current form size, stores the
        /// form-to-bitmap scale factors, and reshapes the form, browser and player. A ZSkinBackBmp
        /// containing a dot is read as a file path and anything else as a resource name, such as
        /// "skin1". A missing resource makes the method return with nothing changed.
        /// </summary>
        public void UpdateSkin()
        {
            Bitmap bmp = null;
            ResourceManager rm = new ResourceManager(typeof(Properties.Resources));
            if(ZSkinBackBmp.IndexOf(".") > -1)
            {
               // The file image is copied into a new Bitmap so that both the stream and the
               // decoded image can be closed, since GDI+ needs the stream alive for as long as an
               // image made from it.
               using (FileStream fsBmp = new FileStream(@ZSkinBackBmp, FileMode.Open, FileAccess.Read))
               using (Image img = Image.FromStream(fsBmp, true))
                  bmp = new Bitmap(img);
            }
            else
               bmp = (Bitmap)rm.GetObject(ZSkinBackBmp);
            if (bmp == null)
                return;
            sizeFactorX = 1;
            sizeFactorY = 1;

            if (m_alphaBitmap != null)
                m_alphaBitmap = null;
            // The background is drawn once at form size and reused by every paint; it also becomes
            // BackgroundImage.
            m_alphaBitmap = new Bitmap(this.Width, this.Height);
            Graphics grfx = Graphics.FromImage(m_alphaBitmap);
            grfx.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.None;
            grfx.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
            grfx.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBilinear;

            grfx.DrawImage(bmp, new Rectangle(0, 0, this.Width, this.Height), new Rectangle(0, 0, bmp.Width, bmp.Height), GraphicsUnit.Pixel);
            grfx.Dispose();

            this.BackgroundImage = m_alphaBitmap;

            // Form size over bitmap size; for example, a 240x150 form over a 480x300 bitmap gives
            // 0.5 and 0.5. Grip, close and text rectangles all scale by these factors.
            sizeFactorX = (double)Size.Width / (double)bmp.Size.Width;
            sizeFactorY = (double)Size.Height / (double)bmp.Size.Height;

            // Each region name is tried as an existing file first and otherwise as a resource
            // name; an empty name skips that control, as happens for the browser and video of
            // skin1 to skin3.
            if (File.Exists(ZRgnSkin))
                File2RgnStretch(this.Handle, ZRgnSkin, bmp.Width, bmp.Height, this.Width, this.Height);
            else if (!string.IsNullOrEmpty(ZRgnSkin))
                Res2RgnStretch(this.Handle, ZRgnSkin, bmp.Width, bmp.Height, this.Width, this.Height);

            if (File.Exists(ZRgnBrowser))
                File2RgnStretch(this.extendedWebBrowser1.Handle, ZRgnBrowser, bmp.Width, bmp.Height, this.Width, this.Height);
            else if (!string.IsNullOrEmpty(ZRgnBrowser))
                Res2RgnStretch(this.extendedWebBrowser1.Handle, ZRgnBrowser, bmp.Width, bmp.Height, this.Width, this.Height);
            
            if(File.Exists(ZRgnVideo))
                File2RgnStretch(this.dShowPlayer1.Handle, ZRgnVideo, bmp.Width, bmp.Height, this.Width, this.Height);
            else if (!string.IsNullOrEmpty(ZRgnVideo))
                Res2RgnStretch(this.dShowPlayer1.Handle, ZRgnVideo, bmp.Width, bmp.Height, this.Width, this.Height);
            bmp.Dispose();
        }

        /// <summary>
        /// Shows the popup with the given texts and timings. It hides first, which resets the state
        /// to hidden and stops the timer. It then reads the work area of the screen holding the
        /// last work area (the first call starts from an empty rectangle at 0,0), stores the
        /// arguments for reuse and re-measures the hit rectangles. Finally it derives the slide
        /// steps and places or animates the window according to strAction. Times are in
        /// milliseconds; with "slide" the stay time becomes a timer interval and must be at least
        /// 1.
        /// </summary>
        public void Show(
            string strAction,
            string strTitle,
            string strContent,
            int nTimeToShow,
            int nTimeToStay,
            int nTimeToHide)
        {
            this.Hide();

            WorkAreaRectangle = Screen.GetWorkingArea(WorkAreaRectangle);

            titleText = strTitle;
            contentText = strContent;
            nVisibleEvents = nTimeToStay;
            timeToShow = nTimeToShow;
            timeToHide = nTimeToHide;
            ZAction = strAction;

            CalculateMouseRectangles();

            int iterations = 0;
            // The appear time is split into at most one step per 10 ms and at most one step per
            // pixel of height. For example, 500 ms over a 150 px skin gives min(50, 150) = 50
            // steps, so a tick every 10 ms of 3 px each; over a 30 px skin it gives 30 steps of
            // 500 / 30 = 16 ms and 1 px. A time of 10 or less, or a height of 0 or less, makes one
            // full-height step every 10 ms.
            if (nTimeToShow > 10 && rectSkin.Height > 0)
            {
                iterations = Math.Min(nTimeToShow / 10, rectSkin.Height);
                if (iterations > 0)
                {
                    nShowEvents = nTimeToShow / iterations;
                    nIncrementShow = rectSkin.Height / iterations;
                }
            }
            else
            {
                nShowEvents = 10;
                nIncrementShow = rectSkin.Height;
            }

            // The hide steps use the same split; here a rectSkin.Height of 0 gives 0 iterations,
            // and the previous hide step values stay.
            if (nTimeToHide > 10)
            {
                iterations = Math.Min(nTimeToHide / 10, rectSkin.Height);
                if (iterations > 0)
                {
                    nHideEvents = nTimeToHide / iterations;
                    nIncrementHide = rectSkin.Height / iterations;
                }
            }
            else
            {
                nHideEvents = 10;
                nIncrementHide = rectSkin.Height;
            }

            // The parameterless Show inherited from Form makes the window visible; the switch then
            // positions it and shows it without activation, so the focused application keeps
            // focus.
            this.Show();
            switch (strAction)
            {
                // Each fixed action either centres the window or puts it 17 px from the left or
                // right edge and 1 px from the top or bottom of the work area, at rectSkin size,
                // and stops the timer so that it stays until hidden. For example, a 1920x1040 work
                // area and a 270x150 skin put right_bottom at (1633, 889). An unrecognized action
                // leaves the window shown where it was, with the state hidden.
                case "center":
                    taskbarState = TaskbarStates.appearing;
                    Win32.ShowWindow(this.Handle, Win32.SW_SHOWNOACTIVATE);
                    CentreWindow(this.Handle, GetMonitorDimensions());
                    timer.Stop();
                    break;
                case "left_bottom":
                    taskbarState = TaskbarStates.appearing;
                    Win32.ShowWindow(this.Handle, Win32.SW_SHOWNOACTIVATE);
                    this.SetBounds(17, WorkAreaRectangle.Bottom - rectSkin.Height - 1, rectSkin.Width, rectSkin.Height);
                    timer.Stop();
                    break;
                case "left_top":
                    taskbarState = TaskbarStates.appearing;
                    Win32.ShowWindow(this.Handle, Win32.SW_SHOWNOACTIVATE);
                    this.SetBounds(17, WorkAreaRectangle.Top + 1, rectSkin.Width, rectSkin.Height);
                    timer.Stop();
                    break;
                case "right_bottom":
                    taskbarState = TaskbarStates.appearing;
                    Win32.ShowWindow(this.Handle, Win32.SW_SHOWNOACTIVATE);
                    this.SetBounds(WorkAreaRectangle.Right - rectSkin.Width - 17, WorkAreaRectangle.Bottom - rectSkin.Height - 1, rectSkin.Width, rectSkin.Height);
                    timer.Stop();
                    break;
                case "right_top":
                    taskbarState = TaskbarStates.appearing;
                    Win32.ShowWindow(this.Handle, Win32.SW_SHOWNOACTIVATE);
                    this.SetBounds(WorkAreaRectangle.Right - rectSkin.Width - 17, WorkAreaRectangle.Top + 1, rectSkin.Width, rectSkin.Height);
                    timer.Stop();
                    break;
                case "slide":
                    switch (taskbarState)
                    {
                        // Starts a zero-height window at the bottom right of the work area and
                        // lets OnTimer grow it upward every nShowEvents ms.
                        case TaskbarStates.hidden:
                            taskbarState = TaskbarStates.appearing;
                            this.SetBounds(WorkAreaRectangle.Right - rectSkin.Width - 17, WorkAreaRectangle.Bottom - 1, rectSkin.Width, 0);
                            timer.Interval = nShowEvents;
                            timer.Start();
                            Win32.ShowWindow(this.Handle, Win32.SW_SHOWNOACTIVATE);
                            break;

                        case TaskbarStates.appearing:
                            this.Refresh();
                            break;

                        case TaskbarStates.visible:
                            timer.Stop();
                            timer.Interval = nVisibleEvents;
                            timer.Start();
                            this.Refresh();
                            break;

                        case TaskbarStates.disappearing:
                            timer.Stop();
                            taskbarState = TaskbarStates.visible;
                            this.SetBounds(WorkAreaRectangle.Right - rectSkin.Width - 17, WorkAreaRectangle.Bottom - rectSkin.Height - 1, rectSkin.Width, rectSkin.Height);
                            timer.Interval = nVisibleEvents;
                            timer.Start();
                            this.Refresh();
                            break;
                    }
                    break;
            }
        }

        /// <summary>
        /// Hides the inherited Control.Hide for calls made on this type. It stops the timer,
        /// records the hidden state and hides the window, and it does nothing when the state is
        /// already hidden, so the recorded state, not the window's visibility, decides.
        /// </summary>
        public void Hide()
        {
            if (taskbarState != TaskbarStates.hidden)
            {
                timer.Stop();
                taskbarState = TaskbarStates.hidden;
                base.Hide();
            }
        }

        /// <summary>
        /// Centres the window on the primary monitor's full size, taskbar included. For example, a
        /// 270x150 window on a 1920x1080 monitor goes to (825, 465); SetWindowPos gets the same
        /// width and height back, with flags 0.
        /// </summary>
        private void CentreWindow(IntPtr handle, System.Drawing.Size monitorDimensions)
        {
            Win32.RECT rect;
            Win32.GetWindowRect(new HandleRef(this, handle), out rect);

            int x = monitorDimensions.Width / 2 - (rect.right - rect.left) / 2;
            int width = rect.right - rect.left;
            int y = monitorDimensions.Height / 2 - (rect.bottom - rect.top) / 2;
            int height = rect.bottom - rect.top;

            Win32.SetWindowPos(handle, (int)Win32.SWP_FLAGS.NULL, x, y, width, height, 0);
        }

        private Size GetMonitorDimensions()
        {
            return SystemInformation.PrimaryMonitorSize;
        }

        private static bool bAnimated = false;
        /// <summary>
        /// Shared by every instance because it is static. It holds the popup's full size, set by
        /// the constructor, the region loaders and _FileRes2Rgn, and used by Show for placement and
        /// by OnTimer as the height to grow to.
        /// </summary>
        private static Win32.RGNRECT rectSkin = new Win32.RGNRECT();
        /// <summary>
        /// Bounds last handed to the player as RectVideo by the region code.
        /// </summary>
        private static Win32.RGNRECT rectVideo = new Win32.RGNRECT();
        private static Win32.RGNRECT rectStartSkin = new Win32.RGNRECT();
        private static Win32.RGNRECT rectStartVideo = new Win32.RGNRECT();
        private static Win32.RGNRECT rectStartCloseBitmap = new Win32.RGNRECT();

        /// <summary>
        /// Scaled grip image drawn by DrawGrip; GripBitmapLocation and GripBitmapSize below form
        /// the rectangle that OnMouseMove tests.
        /// </summary>
        protected Bitmap GripBitmap = null;

        public bool GripClickable = true;
        protected Point GripBitmapLocation;
        protected Size GripBitmapSize;

        protected Rectangle rectGripBitmap = new Rectangle();

        // holds region informations of images
        private double dGripBitmapX = 1;
        private double dGripBitmapY = 1;
        private double dGripBitmapW = 1;
        private double dGripBitmapH = 1;

        string _fileName = string.Empty;
        string _defaultFile = string.Empty;
        string _Handle = string.Empty;
        string _Class = string.Empty;
        string _Text = string.Empty;
        string _Style = string.Empty;
        string _Rect = string.Empty;

        string _zaction = string.Empty;

        External m_external = null;
        string _skinName = string.Empty;
        string _skinBackBmp = string.Empty;
        string _rgnSkin = string.Empty;
        string _rgnBrowser = string.Empty;
        string _rgnVideo = string.Empty;
        string _skinUrl = string.Empty;
        string _mediaSource = string.Empty;

        protected Bitmap BackgroundBitmap = null;
        /// <summary>
        /// Close-button strip of three equal frames (normal, hover and pressed), from which
        /// DrawCloseButton picks one.
        /// </summary>
        protected Bitmap CloseBitmap = null;

        protected Point CloseBitmapLocation;
        protected Size CloseBitmapSize;

        /// <summary>
        /// A WinForms timer raises Tick on the UI thread, so OnTimer can move and resize the form
        /// directly.
        /// </summary>
        protected System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
        protected TaskbarStates taskbarState = TaskbarStates.hidden;

        /// <summary>
        /// Title and content appearance; the hover fonts also size the measured hit rectangles in
        /// CalculateMouseRectangles.
        /// </summary>
        protected Color normalTitleColor = Color.FromArgb(255, 0, 0);
        protected Color hoverTitleColor = Color.FromArgb(255, 0, 0);
        protected Color normalContentColor = Color.FromArgb(0, 0, 0);
        protected Color hoverContentColor = Color.FromArgb(0, 0, 102);
        protected Font normalTitleFont = new Font("Arial", 12, FontStyle.Regular, GraphicsUnit.Pixel);
        protected Font hoverTitleFont = new Font("Arial", 12, FontStyle.Bold, GraphicsUnit.Pixel);
        protected Font normalContentFont = new Font("Arial", 11, FontStyle.Regular, GraphicsUnit.Pixel);
        protected Font hoverContentFont = new Font("Arial", 11, FontStyle.Regular, GraphicsUnit.Pixel);

        /// <summary>
        /// Hover and press flags set by the mouse handlers and read by painting, OnMouseUp and
        /// OnTimer.
        /// </summary>
        protected bool bIsMouseOverPopup = false;
        protected bool bIsMouseOverClose = false;
        protected bool bIsMouseOverContent = false;
        protected bool bIsMouseOverTitle = false;
        protected bool bIsMouseDown = false;
        /// <summary>
        /// Read by OnTimer: the first holds a visible popup in place while it is hovered, and the
        /// second sends a disappearing popup back to appearing when it is hovered.
        /// </summary>
        protected bool bKeepVisibleOnMouseOver = true;
        protected bool bReShowOnMouseOver = false;
        protected bool bIsMouseOverGrip = false;
        protected bool bAllowResize = false;

        protected string titleText;
        protected string contentText;
        private static bool bLoaded = false;

        /// <summary>
        /// Measured text areas used for hit testing, inflated by 2 px vertically; the
        /// TitleRectangle and ContentRectangle fields are the scaled layout areas the text is drawn
        /// in.
        /// </summary>
        protected Rectangle RealTitleRectangle;
        protected Rectangle RealContentRectangle;

        protected Rectangle rectCloseBitmap = new Rectangle();
        private int nCloseBitmapPosX = 0;
        private int nCloseBitmapPosY = 0;

        /// <summary>
        /// Work area from the last Show; the placements and the disappear loop measure from it.
        /// </summary>
        protected Rectangle WorkAreaRectangle;

        protected float fZoomX = 1.0F;
        protected float fZoomY = 1.0F;
        protected float fZoomStartX = 1.0F;
        protected float fZoomStartY = 1.0F;

        /// <summary>
        /// Timer intervals in ms for each animation phase and pixel steps for growing and
        /// shrinking, all set by Show.
        /// </summary>
        protected int nShowEvents;
        protected int nHideEvents;
        protected int nVisibleEvents;
        protected int nIncrementShow;
        protected int nIncrementHide;

        /// <summary>
        /// Mouse position, in client coordinates, at the grip press.
        /// </summary>
        protected int nMouseStartX;
        protected int nMouseStartY;

        /// <summary>
        /// Appear and disappear times in ms; Show overwrites them and the GETSKIN command reuses
        /// them.
        /// </summary>
        protected int timeToShow = 500; 
        protected int timeToHide = 500; 

        public Rectangle TitleRectangle;
        public Rectangle ContentRectangle;

        /// <summary>
        /// The Clickable flags gate hover detection in OnMouseMove; with TitleClickable false, the
        /// title never becomes a click target.
        /// </summary>
        public bool TitleClickable = false;
        public bool ContentClickable = true;
        public bool CloseClickable = true;
        public bool EnableSelectionRectangle = true;

        /// <summary>
        /// Form size over background bitmap size, set by UpdateSkin and 1 until then.
        /// </summary>
        private double sizeFactorX = 1;
        private double sizeFactorY = 1;
        private Bitmap m_alphaBitmap = null;
        private Bitmap m_browserBitmap = null;
        private Bitmap m_videoBitmap = null;
        private Bitmap m_CloseBitmap = null;
        private double dCloseBitmapX = 1;
        private double dCloseBitmapY = 1;
        private double dCloseBitmapW = 1;
        private double dCloseBitmapH = 1;
        /// <summary>
        /// Title and content areas in background-bitmap coordinates, which CalculateMouseRectangles
        /// scales to form coordinates.
        /// </summary>
        private RectangleF fTitle = new RectangleF();
        private RectangleF fContent = new RectangleF();
        /// <summary>
        /// OnMouseUp raises CloseClick after a release over the close button and TitleClick after a
        /// release over the title.
        /// </summary>
        public event EventHandler CloseClick = null;
        public event EventHandler TitleClick = null;



        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern bool GetWindowRect(IntPtr hwnd, ref Win32.RECT rectangle);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern bool GetClientRect(IntPtr hwnd, ref Win32.RECT rectangle);

        [DllImport("user32.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern void mouse_event(uint dwFlags, // motion and click options
           uint dx, // horizontal position or change
           uint dy, // vertical position or change
           uint cButtons, // number of buttons to move
           UIntPtr dwExtraInfo); // application-defined information 

       [DllImport("user32.dll")]
       private static extern bool SetCursorPos(int X, int Y);

        /// <summary>
        /// UserPaint with AllPaintingInWmPaint and DoubleBuffer routes all painting, background
        /// included, through a buffered WM_PAINT, so the image composed in OnPaintBackground is
        /// drawn without flicker; ResizeRedraw repaints the whole form on each resize.
        /// </summary>
        public SkinDlg()
        {
            SetStyle(ControlStyles.UserPaint
                    | ControlStyles.ResizeRedraw
                    | ControlStyles.AllPaintingInWmPaint
                    | ControlStyles.DoubleBuffer, true);
            
            InitializeComponent();
            // Both children stay hidden until a skin that uses them is set.
            extendedWebBrowser1.Visible = false;
            dShowPlayer1.Visible = false;

            Win32.SystemParametersInfo(17, 0, false, 0);

            // Until a region is applied, rectSkin holds the designer size of 743x471.
            rectSkin = new Win32.RGNRECT();
            rectSkin.Width = this.Width;
            rectSkin.Height = this.Height;
 
            rectStartSkin = new Win32.RGNRECT();
            rectStartVideo = new Win32.RGNRECT();
            rectStartCloseBitmap = new Win32.RGNRECT();

            // Page drops, the browser's own context menu, its shortcut keys and script error
            // dialogs are all turned off, so the skin page acts as part of the window rather than
            // as a browser.
            extendedWebBrowser1.AllowWebBrowserDrop = false;
            extendedWebBrowser1.IsWebBrowserContextMenuEnabled = false;
            extendedWebBrowser1.WebBrowserShortcutsEnabled = false;
            extendedWebBrowser1.ScriptErrorsSuppressed = true;

            extendedWebBrowser1.AllowWebBrowserDrop = false;
            extendedWebBrowser1.IsWebBrowserContextMenuEnabled = false;
            extendedWebBrowser1.Name = "extendedWebBrowser1";
            extendedWebBrowser1.ScrollBarsEnabled = false;
            extendedWebBrowser1.TabIndex = 0;
            extendedWebBrowser1.WebBrowserShortcutsEnabled = false;
            dShowPlayer1.Anchor = AnchorStyles.None;
            dShowPlayer1.Dock = DockStyle.None;

            // The Navigating handler is what turns a skin page's event: links into window
            // commands.
            extendedWebBrowser1.DocumentCompleted += new
                WebBrowserDocumentCompletedEventHandler(this.extendedWebBrowser1_DocumentCompleted);
            extendedWebBrowser1.Navigated += new WebBrowserNavigatedEventHandler(this.extendedWebBrowser1_Navigated);
            extendedWebBrowser1.Navigating += new WebBrowserNavigatingEventHandler(this.extendedWebBrowser1_Navigating);
            extendedWebBrowser1.NewWindow += new System.ComponentModel.CancelEventHandler(this.extendedWebBrowser1_NewWindow);
            extendedWebBrowser1.ClientSizeChanged += new System.EventHandler(this.extendedWebBrowser1_ClientSizeChanged);
            extendedWebBrowser1.SizeChanged += new System.EventHandler(this.extendedWebBrowser1_SizeChanged);
            extendedWebBrowser1.Dock = DockStyle.Fill;
            // Exposes this form's public methods, such as SendDragData and SendClickData, to page
            // script as window.external.
            extendedWebBrowser1.ObjectForScripting = this;

            // Applies the skin again when the player leaves full screen.
            dShowPlayer1.ToggleChange += new ZToggleFullScreenHandler(this.dShowPlayer1_ToggleChange);

            // The timer stays off until Show starts a slide; each tick runs OnTimer.
            timer.Enabled = false;
            timer.Tick += new EventHandler(OnTimer);
        }


        /// <summary>
        /// On leaving full screen the clip is closed and the skin is set again with bFirst, which
        /// restores the skin's base size and, for stone and stargate, reopens the default clip.
        /// </summary>
        void dShowPlayer1_ToggleChange(object o, ZToggleEventArgs e)
        {
            if (!e.ZIsFullScreen)
            {
                dShowPlayer1.menuFileClose_Click(this, null); 
                SetSkin(this.ZSkinName, true);
            }
        }


        /* EXTERNAL interface code */
        public External ExternalObject
        {
            get { return this.m_external; }
            set { this.m_external = value; }
        }

        /// <summary>
        /// SetSkin, the region stretch methods and OnMouseUp compare this name to pick
        /// skin-specific sizes and bitmaps.
        /// </summary>
        public string ZSkinName
        {
            get { return this._skinName; }
            set { this._skinName = value; }
        }

        /// <summary>
        /// UpdateSkin reads a value containing a dot as a file path and anything else as a resource
        /// name.
        /// </summary>
        public string ZSkinBackBmp
        {
            get { return this._skinBackBmp; }
            set { this._skinBackBmp = value; }
        }

        /// <summary>
        /// Tried first as an existing file and otherwise as a resource name; the same holds for
        /// ZRgnBrowser and ZRgnVideo, and an empty value skips that window.
        /// </summary>
        public string ZRgnSkin
        {
            get { return this._rgnSkin; }
            set { this._rgnSkin = value; }
        }

        public string ZRgnBrowser
        {
            get { return this._rgnBrowser; }
            set { this._rgnBrowser = value; }
        }

        public string ZRgnVideo
        {
            get { return this._rgnVideo; }
            set { this._rgnVideo = value; }
        }

        public string ZSkinUrl
        {
            get { return this._skinUrl; }
            set { this._skinUrl = value; }
        }

        /// <summary>
        /// Clip opened by SetSkin for stone and stargate and by the GETMEDIA command.
        /// </summary>
        public string ZMediaSource
        {
            get { return this._mediaSource; }
            set { this._mediaSource = value; }
        }

        /// <summary>
        /// Placement action from the last Show, which the GETSKIN command reuses.
        /// </summary>
        public string ZAction
        {
            get { return this._zaction; }
            set { this._zaction = value; }
        }

        /// <summary>
        /// ContentClick carries ZClickEventArgs with the clicked data; OnMouseUp raises it after a
        /// release over the content.
        /// </summary>
        public delegate void ZClickEventHandler(object o, ZClickEventArgs e);
        public event ZClickEventHandler ContentClick = null;
       
        /// <summary>
        /// Callable from page script: closes the clip and hides the popup.
        /// </summary>
        public void SendClickData(string zdata)
        {
            dShowPlayer1.menuFileClose_Click(this, null); 
            this.Hide();
        }

        /// <summary>
        /// Callable from page script; the message boxes here and below appear only when the
        /// matching Clickable flag is set.
        /// </summary>
        public void SendTitleClickData(string zdata)
        {
            if(TitleClickable)
                MessageBox.Show("Title was Clicked!");
        }
        
        public void SendContentClickData(string zdata)
        {
            if(ContentClickable)
              MessageBox.Show("Content was Clicked!");
        }

        /// <summary>
        /// Drag callable from page script: it releases capture and fakes a caption press so Windows
        /// moves the window with the mouse, as the DRAG command does.
        /// </summary>
        public void SendDragData(string zdata)
        {
            Win32.ReleaseCapture();
            Win32.SendMessage(this.Handle, Win32.WM_NCLBUTTONDOWN, Win32.HTCAPTION, 0);
        }



        /// <summary>
        /// Reshapes the form from region data without scaling. A name without ".rgn" is read as a
        /// resource, otherwise as a file. The form takes the size of the region's bounding box and
        /// then the region itself, which belongs to the window from then on. For example, a box
        /// from (0,0) to (240,150) gives a 240x150 form and rectSkin.
        /// </summary>
        public void _FileRes2Rgn(string sRgnFileRes)
        {
            Win32.SetWindowPos(this.Handle, (IntPtr)Win32.SWP_FLAGS.HWND_TOPMOST, -1000, -1000, this.Width, this.Height, 0x0051);

            byte[] rgnBytes = null;
            if (sRgnFileRes.IndexOf(".rgn") < 0)
            {
                ResourceManager rm = new ResourceManager(typeof(Properties.Resources));
                rgnBytes = (byte[])rm.GetObject(sRgnFileRes);
            }
            else
            {
                FileStream fs = new FileStream(sRgnFileRes, FileMode.Open, FileAccess.Read, FileShare.Read);
                try
                {
                    BinaryReader br = new System.IO.BinaryReader(fs);
                    rgnBytes = br.ReadBytes((int)fs.Length);
                }
                finally
                {
                    if (fs != null) fs.Dispose();
                }
            }

            //construct the Region from the raw bytes
            IntPtr res = Win32.ExtCreateRegion(0, rgnBytes.Length, rgnBytes);

            rectSkin = new Win32.RGNRECT();
            Win32.RECT rgnBox = new Win32.RECT();

            // A null region restores the full window rectangle, and Windows deletes the region
            // handle it held before.
            Win32.SetWindowRgn(this.Handle, IntPtr.Zero, true);

            Win32.GetRgnBox(res, out rgnBox);
            rectSkin.x1 = 0;
            rectSkin.y1 = 0;
            // The box size ignores the box's offset: a box from (10,5) to (250,155) still gives
            // 240x150.
            rectSkin.Width = rgnBox.right - rgnBox.left;
            rectSkin.Height = rgnBox.bottom - rgnBox.top;
            this.Width = rectSkin.Width;
            this.Height = rectSkin.Height;

            Win32.SetWindowRgn(this.Handle, res, true);
        }

        /// <summary>
        /// Places the player at the given offset, sized to the region's bounding box plus 20 px of
        /// width and 10 px of height, and clips it with the unscaled region. For example, a 320x240
        /// box at offset (50,40) gives player bounds of (50, 40, 340, 250). Anchoring is off while
        /// the bounds are set and becomes Left|Top afterwards, so the player keeps its distance
        /// from the form's top-left when the form resizes.
        /// </summary>
        public void _FileRes2RgnVideo(string sRgnFileRes, int xOffset, int yOffset)
        {
            byte[] rgnBytes = null;
            if (sRgnFileRes.IndexOf(".rgn") < 0)
            {
                ResourceManager rm = new ResourceManager(typeof(Properties.Resources));
                rgnBytes = (byte[])rm.GetObject(sRgnFileRes);
            }
            else
            {
                FileStream fs = new FileStream(sRgnFileRes, FileMode.Open, FileAccess.Read, FileShare.Read);
                try
                {
                    BinaryReader br = new System.IO.BinaryReader(fs);
                    rgnBytes = br.ReadBytes((int)fs.Length);
                }
                finally
                {
                    if (fs != null) fs.Dispose();
                }
            }

            //construct the Region from the raw bytes
            IntPtr res = Win32.ExtCreateRegion(0, rgnBytes.Length, rgnBytes);

            rectVideo = new Win32.RGNRECT();
            Win32.RECT rgnBox = new Win32.RECT();

            Win32.GetRgnBox(res, out rgnBox);
            rectVideo.x1 = xOffset;
            rectVideo.y1 = yOffset;
            rectVideo.Width = rgnBox.right - rgnBox.left + 20;
            rectVideo.Height = rgnBox.bottom - rgnBox.top + 10;
            dShowPlayer1.RectVideo = rectVideo;
            dShowPlayer1.Visible = true;
            dShowPlayer1.Anchor = 0;
            dShowPlayer1.Dock = DockStyle.None;
            dShowPlayer1.SetBounds(rectVideo.x1, rectVideo.y1, rectVideo.Width, rectVideo.Height);
            // The old region is dropped first and then the new one is set; from then on the player
            // window owns it.
            Win32.SetWindowRgn(dShowPlayer1.Handle, IntPtr.Zero, true);
            Win32.SetWindowRgn(dShowPlayer1.Handle, res, true);
            dShowPlayer1.Anchor = AnchorStyles.Left | AnchorStyles.Top;
        }

        /// <summary>
        /// Looks up key in file-based resources named file plus ".resources" in the application's
        /// base directory, using the default resource set type. A failure, such as a missing file,
        /// is written to the console and gives an empty string, while a key that is not present
        /// gives null from GetString.
        /// </summary>
        public string ReadResourceValue(
                string file,
                string key)
        { 
            string val = string.Empty;
            try 
            {
                string resourceDir = AppDomain.CurrentDomain.BaseDirectory;

                ResourceManager res =
                        ResourceManager.CreateFileBasedResourceManager(file, resourceDir, null);

                val = res.GetString(key);
            } 
            catch (Exception e) 
            {
                Console.WriteLine(e.Message);
                val = string.Empty;
            }
            return val;
        }


        /// <summary>
        /// Picks the close frame from the strip: frame 0 normally, frame 1 on hover, and frame 2 on
        /// hover with the button down. For example, 30 px frames are read from x 0, 30 or 60.
        /// </summary>
        protected void DrawCloseButton(Graphics grfx)
        {
            if (CloseBitmap != null)
            {
                Rectangle rect1 = new Rectangle(CloseBitmapLocation, CloseBitmapSize);
                Rectangle rect2;
                if (bIsMouseOverClose)
                {
                    if(bIsMouseDown)
                        rect2 = new Rectangle(new Point(CloseBitmapSize.Width * 2, 0), CloseBitmapSize);
                    else
                        rect2 = new Rectangle(new Point(CloseBitmapSize.Width, 0), CloseBitmapSize);
                }
                else                
                    rect2 = new Rectangle(new Point(0, 0), CloseBitmapSize);
                grfx.DrawImage(CloseBitmap, rect1, rect2, GraphicsUnit.Pixel);
            }
        }

        /// <summary>
        /// Draws the title on one line, left aligned, vertically centred in TitleRectangle and cut
        /// with an ellipsis, and draws the content centred in ContentRectangle with word trimming.
        /// Hover swaps in the hover font and color, and hovered content also gets an etched border
        /// around its measured rectangle when EnableSelectionRectangle is set. Empty or null texts
        /// are skipped.
        /// </summary>
        protected void DrawText(Graphics grfx)
        {
            StringFormat strFrmt;
            if (titleText != null && titleText.Length != 0)
            {
                strFrmt = new StringFormat();
                strFrmt.Alignment = StringAlignment.Near;
                strFrmt.LineAlignment = StringAlignment.Center;
                strFrmt.FormatFlags = StringFormatFlags.NoWrap;
                strFrmt.Trimming = StringTrimming.EllipsisCharacter;

                if (bIsMouseOverTitle)
                    grfx.DrawString(titleText, hoverTitleFont, new SolidBrush(hoverTitleColor), TitleRectangle, strFrmt);
                else
                    grfx.DrawString(titleText, normalTitleFont, new SolidBrush(normalTitleColor), TitleRectangle, strFrmt);
            }
            
            if (contentText != null && contentText.Length != 0)
            {
                strFrmt = new StringFormat();
                strFrmt.Alignment = StringAlignment.Center;
                strFrmt.LineAlignment = StringAlignment.Center;
                strFrmt.FormatFlags = StringFormatFlags.MeasureTrailingSpaces;
                strFrmt.Trimming = StringTrimming.Word;

                if (bIsMouseOverContent)
                {
                    grfx.DrawString(contentText, hoverContentFont, new SolidBrush(hoverContentColor), ContentRectangle, strFrmt);
                    if(EnableSelectionRectangle)
                         ControlPaint.DrawBorder3D(grfx, RealContentRectangle, Border3DStyle.Etched, Border3DSide.Left|Border3DSide.Top|Border3DSide.Right|Border3DSide.Bottom);
                }
                else
                    grfx.DrawString(contentText, normalContentFont, new SolidBrush(normalContentColor), ContentRectangle, strFrmt);
            }
        }

        /// <summary>
        /// Scales the layout areas to the form and measures each text with its hover font to get
        /// its hit rectangle. A title taller than its area gets the whole area, and otherwise its
        /// measured size at the area's top-left; content is centred as in DrawText. For example,
        /// content area (130,60,197,40) with 100x14 text gives x 130 + 97 / 2 = 178 and y 60 + 26 /
        /// 2 = 73, and the 2 px inflate makes (178, 71, 100, 18).
        /// </summary>
        protected void CalculateMouseRectangles()
        {
            TitleRectangle = new Rectangle(
                Convert.ToInt32(fTitle.X*(float)sizeFactorX),
                Convert.ToInt32(fTitle.Y*(float)sizeFactorY),
                Convert.ToInt32(fTitle.Width*(float)sizeFactorX),
                Convert.ToInt32(fTitle.Height*(float)sizeFactorY));
            
            ContentRectangle = new Rectangle(
                Convert.ToInt32( fContent.X*(float)sizeFactorX),
                Convert.ToInt32(fContent.Y*(float)sizeFactorY),
                Convert.ToInt32(fContent.Width*(float)sizeFactorX),
                Convert.ToInt32(fContent.Height*(float)sizeFactorY));

            Graphics grfx = this.CreateGraphics();

            StringFormat strFrmt = new StringFormat();
            strFrmt.Alignment = StringAlignment.Center;
            strFrmt.LineAlignment = StringAlignment.Center;
            strFrmt.FormatFlags = StringFormatFlags.MeasureTrailingSpaces;

            SizeF TitleSize = grfx.MeasureString(titleText, hoverTitleFont, TitleRectangle.Width, strFrmt);
            SizeF ContentSize = grfx.MeasureString(contentText, hoverContentFont, ContentRectangle.Width, strFrmt);

            grfx.Dispose();

            if (TitleSize.Height > TitleRectangle.Height)
            {
                RealTitleRectangle = new Rectangle(
                    TitleRectangle.Left,
                    TitleRectangle.Top,
                    TitleRectangle.Width,
                    TitleRectangle.Height);
            }
            else
            {
                RealTitleRectangle = new Rectangle(
                    TitleRectangle.Left,
                    TitleRectangle.Top,
                    (int)TitleSize.Width,
                    (int)TitleSize.Height);
            }
            RealTitleRectangle.Inflate(0, 2);
            
            // Content taller than its area keeps the area's full height but its own measured
            // width, centred horizontally.
            if (ContentSize.Height > ContentRectangle.Height)
            {
                RealContentRectangle = new Rectangle(
                    (ContentRectangle.Width - (int)ContentSize.Width) / 2 + ContentRectangle.Left,
                    ContentRectangle.Top,
                    (int)ContentSize.Width,
                    ContentRectangle.Height);
            }
            else
            {
                RealContentRectangle = new Rectangle(
                    (ContentRectangle.Width - (int)ContentSize.Width) / 2 + ContentRectangle.Left,
                    (ContentRectangle.Height - (int)ContentSize.Height) / 2 + ContentRectangle.Top,
                    (int)ContentSize.Width,
                    (int)ContentSize.Height);
            }
            RealContentRectangle.Inflate(0, 2);
        }

        /// <summary>
        /// Advances the slide animation by one tick. Appearing raises Top by the same step it adds
        /// to Height, so the bottom edge stays put while the popup grows; once the popup reaches
        /// rectSkin.Height it snaps to that height and waits nVisibleEvents ms. Visible then either
        /// starts disappearing or, while hovered with KeepVisibleOnMouseOver set, stays and checks
        /// again every nHideEvents ms. Disappearing lowers Top and shrinks until Top reaches the
        /// work area's bottom, then hides.
        /// </summary>
        protected void OnTimer(Object obj, EventArgs ea)
        {
            switch (taskbarState)
            {
                case TaskbarStates.appearing:
                    // For example, 150 px at 3 px a tick reaches full height after 50 ticks, and
                    // the next tick snaps and switches to visible; a step that overshoots the
                    // target is cut back to it by the snap.
                    if (this.Height < rectSkin.Height)
                    {
                        this.Top -= nIncrementShow;
                        this.Height += nIncrementShow;
                    }
                    else
                    {
                        timer.Stop();

                        this.Height = rectSkin.Height;
                        timer.Interval = nVisibleEvents;
                        taskbarState = TaskbarStates.visible;
                        timer.Start();
                    }
                    break;

                case TaskbarStates.visible:
                    timer.Stop();
                    timer.Interval = nHideEvents;
                    // The interval is already nHideEvents at this point, so a hovered popup is
                    // checked again at that pace.
                    if (!(bKeepVisibleOnMouseOver && bIsMouseOverPopup))
                    {
                        taskbarState = TaskbarStates.disappearing;
                    }
                    timer.Start();
                    break;

                case TaskbarStates.disappearing:
                    // When reshow is on and the pointer is over the popup, it grows again from its
                    // current height.
                    if (bReShowOnMouseOver && bIsMouseOverPopup)
                    {
                        taskbarState = TaskbarStates.appearing;
                    }
                    else
                    {
                        if (this.Top < WorkAreaRectangle.Bottom)
                        {
                            this.Top += nIncrementHide;
                            this.Height -= nIncrementHide;
                        }
                        else
                            Hide();
                    }
                    break;
            }
        }

        /// <summary>
        /// Reads a whole file into a RegionData taken from a throwaway empty region, replacing its
        /// bytes; the result can build a Region through the Region(RegionData) constructor.
        /// </summary>
        public RegionData ReadRegionData(string FileName)
        {
            //Supply the file that holds the region data
            FileStream fs = new FileStream(FileName, FileMode.Open, FileAccess.Read);

            BinaryReader binr = new BinaryReader(fs);

            //Read the region data
            byte[] rgnBytes = binr.ReadBytes((int)fs.Length);

            binr.Close();
            fs.Close();

            //Create a temporary empty region object, and then supply its region data with the
            //region data read from file.
            Region myTempReg = new Region(Rectangle.Empty);
            RegionData myRegionData = myTempReg.GetRegionData();
            myRegionData.Data = rgnBytes;
            myTempReg.Dispose();

            return myRegionData;
        }

        /// <summary>
        /// Builds a path of the bitmap's opaque areas, taking the top-left pixel as the transparent
        /// key. The pixels are copied once into an int array through LockBits as 32bpp ARGB. That
        /// format's in-memory B, G, R, A byte order reads back as a little-endian int equal to the
        /// A&lt;&lt;24 | R&lt;&lt;16 | G&lt;&lt;8 | B key, so whole pixels compare as ints. Rows
        /// are scanned into 1-pixel-high runs as in BitmapToRegion, but the match is exact, alpha
        /// included.
        /// </summary>
        private static GraphicsPath CalculateControlGraphicsPath(Bitmap bitmap)
        {
            GraphicsUnit units = GraphicsUnit.Pixel;
            RectangleF bmpBounds = bitmap.GetBounds(ref units);
            Rectangle bounds = new Rectangle(
                (int)bmpBounds.Left,
                (int)bmpBounds.Top,
                (int)bmpBounds.Width,
                (int)bmpBounds.Height);
            Color firstPixel = bitmap.GetPixel(0, 0);
            int colorKeyValue = firstPixel.A << 24 | firstPixel.R << 16 | firstPixel.G << 8 | firstPixel.B;
            System.Drawing.Imaging.BitmapData bitmapData = bitmap.LockBits(
                bounds, 
                System.Drawing.Imaging.ImageLockMode.ReadOnly,
                System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            IntPtr bitmapDataScan0 = bitmapData.Scan0;
            int pixelHeight = (int)bmpBounds.Height;
            int pixelWidth = (int)bmpBounds.Width;
            // The byte stride converted to ints per row, used to find the start of each row in the
            // array.
            int stride = bitmapData.Stride / 4;
            int totalPixels = pixelWidth * pixelHeight;
            int[] pixelValues = new int[totalPixels];

            System.Runtime.InteropServices.Marshal.Copy(
                bitmapDataScan0,
                pixelValues,
                0,
                totalPixels);

            bitmap.UnlockBits(bitmapData);

            GraphicsPath g = new GraphicsPath();
            for (int rowIndex = 0; rowIndex < pixelHeight; ++rowIndex)
            {
                for (int columnIndex = 0; columnIndex < pixelWidth; ++columnIndex)
                {
                    if (pixelValues[stride * rowIndex + columnIndex] == colorKeyValue)
                        continue;

                    int firstPixelFromLeft = columnIndex;

                    while ((columnIndex < pixelWidth) &&
                        ((pixelValues[stride * rowIndex + columnIndex]) != colorKeyValue))
                        columnIndex++;

                    g.AddRectangle(
                        new Rectangle(
                            firstPixelFromLeft,
                            rowIndex,
                            (columnIndex - firstPixelFromLeft),
                            1));
                }
            }
            return g;
        }


        //Example of GetRegionData
        public void GetRegionDataExample(PaintEventArgs e)
        {
            //Just as an example, let's make a very simple region.
            Rectangle r = new Rectangle(20, 20, 100, 100);
            e.Graphics.DrawRectangle(Pens.Black, r);

            // GetRegionData serializes the region into bytes, and their count tells
            // DisplayRegionData how many values to print.
            Region myRegion = new Region(r);
            RegionData myRegionData = myRegion.GetRegionData();
            int myCount = myRegionData.Data.Length;

            DisplayRegionData(e, myCount, myRegionData);
        }
        
        /// <summary>
        /// Prints the first len bytes of dat as numbers, starting at (20,160) and 30 px apart,
        /// wrapping to a row 20 px lower once x passes 300, which gives ten values per row. len
        /// must not exceed dat.Data.Length.
        /// </summary>
        public void DisplayRegionData(PaintEventArgs e,
            int len, RegionData dat)
        {
            int i;

            float x = 20.0F;
            float y = 140.0F;

            Font font = new Font("Arial", 8);
            SolidBrush brush = new SolidBrush(Color.Black);

            e.Graphics.DrawString("myRegionData = ", font, brush, new PointF(x, y));
            y = 160.0F;

            for (i = 0; i < len; i++)
            {
                if (x > 300)
                {
                    y += 20.0F;
                    x = 20.0F;
                }
                e.Graphics.DrawString(dat.Data[i].ToString(), font, brush, new PointF(x, y));
                x += 30.0F;
            }
        }

        public TaskbarStates TaskbarState
        {
            get { return taskbarState; }
        }

        /// <summary>
        /// Setting a text, color or font repaints at once; the hit rectangles are re-measured only
        /// by CalculateMouseRectangles, which Show runs.
        /// </summary>
        public string TitleText
        {
            get { return titleText; }
            set
            {
                titleText = value;
                this.Refresh();
            }
        }

        public string ContentText
        {
            get { return contentText; }
            set
            {
                contentText = value;
                this.Refresh();
            }
        }

        public Color NormalTitleColor
        {
            get { return normalTitleColor; }
            set
            {
                normalTitleColor = value;
                this.Refresh();
            }
        }

        public Color HoverTitleColor
        {
            get { return hoverTitleColor; }
            set
            {
                hoverTitleColor = value;
                this.Refresh();
            }
        }

        public Color NormalContentColor
        {
            get { return normalContentColor; }
            set
            {
                normalContentColor = value;
                this.Refresh();
            }
        }

        public Color HoverContentColor
        {
            get { return hoverContentColor; }
            set
            {
                hoverContentColor = value;
                this.Refresh();
            }
        }

        public Font NormalTitleFont
        {
            get { return normalTitleFont; }
            set
            {
                normalTitleFont = value;
                this.Refresh();
            }
        }

        public Font HoverTitleFont
        {
            get { return hoverTitleFont; }
            set
            {
                hoverTitleFont = value;
                this.Refresh();
            }
        }

        public Font NormalContentFont
        {
            get { return normalContentFont; }
            set
            {
                normalContentFont = value;
                this.Refresh();
            }
        }

        public Font HoverContentFont
        {
            get { return hoverContentFont; }
            set
            {
                hoverContentFont = value;
                this.Refresh();
            }
        }

        /// <summary>
        /// Read by OnTimer in the visible state.
        /// </summary>
        public bool KeepVisibleOnMousOver
        {
            get { return bKeepVisibleOnMouseOver; }
            set { bKeepVisibleOnMouseOver = value; }
        }

        /// <summary>
        /// Read by OnTimer in the disappearing state.
        /// </summary>
        public bool ReShowOnMouseOver
        {
            get { return bReShowOnMouseOver; }
            set { bReShowOnMouseOver = value; }
        }
    }
}
