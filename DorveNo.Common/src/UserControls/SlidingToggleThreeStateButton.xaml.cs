/*
 * A three-position sliding toggle. Three bool bindable properties record whether left, center or
 * right is selected, and the ToggleThumb view is moved horizontally to 0, one third or two thirds
 * of the control's width to match. Clicks and left or right swipes go through LeftClick,
 * CenterClick and RightClick. These set the flags with _fromClick raised so the property-changed
 * callbacks stay silent, then call UpdateThumbPosition, which moves the thumb and runs the
 * matching command. A flag set from outside, such as by a binding, goes through the static changed
 * callbacks instead; these clear the other two flags and move the thumb without running any
 * command. On Windows the thumb jumps at once; elsewhere a spring animation runs, and _isAnimating
 * blocks further moves until its finished callback reasserts the flags.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveNo.Common.UserControls
{
    public partial class SlidingToggleThreeStateButton : ContentView
    {
        /// <summary>
        /// True from the moment a non-Windows animation is queued until its finished callback ends.
        /// While it is true, the click methods return without effect and further AnimateTo calls do
        /// nothing. A second move during the 350 ms animation is therefore dropped, not queued.
        /// </summary>
        private bool _isAnimating = false;
        /// <summary>
        /// Raised only while a click method assigns the flags, so the changed callbacks return
        /// early. Without it, the first assignment would start an AnimateTo with a null action and
        /// set _isAnimating. The AnimateTo from UpdateThumbPosition would then be skipped, and the
        /// command would never run.
        /// </summary>
        private bool _fromClick = false;

        public SlidingToggleThreeStateButton()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Text for the three positions, two-way bindable, with the defaults "Left", "Right" and
        /// "Center".
        /// </summary>
        public static readonly BindableProperty LabelLeftProperty
            = BindableProperty.Create(nameof(LabelLeft), typeof(string), typeof(SlidingToggleThreeStateButton), "Left", BindingMode.TwoWay);

        public string LabelLeft
        {
            get { return (string)GetValue(LabelLeftProperty); }
            set { SetValue(LabelLeftProperty, value); }
        }

        public static readonly BindableProperty LabelRightProperty
            = BindableProperty.Create(nameof(LabelRight), typeof(string), typeof(SlidingToggleThreeStateButton), "Right", BindingMode.TwoWay);

        public string LabelRight
        {
            get { return (string)GetValue(LabelRightProperty); }
            set { SetValue(LabelRightProperty, value); }
        }

        public static readonly BindableProperty LabelCenterProperty
            = BindableProperty.Create(nameof(LabelCenter), typeof(string), typeof(SlidingToggleThreeStateButton), "Center", BindingMode.TwoWay);

        public string LabelCenter
        {
            get { return (string)GetValue(LabelCenterProperty); }
            set { SetValue(LabelCenterProperty, value); }
        }

        /// <summary>
        /// Left starts true and the other two start false, so a new control begins on the left with
        /// exactly one flag set. TwoWay lets a click push the new selection back to a bound source.
        /// </summary>
        public static readonly BindableProperty IsLabelLeftSelectedProperty
            = BindableProperty.Create(nameof(IsLabelLeftSelected), typeof(bool), typeof(SlidingToggleThreeStateButton), true, BindingMode.TwoWay, propertyChanged: IsLabelLeftSelectedChanged);

        public bool IsLabelLeftSelected
        {
            get { return (bool)GetValue(IsLabelLeftSelectedProperty); }
            set { SetValue(IsLabelLeftSelectedProperty, value); }
        }

        /// <summary>
        /// Defaults to false; setting it to true from outside moves the thumb to the middle third.
        /// </summary>
        public static readonly BindableProperty IsLabelCenterSelectedProperty
            = BindableProperty.Create(nameof(IsLabelCenterSelected), typeof(bool), typeof(SlidingToggleThreeStateButton), false, BindingMode.TwoWay, propertyChanged: IsLabelCenterSelectedChanged);

        public bool IsLabelCenterSelected
        {
            get { return (bool)GetValue(IsLabelCenterSelectedProperty); }
            set { SetValue(IsLabelCenterSelectedProperty, value); }
        }

        /// <summary>
        /// Defaults to false; setting it to true from outside moves the thumb to the last third.
        /// </summary>
        public static readonly BindableProperty IsLabelRightSelectedProperty
            = BindableProperty.Create(nameof(IsLabelRightSelected), typeof(bool), typeof(SlidingToggleThreeStateButton), false, BindingMode.TwoWay, propertyChanged: IsLabelRightSelectedChanged);

        public bool IsLabelRightSelected
        {
            get { return (bool)GetValue(IsLabelRightSelectedProperty); }
            set { SetValue(IsLabelRightSelectedProperty, value); }
        }

        /// <summary>
        /// Appearance settings for the track box, one-way only. The border thickness is an int that
        /// defaults to 0, so no border shows by default.
        /// </summary>
        public static readonly BindableProperty BoxBackgroundColorProperty
            = BindableProperty.Create(nameof(BoxBackgroundColor), typeof(Color), typeof(SlidingToggleThreeStateButton), Color.FromHex("#de6282"), BindingMode.OneWay);

        public Color BoxBackgroundColor
        {
            get { return (Color)GetValue(BoxBackgroundColorProperty); }
            set { SetValue(BoxBackgroundColorProperty, value); }
        }

        public static readonly BindableProperty BoxBorderColorProperty
            = BindableProperty.Create(nameof(BoxBorderColor), typeof(Color), typeof(SlidingToggleThreeStateButton), Color.Transparent, BindingMode.OneWay);

        public Color BoxBorderColor
        {
            get { return (Color)GetValue(BoxBorderColorProperty); }
            set { SetValue(BoxBorderColorProperty, value); }
        }

        public static readonly BindableProperty BoxBorderThicknessProperty
            = BindableProperty.Create(nameof(BoxBorderThickness), typeof(int), typeof(SlidingToggleThreeStateButton), 0, BindingMode.OneWay);

        public int BoxBorderThickness
        {
            get { return (int)GetValue(BoxBorderThicknessProperty); }
            set { SetValue(BoxBorderThicknessProperty, value); }
        }

        /// <summary>
        /// Thumb appearance: a border colour, a 1-unit border and a white fill by default.
        /// </summary>
        public static readonly BindableProperty ToggleThumbBorderColorProperty
            = BindableProperty.Create(nameof(ToggleThumbBorderColor), typeof(Color), typeof(SlidingToggleThreeStateButton), Color.FromHex("#de6282"), BindingMode.OneWay);

        public Color ToggleThumbBorderColor
        {
            get { return (Color)GetValue(ToggleThumbBorderColorProperty); }
            set { SetValue(ToggleThumbBorderColorProperty, value); }
        }

        public static readonly BindableProperty ToggleThumbBorderThicknessProperty
            = BindableProperty.Create(nameof(ToggleThumbBorderThickness), typeof(int), typeof(SlidingToggleThreeStateButton), 1, BindingMode.OneWay);

        public int ToggleThumbBorderThickness
        {
            get { return (int)GetValue(ToggleThumbBorderThicknessProperty); }
            set { SetValue(ToggleThumbBorderThicknessProperty, value); }
        }

        public static readonly BindableProperty ToggleThumbBackgroundColorProperty
            = BindableProperty.Create(nameof(ToggleThumbBackgroundColor), typeof(Color), typeof(SlidingToggleThreeStateButton), Color.White, BindingMode.OneWay);

        public Color ToggleThumbBackgroundColor
        {
            get { return (Color)GetValue(ToggleThumbBackgroundColorProperty); }
            set { SetValue(ToggleThumbBackgroundColorProperty, value); }
        }

        /// <summary>
        /// Text colours for the selected and unselected labels. The control stores these values but
        /// does not apply them itself.
        /// </summary>
        public static readonly BindableProperty SelectedTextColorProperty
            = BindableProperty.Create(nameof(SelectedTextColor), typeof(Color), typeof(SlidingToggleThreeStateButton), Color.FromHex("#ff7398"), BindingMode.OneWay);

        public Color SelectedTextColor
        {
            get { return (Color)GetValue(SelectedTextColorProperty); }
            set { SetValue(SelectedTextColorProperty, value); }
        }

        public static readonly BindableProperty NotSelectedTextColorProperty
            = BindableProperty.Create(nameof(NotSelectedTextColor), typeof(Color), typeof(SlidingToggleThreeStateButton), Color.White, BindingMode.OneWay);

        public Color NotSelectedTextColor
        {
            get { return (Color)GetValue(NotSelectedTextColorProperty); }
            set { SetValue(NotSelectedTextColorProperty, value); }
        }

        /// <summary>
        /// Runs with CommandParameter once the thumb reaches the left after a click or swipe; null
        /// means nothing runs. A selection made by setting a flag from outside never runs it.
        /// </summary>
        public static readonly BindableProperty LeftTextCommandProperty
            = BindableProperty.Create(nameof(LeftTextCommand), typeof(System.Windows.Input.ICommand), typeof(SlidingToggleThreeStateButton), default(System.Windows.Input.ICommand), BindingMode.OneWay);

        public System.Windows.Input.ICommand LeftTextCommand
        {
            get { return (System.Windows.Input.ICommand)GetValue(LeftTextCommandProperty); }
            set { SetValue(LeftTextCommandProperty, value); }
        }

        public static readonly BindableProperty CenterTextCommandProperty
            = BindableProperty.Create(nameof(CenterTextCommand), typeof(System.Windows.Input.ICommand), typeof(SlidingToggleThreeStateButton), default(System.Windows.Input.ICommand), BindingMode.OneWay);

        public System.Windows.Input.ICommand CenterTextCommand
        {
            get { return (System.Windows.Input.ICommand)GetValue(CenterTextCommandProperty); }
            set { SetValue(CenterTextCommandProperty, value); }
        }

        public static readonly BindableProperty RightTextCommandProperty
            = BindableProperty.Create(nameof(RightTextCommand), typeof(System.Windows.Input.ICommand), typeof(SlidingToggleThreeStateButton), default(System.Windows.Input.ICommand), BindingMode.OneWay);

        public System.Windows.Input.ICommand RightTextCommand
        {
            get { return (System.Windows.Input.ICommand)GetValue(RightTextCommandProperty); }
            set { SetValue(RightTextCommandProperty, value); }
        }

        /// <summary>
        /// One parameter shared by all three commands.
        /// </summary>
        public static readonly BindableProperty CommandParameterProperty
            = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(SlidingToggleThreeStateButton), default(object), BindingMode.OneWay);

        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }

        /// <summary>
        /// Event handler for the left label; it forwards to LeftClick so swipes can reuse the same
        /// path.
        /// </summary>
        private void OnLeftClick(object sender, EventArgs e)
        {
            LeftClick();
        }

        /// <summary>
        /// Does nothing if left is already selected or an animation is running. Otherwise it sets
        /// the flags and asks UpdateThumbPosition to move the thumb and run LeftTextCommand.
        /// </summary>
        private void LeftClick()
        {
            if (!IsLabelLeftSelected && !_isAnimating)
            {
                _fromClick = true;
                IsLabelLeftSelected = true;
                IsLabelCenterSelected = false;
                IsLabelRightSelected = false;
                UpdateThumbPosition();
                // Cleared as soon as UpdateThumbPosition returns. On non-Windows the animation has
                // only been queued by then, so its finished callback later sets the flags with
                // _fromClick false.
                _fromClick = false;
            }
        }

        private void OnCenterClick(object sender, EventArgs e)
        {
            CenterClick();
        }

        /// <summary>
        /// Same pattern as LeftClick, targeting the middle third and CenterTextCommand.
        /// </summary>
        private void CenterClick()
        {
            if (!IsLabelCenterSelected && !_isAnimating)
            {
                _fromClick = true;
                IsLabelCenterSelected = true;
                IsLabelLeftSelected = false;
                IsLabelRightSelected = false;
                UpdateThumbPosition();
                _fromClick = false;
            }
        }

        private void OnRightClick(object sender, EventArgs e)
        {
            RightClick();
        }

        /// <summary>
        /// Same pattern as LeftClick, targeting the last third and RightTextCommand.
        /// </summary>
        private void RightClick()
        {
            if (!IsLabelRightSelected && !_isAnimating)
            {
                _fromClick = true;
                IsLabelRightSelected = true;
                IsLabelCenterSelected = false;
                IsLabelLeftSelected = false;
                UpdateThumbPosition();
                _fromClick = false;
            }
        }

        /// <summary>
        /// Single taps on the swipe area leave the selection unchanged.
        /// </summary>
        private void SwipableView_SingleTap(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Moves one step right: left goes to center, and center goes to right. When right is
        /// already selected nothing happens. Routing through the click methods applies the same
        /// animation guard and command.
        /// </summary>
        private void SwipableView_SwipedRight(object sender, EventArgs e)
        {
            if (IsLabelLeftSelected)
            {
                CenterClick();
            }
            else if (IsLabelCenterSelected)
            {
                RightClick();
            }
        }

        /// <summary>
        /// Moves one step left: right goes to center, and center goes to left; left stays put.
        /// </summary>
        private void SwipableView_SwipedLeft(object sender, EventArgs e)
        {
            if (IsLabelRightSelected)
            {
                CenterClick();
            }
            else if (IsLabelCenterSelected)
            {
                LeftClick();
            }
        }

        /// <summary>
        /// Checks right first, then center, and falls back to left. If no flag is true, the thumb
        /// goes to the left and LeftTextCommand runs. Each command runs inside the completion
        /// action, so on non-Windows it runs only after the animation ends.
        /// </summary>
        private void UpdateThumbPosition()
        {
            if (IsLabelRightSelected)
            {
                AnimateToRight(() =>
                {
                    if (RightTextCommand != null)
                        RightTextCommand.Execute(CommandParameter);
                });
            }
            else if (IsLabelCenterSelected)
            {
                AnimateToCenter(() =>
                {
                    if (CenterTextCommand != null)
                        CenterTextCommand.Execute(CommandParameter);
                });
            }
            else
            {
                AnimateToLeft(() =>
                {
                    if (LeftTextCommand != null)
                        LeftTextCommand.Execute(CommandParameter);
                });
            }
        }

        /// <summary>
        /// Reacts only when the flag becomes true outside a click. It then clears the other two
        /// flags and moves the thumb with no command. Setting it to false does nothing, so all
        /// three flags can end up false while the thumb stays where it was.
        /// </summary>
        private static void IsLabelLeftSelectedChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var tt = bindable as SlidingToggleThreeStateButton;
            if (tt == null || tt._fromClick)
                return;

            if ((bool)newValue)
            {
                // Clearing the others fires their callbacks with false, and those return without
                // further work.
                tt.IsLabelRightSelected = false;
                tt.IsLabelCenterSelected = false;
                tt.AnimateToLeft(null);
            }
        }

        /// <summary>
        /// Mirror of the left callback for the right position.
        /// </summary>
        private static void IsLabelRightSelectedChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var tt = bindable as SlidingToggleThreeStateButton;
            if (tt == null || tt._fromClick)
                return;

            if ((bool)newValue)
            {
                tt.IsLabelLeftSelected = false;
                tt.IsLabelCenterSelected = false;
                tt.AnimateToRight(null);
            }
        }

        /// <summary>
        /// Mirror of the left callback for the center position.
        /// </summary>
        private static void IsLabelCenterSelectedChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var tt = bindable as SlidingToggleThreeStateButton;
            if (tt == null || tt._fromClick)
                return;

            if ((bool)newValue)
            {
                tt.IsLabelLeftSelected = false;
                tt.IsLabelRightSelected = false;
                tt.AnimateToCenter(null);
            }
        }

        /// <summary>
        /// Target X is two thirds of the current width; for a width of 300, right is 200, center is
        /// 100 and left is 0. On Windows the thumb is placed directly and the completion action
        /// runs synchronously. Elsewhere, a call made while another animation runs is dropped,
        /// completion action included.
        /// </summary>
        private void AnimateToRight(Action completed)
        {
            if (Device.OS == TargetPlatform.Windows)
            {
                ToggleThumb.TranslationX = 2.0 * (this.Width / 3.0);
                if (completed != null)
                    completed();
            }
            else
            {
                if (!_isAnimating)
                {
                    _isAnimating = true;
                    // The Animation is built in the first dispatch. Its start value is the thumb's
                    // TranslationX at that moment, so the spring starts from wherever the thumb
                    // currently sits. Commit happens in a second, nested dispatch.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        var animation = new Animation((d) => ToggleThumb.TranslationX = d, ToggleThumb.TranslationX, 2.0 * (this.Width / 3.0), Easing.SpringOut);
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            // Runs under the handle "TransX" on ToggleThumb for 350 ms at 16 ms
                            // per frame. The finished callback runs the command first, while
                            // _isAnimating is still true, so any click the command causes is
                            // ignored. It then reasserts the flags and clears the guard.
                            animation.Commit(ToggleThumb, "TransX", length: 350, rate: 16, finished: (d, f) =>
                            {
                                if (completed != null)
                                    completed();
                                // These assignments override any selection set from outside during
                                // the animation. Example: left is set externally mid-move, so its
                                // callback clears right and its AnimateToLeft is dropped. This
                                // line then sets right true again, and right's callback clears
                                // left. Its own AnimateToRight is also dropped because the guard
                                // is not yet cleared, which leaves the flags matching the thumb.
                                IsLabelRightSelected = true;
                                IsLabelCenterSelected = false;
                                IsLabelLeftSelected = false;
                                _isAnimating = false;
                            });
                        });
                    });
                }
            }
        }

        /// <summary>
        /// Same structure as AnimateToRight with a target X of 0. The finished callback leaves only
        /// the left flag true.
        /// </summary>
        private void AnimateToLeft(Action completed)
        {
            if (Device.OS == TargetPlatform.Windows)
            {
                ToggleThumb.TranslationX = 0;
                if (completed != null)
                    completed();
            }
            else
            {
                if (!_isAnimating)
                {
                    _isAnimating = true;
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        var animation = new Animation((d) => ToggleThumb.TranslationX = d, ToggleThumb.TranslationX, 0, Easing.SpringOut);
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            animation.Commit(ToggleThumb, "TransX", length: 350, rate: 16, finished: (d, f) =>
                            {
                                if (completed != null)
                                    completed();
                                IsLabelRightSelected = false;
                                IsLabelCenterSelected = false;
                                IsLabelLeftSelected = true;
                                _isAnimating = false;
                            });
                        });
                    });
                }
            }
        }

        /// <summary>
        /// Same structure as AnimateToRight with a target X of Width / 3, for example 100 for a
        /// width of 300. The finished callback leaves only the center flag true.
        /// </summary>
        private void AnimateToCenter(Action completed)
        {
            if (Device.OS == TargetPlatform.Windows)
            {
                ToggleThumb.TranslationX = this.Width / 3.0;
                if (completed != null)
                    completed();
            }
            else
            {
                if (!_isAnimating)
                {
                    _isAnimating = true;
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        var animation = new Animation((d) => ToggleThumb.TranslationX = d, ToggleThumb.TranslationX, this.Width / 3.0, Easing.SpringOut);
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            animation.Commit(ToggleThumb, "TransX", length: 350, rate: 16, finished: (d, f) =>
                            {
                                if (completed != null)
                                    completed();
                                IsLabelRightSelected = false;
                                IsLabelCenterSelected = true;
                                IsLabelLeftSelected = false;
                                _isAnimating = false;
                            });
                        });
                    });
                }
            }
        }
    }
}
