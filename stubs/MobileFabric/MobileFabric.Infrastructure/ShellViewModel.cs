// Stands in for the framework's shell: navigation on a Xamarin.Forms NavigationPage stack and MasterDetailPage,
// session (application) properties, persistent properties, user and token, busy state and recorded dialogs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Microsoft.Practices.Unity;
using MobileFabric.Communication.Implementations;
using MobileFabric.Communication.Interfaces;
using MobileFabric.Infrastructure.Interfaces;
using Xamarin.Forms;

namespace MobileFabric.Infrastructure.Classes
{
    public class ShellViewModel : BaseViewModel, IShellViewModel
    {
        private const string UserTokenKey = "IdentityTokenKey";
        private const string UserKey = "User";
        private readonly PersistentStore _store = new PersistentStore();
        private readonly List<DialogRecord> _dialogs = new List<DialogRecord>();
        private readonly ConditionalWeakTable<object, object> _loaded = new ConditionalWeakTable<object, object>();
        private bool _isBusy;

        public ShellViewModel(IUnityContainer container, ModulesManager modulesManager, PagesManager pagesManager, ThemesManager themesManager)
            : base(container, null)
        {
            ModulesManager = modulesManager;
            PagesManager = pagesManager;
            PagesManager.PagePopped += OnPagePopped;
            PagesManager.PoppedToRoot += OnPoppedToRoot;
        }

        public ModulesManager ModulesManager { get; }

        public PagesManager PagesManager { get; }

        public IConnectivityService ConnectivityService { get; } = new ConnectivityService();

        public Dictionary<string, object> ApplicationProperties { get; } = new Dictionary<string, object>();

        public bool AllowNavigatingToSameAsCurrentPage { get; set; }

        // Path of the JSON file holding the persistent properties.
        public string PersistentStorePath => _store.FilePath;

        public bool IsBusy
        {
            get { return _isBusy; }
            set { SetField(ref _isBusy, value); }
        }

        // Every dialog shown, oldest first.
        public IReadOnlyList<DialogRecord> Dialogs
        {
            get { lock (_dialogs) return _dialogs.ToList(); }
        }

        public event EventHandler<DialogRecord> DialogShown;

        public override void LoadData(NavigationParameters navigationParameters)
        {
        }

        public void SetIsBusy(bool isBusy)
        {
            IsBusy = isBusy;
        }

        public int GetApplicationIdentifier()
        {
            return MobileFabricApplication.Instance?.ApplicationIdentifier ?? 0;
        }

        #region Dialogs

        public Task ShowMessage(string title, string message, string cancel = "OK")
        {
            var dialog = Record(new DialogRecord(title, message, false, null, cancel));
            Display(dialog, async page =>
            {
                await page.DisplayAlert(title, message, cancel);
                return true;
            });
            return dialog.Completion;
        }

        public void ShowOkCancelDialog(string title, string message, string okText, string cancelText, Action okAction = null)
        {
            var dialog = Record(new DialogRecord(title, message, true, okAction, okText, cancelText));
            Display(dialog, page => page.DisplayAlert(title, message, okText, cancelText));
        }

        // DialogShown handlers may answer the dialog at once; otherwise it goes to the page.
        private DialogRecord Record(DialogRecord dialog)
        {
            lock (_dialogs)
                _dialogs.Add(dialog);
            DialogShown?.Invoke(this, dialog);
            return dialog;
        }

        // Shows the alert on the current page, on the main thread when the platform has one; the answer given
        // there answers the record.
        private void Display(DialogRecord dialog, Func<Page, Task<bool>> show)
        {
            Page page = PagesManager.CurrentPage ?? Application.Current?.MainPage;
            if (dialog.IsAnswered || page == null)
                return;

            async void ShowOnPage()
            {
                bool accepted;
                try
                {
                    accepted = await show(page);
                }
                catch (Exception)
                {
                    return;
                }
                dialog.Answer(accepted);
            }

            try
            {
                Device.BeginInvokeOnMainThread(ShowOnPage);
            }
            catch (InvalidOperationException)
            {
                ShowOnPage();
            }
        }

        #endregion

        #region Properties, user and token

        public object GetApplicationProperty(string key)
        {
            lock (ApplicationProperties)
                return ApplicationProperties.TryGetValue(key, out object value) ? value : null;
        }

        public void SetApplicationProperty(string key, object value)
        {
            lock (ApplicationProperties)
                ApplicationProperties[key] = value;
        }

        public T LoadPersistentProperty<T>(string key, T defaultValue = default(T))
        {
            return _store.Load(key, defaultValue);
        }

        // Completes at once, so callers may block on .Result from any thread.
        public Task<T> LoadPersistentPropertyAsync<T>(string key, T defaultValue = default(T), bool secure = false)
        {
            try
            {
                return Task.FromResult(_store.Load(key, defaultValue));
            }
            catch (Exception e)
            {
                return Task.FromException<T>(e);
            }
        }

