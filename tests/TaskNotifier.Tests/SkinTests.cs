/*
 * Checks how SkinDlg loads bitmap and folder skins, resizes through its grip, builds regions from
 * bitmaps and region files, and reads resources, all through the Ui helpers. Most checks read
 * private fields by name, so a renamed field in SkinDlg fails here with MissingFieldException
 * rather than at compile time. Popup shows the form and pumps messages first, and Drag sends real
 * X pointer input, so those tests need a live display. Expected sizes and positions come from the
 * skin files beside the test executable.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Resources;
using System.Windows.Forms;
using TaskNotifier;
using Xunit;

public class SkinTests
{
    static Win32.RGNRECT RectSkin(SkinDlg dlg)
    {
        // Reads the private region box by reflection. Its size tracks the region, not the form.
        return Ui.Get<Win32.RGNRECT>(dlg, "rectSkin");
    }

    [Theory]
    [InlineData("skin1", 240, 150, 220, 124, 16, 220, 8)]
    [InlineData("skin2", 373, 136, 323, 86, 18, 347, 26)]
    [InlineData("skin3", 302, 161, 262, 120, 16, 280, 57)]
    public void BitmapSkinsLoadFromTheResources(string skin, int w, int h, int gripX, int gripY, int closeW, int closeX, int closeY)
    {
        using (SkinDlg dlg = new SkinDlg())
        {
            // The skin is applied before any Show, so these checks see the state set by SetSkin
            // alone.
            dlg.SetSkin(skin, true);
            Assert.Equal(new Size(w, h), dlg.Size);
            Assert.Equal(new Size(w, h), dlg.BackgroundImage.Size);
            // rectSkin is the skinNrgn box, 30 px wider.
            Assert.Equal(w + 30, RectSkin(dlg).Width);
            Assert.Equal(h, RectSkin(dlg).Height);
            // The grip is always a 20x20 square placed per skin. The close button is a square of
            // side closeW.
            Assert.Equal(new Point(gripX, gripY), Ui.Get<Point>(dlg, "GripBitmapLocation"));
            Assert.Equal(new Size(20, 20), Ui.Get<Size>(dlg, "GripBitmapSize"));
            Assert.Equal(new Rectangle(closeX, closeY, closeW, closeW), Ui.Get<Rectangle>(dlg, "rectCloseBitmap"));
            Assert.False(Ui.Get<WebBrowser>(dlg, "extendedWebBrowser1").Visible);
        }
    }

    [Theory]
    [InlineData("door", 373, 294, 333, 266, 254, false)]
    [InlineData("stone", 484, 330, 484, 409, 279, true)]
    [InlineData("stargate", 372, 380, 372, 270, 320, true)]
    public void WebSkinsLoadFromTheSkinFolders(string skin, int w, int h, int rgnW, int gripX, int gripY, bool video)
    {
        using (SkinDlg dlg = Ui.Popup(skin))
        {
            DShowPlayer player = Ui.Get<DShowPlayer>(dlg, "dShowPlayer1");
            Assert.Equal(new Size(w, h), dlg.Size);
            Assert.NotNull(dlg.BackgroundImage);
            // Skins other than skin1-skin3 add 10 px of height to the region box.
            Assert.Equal(rgnW + 30, RectSkin(dlg).Width);
            Assert.Equal(h + 10, RectSkin(dlg).Height);
            Assert.Equal(new Point(gripX, gripY), Ui.Get<Point>(dlg, "GripBitmapLocation"));
            Assert.True(Ui.Get<WebBrowser>(dlg, "extendedWebBrowser1").Visible);
            Assert.Equal(video, player.Visible);
            // A video skin starts its player as soon as it is shown. Otherwise the player is never
            // started and stays in Init.
            Assert.Equal(video ? PlayState.Running : PlayState.Init, player.CurrentState);
            if (video)
            {
                // The player lies over the whole form, clipped by the video region.
                Assert.Equal(new Rectangle(0, 0, w, h), player.Bounds);
                Assert.Equal(w, player.RectVideo.Width);
                // The path is compared with forward slashes so that it matches Path.Combine on
                // this platform.
                Assert.Equal(Path.Combine(Ui.ExeFolder, "media", "fish.mpg"), dlg.ZMediaSource.Replace('\\', '/'));
            }
        }
    }

    [Fact]
    public void UnknownSkinHidesBrowserAndPlayer()
    {
        using (SkinDlg dlg = Ui.Popup("stone"))
        {
            // The stone is shown first, so both the browser and the player are visible before the
            // unknown name hides them.
            dlg.SetSkin("nosuch", true);
            Assert.Equal("nosuch", dlg.ZSkinName);
            Assert.False(Ui.Get<WebBrowser>(dlg, "extendedWebBrowser1").Visible);
            Assert.False(Ui.Get<DShowPlayer>(dlg, "dShowPlayer1").Visible);
        }
    }

    [Theory]
    [InlineData("skin1", 230, 134, 50, 40, 290, 190, 320, 190, 266, 157)]
    [InlineData("door", 276, 264, 100, 30, 473, 373, 452, 383, 337, 322)]
    public void GripResizesAndRedrawsTheSkin(string skin, int x, int y, int dx, int dy, int w, int h, int rsW, int rsH, int gripX, int gripY)
    {
        // Drag presses at (x, y), which the theory data places on the grip, and moves by (dx, dy).
        using (SkinDlg dlg = Ui.Popup(skin))
        {
            Ui.Drag(dlg, new Point(x, y), new Size(dx, dy));
            // skin1 follows the pointer; the door keeps its 373x294 ratio from the new width.
            Assert.Equal(new Size(w, h), dlg.Size);
            Assert.Equal(new Size(w, h), dlg.BackgroundImage.Size);
            // The region is scaled to the new size.
            Assert.Equal(rsW, RectSkin(dlg).Width);
            Assert.Equal(rsH, RectSkin(dlg).Height);
            Assert.Equal(new Point(gripX, gripY), Ui.Get<Point>(dlg, "GripBitmapLocation"));
            // The hover flag is cleared once the button is released.
            Assert.False(Ui.Get<bool>(dlg, "bIsMouseOverGrip"));
        }
    }

    [Fact]
    public void NullCloseImageKeepsTheCloseButton()
    {
        using (SkinDlg dlg = new SkinDlg())
        {
            dlg.SetSkin("skin2", true);
            dlg.SetCloseBitmap((Image)null, Color.Red, new Point(1, 1));
            // The rectangle is the one skin2 set (see the theory data), so a null image leaves the
            // close button where it was.
            Assert.Equal(new Rectangle(347, 26, 18, 18), Ui.Get<Rectangle>(dlg, "rectCloseBitmap"));
        }
    }

    static Bitmap Row(params Color[] pixels)
    {
        // Builds a 1-pixel-high strip with one pixel per given colour, left to right.
        Bitmap bmp = new Bitmap(pixels.Length, 1);
        for (int i = 0; i < pixels.Length; i++)
            bmp.SetPixel(i, 0, pixels[i]);
        return bmp;
    }

    [Fact]
    public void RegionsFromBitmapsHaveOneRectanglePerRun()
    {
        // t is the key colour and x is fully transparent black. Only pixels that differ from the
        // key enter the region.
        Color t = Color.FromArgb(255, 0, 255), x = Color.FromArgb(0, 0, 0);
        // Row(t, x, x, t, x) has non-key runs at x=1..2 and x=4, giving one scan rectangle per
        // run.
        RectangleF[] expected = { new RectangleF(1, 0, 2, 1), new RectangleF(4, 0, 1, 1) };
        using (SkinDlg dlg = new SkinDlg())
        using (Bitmap bmp = Row(t, x, x, t, x))
        {
            Assert.Equal(expected, dlg.Bmp2Rgn(bmp, t, 0).GetRegionScans(new Matrix()));
            // The private BitmapToRegion must give the same scans as the public Bmp2Rgn with zero
            // tolerance.
            Assert.Equal(expected, ((Region)Ui.Call(dlg, "BitmapToRegion", bmp, t)).GetRegionScans(new Matrix()));
        }
    }

    [Fact]
    public void ToleranceWidensTheKeyPerChannel()
    {
        Color key = Color.FromArgb(255, 0, 255);
        using (SkinDlg dlg = new SkinDlg())
        using (Bitmap bmp = Row(key, Color.FromArgb(248, 6, 250), Color.FromArgb(240, 0, 255)))
        {
            // With tolerance 10, (248,6,250) differs from the key by 7, 6 and 5, so it counts as
            // key. (240,0,255) differs by 15 in red, so only pixel 2 stays.
            Assert.Equal(new[] { new RectangleF(2, 0, 1, 1) }, dlg.Bmp2Rgn(bmp, key, 10).GetRegionScans(new Matrix()));
            // A negative tolerance is an exact match.
            Assert.Equal(new[] { new RectangleF(1, 0, 2, 1) }, dlg.Bmp2Rgn(bmp, key, -5).GetRegionScans(new Matrix()));
        }
    }

    [Fact]
    public void UnscaledRegionsSizeTheFormAndPlaceThePlayer()
    {
        using (SkinDlg dlg = new SkinDlg())
        {
            // A bare name is loaded as a resource and a full path as a file. Either way the form
            // takes the region's size.
            dlg._FileRes2Rgn("skin2rgn");
            Assert.Equal(new Size(373, 136), dlg.Size);
            dlg._FileRes2Rgn(Path.Combine(Ui.ExeFolder, "skins", "door", "door_skin.rgn"));
            Assert.Equal(new Size(333, 294), dlg.Size);

            // The stone's video box is 204x180; the player gets 20x10 more at the offset.
            dlg._FileRes2RgnVideo(Path.Combine(Ui.ExeFolder, "skins", "stone", "stone_video.rgn"), 50, 40);
            DShowPlayer player = Ui.Get<DShowPlayer>(dlg, "dShowPlayer1");
            Assert.Equal(new Rectangle(50, 40, 224, 190), player.Bounds);
            // The player's video rectangle widens along with its bounds.
            Assert.Equal(224, player.RectVideo.Width);
        }
    }

    [Fact]
    public void RegionDataIsReadAndDrawnTenARow()
    {
        string file = Path.GetTempFileName();
        // The bytes are arbitrary test data. The test checks only that they come back unchanged
        // and that they get drawn.
        byte[] bytes = { 32, 0, 0, 0, 1, 0, 0, 0, 0, 0, 7 };
        File.WriteAllBytes(file, bytes);
        using (SkinDlg dlg = new SkinDlg())
        using (Bitmap bmp = new Bitmap(400, 250))
        using (Graphics g = Graphics.FromImage(bmp))
        {
            RegionData data = dlg.ReadRegionData(file);
            Assert.Equal(bytes, data.Data);
            g.Clear(Color.White);
            dlg.DisplayRegionData(new PaintEventArgs(g, new Rectangle(0, 0, 400, 250)), bytes.Length, data);
            // Reports whether any pixel in the 25x16 cell at (x0, y0) is darker than mid-grey,
            // meaning text was drawn there.
            Func<int, int, bool> ink = (x0, y0) =>
            {
                for (int x = x0; x < x0 + 25; x++)
                    for (int y = y0; y < y0 + 16; y++)
                        if (bmp.GetPixel(x, y).R < 128)
                            return true;
                return false;
            };
            Assert.True(ink(290, 160));
            Assert.True(ink(20, 180));
            // The cell next to the inked one at (20,180) stays blank, so drawing stops after the
            // last byte.
            Assert.False(ink(50, 180));
        }
        // The temp file is deleted only after the dialog and graphics are disposed.
        File.Delete(file);
    }

    [Fact]
    public void ResourceStringsComeFromTheBaseFolder()
    {
        // Disposing the writer flushes strings.resources into the exe folder before the dialog
        // looks for it.
        using (ResourceWriter writer = new ResourceWriter(Path.Combine(Ui.ExeFolder, "strings.resources")))
            writer.AddResource("greeting", "hello");
        using (SkinDlg dlg = new SkinDlg())
        {
            Assert.Equal("hello", dlg.ReadResourceValue("strings", "greeting"));
            Assert.Null(dlg.ReadResourceValue("strings", "nosuch"));
            // A missing file gives an empty string, while a missing key in an existing file gives
            // null.
            Assert.Equal("", dlg.ReadResourceValue("nosuchfile", "greeting"));
        }
    }

    [Fact]
    public void FlushMemoryCollectsWithoutTheWindowsTrim()
    {
        using (SkinDlg dlg = new SkinDlg())
        {
            int collections = GC.CollectionCount(GC.MaxGeneration);
            dlg.FlushMemory();
            // A full collection must have run. This test asserts nothing about the Windows
            // working-set trim.
            Assert.True(GC.CollectionCount(GC.MaxGeneration) > collections);
        }
    }
}
