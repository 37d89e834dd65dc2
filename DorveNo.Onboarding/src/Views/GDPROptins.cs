/*
 * Shows the GDPR opt-in list with the navigation bar hidden and a highlight effect, resolved by
 * name, added to the list.
 */
using MobileFabric.Infrastructure.Interfaces;
using MobileFabric.UI.CustomControls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DorveNo.Onboarding.ViewModels;
using DorveNo.Common.Services;
using Microsoft.AppCenter.Analytics;
using System;

namespace DorveNo.Onboarding.Views
{
    [XamlCompilation(XamlCompilationOptions.Skip)]
    public partial class GDPROptins : ContentPageExtended, IView
    {
        public IViewModel ViewModel
        {
            get { return (IViewModel)BindingContext; }
            set
            {
                BindingContext = value;
            }
        }

        public GDPROptins(GDPROptinsViewModel viewModel)
        {
            NavigationPage.SetHasNavigationBar(this, false);
            InitializeComponent();
            ViewModel = viewModel;

            // On an iPhone X, the content is padded 32 at the top and 20 at the bottom. Other iOS
            // devices get no padding.
            if (Device.OS == TargetPlatform.iOS)
            {
                if (DependencyService.Get<IDisplay>().isIPhoneX)
                {
                    BackgroundColor = this.BackgroundColor;
                    this.Padding = new Thickness(0, 32, 0, 20);
                }
            }
            else
            {
                // The selection is cleared after each tap only on platforms other than iOS, so no
                // row stays highlighted. Setting SelectedItem to null raises ItemSelected again,
                // and that second call finds no selection and changes nothing.
                ListOptions.ItemSelected += ListOptions_ItemSelected;
            }

            ListOptions.Effects.Add(Effect.Resolve("MyEffects.ListViewHighlightEffect"));
        }

        void ListOptions_ItemSelected(Object sender, SelectedItemChangedEventArgs e)
        {
            if (e == null) return;
            if (((ListView)sender).SelectedItem != null)
            {
                ((ListView)sender).SelectedItem = null;
            }
        }

    }
}
