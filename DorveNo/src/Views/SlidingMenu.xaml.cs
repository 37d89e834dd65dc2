/*
 * Side menu view. The constructor binds the given view model, adds iPhone X padding on iOS,
 * subscribes to the master-detail `IsPresentedChanged` event, and rebuilds `MenuItems` from
 * `MenuList`. Each item becomes a `FeedbackButton` wrapping a `BurgerMenuListItem` bound to that
 * item. Tapping a button records the item as `MenuSelected` and closes the menu.
 */
using MobileFabric.Infrastructure.Classes;
using MobileFabric.Infrastructure.Interfaces;
using MobileFabric.UI.CustomControls;
using System;
using DorveNo.Common.Classes;
using DorveNo.Common.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveNo.Views
{
	public partial class SlidingMenu : SlidingContentPanel, IView
	{
        /// <summary>
        /// The view model is stored as the `BindingContext`, so setting either one changes both.
        /// </summary>
        public IViewModel ViewModel
        {
            get { return (IViewModel)BindingContext; }
            set { BindingContext = value; }
        }

		public SlidingMenu (DorveNo.ViewModels.SlidingMenuViewModel viewModel)
		{
			InitializeComponent ();

            ViewModel = viewModel;

            if (Device.OS == TargetPlatform.iOS && DependencyService.Get<IDisplay>().isIPhoneX)
            {
                // Adds 32 units of top padding and 20 of bottom padding, only on iOS when the
                // display reports an iPhone X.
                menuGrid.Padding = new Thickness(0, 32, 0, 20);
            }

            MobileFabricApplication.ShellViewModel.PagesManager.MasterDetailPage.IsPresentedChanged += MasterDetailPage_IsPresentedChanged;

            // The container is cleared first, so it ends up holding exactly one button per
            // `MenuList` entry.
            MenuItems.Children.Clear();
            foreach (DorveNo.ViewModels.SlidingMenuViewModel.MenuItem item in viewModel.MenuList)
            {
                var stackLayout = new UserControls.BurgerMenuListItem { BindingContext = item };

                var innerStack = new FeedbackButton
                {
                    Content = stackLayout,
                    Command = new Command(() =>
                    {
                        // Selection is set before the menu is hidden. Each tap captures its own
                        // `item`, because a foreach variable is fresh on each iteration.
                        viewModel.MenuSelected = item;
                        var sharedViewModel = viewModel.ShellViewModel;
                        sharedViewModel.PagesManager.MasterDetailPage.IsPresented = false;
                    })
                };
                // `AutomationId` is the module's title when the item has a module, and `pageTitle`
                // otherwise.
                if (item.Module != null)
                {
                    innerStack.AutomationId = item.Module.Title;
                }
                else
                {
                    innerStack.AutomationId = item.pageTitle;
                }

                MenuItems.Children.Add(innerStack);
            }
        }

        void MasterDetailPage_IsPresentedChanged(object sender, EventArgs e)
        {
            if (MobileFabricApplication.ShellViewModel == null || MobileFabricApplication.ShellViewModel.PagesManager == null || MobileFabricApplication.ShellViewModel.PagesManager.MasterDetailPage == null)
            {
                return;
            }
        }
    }
}
