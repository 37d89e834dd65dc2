/*
 * A two-state sliding toggle whose thumb moves between a left position (TranslationX 0) and a
 * right position (half the control's width). Taps flip the side, a right swipe picks the right
 * side and a left swipe picks the left side. All user input goes through LeftClick or RightClick,
 * which set both selection flags while _fromClick is raised, then UpdateThumbPosition animates the
 * thumb and runs the matching command once the move ends. Setting a selection flag from a binding
 * goes through the property-changed callbacks instead, which clear the other flag and move the
 * thumb without running any command. _isAnimating blocks user input while a move is in progress,
 * and on Windows the thumb jumps without animation.
 */
using MobileFabric.UI.CustomControls;
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace DorveNo.Common.UserControls
{
    public partial class SlidingToggleButton : ContentView
    {
        #region "Dependency properties"

        /// <summary>
        /// Defaults to "Left". OneWay means values flow only from a binding source into the
        /// control.
        /// </summary>
        public static readonly BindableProperty LabelLeftProperty =
            BindableProperty.Create(nameof(LabelLeft),
                                    typeof(string),
                                    typeof(SlidingToggleButton),
                                    "Left", BindingMode.OneWay);

        public static readonly BindableProperty LabelRightProperty =
            BindableProperty.Create(nameof(LabelRight),
                                    typeof(string),
                                    typeof(SlidingToggleButton),
                                    "Right", BindingMode.OneWay);

        /// <summary>
        /// Defaults to true, while IsLabelRightSelected defaults to false, so the two flags start
        /// out opposite. Being OneWay, the control's own writes to it are not pushed back to a
        /// bound source.
        /// </summary>
        public static readonly BindableProperty IsLabelLeftSelectedProperty =
            BindableProperty.Create(nameof(IsLabelLeftSelected),
                                    typeof(bool),
                                    typeof(SlidingToggleButton),
                                    true, BindingMode.OneWay, null, IsLabelLeftSelectedChanged);

        /// <summary>
        /// TwoWay, so a side chosen by tap or swipe flows back to the bound source. A change to
        /// true from outside the click path moves the thumb right through
        /// IsLabelRightSelectedChanged.
        /// </summary>
        public static readonly BindableProperty IsLabelRightSelectedProperty =
            BindableProperty.Create(nameof(IsLabelRightSelected),
                                    typeof(bool),
                                    typeof(SlidingToggleButton),
                                    false, BindingMode.TwoWay, null, IsLabelRightSelectedChanged);

        /// <summary>
        /// Run with CommandParameter only after a user-driven move to the left has finished, and
        /// skipped when null. Selecting the left side through the bound flag does not run it.
        /// </summary>
        public static readonly BindableProperty LeftTextCommandProperty =
            BindableProperty.Create(nameof(LeftTextCommand),
                                    typeof(ICommand),
                                    typeof(SlidingToggleButton),
                                    default(ICommand), BindingMode.TwoWay);

        /// <summary>
        /// Counterpart of LeftTextCommand, run after a user-driven move to the right has finished.
        /// </summary>
        public static readonly BindableProperty RightTextCommandProperty =
            BindableProperty.Create(nameof(RightTextCommand),
                                    typeof(ICommand),
                                    typeof(SlidingToggleButton),
                                    default(ICommand), BindingMode.TwoWay);

        /// <summary>
        /// The same value is passed to whichever of the two commands runs.
        /// </summary>
        public static readonly BindableProperty CommandParameterProperty =
            BindableProperty.Create(nameof(CommandParameter),
                                    typeof(object),
                                    typeof(SlidingToggleButton),
                                    default(object), BindingMode.TwoWay);

        /// <summary>
        /// This property and the appearance properties after it up to NotSelectedTextColor are only
        /// stored here; this class's code never reads them.
        /// </summary>
        public static readonly BindableProperty BoxBackgroundColorProperty =
            BindableProperty.Create(nameof(BoxBackgroundColor),
                                    typeof(Color),
                                    typeof(SlidingToggleButton),
                                    Color.FromHex("#de6282"), BindingMode.TwoWay);

        public static readonly BindableProperty BoxBorderColorProperty =
            BindableProperty.Create(nameof(BoxBorderColor),
                                    typeof(Color),
                                    typeof(SlidingToggleButton),
                                    Color.Transparent, BindingMode.TwoWay);

        public static readonly BindableProperty BoxBorderThicknessProperty =
            BindableProperty.Create(nameof(BoxBorderThickness),
                                    typeof(int),
                                    typeof(SlidingToggleButton),
                                    0, BindingMode.TwoWay);

        public static readonly BindableProperty ToggleThumbBorderColorProperty =
            BindableProperty.Create(nameof(ToggleThumbBorderColor),
                                    typeof(Color),
                                    typeof(SlidingToggleButton),
                                    Color.FromHex("#de6282"), BindingMode.TwoWay);

        public static readonly BindableProperty ToggleThumbBorderThicknessProperty =
            BindableProperty.Create(nameof(ToggleThumbBorderThickness),
                                    typeof(int),
                                    typeof(SlidingToggleButton),
                                    1, BindingMode.TwoWay);

        public static readonly BindableProperty ToggleThumbBackgroundColorProperty =
           BindableProperty.Create(nameof(ToggleThumbBackgroundColor),
                                   typeof(Color),
                                   typeof(SlidingToggleButton),
                                   Color.White, BindingMode.TwoWay);

        public static readonly BindableProperty SelectedTextColorProperty =
            BindableProperty.Create(nameof(SelectedTextColor),
                                   typeof(Color),
                                   typeof(SlidingToggleButton),
                                   Color.FromHex("#ff7398"), BindingMode.TwoWay);

        public static readonly BindableProperty NotSelectedTextColorProperty =
            BindableProperty.Create(nameof(NotSelectedTextColor),
                                   typeof(Color),
                                   typeof(SlidingToggleButton),
                                   Color.White, BindingMode.TwoWay);

        #endregion

        #region "Class variables"

        /// <summary>
        /// Set when a thumb move starts and cleared when it finishes. While it is true, LeftClick
        /// and RightClick ignore input and the non-Windows animation paths refuse to start a second
        /// move.
        /// </summary>
        private bool _isAnimating;
        /// <summary>
        /// True only during the synchronous body of LeftClick or RightClick. It stops the selection
        /// callbacks from starting a second, command-less animation for a change the click path is
        /// already handling.
        /// </summary>
        private bool _fromClick;

        #endregion

        #region "Properties"

        public string LabelLeft
        {
            get
            {
                return (string)this.GetValue(LabelLeftProperty);
            }
            set
            {
                this.SetValue(LabelLeftProperty, value);
            }
        }

        public string LabelRight
        {
            get
            {
                return (string)this.GetValue(LabelRightProperty);
            }
            set
            {
                this.SetValue(LabelRightProperty, value);
            }
        }

        public bool IsLabelLeftSelected
        {
            get
            {
                return (bool)this.GetValue(IsLabelLeftSelectedProperty);
            }
            set
            {
                this.SetValue(IsLabelLeftSelectedProperty, value);
            }
        }

        public bool IsLabelRightSelected
        {
            get
            {
                return (bool)this.GetValue(IsLabelRightSelectedProperty);
            }
            set
            {
                this.SetValue(IsLabelRightSelectedProperty, value);
            }
        }


        public ICommand LeftTextCommand
        {
            get
            {
                return (ICommand)this.GetValue(LeftTextCommandProperty);
            }
            set
            {
                this.SetValue(LeftTextCommandProperty, value);
            }
        }

        public ICommand RightTextCommand
        {
            get
            {
                return (ICommand)this.GetValue(RightTextCommandProperty);
            }
            set
            {
                this.SetValue(RightTextCommandProperty, value);
            }
        }

        public object CommandParameter
        {
            get
            {
                return this.GetValue(CommandParameterProperty);
            }
            set
            {
                this.SetValue(CommandParameterProperty, value);
            }
        }

        public Color BoxBackgroundColor
        {
            get
            {
                return (Color)this.GetValue(BoxBackgroundColorProperty);
            }
            set
            {
                this.SetValue(BoxBackgroundColorProperty, value);
            }
        }

        public Color BoxBorderColor
        {
            get
            {
                return (Color)this.GetValue(BoxBorderColorProperty);
            }
            set
            {
                this.SetValue(BoxBorderColorProperty, value);
            }
        }

        public int BoxBorderThickness
        {
            get
            {
                return (int)this.GetValue(BoxBorderThicknessProperty);
            }
            set
            {
                this.SetValue(BoxBorderThicknessProperty, value);
            }
        }

        public Color ToggleThumbBorderColor
        {
            get
            {
                return (Color)this.GetValue(ToggleThumbBorderColorProperty);
            }
            set
            {
                this.SetValue(ToggleThumbBorderColorProperty, value);
            }
        }

        public int ToggleThumbBorderThickness
        {
            get
            {
                return (int)this.GetValue(ToggleThumbBorderThicknessProperty);
            }
            set
            {
                this.SetValue(ToggleThumbBorderThicknessProperty, value);
            }
        }

        public Color ToggleThumbBackgroundColor
        {
            get
            {
                return (Color)this.GetValue(ToggleThumbBackgroundColorProperty);
            }
            set
            {
                this.SetValue(ToggleThumbBackgroundColorProperty, value);
            }
        }

        public Color SelectedTextColor
        {
            get
            {
                return (Color)this.GetValue(SelectedTextColorProperty);
            }
            set
            {
                this.SetValue(SelectedTextColorProperty, value);
            }
        }

        public Color NotSelectedTextColor
        {
            get
            {
                return (Color)this.GetValue(NotSelectedTextColorProperty);
            }
            set
            {
                this.SetValue(NotSelectedTextColorProperty, value);
            }
        }


        #endregion

        #region "Constructors"

        public SlidingToggleButton()
        {
            InitializeComponent();

            // Android and iOS take taps from SwipableView's own SingleTap event. Every other
            // platform gets a plain TapGestureRecognizer that calls the same handler.
            if (Device.OS == TargetPlatform.Android || Device.OS == TargetPlatform.iOS )
            {
                SwipableView.SingleTap += (sender, e) =>
                {
                    SwipableView_SingleTap();
                };
            }
            else // Windows/UWP
            {
                TapGestureRecognizer uwpTapGestureRecognizer = new TapGestureRecognizer();

                uwpTapGestureRecognizer.Command = new Command(() =>
                {
                    SwipableView_SingleTap();
                });

                SwipableView.GestureRecognizers.Add(uwpTapGestureRecognizer);
            }

            // Swipes are wired on every platform, after the tap handling.
            SwipableView.SwipedLeft += SwipableView_SwipedLeft;
            SwipableView.SwipedRight += SwipableView_SwipedRight;
        }

        #endregion

        #region "Private methods"

        /// <summary>
        /// Does nothing when the left side is already selected or a move is running, so repeated
        /// left swipes are harmless.
        /// </summary>
        private void LeftClick()
        {
            if (!this.IsLabelLeftSelected && !_isAnimating)
            {
                _fromClick = true;
                // Both flags are written while _fromClick is true, so neither callback animates.
                // UpdateThumbPosition then reads IsLabelRightSelected as false and takes the left
                // branch.
                this.IsLabelLeftSelected = true;
                this.IsLabelRightSelected = false;
                UpdateThumbPosition();
                // On non-Windows platforms the animation is only queued at this point, so the flag
                // is already false when its finished callback later rewrites the selection flags.
                // Those flags already hold the values being written, so the rewrite is expected to
                // cause no further change.
                _fromClick = false;
            }
        }

        /// <summary>
        /// Mirror of LeftClick: acts only when the right side is not selected and nothing is
        /// animating.
        /// </summary>
        private void RightClick()
        {
            if (!this.IsLabelRightSelected && !_isAnimating)
            {
                _fromClick = true;
                this.IsLabelRightSelected = true;
                this.IsLabelLeftSelected = false;
                UpdateThumbPosition();
                _fromClick = false;
            }
        }

        /// <summary>
        /// A tap always goes to the opposite side: from right it goes left, and otherwise it goes
        /// right.
        /// </summary>
        private void SwipableView_SingleTap()
        {
            if (IsLabelRightSelected)
            {
                LeftClick();
            }
            else
                RightClick();
        }

        /// <summary>
        /// Swiping toward the side that is already selected ends in RightClick's guard and does
        /// nothing.
        /// </summary>
        private void SwipableView_SwipedRight(object sender, EventArgs e)
        {
            RightClick();
        }

        private void SwipableView_SwipedLeft(object sender, EventArgs e)
        {
            LeftClick();
        }

        /// <summary>
        /// Chooses the direction from the flags that LeftClick or RightClick has just set, and
        /// hands the matching command to the animation so it runs only after the thumb arrives.
        /// </summary>
        private void UpdateThumbPosition()
        {
            if (this.IsLabelRightSelected)
            {
                AnimateToRight(() =>
                {
                    if (this.RightTextCommand != null)
                    {
                        this.RightTextCommand.Execute(this.CommandParameter);
                    }
                });
            }
            else
            {
                AnimateToLeft(() =>
                {
                    if (this.LeftTextCommand != null)
                    {
                        this.LeftTextCommand.Execute(this.CommandParameter);
                    }
                });
            }
        }

        /// <summary>
        /// Reached only for changes that do not come from the click path. Only a change to true
        /// acts: it clears the left flag and moves the thumb right. A change to false is left to
        /// the opposite flag's change to true.
        /// </summary>
        private static void IsLabelRightSelectedChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is SlidingToggleButton control)
            {
                if (!control._fromClick)
                {
                    if ((bool)newValue)
                    {
                        // Clearing the partner flag re-enters IsLabelLeftSelectedChanged with
                        // false, which does nothing, so the two callbacks do not loop.
                        control.IsLabelLeftSelected = false;
                        control.AnimateToRight(null);
                    }
                }
            }
        }

        private static void IsLabelLeftSelectedChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is SlidingToggleButton control)
            {
                if (!control._fromClick)
                {
                    if ((bool)newValue)
                    {
                        control.IsLabelRightSelected = false;
                        control.AnimateToLeft(null);
                    }
                }
            }
        }

        /// <summary>
        /// Moves the thumb right, then runs completed and writes the final flag values. The command
        /// therefore runs before IsLabelRightSelected is set here, though on the click path it is
        /// already true.
        /// </summary>
        private void AnimateToRight(Action completed)
        {
            // Windows jumps straight to the end position, and everything happens synchronously, so
            // _isAnimating is true only for the span of this block.
            if (Device.OS == TargetPlatform.Windows)
            {
                _isAnimating = true;
                // For a control 200 units wide, the thumb is shifted 100 units from its layout
                // position, which is the right half.
                ToggleThumb.TranslationX = this.Width / 2;
                if (completed != null) completed();
                IsLabelLeftSelected = false;
                IsLabelRightSelected = true;
                _isAnimating = false;
            }
            else
            {
                // A call made while another move is running is dropped, so the thumb stays
                // wherever that move leaves it.
                if (!_isAnimating)
                {
                    _isAnimating = true;
                    // The animation is built on the main thread. Its start value is the thumb's
                    // TranslationX at the moment this lambda runs, so a move begun mid-way starts
                    // from where the thumb currently is.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Animation startingAnimation = new Animation((transX) =>
                        {
                            ToggleThumb.TranslationX = transX;
                        },
                                            ToggleThumb.TranslationX,
                                            Width / 2,
                                            Easing.SpringOut);

                        // Committing is queued as a second main-thread step, after the animation
                        // object has been created.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            // The move lasts 350 ms with a 16 ms frame interval, which is about 22
                            // frames, and SpringOut easing makes the thumb overshoot slightly
                            // before it settles.
                            startingAnimation.Commit(ToggleThumb, "TransX", length: 35 * 10, rate: 16, finished: (transX, flag) =>
                            {
                                // The command runs first, then the flags are written, and
                                // _isAnimating is cleared last, so input stays blocked until the
                                // whole sequence is done.
                                if (completed != null) completed();
                                IsLabelLeftSelected = false;
                                IsLabelRightSelected = true;
                                _isAnimating = false;
                            });
                        });
                    });
                }
            }

        }

        /// <summary>
        /// Mirror of AnimateToRight, with the target TranslationX set to 0 and the flag values
        /// reversed.
        /// </summary>
        private void AnimateToLeft(Action completed)
        {
            if (Device.OS == TargetPlatform.Windows)
            {
                _isAnimating = true;
                // Zero returns the thumb to its layout position, which is the left side.
                ToggleThumb.TranslationX = 0;
                if (completed != null) completed();
                IsLabelLeftSelected = true;
                IsLabelRightSelected = false;
                _isAnimating = false;
            }
            else
            {
                if (!_isAnimating)
                {
                    _isAnimating = true;
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Animation startingAnimation = new Animation((transX) =>
                        {
                            ToggleThumb.TranslationX = transX;
                        },
                                                                     ToggleThumb.TranslationX,
                                                                     0,
                                                                     Easing.SpringOut);

                        Device.BeginInvokeOnMainThread(() =>
                        {
                            startingAnimation.Commit(ToggleThumb, "TransX", length: 35 * 10, rate: 16, finished: (transX, flag) =>
                            {
                                if (completed != null) completed();
                                IsLabelLeftSelected = true;
                                IsLabelRightSelected = false;
                                _isAnimating = false;
                            });
                        });
                    });
                }
            }
        }

        #endregion
    }
}
