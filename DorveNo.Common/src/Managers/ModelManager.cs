/*
 * Turns a transport's flight status into display data. SetFlighStatus reads FlighStatus.Status,
 * sets one boolean per status plus four colour-group flags, then fills StatusText and StatusColor
 * by calling GetFlighStatusText and GetFlighStatusColor, which read those flags back. Text comes
 * from TranslatorManager keys and colours are image file names. Both Get methods depend on the
 * flags having been set first, and SetTransportIconSrc separately maps the transport type to an
 * icon image.
 */
using System;
using DorveNo.Common.Classes;
using DorveNo.DataTransferObjects;
using DorveNo.DataTransferObjects.DTO.Travel;

namespace DorveNo.Common.Managers
{
    public static class ModelManager
    {
        /// <summary>
        /// Checks the flags in a fixed order and returns the first match; when no flag is set, for
        /// example for an unrecognised status string, it falls back to the "FlightUnknown"
        /// translation.
        /// </summary>
        public static string GetFlighStatusText(TransportDTO transportDTO)
        {
            if (transportDTO.IsActive)
            {
                return TranslatorManager.GetTranslation("FlightActive");
            }
            else if (transportDTO.IsScheduled)
            {
                return TranslatorManager.GetTranslation("FlightScheduled");
            }
            else if (transportDTO.IsLanded)
            {
                return TranslatorManager.GetTranslation("FlightLanded");
            }
            else if (transportDTO.IsRedirect)
            {
                return TranslatorManager.GetTranslation("FlightRedirected");
            }
            else if (transportDTO.IsDiverted)
            {
                return TranslatorManager.GetTranslation("FlightDiverted");
            }
            else if (transportDTO.IsDataSourceNeeded)
            {
                return TranslatorManager.GetTranslation("FlightDataSourceNeeded");
            }
            else if (transportDTO.IsNoOperational)
            {
                return TranslatorManager.GetTranslation("FlightNotOperational");
            }
            else if (transportDTO.IsUnknown)
            {
                return TranslatorManager.GetTranslation("FlightUnknown");
            }
            else if (transportDTO.IsCancel)
            {
                return TranslatorManager.GetTranslation("FlightCanceled");
            }
            else if (transportDTO.IsDelayed)
            {
                string msg = TranslatorManager.GetTranslation("FlightDelayed");

                // FlighStatus is dereferenced here without a null check, so IsDelayed must only be
                // true when FlighStatus exists. If the translation is T and TimeDelayed is 15, the
                // result is T + " (15')".
                if (transportDTO.FlighStatus.TimeDelayed > 0)
                    msg = msg + " (" + transportDTO.FlighStatus.TimeDelayed + "')";
                return msg;
            }

            return TranslatorManager.GetTranslation("FlightUnknown");
        }

        /// <summary>
        /// Green covers active and scheduled, grey covers landed and unknown, orange covers
        /// diverted, redirected and delayed, and red covers canceled, not operational and data
        /// source needed; with no colour flag set the result is grey.
        /// </summary>
        public static string GetFlighStatusColor(TransportDTO transportDTO)
        {
            if (transportDTO.IsGreen)
            {
                return "greenButton.png";
            }
            else if (transportDTO.IsGrey)
            {
                return "greyButton.png";
            }
            else if (transportDTO.IsOranje)
            {
                return "orangeButton.png";
            }
            else if (transportDTO.IsRed)
            {
                return "redButton.png";
            }
            else
                return "greyButton.png";
        }

