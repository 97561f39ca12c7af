using System;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.VisualStudio.Shell;
using TfsGiggle.Core;

namespace TfsGiggle.Search
{
    /// <summary>
    /// Interaction logic for TfsGiggleWorkitemControl.xaml
    /// </summary>
    public partial class TfsGiggleWorkitemControl
    {
        public TfsGiggleWorkitemControl()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Holds the set of work items retrieved as a part of a query
        /// </summary>
        private readonly ObservableCollection<TfsGiggleWorkitem> _tfsGiggleWorkitems = new ObservableCollection<TfsGiggleWorkitem>();

        public ObservableCollection<TfsGiggleWorkitem> TfsGiggleWorkitems
        {
            get { return _tfsGiggleWorkitems; }
        }

        /// <summary>
        /// Handles when a user double clicks an item in the resultset list view
        /// </summary>
        protected void ListViewHandleDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var selectedItem = (TfsGiggleWorkitem)((ListViewItem)sender).Content;

                TfsGiggleSearchPackage.Instance.ViewArtifact(selectedItem.TeamProjectCollectionId, selectedItem.Id, selectedItem.GetType());
            }
            catch (Exception exception)
            {
                ActivityLog.LogError("Exception caught in TfsGiggle", exception.ToString());
                throw;
            }
        }
    }
}
