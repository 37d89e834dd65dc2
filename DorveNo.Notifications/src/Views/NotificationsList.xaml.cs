/*
 * Code-behind for the notifications list page. The constructor hides the navigation bar, registers
 * the screen with the analytics service, builds the XAML and binds the given view model. It then
 * colours the list from the white-label settings. Selecting an item routes by its Type code to
 * another module's page and then calls UpdateNotificationReadStatus. The selection is always
 * cleared afterwards so the same row can be tapped again.
 */
using MobileFabric.Infrastructure.Classes;
using MobileFabric.Infrastructure.Interfaces;
using System;
using DorveNo.Common.CustomControls;
using DorveNo.Common.Services;
using DorveNo.DataTransferObjects.DTO;
using DorveNo.Notifications.ViewModels;
using DorveNo.Operations.Notifications;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveNo.Notifications.Views
{
    public partial class NotificationsList : GenericPage, IView
    {
        #region Properties

        /// <summary>
        /// There is no backing field. The property casts BindingContext each time it is read.
        /// </summary>
        public IViewModel ViewModel
        {
            get { return (IViewModel)BindingContext; }
            set { BindingContext = value; }
        }

        #endregion Properties
        public NotificationsList(MainPageViewModel viewModel)
        {
            NavigationPage.SetHasNavigationBar(this, false);
            DependencyService.Get<IGoogleAnalyticsService>().RegisterScreen("NotificationsList", typeof(NotificationsList).AssemblyQualifiedName);
            // This must run before notifList is used below, because that control is created here.
            InitializeComponent();
            ViewModel = viewModel;

            // This depends on ViewModel having been set on the line above, since the shell view
            // model is reached through BindingContext.
            this.notifList.BackgroundColor = Color.FromHex(((ViewModel.ShellViewModel as DorveNo.Common.Interfaces.IWhiteLabelSettings).WhiteLabelSettings.notification.messageBackgroundColor));
        }

        #region Events

        /// <summary>
        /// ItemSelected event of the Items list. Redirects to corresponding page.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // The empty catch swallows failures from navigation or from the status update. The
            // finally block still clears the selection.
            try
            {
                if (e == null)
                    return;

                // Clearing SelectedItem in finally raises ItemSelected again with a null item, and
                // this check makes that second call do nothing.
                if (((ListView)sender).SelectedItem != null)
                {
                    NotificationHistoryDTO model = (NotificationHistoryDTO)((ListView)sender).SelectedItem;
                    // Types 1 and 2 open the same profile page. Any other unlisted value navigates
                    // nowhere but still reaches the status update.
                    switch (model.Type)
                    {
                        case 1:
                            ViewModel.ShellViewModel.NavigateToModulePage("DorveNo.Profile.Views.MyProfile, DorveNo.Profile", false);
                            break;

                        case 2:
                            ViewModel.ShellViewModel.NavigateToModulePage("DorveNo.Profile.Views.MyProfile, DorveNo.Profile", false);
                            break;

                        case 3:
                            ViewModel.ShellViewModel.NavigateToModulePage("DorveNo.TrackAndTrace.Views.MainTabbedPage, DorveNo.TrackAndTrace", false);
                            break;

                        case 4:
                            NavigationParameters parameters = new NavigationParameters();
                            // AdditionalParameters are only forwarded when the item has them.
                            // Otherwise the page opens without parameters.
                            if (model.AdditionalParameters != null)
                            {
                                parameters.Parameters.Add("AdditionalParameters", model.AdditionalParameters);
                                ViewModel.ShellViewModel.NavigateToModulePage("DorveNo.Interventions.Views.MainPage, DorveNo.Interventions", false, parameters);
                            }
                            else
                                ViewModel.ShellViewModel.NavigateToModulePage("DorveNo.Interventions.Views.MainPage, DorveNo.Interventions", false);
                            break;

                        default:
                            break;
                    }

                    // This runs for every selected item, whatever its Type, after any navigation
                    // call has returned.
                    NotificationsOperations.UpdateNotificationReadStatus(ViewModel.ShellViewModel.GetUserToken(true), (int)model.Id);
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                ((ListView)sender).SelectedItem = null;
            }
        }

        #endregion Events
    }
}
