/*
 * Change-password page: its constructor hides the navigation bar, registers the screen with
 * analytics, builds the XAML, then binds the injected view model.
 */
using MobileFabric.Infrastructure.Interfaces;

using DorveNo.Common.CustomControls;
using DorveNo.Common.Services;
using DorveNo.Profile.ViewModels;

using Xamarin.Forms;

namespace DorveNo.Profile.Views;

public partial class ChangePassword : GenericPage, IView
{
    /// <summary>
    /// Stores nothing itself; it reads and writes BindingContext, so the getter's cast fails if
    /// BindingContext holds a non-IViewModel object.
    /// </summary>
    public IViewModel ViewModel
    {
        get { return (IViewModel)BindingContext; }
        set { BindingContext = value; }
    }

    public ChangePassword(ChangePasswordViewModel viewModel)
    {
        NavigationPage.SetHasNavigationBar(this, false);
        DependencyService.Get<IGoogleAnalyticsService>().RegisterScreen("Change Password", typeof(ChangePassword).AssemblyQualifiedName);
        InitializeComponent();
        ViewModel = viewModel;
    }
}
