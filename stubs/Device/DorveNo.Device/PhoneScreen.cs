// Stands in for the Android head's renderers as far as the app can tell: every element on the screen is
// platform-enabled, and pages get Appearing/Disappearing as they come into and go out of view.
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace DorveNo.Phone
{
    static class PhoneScreen
    {
        static readonly ConditionalWeakTable<Element, object> Rooted = new ConditionalWeakTable<Element, object>();
        static readonly ConditionalWeakTable<Element, object> Watched = new ConditionalWeakTable<Element, object>();
        static List<Page> _shown = new List<Page>();

        public static void Attach(Application app)
        {
            if (!Track(app))
                return;
            app.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(Application.MainPage)) Refresh(app); };
            app.ModalPushing += (s, e) => Track(e.Modal);
            app.ModalPushed += (s, e) => Refresh(app);
            app.ModalPopped += (s, e) => Refresh(app);
        }

        // Marks the element and all that is later added under it as shown by the platform.
        static bool Track(Element root)
        {
            if (!Rooted.TryAdd(root, null))
                return false;
            root.DescendantAdded += (s, e) => Enable(e.Element);
            Enable(root);
            foreach (var element in root.Descendants())
                Enable(element);
            return true;
        }

        static void Enable(Element element)
        {
            // This is set at once for every element under the root, even on pages never shown. In
            // Xamarin.Forms on a phone it is set only when a renderer is made for the element.
            if (element is VisualElement visual)
                visual.IsPlatformEnabled = true;
            if (element is Page page && Watched.TryAdd(page, null))
                page.PropertyChanged += PageChanged;
        }

        static void PageChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "CurrentPage":
                case "Detail":
                case "Master":
                case "Flyout":
                case "IsPresented":
                    if (Application.Current != null)
                        Refresh(Application.Current);
                    break;
            }
        }

        // Sends Disappearing to the pages that left the screen and Appearing to those that came onto it.
        public static void Refresh(Application app)
        {
            if (app != Application.Current)
                return;
            var shown = new List<Page>();
            var top = app.MainPage?.Navigation.ModalStack.LastOrDefault() ?? app.MainPage;
            Collect(top, shown);
            foreach (var page in _shown.Where(p => !shown.Contains(p)).Reverse().ToList())
                page.SendDisappearing();
            var before = _shown;
            _shown = shown;
            foreach (var page in shown.Where(p => !before.Contains(p)))
            {
                Track(page);
                page.SendAppearing();
            }
        }

        static void Collect(Page page, List<Page> shown)
        {
            if (page == null || shown.Contains(page))
                return;
            shown.Add(page);
            if (page is NavigationPage navigation)
                Collect(navigation.CurrentPage, shown);
            else if (page is MasterDetailPage masterDetail)
            {
                Collect(masterDetail.Master, shown);
                Collect(masterDetail.Detail, shown);
            }
            else if (page is FlyoutPage flyout)
            {
                Collect(flyout.Flyout, shown);
                Collect(flyout.Detail, shown);
            }
            else if (page is TabbedPage tabbed)
                Collect(tabbed.CurrentPage, shown);
            else if (page is CarouselPage carousel)
                Collect(carousel.CurrentPage, shown);
        }
    }
}
