// Stands in for the framework's interfaces: the shell, views, view models, navigation callbacks and modules.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MobileFabric.Communication.Interfaces;
using MobileFabric.Infrastructure.Classes;
using Xamarin.Forms;

namespace MobileFabric.Infrastructure.Interfaces
{
    public interface IViewModel
    {
        IShellViewModel ShellViewModel { get; }
    }

    public interface IView
    {
        IViewModel ViewModel { get; set; }
    }

    public interface INavigated
    {
        void NavigatedTo(NavigationParameters navigationParameters);

        void NavigatedFrom();
    }

    public interface IAppModule
    {
        Type StartPage { get; }

        Type SecondaryStartPage { get; }

        IDictionary<string, object> Settings { get; }
    }

    public interface IShellViewModel
    {
        bool IsBusy { get; set; }
        PagesManager PagesManager { get; }
        ModulesManager ModulesManager { get; }
        IConnectivityService ConnectivityService { get; }
        Dictionary<string, object> ApplicationProperties { get; }

        Task ShowMessage(string title, string message, string cancel = "OK");
        void ShowOkCancelDialog(string title, string message, string okText, string cancelText, Action okAction = null);

        void NavigateToPage(Type page, bool isModal = false, NavigationParameters parameters = null, bool animated = true);
        void NavigateToPage(Type page, NavigationParameters navigationParameters, bool addToHistory = true, bool isRoot = false);
        void NavigateToPage(Page page, bool isModal = false, NavigationParameters parameters = null, bool animated = true);
        void NavigateToModulePage(string pageTypeName, bool modalview = false, NavigationParameters parameters = null, bool animated = true);
        void NavigateToModuleDetailPage(string pageTypeName);
        void NavigateToPrevious(bool isModal = false, NavigationParameters parameters = null, bool animated = true);
        void NavigateToHome();
        void NavigateToLogin();
        void SetRootPage(Type page, bool withNavigationPage = true);
        void SetRootPage(Page page, bool withNavigationPage = true);

        int GetApplicationIdentifier();
        object GetApplicationProperty(string key);
        void SetApplicationProperty(string key, object value);
        Task<T> LoadPersistentPropertyAsync<T>(string key, T defaultValue = default(T), bool secure = false);
        T LoadPersistentProperty<T>(string key, T defaultValue = default(T));
        Task SavePersistentPropertyAsync(string key, object value, bool secure = false);
        void SavePersistentProperty(string key, object value);

        T GetUser<T>();
        void SetUser<T>(T user);
        string GetUserToken(bool fromStorage = false);
        void SetUserToken(string token, bool persist = false);
        bool IsLoggedIn();
        void SetIsBusy(bool isBusy);
    }
}
