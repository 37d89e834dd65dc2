/*
 * Code-behind for a page that shows an incident's media as a tappable four-column grid, a
 * free-text editor and two slide-up popups. The constructor binds a MainPageViewModel, subscribes
 * to its three events and builds the grid. The reload event rebuilds the grid from the view
 * model's Pictures. The editor starts with a white-label placeholder text, and the focus handlers
 * compare against it to set the view model's Focused flag. One _animationStarted flag is shared by
 * both popup handlers, so while either popup animates, a request to open or close the other is
 * dropped rather than queued.
 */
using FFImageLoading.Forms;
using System;
using System.Threading.Tasks;
using DorveNo.Assistance.ViewModels;
using DorveNo.Common.Converters;
using DorveNo.Common.CustomControls;
using DorveNo.Common.Interfaces;
using DorveNo.DataTransferObjects;
using DorveNo.DataTransferObjects.DTO;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveNo.Assistance.Views
{
    public partial class IncidentPicturePage : GenericPage, MobileFabric.Infrastructure.Interfaces.IView
    {
        /// <summary>
        /// Set while a popup animation runs and cleared when it ends. Both popup handlers check it
        /// and do nothing while it is set.
        /// </summary>
        private bool _animationStarted = false;

        /// <summary>
        /// Localized placeholder from the white-label settings. The focus handlers compare the
        /// editor text against this exact string.
        /// </summary>
        private string _textFreeEntry;

        public MobileFabric.Infrastructure.Interfaces.IViewModel ViewModel
        {
            get => (MobileFabric.Infrastructure.Interfaces.IViewModel)this.BindingContext;
            set => this.BindingContext = value;
        }

        public IncidentPicturePage(MainPageViewModel viewModel)
        {
            InitializeComponent();
            ViewModel = viewModel;
            viewModel.ShowAddMediaPopUpExecuted += ViewModel_ShowAddMediaPopUpExecuted;
            viewModel.ShowPreviewPopUpExecuted += ViewModel_ShowPreviewPopUpExecuted;
            viewModel.ReloadPictureVideoDisplay += ViewModel_ReloadPictureVideoDisplay;
            var converter = new IWhiteLabelMultiLanguageToStringConverter();
            // The converter gets no target type, parameter or culture, and its result is cast with
            // as, so a non-string result leaves the placeholder null.
            _textFreeEntry = converter.Convert((viewModel.ShellViewModel as IWhiteLabelSettings).WhiteLabelSettings.assistance.additionalInformationText, null, null, null) as string;
            // Shown only until OnAppearing replaces it with the view model's stored text.
            FreeEntryEditor.Text = _textFreeEntry;
            FreeEntryEditor.Focused += FreeEntryEditor_Focused;
            FreeEntryEditor.Unfocused += FreeEntryEditor_Unfocused;
            // The grid is built here once and again on each ReloadPictureVideoDisplay event.
            LoadPictureDisplay();
        }

        private void ViewModel_ReloadPictureVideoDisplay(object sender, EventArgs e)
        {
            LoadPictureDisplay();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Runs after the constructor, so on each appearance the stored additional information
            // text replaces the placeholder set there.
            FreeEntryEditor.Text = (ViewModel as MainPageViewModel).AdditionalLocationInformation;
        }

        private void FreeEntryEditor_Unfocused(object sender, FocusEventArgs e)
        {
            // Text that is only whitespace counts as empty: the placeholder is put back and the
            // view model's Focused flag is cleared.
            if (string.IsNullOrEmpty(FreeEntryEditor.Text.Trim()))
            {
                FreeEntryEditor.Text = _textFreeEntry;
                (ViewModel as MainPageViewModel).Focused = false;
            }
        }

        private void FreeEntryEditor_Focused(object sender, FocusEventArgs e)
        {
            // Only focusing the untouched placeholder sets Focused; focusing text the user already
            // typed leaves the flag as it is.
            if (FreeEntryEditor.Text == _textFreeEntry)
            {
                (ViewModel as MainPageViewModel).Focused = true;
            }
        }

        protected override bool OnBackButtonPressed()
        {
            (ViewModel as MainPageViewModel).BackExecute();
            // Returning true consumes the hardware back press, so the view model's BackExecute
            // handles navigation instead of the platform.
            return true;
        }        

        /// <summary>
        /// Rebuilds the whole grid from Pictures. Cells run four per row: item 5 (cpt 5) lands in
        /// column 1, row 1. Each picture flagged MustCreateImage uploads itself once its image has
        /// loaded.
        /// </summary>
        private void LoadPictureDisplay()
        {
            var pictures = (ViewModel as MainPageViewModel).Pictures;
            if (pictures == null)
            {
                // With an empty list, the filler loop below still draws all eight empty cells.
                pictures = new System.Collections.Generic.List<AssistanceMedia>();
            }
            int cpt = 0;
            // Clearing first makes each call a full rebuild, so repeated reloads do not stack
            // views.
            PictureDisplay.Children.Clear();
            foreach (var picture in pictures)
            {
                if (picture.IsPicture)
                {
                    // New pictures get a 1080x1920 downsample because UploadImage encodes from
                    // this view. The continue skips both the preview button and the cpt++ below,
                    // so this cell gets no preview button and the next item is placed in the same
                    // cell.
                    if (picture.MustCreateImage)
                    {
                        var image = new CachedImage()
                        {
                            CacheDuration = TimeSpan.FromDays(30),
                            DownsampleWidth = 1080,
                            DownsampleHeight = 1920,
                            RetryCount = 0,
                            RetryDelay = 250,
                            TransparencyEnabled = true,
                            Source = picture.Source,
                            Aspect = Aspect.AspectFill
                        };
                        // SuccessCommand fires once the image has loaded, so the upload reads the
                        // decoded image. The lambda captures this iteration's picture and image.
                        image.SuccessCommand = new Command(() => UploadImage(picture, image));
                        PictureDisplay.Children.Add(image, cpt % 4, cpt / 4);
                        continue;
                    }
                    else
                    {
                        if (picture.Source == null)
                        {
                            // Existing pictures carry only a Uri. The source is built from it once
                            // and kept on the media item for later rebuilds. new Uri throws if the
                            // string is not an absolute URI.
                            picture.Source = ImageSource.FromUri(new System.Uri(picture.Uri));
                        }
                        // Thumbnail downsampled by height only (65), so its width follows the
                        // aspect ratio.
                        PictureDisplay.Children.Add(new CachedImage()
                        {
                            CacheDuration = TimeSpan.FromDays(30),
                            DownsampleHeight = 65,
                            RetryCount = 0,
                            RetryDelay = 250,
                            TransparencyEnabled = true,
                            Source = picture.Source,
                            Aspect = Aspect.AspectFill
                        }, cpt % 4, cpt / 4);
                    }
                }
                else
                {
                    // Media that are not pictures get a plain Image, showing the bundled
                    // pictureicon.png when no source is set.
                    PictureDisplay.Children.Add(new Image()
                    {
                        Source = picture.Source == null ? ImageSource.FromFile("pictureicon.png") : picture.Source,
                        Aspect = Aspect.AspectFill
                    }, cpt % 4, cpt / 4);
                }
                // A transparent button laid over the same cell makes the whole tile call
                // OpenPreviewCommand with this media item.
                PictureDisplay.Children.Add(new Button()
                {
                    BackgroundColor = Color.Transparent,
                    Command = (ViewModel as MainPageViewModel).OpenPreviewCommand,
                    CommandParameter = picture
                }, cpt % 4, cpt / 4);
                cpt++;
            }
            // Pads the grid to eight cells (two rows of four) with grey placeholders, each covered
            // by a button bound to OpenPictureCommand. With three items, cells 3 to 7 are filled;
            // with eight or more, none are.
            for (int i = cpt; i < 8; i++)
            {
                PictureDisplay.Children.Add(new Grid()
                {
                    BackgroundColor = Color.FromHex("#b9b9b9")
                }, cpt % 4, cpt / 4);
                PictureDisplay.Children.Add(new Button()
                {
                    BackgroundColor = Color.Transparent,
                    Command = (ViewModel as MainPageViewModel).OpenPictureCommand
                }, cpt % 4, cpt / 4);
                cpt++;
            }
        }

        /// <summary>
        /// async void so that it can run from the command lambda. No caller can observe an
        /// exception from the encoding.
        /// </summary>
        private async void UploadImage(AssistanceMedia media, CachedImage image)
        {
            // Re-encodes the loaded image as JPEG at quality 92 within 1080x1920 and stores the
            // bytes on the media item before the upload call.
            var data = await image.GetImageAsJpgAsync(92, 1080, 1920);
            media.Data = data;
            // UploadPicture is posted to the main thread rather than called directly after the
            // await.
            Device.BeginInvokeOnMainThread(() =>
            {
                (ViewModel as MainPageViewModel).UploadPicture(media, true);
            });
        }

        private async void ViewModel_ShowAddMediaPopUpExecuted(object sender, EventArgs e)
        {
            if (!_animationStarted)
            {
                _animationStarted = true;
                // Showing sets ShowPicturePopUp before the animation starts; hiding clears it only
                // after the popup has slid out and the grid has faded.
                if (!(ViewModel as MainPageViewModel).ShowPicturePopUp)
                {
                    (ViewModel as MainPageViewModel).ShowPicturePopUp = true;
                    // Dims mainGrid to 0.6 while sliding the popup from its offset to 0, both over
                    // 500 ms.
                    await Task.WhenAll(
                        mainGrid.FadeTo(0.6, 500, Easing.CubicOut), 
                        AddMediaPopup.TranslateTo(0, 0, 500, Easing.CubicOut));
                    _animationStarted = false;
                }
                else
                {
                    // Slides the popup back down by 1080 and fades mainGrid fully to 0.
                    await Task.WhenAll(
                        AddMediaPopup.TranslateTo(0, 1080, 500, Easing.CubicOut), 
                        mainGrid.FadeTo(0, 500, Easing.CubicOut));
                    _animationStarted = false;
                    (ViewModel as MainPageViewModel).ShowPicturePopUp = false;
                }
            }            
        }

        private void ViewModel_ShowPreviewPopUpExecuted(object sender, EventArgs e)
        {
            if (!_animationStarted)
            {
                _animationStarted = true;
                if (!(ViewModel as MainPageViewModel).ShowPopupPreview)
                {
                    // The container is made visible before the fade and slide are committed on it.
                    popupPreviewHDMainGrid.IsVisible = true;
                    Animation storyboard = new Animation();
                    // Fades from the current opacity rather than from 0, so a partly faded overlay
                    // does not jump.
                    Animation effectFade = new Animation((d) =>
                    {
                        popupPreviewHD.Opacity = d;
                    }, popupPreviewHD.Opacity, 0.6, Easing.CubicOut);
                    Animation moveTo = new Animation((d) =>
                    {
                        popupPreviewHDGrid.TranslationY = d;
                    }, 1080, 0, Easing.CubicOut);

                    // Both child animations span the whole 0 to 1 range, so they run together over
                    // the 500 ms length at 16 ms per frame.
                    storyboard.Add(0, 1, effectFade);
                    storyboard.Add(0, 1, moveTo);

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // The flag and ShowPopupPreview change only in the finished callback, so
                        // taps during the 500 ms are ignored.
                        storyboard.Commit(popupPreviewHDMainGrid, "FadeIn", 16, 500, null, (action, b) =>
                        {
                            (ViewModel as MainPageViewModel).ShowPopupPreview = true;
                            _animationStarted = false;
                        }, null);
                    });
                }
                else
                {
                    // Closing mirrors opening, but the fade eases with CubicIn and the container
                    // is hidden only after the animation finishes.
                    Animation storyboard = new Animation();
                    Animation effectFade = new Animation((d) =>
                    {
                        popupPreviewHD.Opacity = d;
                    }, popupPreviewHD.Opacity, 0, Easing.CubicIn);
                    Animation moveTo = new Animation((d) =>
                    {
                        popupPreviewHDGrid.TranslationY = d;
                    }, 0, 1080, Easing.CubicOut);

                    storyboard.Add(0, 1, effectFade);
                    storyboard.Add(0, 1, moveTo);

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        storyboard.Commit(popupPreviewHDMainGrid, "FadeOut", 16, 500, null, (action, b) =>
                        {
                            _animationStarted = false;
                            (ViewModel as MainPageViewModel).ShowPopupPreview = false;
                            popupPreviewHDMainGrid.IsVisible = false;
                        }, null);
                    });
                }
            }
        }
    }
}
