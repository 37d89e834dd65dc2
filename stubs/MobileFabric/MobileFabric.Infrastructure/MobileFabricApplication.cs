// Stands in for the framework's application base: the app-wide container and shell, and the start-up order.
using System;
using System.Linq;
using Microsoft.Practices.Unity;
using MobileFabric.Infrastructure.Interfaces;
using Xamarin.Forms;

namespace MobileFabric.Infrastructure.Classes
{
    public class MobileFabricApplication : Application
    {
        // Calls none of the start-up hooks; Run() does.
        public MobileFabricApplication(int applicationIdentifier, string applicationIdentifierString)
        {
            ApplicationIdentifier = applicationIdentifier;
            ApplicationIdentifierString = applicationIdentifierString;
            Instance = this;
        }

        internal static MobileFabricApplication Instance { get; private set; }

        public static IUnityContainer Container { get; private set; }

        public static IShellViewModel ShellViewModel { get; set; }

        internal int ApplicationIdentifier { get; }

        public string ApplicationIdentifierString { get; }

        public event EventHandler Resumed;

        // Creates the container, then RegisterTypes, RegisterShellViewModel, RegisterModules (each module is then
        // built once) and InitializeShell.
        public void Run()
        {
            Container = new UnityContainer();
            RegisterTypes();
            RegisterShellViewModel();
            var modulesManager = Container.Resolve<ModulesManager>();
            RegisterModules(modulesManager);
            foreach (var moduleInfo in modulesManager.ModulesInfo.ToArray())
                modulesManager.InstanciateAppModule(moduleInfo);
            InitializeShell();
        }

        public virtual void RegisterTypes()
        {
            Container.RegisterType<ModulesManager>(new ContainerControlledLifetimeManager());
            Container.RegisterType<PagesManager>(new ContainerControlledLifetimeManager());
            Container.RegisterType<ThemesManager>(new ContainerControlledLifetimeManager());
        }

        public virtual void RegisterShellViewModel()
        {
            Container.RegisterType<IShellViewModel, ShellViewModel>(new ContainerControlledLifetimeManager());
            ShellViewModel = Container.Resolve<IShellViewModel>();
        }

        public virtual void RegisterModules(ModulesManager modulesManager)
        {
        }

        public virtual void InitializeShell()
        {
        }

        protected override void OnResume()
        {
            Resumed?.Invoke(this, EventArgs.Empty);
        }
    }
}
