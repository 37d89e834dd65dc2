/*
 * Map control that lets shared code ask a platform-specific map to act, by raising events for
 * whatever subscribes to them. Each Raise method checks that its event has a handler and then
 * invokes it. The payload goes in the sender slot and the event arguments are null. Payloads are a
 * list of reports, a single report, a position or a double, so handlers must cast sender to the
 * type they expect. The control also holds the categories collection given to its constructor and
 * two flags that it stores without acting on them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using DorveNo.DataTransferObjects.DTO.Travel.Hozint;
using Xamarin.Forms.Maps;

namespace DorveNo.Common.CustomControls
{
    public class CustomTravelMapView : Map
    {
        public event EventHandler AddPinsToMapRequested;
        public event EventHandler RemovePinsFromMapRequested;
        public event EventHandler RemoveAllPinsFromMapRequested;
        public event EventHandler MoveMapToUserLocation;
        public event EventHandler MoveMapToLocation;
        public event EventHandler MapIsReady;
        public event EventHandler Fade;
        public event EventHandler HeightUpdateRequested;
        public event EventHandler DisplayAnnotationDetail;
        public event EventHandler RefreshList;

        /// <summary>
        /// Only stored here; RaiseMapIsReady does not set it, so the caller has to set this flag
        /// separately.
        /// </summary>
        public bool IsMapReady { get; set; }
        public ObservableCollection<Categories> HozintCategories { get; set; }

        private bool _hasHozintReport;
        public bool HasHozintReport
        {
            get
            {
                return _hasHozintReport;
            }
            set
            {
                _hasHozintReport = value;
            }
        }

        /// <summary>
        /// Keeps the caller's collection reference, so later changes to that ObservableCollection
        /// are seen through HozintCategories.
        /// </summary>
        public CustomTravelMapView(ObservableCollection<Categories> hozintCategories)
        {
            HozintCategories = hozintCategories;
        }

        public void RaiseAddPinsToMapRequested(List<Report> pins)
        {
            if (AddPinsToMapRequested != null)
                this.AddPinsToMapRequested(pins, null);
        }

        public void RaiseRemovePinsFromMapRequested(List<Report> pins)
        {
            if (RemovePinsFromMapRequested != null)
                this.RemovePinsFromMapRequested(pins, null);
        }

        /// <summary>
        /// Unlike the other Raise methods, this sends the map itself as sender, since there is no
        /// payload.
        /// </summary>
        public void RaiseRemoveAllPinsFromMapRequested()
        {
            if (RemoveAllPinsFromMapRequested != null)
                this.RemoveAllPinsFromMapRequested(this, null);
        }

        public void RaiseMoveMapToUserLocation(Report location)
        {
            if (MoveMapToUserLocation != null)
                this.MoveMapToUserLocation(location, null);
        }

        public void RaiseMoveMapToLocation(Position location)
        {
            if (MoveMapToLocation != null)
                this.MoveMapToLocation(location, null);
        }

        /// <summary>
        /// Sender and arguments are both null, so handlers get no reference to the map from this
        /// event.
        /// </summary>
        public void RaiseMapIsReady()
        {
            if (MapIsReady != null)
                this.MapIsReady(null, null);
        }

        /// <summary>
        /// The double arrives boxed in sender, so handlers read it with (double)sender; the same
        /// holds for RaiseHeightUpdate.
        /// </summary>
        public void RaiseFadeMap(double value)
        {
            if (Fade != null)
                this.Fade(value, null);
        }

        public void RaiseHeightUpdate(double value)
        {
            if (HeightUpdateRequested != null)
                this.HeightUpdateRequested(value, null);
        }

        public void RaiseDisplayAnnotationDetail(Report pin)
        {
            if (DisplayAnnotationDetail != null)
                this.DisplayAnnotationDetail(pin, null);
        }

        public void RaiseRefreshList(List<Report> reportsToDisplayInList)
        {
            if (RefreshList != null)
                this.RefreshList(reportsToDisplayInList, null);
        }
    }
}
