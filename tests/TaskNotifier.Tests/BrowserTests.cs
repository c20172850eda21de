/*
 * Tests SkinDlg's handling of browser navigations by handing a made-up Navigating event to its
 * embedded browser, then reading back whether the dialog cancelled it. Each test also checks what
 * happened to the player, the popup and the skin. URLs with the event: scheme act as commands:
 * known ones are cancelled and carried out, while unknown ones and ordinary http URLs pass
 * through. The last tests call the script entry points directly, and check the empty result when
 * there is no document and the timeout of NavigateAndWaitForLoad.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using TaskNotifier;
using Xunit;

public class BrowserTests
{
    /// <summary>
    /// The skin page navigates; returns whether SkinDlg cancelled the navigation.
    /// </summary>
    static bool Navigate(SkinDlg dlg, string url)
    {
        // Cancel starts false, so the value returned below is whatever SkinDlg's handler set on
        // this same object.
        WebBrowserNavigatingEventArgs e = new WebBrowserNavigatingEventArgs(new Uri(url), "");
        Ui.Call(Ui.Get<WebBrowser>(dlg, "extendedWebBrowser1"), "OnNavigating", e);
        return e.Cancel;
    }

    [Fact]
    public void PageCommandsDriveThePlayerAndThePopup()
    {
        using (SkinDlg dlg = Ui.Popup("stone"))
        {
            DShowPlayer player = Ui.Get<DShowPlayer>(dlg, "dShowPlayer1");
            // The stone popup opens with its clip running, so PAUSEFILE moves it to Paused and
            // PLAYFILE moves it back to Running.
            Assert.True(Navigate(dlg, "event:PAUSEFILE"));
            Assert.Equal(PlayState.Paused, player.CurrentState);
            Assert.True(Navigate(dlg, "event:PLAYFILE"));
            Assert.Equal(PlayState.Running, player.CurrentState);
            Assert.True(Navigate(dlg, "event:STOPFILE"));
            Assert.Equal(PlayState.Stopped, player.CurrentState);
            // Scheme and command match in any case.
            Assert.True(Navigate(dlg, "Event:close"));
            // CLOSE does more than hide the popup: the clip is released as well, so the player is
            // back at Init.
            Assert.Equal(PlayState.Init, player.CurrentState);
            Assert.Equal(SkinDlg.TaskbarStates.hidden, dlg.TaskbarState);
            Assert.False(dlg.Visible);
        }
    }

    [Fact]
    public void CancelHidesAndLeavesTheClip()
    {
        using (SkinDlg dlg = Ui.Popup("stargate"))
        {
            // CANCEL hides the popup but leaves the clip alone, so the player is still Running.
            Assert.True(Navigate(dlg, "event:CANCEL"));
            Assert.False(dlg.Visible);
            Assert.Equal(PlayState.Running, Ui.Get<DShowPlayer>(dlg, "dShowPlayer1").CurrentState);
        }
    }

    [Fact]
    public void OnlyKnownEventCommandsAreCancelled()
    {
        using (SkinDlg dlg = Ui.Popup("door"))
        {
            Assert.True(Navigate(dlg, "event:LSK"));
            Assert.True(Navigate(dlg, "event:AUTOUPDATE"));
            Assert.True(Navigate(dlg, "event:DRAG"));
            // An event: command that SkinDlg does not know is let through uncancelled, the same as
            // a plain http URL.
            Assert.False(Navigate(dlg, "event:NOSUCH"));
            Assert.False(Navigate(dlg, "http://localhost/door.htm"));
            Assert.True(dlg.Visible);
        }
    }

    [Fact]
    public void GetSkinSwapsTheVideoSkinsAndShowsAgain()
    {
        using (SkinDlg dlg = Ui.Popup("stone", "left_top", "T", "C"))
        {
            // GETSKIN switches stone to stargate and back. After the switch the popup is 402 x
            // 390, placed the way left_top places it: 17 px from the left edge and 1 px below the
            // top of the work area. It also reopens a running clip.
            Assert.True(Navigate(dlg, "event:GETSKIN"));
            Assert.Equal("stargate", dlg.ZSkinName);
            Assert.Equal(new Size(402, 390), dlg.Size);
            Assert.Equal(new Point(17, Screen.GetWorkingArea(Rectangle.Empty).Top + 1), dlg.Location);
            Assert.Equal(PlayState.Running, Ui.Get<DShowPlayer>(dlg, "dShowPlayer1").CurrentState);
            Assert.True(Navigate(dlg, "event:GETSKIN"));
            Assert.Equal("stone", dlg.ZSkinName);
        }
    }

    [Fact]
    public void MessageShowsTheThirdPart()
    {
        // The URL is split on colons into event, MSG, hello and world, and only the third part,
        // hello, is shown.
        using (SkinDlg dlg = Ui.Popup("door"))
            Assert.Equal("hello", Ui.MessageBoxOf(() => Navigate(dlg, "event:MSG:hello:world")));
    }

    [Fact]
    public void ScriptCallsCloseShowBoxesAndDrag()
    {
        using (SkinDlg dlg = Ui.Popup("stone"))
        {
            // Titles are not clickable by default, so no box appears until TitleClickable is set.
            // Content is clickable until ContentClickable is cleared.
            Assert.Null(Ui.MessageBoxOf(() => dlg.SendTitleClickData("")));
            dlg.TitleClickable = true;
            Assert.Equal("Title was Clicked!", Ui.MessageBoxOf(() => dlg.SendTitleClickData("")));
            Assert.Equal("Content was Clicked!", Ui.MessageBoxOf(() => dlg.SendContentClickData("")));
            dlg.ContentClickable = false;
            Assert.Null(Ui.MessageBoxOf(() => dlg.SendContentClickData("")));

            Point before = dlg.Location;
            // A drag started through SendDragData moves the window by exactly the pointer's
            // offset, here 60 by 40.
            Ui.Drag(dlg, new Point(30, 30), new Size(60, 40), () => dlg.SendDragData(""));
            Assert.Equal(new Point(before.X + 60, before.Y + 40), dlg.Location);

            // SendClickData acts like the close button: the clip is released and the popup hidden.
            dlg.SendClickData("");
            Assert.Equal(PlayState.Init, Ui.Get<DShowPlayer>(dlg, "dShowPlayer1").CurrentState);
            Assert.False(dlg.Visible);
        }
    }

    [Fact]
    public void ScriptCallWithoutADocumentGivesEmpty()
    {
        // With no loaded document there is no script to run, and the call gives an empty string
        // instead of throwing.
        using (SkinDlg dlg = new SkinDlg())
            Assert.Equal("", dlg._ExecuteBrowserScript(null, "anything", new object[0], true));
    }

    [Fact]
    public void NavigateAndWaitGivesUpAfterTheWait()
    {
        using (SkinDlg dlg = new SkinDlg())
        using (WebBrowser wb = new WebBrowser())
        {
            Stopwatch watch = Stopwatch.StartNew();
            // The lower bound shows the call waited out the full 200 ms rather than returning
            // early. The upper bound of 3000 allows for a slow message loop.
            dlg.NavigateAndWaitForLoad(wb, "about:blank", 200);
            Assert.InRange(watch.ElapsedMilliseconds, 200, 3000);
        }
    }
}
