using System;
using Xamarin.Forms;

namespace DorveNo.Common.CustomControls
{
    //The custom view that will be moved in the native layer to create the video view. The file source property is just to take items here. And the dispose and properties are custom
    public class CustomVideoView : View
    {
        /// <summary>
        /// Empty by default, and OneWay, so the view never writes back to the source.
        /// </summary>
        public static readonly BindableProperty FileSourceProperty =
            BindableProperty.Create(
                propertyName: "FileSource",
                returnType: typeof(string),
                declaringType: typeof(CustomVideoView),
                defaultValue: string.Empty,
                defaultBindingMode: BindingMode.OneWay);

        public event EventHandler DiposeRequested;
        public Action StopAction;
        public Action PlayAction;
        public Action CleanAction;

        public string FileSource
        {
            get { return (string)GetValue(FileSourceProperty); }
            set { SetValue(FileSourceProperty, value); }
        }

        /// <summary>
        /// Stop, Play and Clean do nothing until the native layer assigns the matching action.
        /// Assigning again replaces the earlier one.
        /// </summary>
        public void Stop()
        {
            if (StopAction != null)
                StopAction();
        }

        public void Play()
        {
            if (PlayAction != null)
                PlayAction();
        }

        public void Clean()
        {
            if (CleanAction != null)
                CleanAction();
        }

        /// <summary>
        /// Handlers get this view as sender and null EventArgs. Nothing happens without a
        /// subscriber.
        /// </summary>
        public void RaiseDisposeRequested()
        {
            if (DiposeRequested != null)
                this.DiposeRequested(this, null);
        }
    }
}
