using System;
using System.Collections.ObjectModel;
using System.ServiceModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.VisualStudio.Shell;
using TfsGiggle.Core;

namespace TfsGiggle.Search
{
    /// <summary>
    /// Interaction logic for TfsGiggleSearchControl.xaml
    /// </summary>
    public partial class TfsGiggleSearchControl
    {
        public TfsGiggleSearchControl()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Holds the set of files retrieved as a part of a query
        /// </summary>
        private readonly ObservableCollection<TfsGiggleFile> _tfsGiggleFiles = new ObservableCollection<TfsGiggleFile>();

        /// <summary>
        /// Getter only over a readonly field, so bindings to this collection stay attached to one
        /// instance.
        /// </summary>
        public ObservableCollection<TfsGiggleFile> TfsGiggleFiles
        {
            get { return _tfsGiggleFiles; }
        }

        /// <summary>
        /// Handles when a user double clicks an item in the resultset list view
        /// </summary>
        protected void ListViewHandleDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Assumes the sender is a ListViewItem holding a file; any other content throws
                // InvalidCastException into the catch.
                var selectedItem = (TfsGiggleFile)((ListViewItem)sender).Content;
                // The file is identified by collection and Name, the same two fields its equality
                // uses.
                TfsGiggleSearchPackage.Instance.ShowFile(selectedItem.TeamProjectCollectionId, selectedItem.Name);
            }
            catch (Exception exception)
            {
                // Logged to the activity log and rethrown, so the error still reaches the caller.
                ActivityLog.LogError("Exception caught in TfsGiggle", exception.ToString());
                throw;
            }
        }
    }
}
