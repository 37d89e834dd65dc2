// Stands in for the framework's module registry, page bookkeeping and theme manager.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Practices.Unity;
using MobileFabric.Infrastructure.Interfaces;
using Xamarin.Forms;

namespace MobileFabric.Infrastructure.Classes
{
    public abstract class AppModule : IAppModule
    {
        protected AppModule(IUnityContainer container)
        {
        }

        public string Title { get; set; }

        public Type StartPage { get; set; }

        public Type SecondaryStartPage { get; set; }

        public string IconSource { get; set; }

        public IDictionary<string, object> Settings { get; } = new Dictionary<string, object>();
    }

    public class ModuleInfo
    {
        public ModuleInfo(Type moduleType)
        {
            ModuleType = moduleType;
        }

        public Type ModuleType { get; }

        internal IAppModule Instance { get; set; }
    }

    // Modules in registration order; each is built once through the container and then kept there as a singleton.
    public class ModulesManager
    {
        private readonly IUnityContainer _container;

        public ModulesManager(IUnityContainer container)
        {
            _container = container;
        }

        public List<ModuleInfo> ModulesInfo { get; } = new List<ModuleInfo>();

        public void RegisterModule(Type moduleType)
        {
            if (ModulesInfo.All(m => m.ModuleType != moduleType))
                ModulesInfo.Add(new ModuleInfo(moduleType));
        }

        public IAppModule InstanciateAppModule(ModuleInfo moduleInfo)
        {
            lock (moduleInfo)
            {
                if (moduleInfo.Instance == null)
                {
                    var module = _container.Resolve(moduleInfo.ModuleType);
                    _container.RegisterInstance(moduleInfo.ModuleType, module, new ContainerControlledLifetimeManager());
                    moduleInfo.Instance = (IAppModule)module;
                }
                return moduleInfo.Instance;
            }
        }
    }

    // Pages mirrors the NavigationPage's stack (index 0 = root); modal pages are kept apart, CurrentPage is the top one.
    public class PagesManager
    {
        private NavigationPage _navigationPage;

        internal readonly List<Page> ModalPages = new List<Page>();

        internal event EventHandler<NavigationEventArgs> PagePopped;

        internal event EventHandler PoppedToRoot;

        public List<Page> Pages { get; } = new List<Page>();

        public Page CurrentPage { get; set; }

        public MasterDetailPage MasterDetailPage { get; set; }

        public NavigationPage NavigationPage
        {
            get { return _navigationPage; }
            set
            {
                if (_navigationPage != null)
                {
                    _navigationPage.Popped -= OnPopped;
                    _navigationPage.PoppedToRoot -= OnPoppedToRoot;
                }
                _navigationPage = value;
                if (value != null)
                {
                    value.Popped += OnPopped;
                    value.PoppedToRoot += OnPoppedToRoot;
                }
            }
        }

        public void InitNavigation(MasterDetailPage masterDetailPage)
        {
            MasterDetailPage = masterDetailPage;
        }

        internal void Reset(Page root)
        {
            Pages.Clear();
            ModalPages.Clear();
            if (NavigationPage != null)
                Pages.AddRange(NavigationPage.Navigation.NavigationStack);
            else if (root != null)
                Pages.Add(root);
            CurrentPage = Pages.LastOrDefault();
        }

        private void OnPopped(object sender, NavigationEventArgs e)
        {
            PagePopped?.Invoke(this, e);
        }

        private void OnPoppedToRoot(object sender, NavigationEventArgs e)
        {
            PoppedToRoot?.Invoke(this, EventArgs.Empty);
        }
    }

    public class ThemesManager
    {
    }
}
