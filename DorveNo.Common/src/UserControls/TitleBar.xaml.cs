/*
 * Shows a title label above a row of numbered step items in Xamarin.Forms, marking every item up
 * to a chosen number as selected. Changing the item count or the selected count rebuilds the whole
 * item collection and sets it again as the list's ItemsSource. Changing Title copies the text onto
 * the label. Toggling IsShowButton shows or hides the item row and moves the title between the
 * top, shifted down 4 units, and the vertical centre. The constructor builds the list once from
 * the defaults and applies the layout for the current flag.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using DorveNo.DataTransferObjects.DTO.Travel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace DorveNo.Common.UserControls
{
    public partial class TitleBar : ContentView
    {
        /// <summary>
        /// Both count properties are doubles with CreateList as their change callback, so changing
        /// either one rebuilds the items; the defaults are 3 items with 1 selected.
        /// </summary>
        public static readonly BindableProperty NumberItemProperty = BindableProperty.Create<TitleBar, double>(p => p.NumberItem, 3d, BindingMode.OneWay, propertyChanged: CreateList);

        public static readonly BindableProperty NumberItemSelectedProperty = BindableProperty.Create<TitleBar, double>(p => p.NumberItemSelected, 1d, BindingMode.OneWay, propertyChanged: CreateList);

        public static readonly BindableProperty TitleProperty = BindableProperty.Create<TitleBar, string>(p => p.Title, "", BindingMode.TwoWay, propertyChanged: ChangeTitle);

        public static readonly BindableProperty CancelProperty = BindableProperty.Create<TitleBar, System.Windows.Input.ICommand>(p => p.Cancel, null, BindingMode.OneWay);

        public ObservableCollection<ItemContentTitleBar> ListItem { get; set; }

        public static readonly BindableProperty IsShowButtonProperty = BindableProperty.Create<TitleBar, bool>(p => p.IsShowButton, true, BindingMode.TwoWay, propertyChanged: IsShowButtonChanged);

        public TitleBar()
        {
            InitializeComponent();
            // A property left at its default raises no change callback, so the constructor must
            // build the first list and set the first layout itself.
            this.ListItemMenuBar.ItemsSource = CreateListExecute();
            if (IsShowButton)
            {
                this.title.VerticalOptions = LayoutOptions.Start;
                this.title.TranslationY = 4;
                this.ListItemMenuBar.IsVisible = true;
            }
            else
            {
                this.title.VerticalOptions = LayoutOptions.Center;
                this.title.TranslationY = 0;
                this.ListItemMenuBar.IsVisible = false;
            }
        }

        public double NumberItem
        {
            get => (Double)GetValue(NumberItemProperty);
            set => SetValue(NumberItemProperty, value);
        }

        public double NumberItemSelected
        {
            get => (Double)GetValue(NumberItemSelectedProperty);
            set => SetValue(NumberItemSelectedProperty, value);
        }

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        public System.Windows.Input.ICommand Cancel
        {
            get => (System.Windows.Input.ICommand)GetValue(CancelProperty);
            set => SetValue(CancelProperty, value);
        }

        public bool IsShowButton
        {
            get => (bool)GetValue(IsShowButtonProperty);
            set => SetValue(IsShowButtonProperty, value);
        }

        private static async void CreateList(BindableObject bindable, double oldValue, double newValue)
        {
            if (bindable is TitleBar bar)
            {
                // A new collection is built and assigned on every change, so items from an earlier
                // list are not reused.
                bar.ListItemMenuBar.ItemsSource = bar.CreateListExecute();
            }
        }

        private static async void ChangeTitle(BindableObject bindable, string oldValue, string newValue)
        {
            if (bindable is TitleBar titleBar)
            {
                // Writing the value the property already holds does not raise the callback again,
                // so this line causes no recursion.
                titleBar.Title = newValue;
                titleBar.title.Text = newValue;
            }
        }

        private static void IsShowButtonChanged(BindableObject bindable, bool oldValue, bool newValue)
        {
            if (bindable is TitleBar titleBar)
            {
                // This writes the same value back, so it does not call this handler again before
                // the layout below is applied.
                titleBar.IsShowButton = newValue;
                if (titleBar.IsShowButton)
                {
                    titleBar.title.VerticalOptions = LayoutOptions.Start;
                    titleBar.title.TranslationY = 4;
                    titleBar.ListItemMenuBar.IsVisible = true;
                }
                else
                {
                    titleBar.title.VerticalOptions = LayoutOptions.Center;
                    titleBar.title.TranslationY = 0;
                    titleBar.ListItemMenuBar.IsVisible = false;
                }
            }
        }

        private ObservableCollection<ItemContentTitleBar> CreateListExecute()
        {
            List<ItemContentTitleBar> list = new List<ItemContentTitleBar>();
            // If either count is zero, the result is an empty collection and no items are shown.
            if (this.NumberItem != 0 && this.NumberItemSelected != 0)
            {
                // The loop compares an int index with the double count, so a fractional count
                // rounds up: 2.5 gives items 1 to 3.
                for (int i = 0; i < this.NumberItem; i++)
                {
                    ItemContentTitleBar newItem = new ItemContentTitleBar();

                    // Every item except the one numbered 3 gets IsMoveTranslation set to true;
                    // item 3 keeps the default from ItemContentTitleBar.
                    if ((i + 1) != 3)
                    {
                        newItem.IsMoveTranslation = true;
                    }

                    newItem.Number = (i + 1);
                    // Items are numbered from 1, so with 3 items and NumberItemSelected 2, items 1
                    // and 2 are selected and item 3 is not.
                    if ((i + 1) <= NumberItemSelected)
                    {
                        newItem.IsSelected = true;
                    }
                    else
                    {
                        newItem.IsSelected = false;
                    }
                    list.Add(newItem);
                }
            }
            // Items are built in a plain list and then wrapped, so the returned
            // ObservableCollection starts full and raises no add events while it is filled.
            return new ObservableCollection<ItemContentTitleBar>(list);
        }
    }
}
