// Stands in for the framework's view-model bases and navigation parameters.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Microsoft.Practices.Unity;
using MobileFabric.Communication.Classes;
using MobileFabric.Infrastructure.Interfaces;
using Newtonsoft.Json;

namespace MobileFabric.Infrastructure.Classes
{
    public class NavigationParameters
    {
        public Dictionary<string, object> Parameters { get; } = new Dictionary<string, object>();
    }

    public class NotifyPropertyChangedViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return false;
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            return true;
        }
    }

    public abstract class BaseViewModel : NotifyPropertyChangedViewModel, IViewModel
    {
        private string _title;

        protected BaseViewModel(IUnityContainer container, IShellViewModel shellViewModel)
        {
            Container = container;
            ShellViewModel = shellViewModel ?? this as IShellViewModel;
        }

        [JsonIgnore]
        public IShellViewModel ShellViewModel { get; }

        [JsonIgnore]
        public IUnityContainer Container { get; }

        public string Title
        {
            get { return _title; }
            set { SetField(ref _title, value); }
        }

        // Called by the navigation with the navigation's parameters once the view model's page is shown.
        public abstract void LoadData(NavigationParameters navigationParameters);

        public virtual void NavigatedTo(NavigationParameters navigationParameters)
        {
        }

        public virtual void NavigatedFrom()
        {
        }

        // Default handlers of CallAuthorizedService failures that the caller gave no handler for.
        public virtual void ActionNoConnexionException()
        {
        }

        public virtual void ActionServiceException(ServiceException ex)
        {
        }

        public virtual void ActionUnHandledException(Exception ex)
        {
        }

        // Runs a service call: offline -> the no-connection handler; a ServiceException -> the service handler
        // (else actionException, else ActionServiceException); any other exception -> actionException, else
        // ActionUnHandledException. The busy state is shown and hidden around it as asked.
        public async Task CallAuthorizedService(Func<Task> action, bool showLoading = true, bool hideLoading = true, Action<Exception> actionException = null, Action actionNoConnexion = null, Action<ServiceException> actionServiceException = null)
        {
            if (ShellViewModel?.ConnectivityService != null && !ShellViewModel.ConnectivityService.IsConnected())
            {
                if (actionNoConnexion != null)
                    actionNoConnexion();
                else
                    ActionNoConnexionException();
                return;
            }

            try
            {
                if (showLoading)
                    ShellViewModel?.SetIsBusy(true);
                await action();
            }
            catch (ServiceException se)
            {
                if (actionServiceException != null)
                    actionServiceException(se);
                else if (actionException != null)
                    actionException(se);
                else
                    ActionServiceException(se);
            }
            catch (Exception e)
            {
                if (actionException != null)
                    actionException(e);
                else
                    ActionUnHandledException(e);
            }
            finally
            {
                if (hideLoading)
                    ShellViewModel?.SetIsBusy(false);
            }
        }

        public Task CallAuthorizedService(Func<Task> action, bool networkImpactful, bool prioritary, Action callbackNoInternet)
        {
            return CallAuthorizedService(action, true, true, null, callbackNoInternet, null);
        }

        public Task CallAuthorizedService<T>(Func<T> action, bool showLoading = true, bool hideLoading = true, Action<Exception> actionException = null, Action actionNoConnexion = null, Action<ServiceException> actionServiceException = null)
        {
            return CallAuthorizedService(async () =>
            {
                if (action() is Task task)
                    await task;
            }, showLoading, hideLoading, actionException, actionNoConnexion, actionServiceException);
        }
    }
}
