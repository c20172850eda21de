namespace ExtendedWebBrowser2
{
    using System.Windows.Forms;

    /// <summary>
    /// A WebBrowser whose page can be zoomed.
    /// </summary>
    public class ExtendedWebBrowser : WebBrowser
    {
        /// <summary>
        /// Zooms the loaded page to percent, e.g. 127 for 127 %. Without a loaded page there is
        /// nothing to zoom.
        /// </summary>
        public void Zoom(int percent)
        {
            if (this.Document == null || this.Document.Body == null)
                return;
            this.Document.Body.Style = "zoom:" + percent + "%";
        }
    }
}
