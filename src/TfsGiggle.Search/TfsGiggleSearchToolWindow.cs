using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Windows;
using System.Windows.Controls;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using TfsGiggle.Core;
using EnvDTE;
using EnvDTE80;

namespace TfsGiggle.Search
{
    /// <summary>
    /// This class implements the tool window for search.
    /// </summary>
    [Guid("d85737ff-22a4-4ca4-a532-44404bed7da0")]
    internal class TfsGiggleSearchToolWindow : ToolWindowPane
    {
        /// <summary>
        /// Each pane type needs its own Guid; the changeset and workitem windows differ from this
        /// one only in the last digit.
        /// </summary>
        public TfsGiggleSearchToolWindow()
            : base(null)
        {
            this.Caption = Resources.ToolWindowTitle;
            // The bitmap used by the tab for this window
            this.BitmapResourceID = 301;
            // Index 1 picks the second image in strip 301; the other panes use the same pair.
            this.BitmapIndex = 1;
            // This is the user control hosted by the tool window; Note that, even if this class implements IDispose, we are
            // not calling Dispose on this object. This is because ToolWindowPane calls Dispose on 
            // the object returned by the Content property.
            this.Content = new TfsGiggleSearchControl();
        }
    }
}
