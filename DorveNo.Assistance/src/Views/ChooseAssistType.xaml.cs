/*
 * Hosts the assist-type choice page for a ChooseAssistTypeViewModel. When the white-label settings
 * ask for immediate assistance first, it preselects that option and swaps two grid blocks so the
 * immediate option is shown first.
 */
using System.Collections.Generic;
using System.Linq;
using DorveNo.Assistance.ViewModels;
using DorveNo.Common.CustomControls;
using DorveNo.Common.Interfaces;
using DorveNo.Common.Services;
using MobileFabric.Infrastructure.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveNo.Assistance.Views
{
    public partial class ChooseAssistType : GenericPage, IView
    {
        public ChooseAssistType(ChooseAssistTypeViewModel viewModel)
        {
            NavigationPage.SetHasNavigationBar(this, false);

            DependencyService.Get<IGoogleAnalyticsService>().RegisterScreen("Validation", typeof(ChooseAssistType).AssemblyQualifiedName);

            InitializeComponent();
            this.ViewModel = viewModel;

            // Must run after InitializeComponent, because it moves children of MainGrid that the
            // XAML creates.
            InversImmediateIfNeeded(viewModel);          
        }

        public IViewModel ViewModel
        {
            get { return (IViewModel)BindingContext; }
            set { BindingContext = value; }
        }

        private void InversImmediateIfNeeded(ChooseAssistTypeViewModel viewModel)
        {
            // If this flag is off, nothing is preselected and the XAML row order stays as it is.
            if  ((viewModel.ShellViewModel as IWhiteLabelSettings).WhiteLabelSettings.assistance.confirm.immediateAssistanceFirst)
            {
                viewModel.SelectImmediateAssistanceExecute();

                // inverser l'image et le texte de l'assistance immédiate
                // création de la liste des éléments que l'on va forcer dans une liste pour ne pas modifier celle que l'on va parcourir
                var childrenList = MainGrid.Children.ToList();
                // The preventive text is captured before any move; otherwise the row 5 query would
                // also pick up the image once it moves down to row 5.
                var preventiveChildren = childrenList.Where(child => Grid.GetRow(child) == 5).ToList();

                // image
                int row = 4;
                // Row is captured by the deferred Where, so each query filters on row's value when
                // its foreach runs. Rows shift bottom-up: image 4→5, text 3→4, border 2→3, then
                // preventive 5→2. Running 3 before 4 would move the text twice.
                IEnumerable<View> children = childrenList.Where(child => Grid.GetRow(child) == row);
                foreach (var child in children)
                {
                    Grid.SetRow(child, Grid.GetRow(child) + 1);
                }

                // texte "Assistance immédiate"
                row = 3;
                children = childrenList.Where(child => Grid.GetRow(child) == row);
                foreach (var child in children)
                {
                    Grid.SetRow(child, Grid.GetRow(child) + 1);
                }

                // bordure
                row = 2;
                children = childrenList.Where(child => Grid.GetRow(child) == row);
                foreach (var child in children)
                {
                    Grid.SetRow(child, Grid.GetRow(child) + 1);
                }

                // texte "Assistance préventive"
                row = 5;
                children = preventiveChildren;
                foreach (var child in children)
                {
                    Grid.SetRow(child, Grid.GetRow(child) - 3);
                }
            }
        }
    }
}
