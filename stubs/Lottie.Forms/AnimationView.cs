// Stands in for Lottie.Forms' AnimationView (Com.Airbnb.Xamarin.Forms.Lottie, not served): a view that plays nothing.
using Xamarin.Forms;

namespace Lottie.Forms
{
    public class AnimationView : View
    {
    }
}
