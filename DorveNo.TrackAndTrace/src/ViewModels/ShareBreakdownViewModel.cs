/*
 * Lists three brand-configured breakdown messages, translated once in the constructor from the
 * white-label settings, and shares the one the member selects through the platform share service;
 * BackCommand returns to the previous page.
 */
using System.Collections.Generic;
using System.Windows.Input;
using DorveNo.Common.Classes;
using DorveNo.Common.Interfaces;
using DorveNo.Common.Services;
using Microsoft.Practices.Unity;
using MobileFabric.Infrastructure.Interfaces;
using Xamarin.Forms;

namespace DorveNo.TrackAndTrace.ViewModels
{
    /// <summary>
    /// The ready-made breakdown messages of the brand; picking one opens the share sheet with it.
    /// </summary>
    public class ShareBreakdownViewModel : MyViewModel
    {
        private string _selectedMessage;

        public List<string> Messages { get; }

        /// <summary>
        /// Set by the list's selection; a message shares it (the page then clears the selection).
        /// </summary>
        public string SelectedMessage
        {
            get { return _selectedMessage; }
            set
            {
                // The field is stored first; any non-empty value opens the share sheet, while null
                // or empty only clears it, which lets the page reset the selection without
                // sharing.
                SetField(ref _selectedMessage, value);
                if (!string.IsNullOrEmpty(value))
                {
                    DependencyService.Get<IShareService>().ShareText(value);
                }
            }
        }

        public ICommand BackCommand => new Command(BackExecute);

        public ShareBreakdownViewModel(IUnityContainer container, IShellViewModel shellViewModel) : base(container, shellViewModel)
        {
            // The shell view model is cast to IWhiteLabelSettings to read the shareBreakdown
            // section; the list always holds exactly three entries.
            var shareBreakdown = (ShellViewModel as IWhiteLabelSettings).WhiteLabelSettings.shareBreakdown;
            Title = TranslatorManager.GetTranslationWhiteLabel(shareBreakdown.title);
            Messages = new List<string>
            {
                TranslatorManager.GetTranslationWhiteLabel(shareBreakdown.breakdown1),
                TranslatorManager.GetTranslationWhiteLabel(shareBreakdown.breakdown2),
                TranslatorManager.GetTranslationWhiteLabel(shareBreakdown.breakdown3)
            };
        }

        public void BackExecute()
        {
            ShellViewModel.NavigateToPrevious();
        }
    }
}