        public void SavePersistentProperty(string key, object value)
        {
            _store.Save(key, value);
        }

        public Task SavePersistentPropertyAsync(string key, object value, bool secure = false)
        {
            try
            {
                _store.Save(key, value);
                return Task.CompletedTask;
            }
            catch (Exception e)
            {
                return Task.FromException(e);
            }
        }

        public virtual T GetUser<T>()
        {
            return GetApplicationProperty(UserKey) is T user ? user : default(T);
        }

        public virtual void SetUser<T>(T user)
        {
            SetApplicationProperty(UserKey, user);
        }

        // The token lives in the "IdentityTokenKey" property; a token given is kept on the phone, a cleared one only with
        // persist. fromStorage falls back to the kept value.
        public string GetUserToken(bool fromStorage = false)
        {
            var token = GetApplicationProperty(UserTokenKey) as string;
            if (string.IsNullOrEmpty(token) && fromStorage)
            {
                token = LoadPersistentProperty<string>(UserTokenKey);
                if (!string.IsNullOrEmpty(token))
                    SetApplicationProperty(UserTokenKey, token);
            }
            return token;
        }

        public void SetUserToken(string token, bool persist = false)
        {
            SetApplicationProperty(UserTokenKey, token);
            if (persist || !string.IsNullOrEmpty(token))
                SavePersistentProperty(UserTokenKey, token);
        }

        public virtual bool IsLoggedIn()
        {
            return !string.IsNullOrEmpty(GetUserToken());
        }

        #endregion

        #region Navigation

        public virtual void NavigateToPage(Type page, bool isModal = false, NavigationParameters parameters = null, bool animated = true)
        {
            parameters = parameters ?? new NavigationParameters();
            Container.RegisterInstance(parameters);
            if (!AllowNavigatingToSameAsCurrentPage && PagesManager.CurrentPage?.GetType() == page)
                return;
            Push((Page)Container.Resolve(page), isModal, parameters, animated);
        }

        // isRoot: the page replaces the whole stack. addToHistory has no further effect.
        public void NavigateToPage(Type page, NavigationParameters navigationParameters, bool addToHistory = true, bool isRoot = false)
        {
            if (!isRoot)
            {
                NavigateToPage(page, false, navigationParameters, true);
                return;
            }
            navigationParameters = navigationParameters ?? new NavigationParameters();
            Container.RegisterInstance(navigationParameters);
            ReplaceRoot((Page)Container.Resolve(page), true, navigationParameters);
        }

        public void NavigateToPage(Page page, bool isModal = false, NavigationParameters parameters = null, bool animated = true)
        {
            Push(page, isModal, parameters ?? new NavigationParameters(), animated);
        }

        // pageTypeName is assembly-qualified; failing that the full name is looked up in the loaded assemblies.
        // An unknown page causes no navigation.
        public void NavigateToModulePage(string pageTypeName, bool modalview = false, NavigationParameters parameters = null, bool animated = true)
        {
            Type type = FindType(pageTypeName);
            if (type != null)
                NavigateToPage(type, modalview, parameters, animated);
        }

        // Shows the page as the Detail of the master/detail page (pushed when there is none).
        public void NavigateToModuleDetailPage(string pageTypeName)
        {
            Type type = FindType(pageTypeName);
            if (type == null)
                return;
            var masterDetail = PagesManager.MasterDetailPage;
            if (masterDetail == null)
            {
                NavigateToPage(type);
                return;
            }
            var parameters = new NavigationParameters();
            Container.RegisterInstance(parameters);
            var page = (Page)Container.Resolve(type);
            Leave(masterDetail.Detail);
            masterDetail.Detail = page;
            masterDetail.IsPresented = false;
            Arrive(page, parameters, true);
        }

        // The parameters go to the page that becomes current.
        public void NavigateToPrevious(bool isModal = false, NavigationParameters parameters = null, bool animated = true)
        {
            Page left;
            if (isModal)
            {
                if (PagesManager.ModalPages.Count == 0)
                    return;
                left = PagesManager.ModalPages.Last();
                PagesManager.ModalPages.RemoveAt(PagesManager.ModalPages.Count - 1);
                (Application.Current?.MainPage?.Navigation ?? left.Navigation).PopModalAsync(animated);
            }
            else
            {
                var navigationPage = PagesManager.NavigationPage;
                if (navigationPage == null || navigationPage.Navigation.NavigationStack.Count < 2)
                    return;
                left = navigationPage.CurrentPage;
                PagesManager.Pages.Remove(left);
                navigationPage.PopAsync(animated);
            }
            Leave(left);
            PagesManager.CurrentPage = PagesManager.ModalPages.LastOrDefault() ?? PagesManager.Pages.LastOrDefault();
            // Without parameters the page returned to gets the current navigation's instance, which the page left may have filled.
            Arrive(PagesManager.CurrentPage, parameters ?? Container.Resolve<NavigationParameters>(), false);
        }

