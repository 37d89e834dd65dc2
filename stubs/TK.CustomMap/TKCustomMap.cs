// Stands in for TK.CustomMap 1.x (not served): the custom map view and its pins, on the Xamarin.Forms.Maps stand-in.
// Nothing is drawn; the "native map" is this object: a move sets MapRegion and MapCenter at once, and a tap on a
// pin is given by TapPin.
using System;
using System.Collections.Generic;
using System.Windows.Input;
using TK.CustomMap.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace TK.CustomMap.Interfaces
{
    // Set by the map's renderer in the library; there is none here.
    public interface IRendererFunctions
    {
    }
}

namespace TK.CustomMap
{
    public class TKGenericEventArgs<T> : EventArgs
    {
        public TKGenericEventArgs(T value) { Value = value; }

        public T Value { get; }
    }

    public class TKCustomMapPin
    {
        public string ID { get; set; }
        public string Title { get; set; }
        public Position Position { get; set; }
        public ImageSource Image { get; set; }
        public bool ShowCallout { get; set; }
        public bool IsDraggable { get; set; }
        public bool IsVisible { get; set; } = true;
        public Point Anchor { get; set; }
    }

    public class TKCustomMap : Map
    {
        public static readonly BindableProperty MapCenterProperty = BindableProperty.Create(
            nameof(MapCenter), typeof(Position), typeof(TKCustomMap), default(Position), BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((TKCustomMap)b).CenterChanged((Position)n));

        public static readonly BindableProperty MapRegionProperty = BindableProperty.Create(
            nameof(MapRegion), typeof(MapSpan), typeof(TKCustomMap), null, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((TKCustomMap)b).RegionChanged((MapSpan)n));

        public static readonly BindableProperty MapFunctionsProperty = BindableProperty.Create(
            nameof(MapFunctions), typeof(IRendererFunctions), typeof(TKCustomMap), null, BindingMode.OneWayToSource);

        public static readonly BindableProperty CustomPinsProperty = BindableProperty.Create(
            nameof(CustomPins), typeof(IEnumerable<TKCustomMapPin>), typeof(TKCustomMap), null);

        public static readonly BindableProperty SelectedPinProperty = BindableProperty.Create(
            nameof(SelectedPin), typeof(TKCustomMapPin), typeof(TKCustomMap), null, BindingMode.TwoWay);

        public static readonly BindableProperty PinSelectedCommandProperty = BindableProperty.Create(
            nameof(PinSelectedCommand), typeof(ICommand), typeof(TKCustomMap), null);

        public TKCustomMap()
        {
        }

        public TKCustomMap(MapSpan region)
        {
            MapRegion = region;
        }

        public Position MapCenter
        {
            get => (Position)GetValue(MapCenterProperty);
            set => SetValue(MapCenterProperty, value);
        }

        public MapSpan MapRegion
        {
            get => (MapSpan)GetValue(MapRegionProperty);
            set => SetValue(MapRegionProperty, value);
        }

        public IRendererFunctions MapFunctions
        {
            get => (IRendererFunctions)GetValue(MapFunctionsProperty);
            set => SetValue(MapFunctionsProperty, value);
        }

        public IEnumerable<TKCustomMapPin> CustomPins
        {
            get => (IEnumerable<TKCustomMapPin>)GetValue(CustomPinsProperty);
            set => SetValue(CustomPinsProperty, value);
        }

        public TKCustomMapPin SelectedPin
        {
            get => (TKCustomMapPin)GetValue(SelectedPinProperty);
            set => SetValue(SelectedPinProperty, value);
        }

        public ICommand PinSelectedCommand
        {
            get => (ICommand)GetValue(PinSelectedCommandProperty);
            set => SetValue(PinSelectedCommandProperty, value);
        }

        public bool IsRegionChangeAnimated { get; set; }

        /// <summary>
        /// The animate argument is ignored here and the region is set at once, with nothing drawn.
        /// In the library, the renderer moves the native map, animated when asked.
        /// </summary>
        public void MoveToMapRegion(MapSpan region, bool animate = false)
        {
            MapRegion = region;
        }

        // The user's tap on a pin, as the renderer reports it.
        public void TapPin(TKCustomMapPin pin)
        {
            SelectedPin = pin;
            if (PinSelectedCommand != null && PinSelectedCommand.CanExecute(pin))
                PinSelectedCommand.Execute(pin);
        }

        // The visible region and its centre move together, as on the native map.
        void RegionChanged(MapSpan region)
        {
            if (region != null && MapCenter != region.Center)
                MapCenter = region.Center;
        }

        void CenterChanged(Position center)
        {
            var region = MapRegion;
            if (region != null && region.Center != center)
                MapRegion = new MapSpan(center, region.LatitudeDegrees, region.LongitudeDegrees);
        }
    }
}
