/*
 * Builds the page top to bottom from one Screen: the untranslated title, the translated title, an
 * optional box label, one button per grid item, then each question's label followed by one button
 * per answer, all in a ScrollView. Each button's command captures its own item and calls
 * GridItemCommand or AnswerCommand only when tapped, so the view model can set both commands after
 * construction. The background comes from the screen, else from the white-label assistance
 * settings.
 */
using System.Windows.Input;
using DorveNo.Common.Classes;
using DorveNo.Common.Classes.Wizard;
using DorveNo.Common.CustomControls;
using DorveNo.Common.Interfaces;
using Xamarin.Forms;

namespace DorveNo.Assistance.Views
{
    /// <summary>
    /// One screen of the diagnosis wizard, built from its white-label Screen: the grid items and
    /// the questions' answers are buttons that run GridItemCommand / AnswerCommand with the
    /// tapped item; the view model decides where that leads.
    /// </summary>
    public class WizardScreen : GenericPage
    {
        /// <summary>
        /// Read at tap time, not when the buttons are built, so assigning it later still works;
        /// while it is null, taps do nothing.
        /// </summary>
        public ICommand GridItemCommand { get; set; }
        public ICommand AnswerCommand { get; set; }

        public WizardScreen(Screen screen, IWhiteLabelSettings wl)
        {
            NavigationPage.SetHasNavigationBar(this, false);
            // AssistanceTitle is used as given for both the page title and the first label, while
            // every other text goes through the white-label translator.
            Title = screen.AssistanceTitle;
            var layout = new StackLayout();
            layout.Children.Add(new Label { Text = screen.AssistanceTitle });
            layout.Children.Add(new Label { Text = TranslatorManager.GetTranslationWhiteLabel(screen.title) });
            // Only the box flag decides whether boxLabel is shown.
            if (screen.box)
                layout.Children.Add(new Label { Text = TranslatorManager.GetTranslationWhiteLabel(screen.boxLabel) });

            // A null grid or question list just leaves that section out; each loop variable is new
            // per pass, so every lambda keeps its own item.
            if (screen.grid != null)
                foreach (var item in screen.grid)
                    layout.Children.Add(new Xamarin.Forms.Button { Text = TranslatorManager.GetTranslationWhiteLabel(item.label), Command = new Command(() => GridItemCommand?.Execute(item)) });

            if (screen.questions != null)
                foreach (var question in screen.questions)
                {
                    layout.Children.Add(new Label { Text = TranslatorManager.GetTranslationWhiteLabel(question.label) });
                    // A question whose answers are null shows only its label.
                    if (question.answers != null)
                        foreach (var answer in question.answers)
                            layout.Children.Add(new Xamarin.Forms.Button { Text = TranslatorManager.GetTranslationWhiteLabel(answer.label), Command = new Command(() => AnswerCommand?.Execute(answer)) });
                }

            // The screen's own colour wins over the white-label one; when both are empty the page
            // keeps its default background.
            if (!string.IsNullOrEmpty(screen.backgroundColor))
                BackgroundColor = Color.FromHex(screen.backgroundColor);
            else if (!string.IsNullOrEmpty(wl?.WhiteLabelSettings?.assistance?.backgroundColor))
                BackgroundColor = Color.FromHex(wl.WhiteLabelSettings.assistance.backgroundColor);
            // Wrapping in a ScrollView lets a screen with many answers scroll instead of being
            // clipped.
            Content = new ScrollView { Content = layout };
        }
    }
}
