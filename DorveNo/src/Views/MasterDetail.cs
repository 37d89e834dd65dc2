/*
 * Sets up the app's master-detail shell. The constructor hides the navigation bar and hands this
 * page to the shell view model's pages manager for navigation. It then resolves the sliding menu
 * from the Unity container as Master and picks the Detail page from the application and
 * white-label identifiers. Each time the page appears, the menu's view model selects its first
 * item, with its _loading flag raised around that assignment.
 */
using MobileFabric.UI.CustomControls;
using Microsoft.Practices.Unity;
using MobileFabric.Infrastructure.Interfaces;
using DorveNo.Map.Views;
using System.Linq;
using DorveNo.ViewModels;
using DorveNo.Common.Interfaces;
using DorveNo.Common.Enums;
using Xamarin.Forms.Xaml;
using DorveNo.Common.Resources;
using Xamarin.Forms;

namespace DorveNo.Views
{
    public partial class MasterDetail : MasterDetailPageExtended
    {
        IShellViewModel _shellViewModel;
        public MasterDetail(IUnityContainer container, IShellViewModel shellViewModel) : base()
        {
            NavigationPage.SetHasNavigationBar(this, false);
            InitializeComponent();

            _shellViewModel = shellViewModel;
            shellViewModel.PagesManager.InitNavigation(this);

            // Master comes from the container, so SlidingMenu gets its dependencies from the same
            // registrations.
            Master = container.Resolve<SlidingMenu>();

            // set Detail
            if (shellViewModel.GetApplicationIdentifier() == 0)
            {
                // Detail is set here only when the application identifier is 0; a view model
                // without IWhiteLabelSettings gets BellelioWeb.
                var _whiteLabel = (shellViewModel as IWhiteLabelSettings);
                if (_whiteLabel != null && _whiteLabel.WhiteLabelIdentifier == WhiteLabelIdentifiers.Bresil)
                {
                    Detail = container.Resolve(typeof(MainPage)) as Page;
                }
                else Detail = container.Resolve(typeof(BellelioWeb)) as Page;
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (Master != null)
            {
                var menu = (Master as SlidingMenu).BindingContext as SlidingMenuViewModel;
                menu._loading = true;
                // An empty MenuList gives null here, so no item is selected.
                menu.MenuSelected = menu.MenuList.FirstOrDefault();
                menu._loading = false;
            }
        }
    }
}