        /// <summary>
        /// Has two paths: a non-empty status sets the flags from it, while a missing or empty
        /// status forces the unknown, grey state.
        /// </summary>
        public static void SetFlighStatus(TransportDTO transportDTO)
        {
            if (transportDTO.FlighStatus != null && !string.IsNullOrEmpty(transportDTO.FlighStatus.Status))
            {
                // Every status flag is recomputed from the current status, so flags left by an
                // earlier status are cleared.
                transportDTO.IsScheduled = transportDTO.FlighStatus.Status == FlightStatusEnum.Scheduled;
                transportDTO.IsActive = transportDTO.FlighStatus.Status == FlightStatusEnum.Active;
                transportDTO.IsGreen = (transportDTO.IsActive || transportDTO.IsScheduled);
                transportDTO.IsLanded = transportDTO.FlighStatus.Status == FlightStatusEnum.Landed;
                transportDTO.IsUnknown = transportDTO.FlighStatus.Status == FlightStatusEnum.Unknown;
                transportDTO.IsGrey = (transportDTO.IsLanded || transportDTO.IsUnknown);
                transportDTO.IsDiverted = transportDTO.FlighStatus.Status == FlightStatusEnum.Diverted;
                transportDTO.IsRedirect = transportDTO.FlighStatus.Status == FlightStatusEnum.Redirected;
                transportDTO.IsDelayed = transportDTO.FlighStatus.Status == FlightStatusEnum.Delayed;
                transportDTO.IsOranje = (transportDTO.IsDiverted || transportDTO.IsRedirect || transportDTO.IsDelayed);
                transportDTO.IsCancel = transportDTO.FlighStatus.Status == FlightStatusEnum.Canceled;
                transportDTO.IsNoOperational = transportDTO.FlighStatus.Status == FlightStatusEnum.NotOperational;
                transportDTO.IsDataSourceNeeded = transportDTO.FlighStatus.Status == FlightStatusEnum.DataSourceNeeded;
                transportDTO.IsRed = (transportDTO.IsCancel || transportDTO.IsNoOperational || transportDTO.IsDataSourceNeeded);
                // TimeDelayed on the transport is written only here, so in every other case it
                // keeps whatever it held before.
                if (transportDTO.IsDelayed)
                {
                    if (transportDTO.FlighStatus.TimeDelayed > 0)
                        transportDTO.TimeDelayed = " (" + transportDTO.FlighStatus.TimeDelayed + "')";
                }
                // This must follow the flag assignments, because both helpers read the flags just
                // set.
                transportDTO.FlighStatus.StatusText = GetFlighStatusText(transportDTO);
                transportDTO.FlighStatus.StatusColor = GetFlighStatusColor(transportDTO);
                // A missing gate is shown as "-".
                if (transportDTO.FlighStatus.AirportGate == null)
                    transportDTO.FlighStatus.AirportGate = "-";
            }
            else
            {
                // Creates a status object when none exists, with Id -1 and "-" codes, so callers
                // can read FlighStatus afterwards without a null check.
                if (transportDTO.FlighStatus == null)
                {
                    transportDTO.FlighStatus = new FlightStatusDTO();
                    transportDTO.FlighStatus.Id = -1;
                    transportDTO.FlighStatus.DepartureAirportFsCode = "-";
                    transportDTO.FlighStatus.ArrivalAirportFsCode = "-";
                    transportDTO.FlighStatus.AirportGate = "-";
                }
                // Text and colour are set directly to the same values the helpers give for an
                // unknown status.
                transportDTO.FlighStatus.StatusText = TranslatorManager.GetTranslation("FlightUnknown");
                transportDTO.FlighStatus.StatusColor = "greyButton.png";
                transportDTO.IsGrey = true;
                transportDTO.IsGreen = false;
                transportDTO.IsRed = false;
                transportDTO.IsOranje = false;
                transportDTO.IsScheduled = false;
                transportDTO.IsActive = false;
                transportDTO.IsCancel = false;
                transportDTO.IsNoOperational = false;
                transportDTO.IsDataSourceNeeded = false;
                transportDTO.IsDiverted = false;
                transportDTO.IsUnknown = true;
                transportDTO.IsRedirect = false;
                transportDTO.IsDelayed = false;
            }
        }

        /// <summary>
        /// Matches Type case-sensitively; null, differently cased or unlisted types such as "plane"
        /// or "Taxi" fall to the default plane icon.
        /// </summary>
        public static void SetTransportIconSrc(TransportDTO transport)
        {
            switch (transport.Type)
            {
                case "Plane":
                    transport.TransportIconSrc = "PlaneBig.png";
                    break;
                case "Car":
                    transport.TransportIconSrc = "CarBig.png";
                    break;
                case "Bus":
                    transport.TransportIconSrc = "BusBig.png";
                    break;
                case "Motorcycle":
                    transport.TransportIconSrc = "MotorcycleBig.png";
                    break;
                case "Bicycle":
                    transport.TransportIconSrc = "BicycleBig.png";
                    break;
                case "Walking":
                    transport.TransportIconSrc = "WalkingBig.png";
                    break;
                case "Boat":
                    transport.TransportIconSrc = "BoatBig.png";
                    break;
                case "Train":
                    transport.TransportIconSrc = "TrainBig.png";
                    break;
                default:
                    transport.TransportIconSrc = "PlaneBig.png";
                    break;
            }
        }
    }
}
