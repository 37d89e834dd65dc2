/*
 * Holds the support message text and an optional photo read into a byte array. AttachmentCommand
 * fills Attachment through the media plugin, and the Attachment setter keeps HasAttachment in step
 * with it. SendCommand checks the message, posts message and attachment through the assistance
 * operations, and clears both only after a successful send.
 */
using System.Windows.Input;
using Microsoft.Practices.Unity;
using MobileFabric.Infrastructure.Interfaces;
using Plugin.Media;
using Xamarin.Forms;
using DorveNo.Common.Classes;
using DorveNo.Common.Extensions;
using DorveNo.Common.Interfaces;
using DorveNo.DataTransferObjects.DTO;
using DorveNo.Operations.Assistance;

namespace DorveNo.Support.ViewModels
{
    /// <summary>
    /// Support request: the user's text and an optional picture, sent to the backend (anonymously
    /// when nobody is signed in); the texts come from the white-label supportRequest settings.
    /// </summary>
    public class MainPageViewModel : MyViewModel
    {
        string _message;
        byte[] _attachment;
        bool _hasAttachment;

        public string Message
        {
            get { return _message; }
            set { SetField(ref _message, value); }
        }

        public byte[] Attachment
        {
            get { return _attachment; }
            // Setting null, as after a send, also clears HasAttachment.
            set { SetField(ref _attachment, value); HasAttachment = value != null; }
        }

        public bool HasAttachment
        {
            get { return _hasAttachment; }
            set { SetField(ref _hasAttachment, value); }
        }

        /// <summary>
        /// Each read of the property returns a new Command instance.
        /// </summary>
        public ICommand AttachmentCommand { get { return new Command(AttachmentExecute); } }

        public ICommand SendCommand { get { return new Command(SendExecute); } }

        public MainPageViewModel(IUnityContainer container, IShellViewModel shellViewModel) : base(container, shellViewModel)
        {
        }

        private async void AttachmentExecute()
        {
            // The plugin is initialized before IsPickPhotoSupported is read, so the check reflects
            // the current device.
            await CrossMedia.Current.Initialize();
            if (!CrossMedia.Current.IsPickPhotoSupported)
                return;

            using (var file = await CrossMedia.Current.PickPhotoAsync(null))
            {
                // A cancelled pick leaves any earlier attachment unchanged.
                if (file == null)
                    return;
                // The whole photo stream is read into memory and replaces any previous attachment.
                Attachment = file.GetStream().ReadToEnd();
            }
        }

        private async void SendExecute()
        {
            // Both the empty-field text and the sent text come from these settings, so they are
            // read before validation.
            var texts = (ShellViewModel as IWhiteLabelSettings).WhiteLabelSettings.supportRequest;
            // A null, empty or whitespace-only message shows the white-label empty-field text, and
            // nothing is sent.
            if (string.IsNullOrWhiteSpace(Message))
            {
                await ShellViewModel.ShowMessage(TranslatorManager.GetTranslation("Information"), TranslatorManager.GetTranslationWhiteLabel(texts.emptyField), "Ok");
                return;
            }

            await CallAuthorizedService(async () =>
            {
                var message = new SupportRequestMessage { Message = Message, Attachment = Attachment };
                // An empty token sends the request to the anonymous endpoint.
                if (await AssistanceOperations.SendSupportRequest(message, ShellViewModel.GetUserToken(true)))
                {
                    // The inputs are cleared only when the service reports success, so after a
                    // false result the user can send again without retyping.
                    Message = string.Empty;
                    Attachment = null;
                    await ShellViewModel.ShowMessage(TranslatorManager.GetTranslation("Information"), TranslatorManager.GetTranslationWhiteLabel(texts.messageSent), "Ok");
                }
            });
        }
    }
}
