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
    /// Interaction logic for TfsGiggleChangesetControl.xaml
    /// </summary>
    public partial class TfsGiggleChangesetControl
    {
        public TfsGiggleChangesetControl()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Holds the set of changesets retrieved as a part of a query
        /// </summary>
        private readonly ObservableCollection<TfsGiggleChangeset> _tfsGiggleChangesets = new ObservableCollection<TfsGiggleChangeset>();

        /// <summary>
        /// Getter only over a readonly field, so anything bound to this collection keeps seeing the
        /// same instance.
        /// </summary>
        public ObservableCollection<TfsGiggleChangeset> TfsGiggleChangesets
        {
            get { return _tfsGiggleChangesets; }
        }

        /// <summary>
        /// Handles when a user double clicks an item in the resultset list view
        /// </summary>
        protected void ListViewHandleDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Assumes the sender is a ListViewItem holding a changeset; anything else throws
                // InvalidCastException into the catch below.
                var selectedItem = (TfsGiggleChangeset)((ListViewItem)sender).Content;

                // The runtime type passed here is always TfsGiggleChangeset.
                TfsGiggleSearchPackage.Instance.ViewArtifact(selectedItem.TeamProjectCollectionId, selectedItem.Id, selectedItem.GetType());
            }
            catch (Exception exception)
            {
                // Logs to the Visual Studio activity log, then rethrows so the failure is not
                // hidden.
                ActivityLog.LogError("Exception caught in TfsGiggle", exception.ToString());
                throw;
            }
        }
    }
}
