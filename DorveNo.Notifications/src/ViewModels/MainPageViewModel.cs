/*
 * Loads the notification history through the shell view model and exposes it grouped for binding.
 * LoadData runs the fetch inside CallAuthorizedService, sorts and groups the entries on a worker
 * thread, and replaces NotificationHistories as a whole. IsCallingWS is true for the duration of
 * the fetch. The two trailing callbacks show translated warnings on the main thread. BackCommand
 * hands navigation back to the shell.
 */
using MobileFabric.Infrastructure.Classes;
using MobileFabric.Infrastructure.Interfaces;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using DorveNo.Common.Classes;
using DorveNo.Common.Interfaces;
using DorveNo.DataTransferObjects.DTO;
using Xamarin.Forms;

namespace DorveNo.Notifications.ViewModels
{
    public class MainPageViewModel : MyViewModel, INavigated
    {
        private IWhiteLabelSettings _wlsvm;

        private bool _isCallingWS;
        
        /// <summary>
        /// The key is a nullable bool, so there can be up to three groups: true, false and null.
        /// </summary>
        private ObservableCollection<Grouping<bool?, NotificationHistoryDTO>> _notificationHistories;

        #region Properties

        /// <summary>
        /// Indicates if calls are made to the web service.
        /// </summary>
        public bool IsCallingWS
        {
            get { return _isCallingWS; }
            set { SetField(ref _isCallingWS, value, "IsCallingWS"); }
        }

        /// <summary>
        /// Command needed to navigate back to the previous page.
        /// </summary>
        public ICommand BackCommand
        {
            // Each read of the property builds a new Command instance.
            get { return new Command(BackExecute); }
        }

        public ObservableCollection<Grouping<bool?, NotificationHistoryDTO>> NotificationHistories
        {
            get { return _notificationHistories; }
            set { SetField(ref _notificationHistories, value, "NotificationHistories"); }
        }

        #endregion Properties
        
        public MainPageViewModel(Microsoft.Practices.Unity.IUnityContainer container, IShellViewModel shellViewModel, NavigationParameters navigationParameters = null) : base(container, shellViewModel)
        {
        }

        public override async void LoadData(NavigationParameters navigationParameters = null)
        {
            _wlsvm = this.ShellViewModel as IWhiteLabelSettings;

            CallAuthorizedService(async () =>
            {
                try
                {
                    IsCallingWS = true;
                    // A null result leaves NotificationHistories as it was, so the list keeps its
                    // previous contents.
                    var histo = await (this.ShellViewModel as INotificationHistory).GetNotificationHistory();

                    if (histo != null)
                    {
                        List<Grouping<bool?, NotificationHistoryDTO>> sorted = null;

                        // The sort and grouping run on a pool thread, and sorted is only read
                        // after the await completes.
                        await Task.Run(() =>
                        {
                            // GroupBy keeps the newest-first order inside each group, and groups
                            // appear in the order their key is first met. For example, entries
                            // dated 3 (unread), 2 (read) and 1 (unread) give [true: 3, 1] then
                            // [false: 2].
                            sorted = histo.OrderByDescending(push => push.CreationDate)
                                                     .GroupBy(push => push.UnRead)
                                                     .Select(pushGroup => new Grouping<bool?, NotificationHistoryDTO>(pushGroup.Key, pushGroup))
                                                     .ToList();
                        });

                        // Assigning a new collection raises one property change instead of one per
                        // added item.
                        NotificationHistories = new ObservableCollection<Grouping<bool?, NotificationHistoryDTO>>(sorted);
                    }
                }

                finally
                {
                    // The busy flag is reset even when the fetch or the sort throws.
                    IsCallingWS = false;

                }
            },
            true, true, ex =>
            {
                // Only exceptions whose message contains this substring produce a warning. Any
                // other exception is passed over without a message.
                if (ex.Message != null && ex.Message.Contains("cidos"))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        this.ShellViewModel.ShowMessage(TranslatorManager.GetTranslation("Warning"), TranslatorManager.GetTranslation("CidosMissing"), "Ok");
                    });
                }
            }, () =>
            {
                // ShowMessage touches the UI, so it is marshalled to the main thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    this.ShellViewModel.ShowMessage(TranslatorManager.GetTranslation("Warning"), TranslatorManager.GetTranslation("NoInternetConnectionMessage"), "Ok");
                });
            });
        }

        public void NavigatedTo(NavigationParameters navigationParameters = null)
        {
        }

        public void NavigatedFrom()
        {
        }

        public void BackExecute()
        {
            this.ShellViewModel.NavigateToPrevious();
        }
    }
}
