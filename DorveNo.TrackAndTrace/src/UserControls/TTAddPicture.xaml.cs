/*
 * Lays out the Pictures of a MainPageViewModel as tiles in a four-column grid. The grid is rebuilt
 * when the binding context changes and whenever the view model raises ReloadPictureVideoDisplay.
 * Pictures flagged MustCreateImage load at full size; once loaded, they are re-encoded to JPEG and
 * passed to UploadPicture. Other pictures become thumbnails, and non-picture media show their own
 * source or a placeholder icon. Free slots up to eight are filled with grey cells, each with a
 * button bound to OpenPictureCommand.
 */
using System;
using FFImageLoading.Forms;
using DorveNo.DataTransferObjects.DTO;
using DorveNo.TrackAndTrace.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveNo.TrackAndTrace.UserControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TTAddPicture : ContentView
    {
        private bool _animationStarted;
        private string _textFreeEntry;

        public TTAddPicture()
        {
            //Init
            InitializeComponent();
        }

        private void ViewModel_ReloadPictureVideoDisplay(object sender, EventArgs e)
        {
            LoadPictureDisplay();
        }

        private void LoadPictureDisplay()
        {
            var ViewModel = BindingContext as MainPageViewModel;

            // With no MainPageViewModel, or with null Pictures, the list is empty, so only the
            // grey placeholder slots are added below.
            var Medias = ViewModel == null
                ? new System.Collections.Generic.List<AssistanceMedia>()
                : (BindingContext as MainPageViewModel).Pictures ?? new System.Collections.Generic.List<AssistanceMedia>();

            // i is the slot index, placed at column i % 4 and row i / 4. For example, the sixth
            // media (i = 5) goes to column 1, row 1.
            var i = 0;
            // Clearing first stops repeated reloads from stacking new tiles on top of the old
            // ones.
            PictureDisplay.Children.Clear();
            foreach (var media in Medias)
            {
                if (media.IsPicture)
                {
                    if (media.MustCreateImage)
                    {
                        // Each media that needs creating uploads itself once its image has loaded.
                        var image = new CachedImage()
                        {
                            CacheDuration = TimeSpan.FromDays(30),
                            DownsampleWidth = 1080,
                            DownsampleHeight = 1920,
                            RetryCount = 0,
                            RetryDelay = 250,
                            TransparencyEnabled = true,
                            Source = media.Source,
                            Aspect = Aspect.AspectFill,
                        };
                        // The command runs only after the image has loaded, so UploadImage can
                        // read its decoded pixels.
                        image.SuccessCommand = new Command(() => UploadImage(media, image));
                        
                        PictureDisplay.Children.Add(image,
                            i % 4,
                            i / 4);
                        // continue skips both the overlay button and the i++ below, so this tile
                        // gets no button and the next media is placed in the same cell.
                        continue;
                    }
                    else
                    {
                        // A picture without a source gets one built from its Uri. It is stored on
                        // the media, so later reloads reuse it.
                        if (media.Source == null) media.Source = ImageSource.FromUri(new Uri(media.Uri));
                        
                        PictureDisplay.Children.Add(new CachedImage()
                        {
                            CacheDuration = TimeSpan.FromDays(30),
                            DownsampleHeight = 65,
                            RetryCount = 0,
                            RetryDelay = 250,
                            TransparencyEnabled = true,
                            Source = media.Source,
                            Aspect = Aspect.AspectFill,
                        },
                           i % 4,
                           i / 4);
                    }
                    
                }
                else
                {
                    // Non-picture media show their own source if it is set, and the bundled
                    // pictureicon.png otherwise.
                    PictureDisplay.Children.Add(new Image()
                    {
                        Source = media.Source == null ? ImageSource.FromFile("pictureicon.png") : media.Source,
                        Aspect = Aspect.AspectFill
                    },
                      i % 4,
                      i / 4);
                }

                if (BindingContext != null)
                {
                    // The transparent button covers the tile and sends this media to
                    // OpenPreviewCommand.
                    PictureDisplay.Children.Add(new Button()
                    {
                        BackgroundColor = Color.Transparent,
                        Command = (BindingContext as MainPageViewModel).OpenPreviewCommand,
                        CommandParameter = media
                    },
                     i % 4,
                     i / 4);
                }

                i++;
            }

            // Fills the remaining slots up to eight (two rows of four). With eight or more tiles
            // placed, this loop adds nothing.
            for (var j = i; j < 8; j++)
            {
                PictureDisplay.Children.Add(new Grid()
                {
                    BackgroundColor = Color.FromHex("#b9b9b9")
                },
                j % 4,
                j / 4);

                if (BindingContext != null)
                {
                    PictureDisplay.Children.Add(new Button()
                    {
                        BackgroundColor = Color.Transparent,
                        Command = (BindingContext as MainPageViewModel).OpenPictureCommand
                    },
                    j % 4,
                    j / 4);

                }
                i++;
            }
        }

        async void UploadImage(AssistanceMedia aM, CachedImage image)
        {
            // Re-encodes the loaded image as JPEG at quality 92, sized to 1080x1920, and stores
            // the bytes on the media before upload.
            byte[] b = await image.GetImageAsJpgAsync(92, 1080, 1920);
            aM.Data = b;

            // The upload call is posted to the main thread because the awaited encoding may resume
            // on another thread.
            Device.BeginInvokeOnMainThread(() => (BindingContext as MainPageViewModel).UploadPicture(aM, true));
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            LoadPictureDisplay();

            // Contexts that are not a MainPageViewModel keep the placeholder-only layout and
            // subscribe to nothing. Every assignment of a view model adds this handler.
            if (!(BindingContext is MainPageViewModel ViewModel)) return;

            ViewModel.ReloadPictureVideoDisplay += ViewModel_ReloadPictureVideoDisplay;
        }
    }
}
