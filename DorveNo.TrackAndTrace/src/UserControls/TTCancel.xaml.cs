/*
 * Manages a free-text editor for a mission cancellation reason, using a localized hint as the
 * editor's own text. When the binding context changes, the hint is read from the white-label
 * settings and also becomes FreeTextCancelMission on the MainPageViewModel. Focusing clears the
 * hint, and leaving a blank editor puts it back. Any other text is copied into the view model.
 */
using System;
using System.Text;
using DorveNo.Common.Converters;
using DorveNo.Common.Interfaces;
using DorveNo.TrackAndTrace.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveNo.TrackAndTrace.UserControls
{
    public partial class TTCancel : ContentView
    {
        /// <summary>
        /// The hint text, refreshed on each binding context change and compared against the editor
        /// text to tell the hint from user input.
        /// </summary>
        private string _textFreeEntry;

        public TTCancel()
        {
            InitializeComponent();
            FreeEntryEditor.Focused += FreeEntryEditor_Focused;
            FreeEntryEditor.Unfocused += FreeEntryEditor_Unfocused;
        }
        private void FreeEntryEditor_Unfocused(object sender, FocusEventArgs e)
        {
            // Whitespace-only input counts as empty, so the hint is restored and the view model is
            // not updated here.
            if (string.IsNullOrEmpty(FreeEntryEditor.Text.Trim()))
            {
                FreeEntryEditor.Text = _textFreeEntry;
                return;
            }

            (this.BindingContext as MainPageViewModel).FreeTextCancelMission = FreeEntryEditor.Text;
        }
        private void FreeEntryEditor_Focused(object sender, FocusEventArgs e)
        {
            // For example, if the editor shows the hint, focusing empties it and the view model
            // receives "" rather than the hint.
            if (FreeEntryEditor.Text == _textFreeEntry)
            {
                FreeEntryEditor.Text = "";
                (this.BindingContext as MainPageViewModel).FreeTextCancelMission = FreeEntryEditor.Text;
                return;
            }

            (this.BindingContext as MainPageViewModel).FreeTextCancelMission = FreeEntryEditor.Text;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            _textFreeEntry = new IWhiteLabelMultiLanguageToStringConverter().Convert(((this.BindingContext as MainPageViewModel).ShellViewModel as IWhiteLabelSettings).WhiteLabelSettings.cancelMission.cancelReasonTextHolder, null, null, null) as string;
            (this.BindingContext as MainPageViewModel).FreeTextCancelMission = _textFreeEntry;
        }
    }
}
