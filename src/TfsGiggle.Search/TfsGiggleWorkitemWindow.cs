/*
 * Defines the Visual Studio tool window that hosts TfsGiggleWorkitemControl, with its caption from
 * resources and the same bitmap settings as the other TfsGiggle panes.
 */
using System.Windows.Controls;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using TfsGiggle.Core;

namespace TfsGiggle.Search
{
    [Guid("d85737ff-22a4-4ca4-a532-44404bed7da2")]
    internal class TfsGiggleWorkitemWindow : ToolWindowPane
    {
        public TfsGiggleWorkitemWindow()
            : base(null)
        {
            this.Caption = Resources.WorkitemWindowTitle;
            this.BitmapResourceID = 301;
            this.BitmapIndex = 1;

            this.Content = new TfsGiggleWorkitemControl();
        }
    }
}
