/*
 * Starts the popup from the command line and keeps the process alive until the close button is
 * clicked. Up to four arguments (skin, action, title and content) each fall back to a default when
 * missing. The popup's title, content and close clicks are each written to the console.
 */
namespace TaskNotifier
{
    using System;
    using System.Windows.Forms;

    static class Program
    {
        /// <summary>
        /// TaskNotifier.exe [skin] [action] [title] [content]: shows the popup and runs until its
        /// close button is clicked.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            string skin = args.Length > 0 ? args[0] : "skin2";
            string action = args.Length > 1 ? args[1] : "center";
            string title = args.Length > 2 ? args[2] : "TaskNotifier";
            string content = args.Length > 3 ? args[3] : "You have a new message.";

            SkinDlg dlg = new SkinDlg();
            dlg.ContentClick += delegate(object o, ZClickEventArgs e) { Console.WriteLine("ContentClick: " + e.ZData); };
            dlg.TitleClick += delegate(object o, EventArgs e) { Console.WriteLine("TitleClick"); };
            dlg.CloseClick += delegate(object o, EventArgs e)
            {
                Console.WriteLine("CloseClick");
                Application.Exit();
            };
            dlg.TitleClickable = true;
            dlg.SetSkin(skin, true);
            dlg.Show(action, title, content, 500, 3000, 500);
            // Runs with no main form, so hiding or closing the popup does not end the loop. Only
            // the Application.Exit call in the CloseClick handler ends it.
            Application.Run();
        }
    }
}
