/*
 * Keeps the report for the detail page and decides where back leads. LoadData must run first: it
 * sets both the report and the notification flag, and until then back goes to the previous page.
 */
using System.Windows.Input;
using Microsoft.Practices.Unity;
using MobileFabric.Infrastructure.Classes;
using MobileFabric.Infrastructure.Interfaces;
using Xamarin.Forms;
using DorveNo.Common.Classes;
using DorveNo.DataTransferObjects.DTO.Travel.Hozint;

namespace DorveNo.Hozint.ViewModels
{
    /// <summary>
    /// One travel risk report, given as the "report" navigation parameter; "FromNotif" marks a
    /// report opened from a push notification, which goes home on back.
    /// </summary>
    public class ReportDetailsViewModel : MyViewModel
    {
        Report _report;
        bool _fromNotif;

        public Report Report
        {
            get { return _report; }
            set { SetField(ref _report, value); }
        }

        /// <summary>
        /// A new Command is built on each read; it holds no state, so this is harmless.
        /// </summary>
        public ICommand BackCommand { get { return new Command(BackExecute); } }

        public ReportDetailsViewModel(IUnityContainer container, IShellViewModel shellViewModel) : base(container, shellViewModel)
        {
        }

        public override void LoadData(NavigationParameters navigationParameters)
        {
            // A missing key leaves Report unchanged; a value that is not a Report sets it to null.
            if (navigationParameters.Parameters.ContainsKey("report"))
                Report = navigationParameters.Parameters["report"] as Report;
            // The short-circuit avoids reading a missing key; a value present but not a bool
            // throws on the cast.
            _fromNotif = navigationParameters.Parameters.ContainsKey("FromNotif") && (bool)navigationParameters.Parameters["FromNotif"];
        }

        private void BackExecute()
        {
            if (_fromNotif)
                ShellViewModel.NavigateToHome();
            else
                ShellViewModel.NavigateToPrevious();
        }
    }
}
