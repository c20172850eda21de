/*
 * Drives the DShowPlayer inside a stone popup, which opens with a running clip. Pause toggles
 * between Paused and Running, stop sets Stopped, and close sets Init. A missing file leaves the
 * player at Init. Two double-clicks on the video enter full screen and leave it again, with
 * ToggleChange reporting each switch.
 */
using System.Drawing;
using System.IO;
using TaskNotifier;
using Xunit;

public class PlayerTests
{
    [Fact]
    public void PauseTogglesStopRewindsCloseReleases()
    {
        using (SkinDlg dlg = Ui.Popup("stone"))
        {
            DShowPlayer player = Ui.Get<DShowPlayer>(dlg, "dShowPlayer1");
            Assert.Equal(PlayState.Running, player.CurrentState);
            player.menuFilePause_Click(null, null);
            Assert.Equal(PlayState.Paused, player.CurrentState);
            player.menuFileStop_Click(null, null);
            Assert.Equal(PlayState.Stopped, player.CurrentState);
            // From Stopped, pause takes its else branch and runs the clip again.
            player.menuFilePause_Click(null, null);
            Assert.Equal(PlayState.Running, player.CurrentState);
            player.menuFileClose_Click(null, null);
            Assert.Equal(PlayState.Init, player.CurrentState);
            // With no clip open there is nothing to run.
            player.menuFilePause_Click(null, null);
            Assert.Equal(PlayState.Init, player.CurrentState);
        }
    }

    [Fact]
    public void MissingClipLeavesThePlayerClosed()
    {
        using (SkinDlg dlg = Ui.Popup("stone"))
        {
            DShowPlayer player = Ui.Get<DShowPlayer>(dlg, "dShowPlayer1");
            // Opening first closes the current clip, and the failed render then leaves everything
            // released, so the state stays at Init.
            player.OpenClip(Path.Combine(Ui.ExeFolder, "media", "nosuch.mpg"));
            Assert.Equal(PlayState.Init, player.CurrentState);
        }
    }

    [Fact]
    public void LeavingFullScreenClosesTheClipAndReloadsTheSkin()
    {
        using (SkinDlg dlg = Ui.Popup("stone"))
        {
            DShowPlayer player = Ui.Get<DShowPlayer>(dlg, "dShowPlayer1");
            string toggles = "";
            player.ToggleChange += delegate(object o, ZToggleEventArgs e) { toggles += e.ZIsFullScreen + ","; };
            // The popup is set to a size that differs from the skin's own, so the test can tell
            // when leaving full screen reloads the skin.
            dlg.Size = new Size(600, 409);
            Ui.Pump(200);

            Point video = new Point(242, 150);
            // A double-click at 242, 150 lands on the video window. Going full screen leaves the
            // popup's size untouched.
            Ui.Click(dlg, video, 2);
            Assert.Equal("True,", toggles);
            Assert.Equal(new Size(600, 409), dlg.Size);

            Ui.Click(dlg, video, 2);
            Assert.Equal("True,False,", toggles);
            // Leaving full screen brings back the skin's 484 x 330 size and a freshly running
            // clip.
            Assert.Equal(new Size(484, 330), dlg.Size);
            Assert.Equal(PlayState.Running, player.CurrentState);
        }
    }
}