        // Back to the first page of the stack.
        public virtual void NavigateToHome()
        {
            PagesManager.NavigationPage?.PopToRootAsync();
        }

        public virtual void NavigateToLogin()
        {
            SetUserToken(null, true);
        }

        public void SetRootPage(Type page, bool withNavigationPage = true)
        {
            var parameters = new NavigationParameters();
            Container.RegisterInstance(parameters);
            ReplaceRoot((Page)Container.Resolve(page), withNavigationPage, parameters);
        }

        // withNavigationPage wraps the page in a new NavigationPage; otherwise the page itself is the root
        // (a NavigationPage given here becomes the navigation stack).
        public void SetRootPage(Page page, bool withNavigationPage = true)
        {
            ReplaceRoot(page, withNavigationPage, new NavigationParameters());
        }

        private void ReplaceRoot(Page page, bool withNavigationPage, NavigationParameters parameters)
        {
            Leave(PagesManager.CurrentPage);
            Page root = withNavigationPage ? new NavigationPage(page) : page;
            PagesManager.NavigationPage = root as NavigationPage;
            Application.Current.MainPage = root;
            PagesManager.Reset(root);
            Arrive(PagesManager.CurrentPage, parameters, true);
        }

        private void Push(Page page, bool isModal, NavigationParameters parameters, bool animated)
        {
            if (!isModal && PagesManager.NavigationPage == null)
            {
                ReplaceRoot(page, true, parameters);
                return;
            }
            Leave(PagesManager.CurrentPage);
            if (isModal)
            {
                PagesManager.ModalPages.Add(page);
                (Application.Current?.MainPage?.Navigation ?? PagesManager.NavigationPage.Navigation).PushModalAsync(page, animated);
            }
            else
            {
                PagesManager.Pages.Add(page);
                PagesManager.NavigationPage.PushAsync(page, animated);
            }
            PagesManager.CurrentPage = page;
            Arrive(page, parameters, true);
        }

        // A pop the shell did not ask for (the back button): keep the pages in step and tell both view models; as
        // NavigateToPrevious, the page returned to gets the current navigation's parameters.
        private void OnPagePopped(object sender, NavigationEventArgs e)
        {
            if (!PagesManager.Pages.Remove(e.Page))
                return;
            Leave(e.Page);
            PagesManager.CurrentPage = PagesManager.ModalPages.LastOrDefault() ?? PagesManager.Pages.LastOrDefault();
            Arrive(PagesManager.CurrentPage, Container.Resolve<NavigationParameters>(), false);
        }

        private void OnPoppedToRoot(object sender, EventArgs e)
        {
            var left = PagesManager.CurrentPage;
            PagesManager.Reset(null);
            if (left != PagesManager.CurrentPage)
            {
                Leave(left);
                Arrive(PagesManager.CurrentPage, new NavigationParameters(), false);
            }
        }

        private void Leave(Page page)
        {
            (ViewModelOf(page) as INavigated)?.NavigatedFrom();
        }

        // LoadData runs on a forward navigation, and once for a view model first seen as a root; then NavigatedTo.
        private void Arrive(Page page, NavigationParameters parameters, bool forward)
        {
            var viewModel = ViewModelOf(page);
            if (viewModel == null)
                return;
            if (viewModel is BaseViewModel baseViewModel && (forward || !_loaded.TryGetValue(viewModel, out _)))
            {
                _loaded.AddOrUpdate(viewModel, null);
                baseViewModel.LoadData(parameters);
            }
            (viewModel as INavigated)?.NavigatedTo(parameters);
        }

        // The view model of what the page shows: a master/detail page or a NavigationPage stands for its visible page.
        private static object ViewModelOf(Page page)
        {
            while (page != null)
            {
                if (page is IView view)
                    return view.ViewModel;
                if (page is MasterDetailPage masterDetail && masterDetail.Detail != null)
                    page = masterDetail.Detail;
                else if (page is NavigationPage navigationPage && navigationPage.CurrentPage != null)
                    page = navigationPage.CurrentPage;
                else
                    return page.BindingContext;
            }
            return null;
        }

        private static Type FindType(string name)
        {
            Type type = null;
            try
            {
                type = Type.GetType(name, false);
            }
            catch (Exception)
            {
            }
            if (type != null)
                return type;
            string fullName = name.Split(',')[0].Trim();
            return AppDomain.CurrentDomain.GetAssemblies()
                .Select(a => a.GetType(fullName, false))
                .FirstOrDefault(t => t != null);
        }

        #endregion
    }
}
