/*
 * List cell for a track-and-trace Event. When its binding context becomes an Event, it shows the
 * event label. For the first event on iOS below version 9, it also sets the event box height.
 */
using DorveNo.Common.Services;
using DorveNo.DataTransferObjects.DTO.TrackAndTrace;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveNo.TrackAndTrace.ViewCells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TrackAndTraceViewCell : Common.CustomControls.HotFixViewCell
    {
        public TrackAndTraceViewCell()
        {
            //Init
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            //Binding
            if (BindingContext is Event eEvent)
            {
                // This runs only for Event contexts; any other binding context leaves the label
                // and the height as they were.
                EventLabel.Text = eEvent.EventLabel;
                // The iOS version is read through the IManageApp dependency service, and only
                // after the IsFirst and platform tests have passed.
                if (eEvent.IsFirst && Device.OS == TargetPlatform.iOS && !DependencyService.Get<IManageApp>().IsIOSVersionMoreOrEqualsTo9())
                {
                    eventBox.HeightRequest = 70; // If iOS Version < 9, height of EventBox must be 70
                }
            }
        }
    }
}
