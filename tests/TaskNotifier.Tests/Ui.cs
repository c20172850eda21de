/*
 * Drives SkinDlg under Mono on X11 the way the running program would. The static constructor sets
 * the process's main arguments so Application.StartupPath is the test folder, and opens the X
 * display used by the XTest calls. Popup, Click and Drag combine faked pointer events with message
 * pumping, so the form sees real input. Get, Set and Call reach private members by walking base
 * types. MessageBoxOf watches open forms from a timer to capture and close a modal box.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using TaskNotifier;

/// <summary>
/// Runs SkinDlg as the program does: from the folder of TaskNotifier.exe, with real X input.
/// </summary>
static class Ui
{
    /// <summary>
    /// "__Internal" resolves the symbol inside the running Mono runtime itself.
    /// </summary>
    [DllImport("__Internal")]
    static extern int mono_runtime_set_main_args(int argc, string[] argv);
    [DllImport("libX11.so.6")]
    static extern IntPtr XOpenDisplay(string name);
    [DllImport("libX11.so.6")]
    static extern int XFlush(IntPtr display);
    [DllImport("libXtst.so.6")]
    static extern int XTestFakeMotionEvent(IntPtr display, int screen, int x, int y, ulong delay);
    [DllImport("libXtst.so.6")]
    static extern int XTestFakeButtonEvent(IntPtr display, uint button, bool press, ulong delay);

    static readonly IntPtr display;
    public static readonly string ExeFolder = AppDomain.CurrentDomain.BaseDirectory;

    static Ui()
    {
        // Application.StartupPath, where the skins are looked for, is the folder of the process's exe.
        mono_runtime_set_main_args(1, new[] { Path.Combine(ExeFolder, "TaskNotifier.exe") });
        // A null name makes Xlib use the DISPLAY environment variable. The handle is kept for the
        // process's lifetime.
        display = XOpenDisplay(null);
    }

    public static SkinDlg Popup(string skin, string action = "center", string title = "Title", string content = "Content")
    {
        SkinDlg dlg = new SkinDlg();
        dlg.SetSkin(skin, true);
        dlg.Show(action, title, content, 500, 3000, 500);
        // Gives the form 300 ms of message pumping to appear and lay itself out before the tests
        // inspect it.
        Pump(300);
        return dlg;
    }

    public static void Pump(int ms)
    {
        PumpUntil(() => false, ms);
    }

    /// <summary>
    /// Pumps the message loop every 5 ms until done returns true (result true) or ms elapses
    /// (result false). Without pumping, the form would never handle the faked input.
    /// </summary>
    public static bool PumpUntil(Func<bool> done, int ms)
    {
        Stopwatch watch = Stopwatch.StartNew();
        while (!done())
        {
            if (watch.ElapsedMilliseconds > ms)
                return false;
            Application.DoEvents();
            Thread.Sleep(5);
        }
        return true;
    }

    public static T Get<T>(object o, string name)
    {
        return (T)Field(o, name).GetValue(o);
    }

    public static void Set(object o, string name, object value)
    {
        Field(o, name).SetValue(o, value);
    }

    static FieldInfo Field(object o, string name)
    {
        // Walks up the inheritance chain because GetField does not return private fields declared
        // on base classes.
        for (Type t = o.GetType(); t != null; t = t.BaseType)
        {
            FieldInfo f = t.GetField(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
            if (f != null)
                return f;
        }
        throw new MissingFieldException(name);
    }

    public static object Call(object o, string name, params object[] args)
    {
        for (Type t = o.GetType(); t != null; t = t.BaseType)
        {
            // Parameter types are taken from the arguments' runtime types to pick the overload.
            MethodInfo m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null,
                Array.ConvertAll(args, a => a.GetType()), null);
            if (m != null)
                return m.Invoke(o, args);
        }
        throw new MissingMethodException(name);
    }

    public static void MoveTo(Point screen)
    {
        // Screen -1 tells XTest to use the current screen. XFlush sends the event at once, since
        // nothing else would flush this display.
        XTestFakeMotionEvent(display, -1, screen.X, screen.Y, 0);
        XFlush(display);
    }

    public static void Button(bool press)
    {
        // Button 1 is the primary button.
        XTestFakeButtonEvent(display, 1, press, 0);
        XFlush(display);
    }

    /// <summary>
    /// Moves the pointer onto a point of the screen, so that the window there sees it arrive.
    /// </summary>
    public static void Hover(Point screen)
    {
        // Stepping one pixel off first makes sure a motion event arrives even if the pointer
        // already sits on the target.
        MoveTo(new Point(screen.X - 1, screen.Y - 1));
        Pump(100);
        MoveTo(screen);
        Pump(200);
    }

    public static void Hover(Form form, Point client)
    {
        Hover(form.PointToScreen(client));
    }

    public static void Click(Form form, Point client, int clicks = 1)
    {
        Click(form.PointToScreen(client), clicks);
    }

    public static void Click(Point screen, int clicks = 1)
    {
        Hover(screen);
        for (int i = 0; i < clicks; i++)
        {
            Button(true);
            Button(false);
        }
        Pump(300);
    }

    /// <summary>
    /// Presses at a point of the form, moves by offset and releases. The moves and the release
    /// come from another thread, since a caption drag holds the form's thread until the release.
    /// </summary>
    public static void Drag(Form form, Point client, Size offset, Action afterPress = null)
    {
        Point start = form.PointToScreen(client);
        Hover(start);
        // The mover waits 400 ms so the press is handled first, then moves in five steps and
        // releases. An offset of 50 goes 10, 20, 30, 40, 50.
        Thread mover = new Thread(() =>
        {
            Thread.Sleep(400);
            for (int i = 1; i <= 5; i++)
            {
                MoveTo(new Point(start.X + offset.Width * i / 5, start.Y + offset.Height * i / 5));
                Thread.Sleep(40);
            }
            Thread.Sleep(100);
            Button(false);
        });
        // The press comes from this thread before the mover starts, so every move follows it.
        Button(true);
        mover.Start();
        if (afterPress != null)
            afterPress();
        // Waits up to 5 s for the release, then pumps 400 ms more so the resize and redraw finish.
        PumpUntil(() => !mover.IsAlive, 5000);
        Pump(400);
    }

    /// <summary>
    /// Runs act and returns the text of the message box it shows, closing it; null for none.
    /// </summary>
    public static string MessageBoxOf(Action act)
    {
        string text = null;
        System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
        timer.Interval = 300;
        // Every 300 ms, looks for the message-box form by type name and reads its text from a
        // private field.
        timer.Tick += delegate
        {
            foreach (Form f in Application.OpenForms)
            {
                if (f.GetType().Name == "MessageBoxForm")
                {
                    text = Get<string>(f, "msgbox_text");
                    // BeginInvoke defers the close until the tick handler has returned.
                    f.BeginInvoke(new MethodInvoker(f.Close));
                    break;
                }
            }
        };
        timer.Start();
        // If act shows a modal box, its own message loop keeps the timer ticking until the box is
        // closed.
        act();
        Pump(400);
        timer.Dispose();
        return text;
    }
}
