/*
 * Shows log entries in a list bound to a LogsViewModel. It clears the selection after each tap,
 * and as each LogObject row appears it passes that row to the view model's IsAddingLogsNeeded.
 */
using MobileFabric.Infrastructure.Interfaces;
using DorveNo.Common.CustomControls;
using DorveNo.ConnnectedCar.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveNo.ConnnectedCar.Views
{
    public partial class LogsPage : GenericPage, IView
    {
        public IViewModel ViewModel
        {
            get { return (IViewModel)BindingContext; }
            set { BindingContext = value; }
        }
        public LogsPage(LogsViewModel viewModel)
        {
            InitializeComponent();           
            ViewModel = viewModel;
            logList.ItemAppearing += LogList_ItemAppearing;
            logList.ItemSelected += LogList_ItemSelected;
        }

        private void LogList_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e != null && e.SelectedItem != null)                
            {
                // Setting SelectedItem to null raises ItemSelected again with a null item, which
                // the check above ignores, so rows never stay highlighted.
                logList.SelectedItem = null;
            }
        }

        private void LogList_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            // Rows that are not LogObject come out null from the as-cast and are skipped.
            var lastVisibleItem = e.Item as LogObject;
            if (lastVisibleItem != null)
            {
                (ViewModel as LogsViewModel).IsAddingLogsNeeded(lastVisibleItem);
            }
        }
    }
}
