/*
 * Defines the Visual Studio tool window that hosts TfsGiggleChangesetControl, titled from
 * resources; its Guid attribute identifies this pane to the shell and must stay distinct from the
 * other panes' GUIDs.
 */
using System.Windows.Controls;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using TfsGiggle.Core;
using System.ServiceModel;
using System;

namespace TfsGiggle.Search
{
    [Guid("d85737ff-22a4-4ca4-a532-44404bed7da1")]
    internal class TfsGiggleChangesetWindow : ToolWindowPane
    {
        public TfsGiggleChangesetWindow()
            : base(null)
        {
            this.Caption = Resources.ChangesetWindowTitle;
            this.BitmapResourceID = 301;
            this.BitmapIndex = 1;

            this.Content = new TfsGiggleChangesetControl();
        }
    }
}
