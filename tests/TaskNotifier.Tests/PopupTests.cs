/*
 * Exercises SkinDlg through real input, via the Ui helpers' hover, click, drag and pump calls. The
 * first test runs the built program under Mono as a separate process and clicks its title, content
 * and close button. The rest check the fixed and sliding placements and their animation steps,
 * hover flags and cursors, click and drag handling, title drawing, and the cursor helpers. Most
 * tests share the skin2 geometry: a 373 x 136 region whose close button is at 356, 35.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using TaskNotifier;
using Xunit;

public class PopupTests
{
    static Point Centre(Rectangle r)
    {
        // Uses integer halves, so a rectangle at 10, 20 of size 31 x 41 gives 25, 40.
        return new Point(r.X + r.Width / 2, r.Y + r.Height / 2);
    }

    [Fact]
    public void StartShowsThePopupAndEndsOnClose()
    {
        // Quotes the exe path and the multi-word title and content, so each reaches Main as a
        // single argument.
        ProcessStartInfo start = new ProcessStartInfo("mono",
            "\"" + Path.Combine(Ui.ExeFolder, "TaskNotifier.exe") + "\" skin2 center \"A title\" \"Some content\"");
        start.UseShellExecute = false;
        start.RedirectStandardOutput = true;
        // MONO_IOMAP=all makes Mono match file paths without regard to case or slash direction.
        start.EnvironmentVariables["MONO_IOMAP"] = "all";
        using (Process program = Process.Start(start))
        {
            Ui.Pump(4000);
            Size screen = SystemInformation.PrimaryMonitorSize;
            // The center placement uses the monitor, not the work area. On 1920 x 1080 the origin
            // is 960 - 186 = 774 and 540 - 68 = 472.
            Point origin = new Point(screen.Width / 2 - 373 / 2, screen.Height / 2 - 136 / 2);
            // The clicks land on the title, then the content, then the close button. Their order
            // matches the three console lines expected below, and the close click ends the
            // process.
            foreach (Point p in new[] { new Point(160, 44), new Point(228, 80), new Point(356, 35) })
                Ui.Click(new Point(origin.X + p.X, origin.Y + p.Y));
            Assert.True(program.WaitForExit(10000));
            // For skin2 the content click carries the skin's name as its data.
            Assert.Equal("TitleClick\nContentClick: skin2\nCloseClick\n", program.StandardOutput.ReadToEnd());
            Assert.Equal(0, program.ExitCode);
        }
    }

    [Theory]
    [InlineData("center")]
    [InlineData("left_bottom")]
    [InlineData("left_top")]
    [InlineData("right_bottom")]
    [InlineData("right_top")]
    public void FixedPlacements(string action)
    {
        using (SkinDlg dlg = Ui.Popup("skin2", action))
        {
            Rectangle wa = Screen.GetWorkingArea(Rectangle.Empty);
            Size mon = SystemInformation.PrimaryMonitorSize;
            // The corner placements size the popup to rectSkin: the region box, 30 px wider.
            Size corner = new Size(373 + 30, 136);
            // Corners sit 17 px in from the left or right edge of the work area and 1 px in from
            // its top or bottom. For example, right_bottom with a work-area right of 1920 and
            // bottom of 1040 gives x 1920 - 403 - 17 = 1500 and y 1040 - 136 - 1 = 903.
            Rectangle expected =
                action == "center" ? new Rectangle(mon.Width / 2 - 373 / 2, mon.Height / 2 - 136 / 2, 373, 136) :
                action == "left_bottom" ? new Rectangle(new Point(17, wa.Bottom - 136 - 1), corner) :
                action == "left_top" ? new Rectangle(new Point(17, wa.Top + 1), corner) :
                action == "right_bottom" ? new Rectangle(new Point(wa.Right - 403 - 17, wa.Bottom - 136 - 1), corner) :
                new Rectangle(new Point(wa.Right - 403 - 17, wa.Top + 1), corner);
            Assert.Equal(expected, dlg.Bounds);
            // A fixed placement is already at its final bounds with the timer stopped, while the
            // state still reads appearing.
            Assert.Equal(SkinDlg.TaskbarStates.appearing, dlg.TaskbarState);
            Assert.False(Ui.Get<Timer>(dlg, "timer").Enabled);
        }
    }

    [Fact]
    public void ShowSizesTheAnimationSteps()
    {
        using (SkinDlg dlg = Ui.Popup("skin2"))
        {
            // 500 ms over 136 px: min(50, 136) = 50 steps of 10 ms and 2 px.
            Assert.Equal(10, Ui.Get<int>(dlg, "nShowEvents"));
            Assert.Equal(2, Ui.Get<int>(dlg, "nIncrementShow"));
            dlg.Show("center", "t", "c", 10, 3000, 5);
            // 10 ms or less: one step of the whole height.
            Assert.Equal(136, Ui.Get<int>(dlg, "nIncrementShow"));
            // A hide time of 5 ms also falls at or under one step, so the whole 136 px goes in one
            // step.
            Assert.Equal(136, Ui.Get<int>(dlg, "nIncrementHide"));
        }
    }

    [Fact]
    public void SlideGrowsStaysAndShrinksAway()
    {
        using (SkinDlg dlg = new SkinDlg())
        {
            dlg.SetSkin("skin2", true);
            // Slide grows the popup over 200 ms, keeps it 300 ms and shrinks it over 200 ms. It is
            // right-aligned like the corner placements.
            dlg.Show("slide", "t", "c", 200, 300, 200);
            Rectangle wa = Screen.GetWorkingArea(Rectangle.Empty);
            Assert.Equal(SkinDlg.TaskbarStates.appearing, dlg.TaskbarState);
            Assert.True(Ui.PumpUntil(() => dlg.TaskbarState == SkinDlg.TaskbarStates.visible, 5000));
            Assert.Equal(136, dlg.Height);
            Assert.Equal(wa.Right - 403 - 17, dlg.Left);
            Assert.True(Ui.PumpUntil(() => dlg.TaskbarState == SkinDlg.TaskbarStates.hidden, 5000));
            Assert.False(dlg.Visible);
        }
    }

    [Fact]
    public void HoverKeepsTheSlideVisibleAndReShowsIt()
    {
        using (SkinDlg dlg = new SkinDlg())
        {
            dlg.SetSkin("skin2", true);
            dlg.ReShowOnMouseOver = true;
            // The 3000 ms hide time leaves room to catch the popup while it is still shrinking.
            dlg.Show("slide", "t", "c", 100, 300, 3000);
            Assert.True(Ui.PumpUntil(() => dlg.TaskbarState == SkinDlg.TaskbarStates.visible, 5000));
            Ui.Hover(dlg, new Point(100, 100));
            // Hovering holds the popup visible well past its 300 ms stay.
            Ui.Pump(1000);
            Assert.Equal(SkinDlg.TaskbarStates.visible, dlg.TaskbarState);

            Ui.MoveTo(new Point(0, 0));
            Assert.True(Ui.PumpUntil(() => dlg.TaskbarState == SkinDlg.TaskbarStates.disappearing, 5000));
            // Hovered while shrinking, it grows back and stays.
            Ui.Hover(dlg, new Point(100, dlg.Height - 5));
            Assert.True(Ui.PumpUntil(() => dlg.TaskbarState == SkinDlg.TaskbarStates.visible, 3000));
        }
    }

    [Fact]
    public void HoverAreasSetFlagsCursorAndFrames()
    {
        using (SkinDlg dlg = Ui.Popup("skin2"))
        {
            // The content's centre sets the content flag and shows the hand cursor.
            Ui.Hover(dlg, Centre(Ui.Get<Rectangle>(dlg, "RealContentRectangle")));
            Assert.True(Ui.Get<bool>(dlg, "bIsMouseOverContent"));
            Assert.Equal(Cursors.Hand, dlg.Cursor);

            // The point 333, 96 is on the size grip. It clears the content flag and shows the
            // diagonal resize cursor.
            Ui.Hover(dlg, new Point(333, 96));
            Assert.True(Ui.Get<bool>(dlg, "bIsMouseOverGrip"));
            Assert.False(Ui.Get<bool>(dlg, "bIsMouseOverContent"));
            Assert.Equal(Cursors.SizeNWSE, dlg.Cursor);

            // Title hits count only when the title is clickable.
            Ui.Hover(dlg, new Point(135, 44));
            Assert.False(Ui.Get<bool>(dlg, "bIsMouseOverTitle"));
            dlg.TitleClickable = true;
            Ui.Hover(dlg, new Point(136, 44));
            Assert.True(Ui.Get<bool>(dlg, "bIsMouseOverTitle"));

            Ui.Hover(dlg, new Point(356, 35));
            Assert.True(Ui.Get<bool>(dlg, "bIsMouseOverClose"));
            // After the pointer leaves and a 300 ms pump, all five hover flags are cleared.
            Ui.MoveTo(new Point(0, 0));
            Ui.Pump(300);
            foreach (string flag in new[] { "bIsMouseOverPopup", "bIsMouseOverClose", "bIsMouseOverTitle", "bIsMouseOverContent", "bIsMouseOverGrip" })
                Assert.False(Ui.Get<bool>(dlg, flag), flag);

            // The close button shows its pressed frame while the button is down on it.
            Ui.Hover(dlg, new Point(356, 35));
            Ui.Button(true);
            Ui.Pump(200);
            // While the button is held on the close button the press is recorded.
            Assert.True(Ui.Get<bool>(dlg, "bIsMouseDown"));
            Ui.Button(false);
        }
    }

    [Fact]
    public void CloseClickHidesAndRaisesCloseClick()
    {
        using (SkinDlg dlg = Ui.Popup("skin2"))
        {
            bool closed = false;
            // Records whether the popup was already hidden when CloseClick fired, so a true value
            // shows hiding comes first.
            dlg.CloseClick += delegate { closed = dlg.Visible == false; };
            // A click on a plain spot after a visit to the close button does not close.
            Ui.Hover(dlg, new Point(356, 35));
            Ui.Click(dlg, new Point(60, 100));
            Assert.False(closed);
            Assert.True(dlg.Visible);
            // Only a click on the close button itself closes the popup. The popup is then hidden
            // and in the hidden state.
            Ui.Click(dlg, new Point(356, 35));
            Assert.True(closed);
            Assert.Equal(SkinDlg.TaskbarStates.hidden, dlg.TaskbarState);
        }
    }

    [Theory]
    [InlineData("skin2", "skin2")]
    [InlineData("skin1", "You clicked content!")]
    public void ContentAndTitleClicks(string skin, string expected)
    {
        using (SkinDlg dlg = Ui.Popup(skin))
        {
            string content = null;
            int titles = 0;
            dlg.ContentClick += delegate(object o, ZClickEventArgs e) { content = e.ZData; };
            dlg.TitleClick += delegate { titles++; };
            Ui.Click(dlg, Centre(Ui.Get<Rectangle>(dlg, "RealContentRectangle")));
            Assert.Equal(expected, content);

            Rectangle title = Ui.Get<Rectangle>(dlg, "RealTitleRectangle");
            dlg.TitleClickable = true;
            Ui.Click(dlg, Centre(title));
            Assert.Equal(1, titles);
        }
    }

    [Fact]
    public void DragMovesTheWindowWithThePointer()
    {
        using (SkinDlg dlg = Ui.Popup("skin1"))
        {
            Point before = dlg.Location;
            string content = null;
            dlg.ContentClick += delegate(object o, ZClickEventArgs e) { content = e.ZData; };
            // A press that follows a visit to the content still drags; the release ends the drag.
            Ui.Hover(dlg, Centre(Ui.Get<Rectangle>(dlg, "RealContentRectangle")));
            // A press at 30, 30 dragged by -100, -80 moves the window by the same amount, and
            // raises no ContentClick.
            Ui.Drag(dlg, new Point(30, 30), new Size(-100, -80));
            Assert.Equal(new Point(before.X - 100, before.Y - 80), dlg.Location);
            Assert.Null(content);
            // The drag leaves no capture behind: the grip's press takes the pointer again, and a
            // release outside the window still resizes it.
            Ui.Drag(dlg, new Point(230, 134), new Size(50, 40));
            Assert.Equal(new Size(290, 190), dlg.Size);
        }
    }

    [Fact]
    public void AppearancePropertiesAreDrawn()
    {
        using (SkinDlg dlg = Ui.Popup("skin2", "center", "TITLE TEXT", ""))
        {
            // Renders the background into a bitmap and counts pixels that are strongly blue with
            // little red. Painting is done directly, so it does not depend on the window being on
            // screen.
            Func<int> bluePixels = () =>
            {
                using (Bitmap bmp = new Bitmap(dlg.Width, dlg.Height))
                using (Graphics g = Graphics.FromImage(bmp))
                {
                    Ui.Call(dlg, "OnPaintBackground", new PaintEventArgs(g, dlg.ClientRectangle));
                    int n = 0;
                    for (int x = 0; x < bmp.Width; x++)
                        for (int y = 0; y < bmp.Height; y++)
                            if (bmp.GetPixel(x, y).B > 200 && bmp.GetPixel(x, y).R < 100)
                                n++;
                    return n;
                }
            };
            // The default title colour draws no such pixels. Setting it to blue draws some, and an
            // empty title draws none again.
            Assert.Equal(0, bluePixels());
            dlg.NormalTitleColor = Color.Blue;
            Assert.Equal(Color.Blue, dlg.NormalTitleColor);
            Assert.True(bluePixels() > 0);
            dlg.TitleText = "";
            Assert.Equal(0, bluePixels());
        }
    }

    [Fact]
    public void CursorHelpersMoveAndClick()
    {
        using (SkinDlg dlg = Ui.Popup("skin2"))
        {
            bool closed = false;
            dlg.CloseClick += delegate { closed = true; };
            Point close = dlg.PointToScreen(new Point(356, 35));
            SkinDlg.MoveCursorToPoint(close.X - 1, close.Y);
            Ui.Pump(200);
            SkinDlg.MoveCursorToPoint(close.X, close.Y);
            Ui.Pump(200);
            // The cursor ends exactly on the close button.
            Assert.Equal(close, Cursor.Position);
            // DoMouseClick clicks wherever the cursor is, so here it presses the close button and
            // raises CloseClick.
            SkinDlg.DoMouseClick();
            Ui.Pump(400);
            Assert.True(closed);
        }
    }
}
