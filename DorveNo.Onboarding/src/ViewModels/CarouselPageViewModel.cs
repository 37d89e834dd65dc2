/*
 * Builds and drives an onboarding carousel that ends by navigating to the Login page. The
 * constructor first fills the text properties, from white-label landing pages for the Ellato app
 * or from translation keys otherwise. It then builds an ObservableCollection of CarouselItem pages
 * from those texts, with icons, span colours and page order chosen per app and label. For the
 * Ellato app with the Ellato label, the middle page is left out at first and inserted at index 1
 * only if an online assistance check reports it available. The NextScreen command moves
 * SelectedCarouselItem forward, whose setter keeps IsLastScreen in step; on the last page it
 * raises VideoStopped and navigates to Login.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using DorveNo.Common.Classes;
using DorveNo.Common.Converters;
using DorveNo.Common.Enums;
using DorveNo.Common.Interfaces;
using DorveNo.Onboarding.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using MobileFabric.Communication.Classes;
using MobileFabric.Infrastructure.Classes;
using MobileFabric.Infrastructure.Interfaces;
using Microsoft.Practices.Unity;
using System.Collections.ObjectModel;
using DorveNo.Operations.Assistance;

namespace DorveNo.Onboarding.ViewModels
{
    /// <summary>
    /// The carousel page view model.
    /// </summary>
    public class CarouselPageViewModel : MyViewModel, INavigated
    {
        /// <summary>
        /// Raised with null event args, and only from NextScreenExecute on the last page, just
        /// before navigating to Login. It is checked for subscribers first, so having none is fine.
        /// </summary>
        public event EventHandler VideoStopped;
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="CarouselPageViewModel"/> class.
        /// </summary>
        /// <param name="container">Container.</param>
        /// <param name="shellViewModel">Shell view model.</param>
        public CarouselPageViewModel(IUnityContainer container, IShellViewModel shellViewModel)
            : base(container, shellViewModel)
        {
            // Must run before any list building. LoadCarouselList and AddLastForAssist read the
            // Txt properties once, when they build spans and raw text, so text set later would not
            // reach the pages already built.
            SetUIText();
            // The assistance check runs only when the Ellato app also carries the Ellato white
            // label. Any other combination builds the list at once with the middle page forced on.
            if ((base.ShellViewModel.GetApplicationIdentifier() == (int)ApplicationIdentifiers.Ellato) &&
                ((ShellViewModel as IWhiteLabelSettings).WhiteLabelIdentifier == WhiteLabelIdentifiers.Ellato))
            {
                // For Ellato this builds the list without the middle page first, so the carousel
                // is never empty while the service answers.
                LoadAssist();
            }
            else
            {
                // The Guide app always gets all three pages. An Ellato app without the Ellato
                // label gets pages 1 and 2, because its third page is added only for that label.
                LoadCarouselList(true);
            }
        }

        /// <summary>
        /// Builds the list without the middle page, so Ellato starts with landing pages 0 and 2.
        /// When the device is online it also asks the assistance service whether to insert the
        /// middle page.
        /// </summary>
        void LoadAssist()
        {
            // Uses the Xamarin.Essentials connectivity state. Offline, the service is not called
            // and the carousel keeps two pages for good.
            if(Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                // The list exists before the asynchronous call starts, so the Insert in
                // AddLastForAssist always has a collection to work on.
                LoadCarouselList();
                // Passes an async body, two true flags, a callback that does nothing, and a
                // callback that shows the no-internet warning on the main thread through
                // Device.BeginInvokeOnMainThread.
                CallAuthorizedService(async () =>
                {
                    // When the service answers false, nothing changes and the carousel stays at
                    // two pages.
                    if (await AssistanceOperations.IsTTAvailable())
                    {
                        // Inserts into the existing collection instead of rebuilding it, so the
                        // selected first page and its object stay the same.
                        AddLastForAssist();
                    }
                }, true, true, (x) => { }, () => Device.BeginInvokeOnMainThread(() => ShellViewModel.ShowMessage(TranslatorManager.GetTranslation("Warning"), TranslatorManager.GetTranslation("NoInternetConnectionMessage"), "Ok")));
            }
            else
            {
                LoadCarouselList();
            }
        }

        /// <summary>
        /// Builds the same middle page that LoadCarouselList makes for Ellato when isTTActive is
        /// true: same texts, colours, icon index and raw text. Keep the two in step.
        /// </summary>
        void AddLastForAssist()
        {
            // Reads colours and icons from the shell's white-label settings. The constructor only
            // calls this path for the Ellato label, so the settings come from that label.
            var whiteLabelSettings = (ShellViewModel as IWhiteLabelSettings);
            // Turns the landing page icon value into an ImageSource. The converter gets no target
            // type, parameter or culture.
            var converter = new WhiteLabelImageToImageSourceConverter();
            var formattedString2 = new FormattedString();
            // The trailing space after part 1 separates it from part 2 on screen. Both spans use
            // the label's secondary text colour at size 18.
            formattedString2.Spans.Add(new Span { Text = TxtMessage2Part1 + " " , ForegroundColor = Color.FromHex(whiteLabelSettings.WhiteLabelSettings.global.secondaryText.color), FontSize = 18 });
            formattedString2.Spans.Add(new Span { Text = TxtMessage2Part2, ForegroundColor = Color.FromHex(whiteLabelSettings.WhiteLabelSettings.global.secondaryText.color), FontSize = 18 });
            // Part 3 is empty for Ellato, so this ends with a space after part 2, just like
            // rawText3 in LoadCarouselList.
            var rawText2 = TxtMessage2Part1 + " " + TxtMessage2Part2 + " " + TxtMessage2Part3;
            // Index 1 puts the page between landing pages 0 and 2, giving the order 0, 1, 2.
            // IsLastScreen changes only when SelectedCarouselItem is set, and the selection stays
            // on the first page, so it keeps its value.
            CarouselList.Insert(1, new CarouselItem 
            { 
                ParentViewModel = this,
                Icon = (ImageSource)converter.Convert(whiteLabelSettings.WhiteLabelSettings.landingPages.pages[1].icon, null, null, null),
                Title = TxtTitle2,
                FormattedString = formattedString2,
                RawText = rawText2
            });
        }

        /// <summary>
        /// Loads the carousel list.
        /// </summary>
        void LoadCarouselList(bool isTTActive = false)
        {
            // Also read on the Guide path: non-French Guide pages take their first three spans'
            // colour from these settings.
            var whiteLabelSettings = (ShellViewModel as IWhiteLabelSettings);
            var converter = new WhiteLabelImageToImageSourceConverter();
            //First Page
            var formattedString1 = new FormattedString();

            //Guide page with special color
            if (TranslatorManager.GetLanguage() == (int)DorveNo.Common.Settings.Languages.fr && base.ShellViewModel.GetApplicationIdentifier() == (int)ApplicationIdentifiers.Guide)
            {
                // French Guide alternates colours: parts 1 and 4 in the fixed hex colour #ffcc00,
                // parts 2, 3 and 5 in white.
                formattedString1.Spans.Add(new Span { Text = TxtMessage1Part1 + " ", ForegroundColor = Color.FromHex("#ffcc00"), FontSize = 18 });

                formattedString1.Spans.Add(new Span { Text = TxtMessage1Part2 + " ", ForegroundColor = Color.White, FontSize = 18 });
                formattedString1.Spans.Add(new Span { Text = TxtMessage1Part3, ForegroundColor = Color.White, FontSize = 18 });
                formattedString1.Spans.Add(new Span { Text = " " + TxtMessage1Part4, ForegroundColor = Color.FromHex("#ffcc00"), FontSize = 18 });
                formattedString1.Spans.Add(new Span { Text = " " + TxtMessage1Part5, ForegroundColor = Color.White, FontSize = 18 });
            }
            else
            {
                // Every case except French Guide shows parts 1 to 3 in the white label's secondary
                // text colour.
                formattedString1.Spans.Add(new Span { Text = TxtMessage1Part1 + " ", ForegroundColor = Color.FromHex(whiteLabelSettings.WhiteLabelSettings.global.secondaryText.color), FontSize = 18 });
                formattedString1.Spans.Add(new Span { Text = TxtMessage1Part2 + " ", ForegroundColor = Color.FromHex(whiteLabelSettings.WhiteLabelSettings.global.secondaryText.color), FontSize = 18 });
                formattedString1.Spans.Add(new Span { Text = TxtMessage1Part3, ForegroundColor = Color.FromHex(whiteLabelSettings.WhiteLabelSettings.global.secondaryText.color), FontSize = 18 });
                // Only the Guide app adds parts 4 and 5. In Ellato these parts are empty strings,
                // so leaving them out changes nothing visible.
                if (base.ShellViewModel.GetApplicationIdentifier() == (int)ApplicationIdentifiers.Guide)
                {
                    // Parts 4 and 5 keep the same fixed colours as in the French branch, so only
                    // parts 1 to 3 differ by language.
                    formattedString1.Spans.Add(new Span { Text = " " + TxtMessage1Part4, ForegroundColor = Color.FromHex("#ffcc00"), FontSize = 18 });
                    formattedString1.Spans.Add(new Span { Text = " " + TxtMessage1Part5, ForegroundColor = Color.White, FontSize = 18 });
                }
            }

            // Parts are joined with single spaces even when empty. For Ellato with part 1
            // "Hello", the result is "Hello" followed by four spaces.
            var rawText1 = TxtMessage1Part1 + " " + TxtMessage1Part2 + " " + TxtMessage1Part3 + " " + TxtMessage1Part4 + " " + TxtMessage1Part5;

            //Second page only when TT is active
            var formattedString2 = new FormattedString();

            // When false, formattedString2 stays empty, and no page below uses it.
            if (isTTActive)
            {
                // Ellato's middle page uses Message2 texts, which SetUIText fills from landing
                // page index 1.
                if (base.ShellViewModel.GetApplicationIdentifier() == (int)ApplicationIdentifiers.Ellato)
                {
                    // Ellato's middle page shows only Message2 parts 1 and 2. Part 3 is left out
                    // of the spans, though rawText3 still joins it.
                    formattedString2.Spans.Add(new Span { Text = TxtMessage2Part1 + " ", ForegroundColor = Color.FromHex(whiteLabelSettings.WhiteLabelSettings.global.secondaryText.color), FontSize = 18 });
                    formattedString2.Spans.Add(new Span { Text = TxtMessage2Part2, ForegroundColor = Color.FromHex(whiteLabelSettings.WhiteLabelSettings.global.secondaryText.color), FontSize = 18 });
                }
                else if (base.ShellViewModel.GetApplicationIdentifier() == (int)ApplicationIdentifiers.Guide)
                {
                    //Guide 2nd page
                    formattedString2.Spans.Add(new Span { Text = TxtWelcomePart1 + " ", ForegroundColor = Color.White, FontSize = 18 });
                    // Guide's middle page alternates white and #ffcc00 over Welcome parts 1 to 6.
                    // Part 2 gets no trailing space, so parts 2 and 3 run together unless the
                    // texts carry their own spacing.
                    formattedString2.Spans.Add(new Span { Text = TxtWelcomePart2, ForegroundColor = Color.FromHex("#ffcc00"), FontSize = 18 });
                    formattedString2.Spans.Add(new Span { Text = TxtWelcomePart3 + " ", ForegroundColor = Color.White, FontSize = 18 });
                    formattedString2.Spans.Add(new Span { Text = TxtWelcomePart4 + " ", ForegroundColor = Color.FromHex("#ffcc00"), FontSize = 18 });
                    formattedString2.Spans.Add(new Span { Text = TxtWelcomePart5 + " ", ForegroundColor = Color.White, FontSize = 18 });
                    formattedString2.Spans.Add(new Span { Text = TxtWelcomePart6, ForegroundColor = Color.FromHex("#ffcc00"), FontSize = 18 });
                }
            }

            // Built whatever isTTActive is: Guide's middle page and Ellato's third page use it.
            var rawText2 = TxtWelcomePart1 + " " + TxtWelcomePart2 + " " + TxtWelcomePart3 + " " + TxtWelcomePart4 + " " + TxtWelcomePart5 + " " + TxtWelcomePart6;

            //Third Page
            var formattedString3 = new FormattedString();
            // Ellato uses Welcome parts 1, 2, 5 and 6, which come from landing page index 2.
            // Parts 2, 5 and 6 are empty strings there.
            if (base.ShellViewModel.GetApplicationIdentifier() == (int)ApplicationIdentifiers.Ellato)
            {
                // Ellato skips Welcome parts 3 and 4 in the spans, yet rawText2 still includes
                // them.
                formattedString3.Spans.Add(new Span { Text = TxtWelcomePart1 + " ", ForegroundColor = Color.FromHex(whiteLabelSettings.WhiteLabelSettings.global.secondaryText.color), FontSize = 18 });
                formattedString3.Spans.Add(new Span { Text = TxtWelcomePart2 + " ", ForegroundColor = Color.FromHex(whiteLabelSettings.WhiteLabelSettings.global.secondaryText.color), FontSize = 18 });
                formattedString3.Spans.Add(new Span { Text = TxtWelcomePart5 + " ", ForegroundColor = Color.FromHex(whiteLabelSettings.WhiteLabelSettings.global.secondaryText.color), FontSize = 18 });
                formattedString3.Spans.Add(new Span { Text = TxtWelcomePart6, ForegroundColor = Color.FromHex(whiteLabelSettings.WhiteLabelSettings.global.secondaryText.color), FontSize = 18 });
            }
            else if (base.ShellViewModel.GetApplicationIdentifier() == (int)ApplicationIdentifiers.Guide)
            {
                // Guide's third page shows the Message2 parts, white, then #ffcc00, then white,
                // separated by leading spaces.
                formattedString3.Spans.Add(new Span { Text = TxtMessage2Part1, ForegroundColor = Color.White, FontSize = 18 });
                formattedString3.Spans.Add(new Span { Text = " " + TxtMessage2Part2, ForegroundColor = Color.FromHex("#ffcc00"), FontSize = 18 });
                formattedString3.Spans.Add(new Span { Text = " " + TxtMessage2Part3, ForegroundColor = Color.White, FontSize = 18 });
            }

            // For Ellato, Message2Part2 and Part3 are empty, so this ends with two spaces after
            // part 1.
            var rawText3 = TxtMessage2Part1 + " " + TxtMessage2Part2 + " " + TxtMessage2Part3;

            // Built in page order and then wrapped in a new ObservableCollection, so the page
            // order is fixed here.
            List<CarouselItem> list = new List<CarouselItem>();

            // This checks only the app, not the label. The Ellato label check comes at the third
            // page below.
            if (base.ShellViewModel.GetApplicationIdentifier() == (int)ApplicationIdentifiers.Ellato)
            {
                // Ellato icons come from landing page entries 0 to 2, in the same order as their
                // titles and texts.
                list.Add(new CarouselItem
                {
                    ParentViewModel = this,
                    Icon = (ImageSource)converter.Convert(whiteLabelSettings.WhiteLabelSettings.landingPages.pages[0].icon, null, null, null),
                    Title = TxtTitle1,
                    FormattedString = formattedString1,
                    RawText = rawText1
                });

                // The constructor passes true only for an Ellato app without the Ellato label. The
                // LoadAssist path passes false and may insert this page later.
                if (isTTActive)
                {
                    // Uses landing page index 1 for its icon, as AddLastForAssist does, so both
                    // ways of making the middle page look the same.
                    list.Add(new CarouselItem
                    {
                        ParentViewModel = this,
                        Icon = (ImageSource)converter.Convert(whiteLabelSettings.WhiteLabelSettings.landingPages.pages[1].icon, null, null, null),
                        Title = TxtTitle2,
                        FormattedString = formattedString2,
                        // Ellato's middle page shows the Message2 texts, which rawText3 joins.
                        RawText = rawText3
                    });
                }

                // An Ellato app without the Ellato label gets no third page, which matches
                // SetUIText leaving the page 2 texts unset for that label.
                if (whiteLabelSettings.WhiteLabelIdentifier == WhiteLabelIdentifiers.Ellato)
                {
                    // Reads landing page index 2, the same entry SetUIText used for TxtTitle3 and
                    // TxtWelcomePart1.
                    list.Add(new CarouselItem
                    {
                        ParentViewModel = this,
                        Icon = (ImageSource)converter.Convert(whiteLabelSettings.WhiteLabelSettings.landingPages.pages[2].icon, null, null, null),
                        Title = TxtTitle3,
                        FormattedString = formattedString3,
                        // Its third page shows the Welcome texts, which rawText2 joins.
                        RawText = rawText2
                    });
                }
            }
            else
            {
                // Guide app icons
                list.Add(new CarouselItem
                {
                    ParentViewModel = this,
                    Icon = ImageSource.FromFile("carouselIcon1.png"),
                    Title = TxtTitle1,
                    FormattedString = formattedString1,
                    RawText = rawText1
                });

                // The constructor always passes true for the Guide app, so it gets three pages:
                // icons 1, 2 and 3 in order.
                if (isTTActive)
                {
                    // Guide's middle page pairs the Welcome spans with rawText2. Ellato's middle
                    // page pairs Message2 spans with rawText3 instead.
                    list.Add(new CarouselItem
                    {
                        ParentViewModel = this,
                        Icon = ImageSource.FromFile("carouselIcon2.png"),
                        Title = TxtTitle2,
                        FormattedString = formattedString2,
                        RawText = rawText2
                    });
                }

                // Always added for non-Ellato apps, so their carousel never has fewer than two
                // pages.
                list.Add(new CarouselItem
                {
                    ParentViewModel = this,
                    Icon = ImageSource.FromFile("carouselIcon3.png"),
                    Title = TxtTitle3,
                    FormattedString = formattedString3,
                    RawText = rawText3
                });
            }

            // Replaces the whole collection through the property setter rather than changing the
            // old one in place.
            CarouselList = new ObservableCollection<CarouselItem>(list);

            // Set after CarouselList is assigned, so the setter compares against the new list. Two
            // pages, first selected: index 0 is not Count - 1 = 1, so IsLastScreen is false.
            SelectedCarouselItem = list.First();
        }

        /// <summary>
        /// Fills all page texts. Ellato reads them from white-label landing pages; Guide reads
        /// them from translation keys.
        /// </summary>
        void SetUIText()
        {
            // Only the Ellato app reads texts from white-label settings. Every other app id takes
            // the translation-key branch below.
            if (base.ShellViewModel.GetApplicationIdentifier() == (int)ApplicationIdentifiers.Ellato)
            {
                var whiteLabelSettings = (ShellViewModel as IWhiteLabelSettings);

                // Each link of the chain to the landing page list is checked, and an empty list is
                // refused too.
                if (whiteLabelSettings == null || whiteLabelSettings.WhiteLabelSettings == null
                    || whiteLabelSettings.WhiteLabelSettings.landingPages == null || whiteLabelSettings.WhiteLabelSettings.landingPages.pages == null
                    || whiteLabelSettings.WhiteLabelSettings.landingPages.pages.Count == 0)
                {
                    // Leaves every text property null. C# string concatenation treats null as
                    // empty, so the joins in LoadCarouselList still yield only the separating
                    // spaces.
                    return;
                }

                // Landing page titles and texts are translated through the white-label translator
                // rather than through fixed keys.
                TxtTitle1 = TranslatorManager.GetTranslationWhiteLabel(whiteLabelSettings.WhiteLabelSettings.landingPages.pages[0].title);
                TxtMessage1Part1 = TranslatorManager.GetTranslationWhiteLabel(whiteLabelSettings.WhiteLabelSettings.landingPages.pages[0].text);
                // Parts 2 to 5 are set empty so the joins and spans built from them add only
                // spaces.
                TxtMessage1Part2 = string.Empty;
                TxtMessage1Part3 = string.Empty;
                TxtMessage1Part4 = string.Empty;
                TxtMessage1Part5 = string.Empty;

                TxtTitle2 = TranslatorManager.GetTranslationWhiteLabel(whiteLabelSettings.WhiteLabelSettings.landingPages.pages[1].title);
                TxtMessage2Part1 = TranslatorManager.GetTranslationWhiteLabel(whiteLabelSettings.WhiteLabelSettings.landingPages.pages[1].text);
                TxtMessage2Part2 = string.Empty;
                TxtMessage2Part3 = string.Empty;

                // Page index 2 is read only for the Ellato label, matching the third page added
                // in LoadCarouselList.
                if (whiteLabelSettings.WhiteLabelIdentifier == WhiteLabelIdentifiers.Ellato)
                {
                    // Only the first Welcome part carries text for Ellato. The other five are
                    // emptied so the page 3 spans and rawText2 contain only that text plus spaces.
                    TxtTitle3 = TranslatorManager.GetTranslationWhiteLabel(whiteLabelSettings.WhiteLabelSettings.landingPages.pages[2].title);
                    TxtWelcomePart1 = TranslatorManager.GetTranslationWhiteLabel(whiteLabelSettings.WhiteLabelSettings.landingPages.pages[2].text);
                    TxtWelcomePart2 = string.Empty;
                    TxtWelcomePart3 = string.Empty;
                    TxtWelcomePart4 = string.Empty;
                    TxtWelcomePart5 = string.Empty;
                    TxtWelcomePart6 = string.Empty;
                }
            }
            else
            {
                //GUIDE APP
                TxtTitle1 = TranslatorManager.GetTranslation("Title1");
                // Guide splits page 1 into five translated parts so LoadCarouselList can colour
                // each one separately.
                TxtMessage1Part1 = TranslatorManager.GetTranslation("Message1Part1");
                TxtMessage1Part2 = TranslatorManager.GetTranslation("Message1Part2");
                TxtMessage1Part3 = TranslatorManager.GetTranslation("Message1Part3");
                TxtMessage1Part4 = TranslatorManager.GetTranslation("Message1Part4");
                TxtMessage1Part5 = TranslatorManager.GetTranslation("Message1Part5");

                TxtTitle2 = TranslatorManager.GetTranslation("Title2");
                TxtMessage2Part1 = TranslatorManager.GetTranslation("Message2Part1");
                TxtMessage2Part2 = TranslatorManager.GetTranslation("Message2Part2");
                TxtMessage2Part3 = TranslatorManager.GetTranslation("Message2Part3");

                // Welcome parts 1 to 6 feed Guide's middle page, and Message2 parts feed its third
                // page.
                TxtTitle3 = TranslatorManager.GetTranslation("Title3");
                TxtWelcomePart1 = TranslatorManager.GetTranslation("WelcomePart1");
                TxtWelcomePart2 = TranslatorManager.GetTranslation("WelcomePart2");
                TxtWelcomePart3 = TranslatorManager.GetTranslation("WelcomePart3");
                TxtWelcomePart4 = TranslatorManager.GetTranslation("WelcomePart4");
                TxtWelcomePart5 = TranslatorManager.GetTranslation("WelcomePart5");
                TxtWelcomePart6 = TranslatorManager.GetTranslation("WelcomePart6");
            }
        }
        #endregion

        #region ICommand properties

        /// <summary>
        /// Each read returns a new Command wrapping NextScreenExecute. The command has no
        /// can-execute check.
        /// </summary>
        public ICommand NextScreen
        {
            get { return new Command(NextScreenExecute); }
        }

        /// <summary>
        /// Example with three pages: at index 0 or 1 the next page is selected. At index 2
        /// VideoStopped is raised and the app goes to Login.
        /// </summary>
        async void NextScreenExecute()
        {
            //Navigate to next carousel item
            int currentPosition = CarouselList.IndexOf(SelectedCarouselItem);
            // If the selected item is not in the list, IndexOf gives -1, which is below Count - 1,
            // so the first page gets selected.
            if (currentPosition < CarouselList.Count - 1)
            {
                SelectedCarouselItem = CarouselList[currentPosition + 1];
            }
            else
            {
                //Stop video if needed
                if (VideoStopped != null) { VideoStopped(this, null); }
                // Leaving the last page does not change the selection. It only raises the event
                // and navigates to the Login view.
                ShellViewModel.NavigateToPage(typeof(Login), false, null, true);
            }
        }
        #endregion

        #region Abstract methods implementation

        /// <summary>
        /// Does nothing: all carousel content is built in the constructor, not from navigation
        /// parameters.
        /// </summary>
        public override void LoadData(NavigationParameters navigationParameters)
        {
        }

        /// <summary>
        /// Shows the same warning texts that the CallAuthorizedService callback in LoadAssist
        /// shows.
        /// </summary>
        public override async void ActionNoConnexionException()
        {
            await ShellViewModel.ShowMessage(TranslatorManager.GetTranslation("Warning"), TranslatorManager.GetTranslation("NoInternetConnectionMessage"), "Ok");
        }

        /// <summary>
        /// Service failures show a generic try-again message. The exception's details are not shown
        /// or used.
        /// </summary>
        public override async void ActionServiceException(ServiceException ex)
        {
            await ShellViewModel.ShowMessage(TranslatorManager.GetTranslation("Information"), TranslatorManager.GetTranslation("ErrorTryAgain"), "Ok");
        }

        /// <summary>
        /// Unhandled exceptions show the same message as service exceptions.
        /// </summary>
        public override async void ActionUnHandledException(Exception ex)
        {
            await ShellViewModel.ShowMessage(TranslatorManager.GetTranslation("Information"), TranslatorManager.GetTranslation("ErrorTryAgain"), "Ok");
        }

        #endregion

        #region INavigated implementation

        /// <summary>
        /// Runs each time the page is navigated to: first the inherited validity check, then a push
        /// notification subscription request.
        /// </summary>
        public void NavigatedTo(NavigationParameters navigationParameters)
        {
            CheckValidity();
            // Relies on the running Application implementing IPushNotificationApplication, since
            // the result of the cast is used directly.
            var app = Xamarin.Forms.Application.Current as IPushNotificationApplication;
            app.RaisePushNotificationSubscriptionRequest();
        }

        /// <summary>
        /// Nothing to undo on leaving: playback stop is signalled only through VideoStopped.
        /// </summary>
        public void NavigatedFrom()
        {
        }

        #endregion

        #region CarouselItem class

        /// <summary>
        /// Carousel item.
        /// </summary>
        public class CarouselItem : NotifyPropertyChangedViewModel, IParentViewModel
        {
            #region Variables declaration

            /// <summary>
            /// The backing fields are set once, when LoadCarouselList or AddLastForAssist create
            /// the item, and read through the properties below.
            /// </summary>
            ImageSource _icon;
            string _title;
            FormattedString _formattedString;
            string _rawText;
            /// <summary>
            /// Every item created in this class points back to its owning CarouselPageViewModel.
            /// </summary>
            BaseViewModel _parentViewModel;

            #endregion

            #region Setters and getters

            /// <summary>
            /// Gets or sets the icon.
            /// </summary>
            /// <value>The icon.</value>
            public ImageSource Icon
            {
                get { return _icon; }
                // Goes through the base class's SetField, like every setter of this item.
                set { SetField(ref _icon, value); }
            }

            /// <summary>
            /// Gets or sets the title.
            /// </summary>
            /// <value>The title.</value>
            public string Title
            {
                get { return _title; }
                set { SetField(ref _title, value); }
            }

            /// <summary>
            /// Gets or sets the formatted string.
            /// </summary>
            /// <value>The formatted string.</value>
            public FormattedString FormattedString
            {
                get { return _formattedString; }
                // Holds the coloured spans built in LoadCarouselList. An empty FormattedString is
                // possible, and then RawText alone carries the text.
                set { SetField(ref _formattedString, value); }
            }

            /// <summary>
            /// Gets or sets the raw text.
            /// </summary>
            /// <value>The raw text.</value>
            public string RawText
            {
                get { return _rawText; }
                // Plain joined text with a single space between parts. Empty parts still add their
                // separator, so Ellato values end in runs of spaces.
                set { SetField(ref _rawText, value); }
            }

            /// <summary>
            /// Gets or sets the parent view model.
            /// </summary>
            /// <value>The parent view model.</value>
            public BaseViewModel ParentViewModel
            {
                get { return _parentViewModel; }
                set { SetField(ref _parentViewModel, value); }
            }

            #endregion
        }

        #endregion

        #region Variables declaration

        /// <summary>
        /// Replaced whole by LoadCarouselList and changed in place only by the Insert in
        /// AddLastForAssist.
        /// </summary>
        ObservableCollection<CarouselItem> _carouselList;
        /// <summary>
        /// Written only by the SelectedCarouselItem setter.
        /// </summary>
        bool _isLastScreen;
        CarouselItem _selectedCarouselItem;
        int _selectedPosition;
        bool _areResourcesLoading;
        #region UI Text

        /// <summary>
        /// Filled by SetUIText. Under the Ellato app without the Ellato label, the title 3 and
        /// Welcome fields stay null.
        /// </summary>
        string _txtTitle1;
        string _txtMessage1Part1;
        string _txtMessage1Part2;
        string _txtMessage1Part3;
        string _txtMessage1Part4;
        string _txtMessage1Part5;

        string _txtTitle2;
        string _txtMessage2Part1;
        string _txtMessage2Part2;
        string _txtMessage2Part3;

        string _txtTitle3;
        string _txtWelcomePart1;
        string _txtWelcomePart2;
        string _txtWelcomePart3;
        string _txtWelcomePart4;
        string _txtWelcomePart5;
        string _txtWelcomePart6;
        #endregion

        #endregion

        #region Setters and getters 

        /// <summary>
        /// Gets or sets the carousel list.
        /// </summary>
        /// <value>The carousel list.</value>
        public ObservableCollection<CarouselItem> CarouselList
        {
            get { return _carouselList; }
            // Assigning a new list does not recompute IsLastScreen. That happens only when
            // SelectedCarouselItem is set next, as LoadCarouselList does right after.
            set { SetField(ref _carouselList, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is last screen.
        /// </summary>
        /// <value><c>true</c> if this instance is last screen; otherwise, <c>false</c>.</value>
        public bool IsLastScreen
        {
            get { return _isLastScreen; }
            // Always derived from the selection, so set SelectedCarouselItem rather than writing
            // this directly.
            set { SetField(ref _isLastScreen, value); }
        }

        public CarouselItem SelectedCarouselItem
        {
            get { return _selectedCarouselItem; }
            set
            { 
                // The field is set before IsLastScreen is worked out, so both reflect the same
                // item.
                SetField(ref _selectedCarouselItem, value);
                // True only when the item is at index Count - 1. Example: in a three-page list,
                // index 2 gives true and index 1 gives false. Null or an item outside the list
                // gives -1, which is false for any non-empty list.
                if (CarouselList != null && CarouselList.IndexOf(value) == (CarouselList.Count - 1))
                {
                    IsLastScreen = true;
                }
                else
                {
                    IsLastScreen = false;
                }
            }
        }

        /// <summary>
        /// Gets or sets the selected position.
        /// </summary>
        /// <value>The selected position.</value>
        public int SelectedPosition
        {
            get { return _selectedPosition; }
            set { SetField(ref _selectedPosition, value); }
        }

        public bool AreResourcesLoading
        {
            get { return _areResourcesLoading; }
            set { SetField(ref _areResourcesLoading, value); }
        }

        /// <summary>
        /// Title of the first page for both apps, from landing page 0 or from the Title1 key.
        /// </summary>
        public string TxtTitle1
        {
            get
            {
                return _txtTitle1;
            }
            set
            {
                SetField(ref _txtTitle1, value);
            }
        }

        /// <summary>
        /// For Ellato this is the only part of page 1 with text. For Guide it is the first of five
        /// coloured parts.
        /// </summary>
        public string TxtMessage1Part1
        {
            get
            {
                return _txtMessage1Part1;
            }
            set
            {
                SetField(ref _txtMessage1Part1, value);
            }
        }

        public string TxtMessage1Part2
        {
            get
            {
                return _txtMessage1Part2;
            }
            set
            {
                SetField(ref _txtMessage1Part2, value);
            }
        }

        public string TxtMessage1Part3
        {
            get
            {
                return _txtMessage1Part3;
            }
            set
            {
                SetField(ref _txtMessage1Part3, value);
            }
        }

        public string TxtMessage1Part4
        {
            get
            {
                return _txtMessage1Part4;
            }
            set
            {
                SetField(ref _txtMessage1Part4, value);
            }
        }

        public string TxtMessage1Part5
        {
            get
            {
                return _txtMessage1Part5;
            }
            set
            {
                SetField(ref _txtMessage1Part5, value);
            }
        }

        public string TxtTitle2
        {
            get
            {
                return _txtTitle2;
            }
            set
            {
                SetField(ref _txtTitle2, value);
            }
        }

        /// <summary>
        /// Feeds Ellato's middle page and Guide's third page, whose raw text rawText3 joins it with
        /// parts 2 and 3.
        /// </summary>
        public string TxtMessage2Part1
        {
            get
            {
                return _txtMessage2Part1;
            }
            set
            {
                SetField(ref _txtMessage2Part1, value);
            }
        }

        public string TxtMessage2Part2
        {
            get
            {
                return _txtMessage2Part2;
            }
            set
            {
                SetField(ref _txtMessage2Part2, value);
            }
        }

        public string TxtMessage2Part3
        {
            get
            {
                return _txtMessage2Part3;
            }
            set
            {
                SetField(ref _txtMessage2Part3, value);
            }
        }

        /// <summary>
        /// For Ellato, set only under the Ellato label, which is also the only case that adds a
        /// third page.
        /// </summary>
        public string TxtTitle3
        {
            get
            {
                return _txtTitle3;
            }
            set
            {
                SetField(ref _txtTitle3, value);
            }
        }

        /// <summary>
        /// Feeds Guide's middle page and Ellato's third page. rawText2 joins it with Welcome parts
        /// 2 to 6.
        /// </summary>
        public string TxtWelcomePart1
        {
            get
            {
                return _txtWelcomePart1;
            }
            set
            {
                SetField(ref _txtWelcomePart1, value);
            }
        }

        public string TxtWelcomePart2
        {
            get
            {
                return _txtWelcomePart2;
            }
            set
            {
                SetField(ref _txtWelcomePart2, value);
            }
        }

        public string TxtWelcomePart3
        {
            get
            {
                return _txtWelcomePart3;
            }
            set
            {
                SetField(ref _txtWelcomePart3, value);
            }
        }

        public string TxtWelcomePart4
        {
            get
            {
                return _txtWelcomePart4;
            }
            set
            {
                SetField(ref _txtWelcomePart4, value);
            }
        }

        public string TxtWelcomePart5
        {
            get
            {
                return _txtWelcomePart5;
            }
            set
            {
                SetField(ref _txtWelcomePart5, value);
            }
        }

        /// <summary>
        /// Ends rawText2 with no trailing space. For Guide its span uses the #ffcc00 colour.
        /// </summary>
        public string TxtWelcomePart6
        {
            get
            {
                return _txtWelcomePart6;
            }
            set
            {
                SetField(ref _txtWelcomePart6, value);
            }
        }
        #endregion
    }
}
