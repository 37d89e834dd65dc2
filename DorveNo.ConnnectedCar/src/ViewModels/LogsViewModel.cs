/*
 * Shows one type of Synevel log for the dongle whose IMEI is stored in the "DongleImei" app
 * property, one page at a time. NavigatedTo takes the log type from navigation parameters, going
 * back if there is none, and loads the first page. UpdateList requests the next page through
 * SynevelOperations.GetDatas, picks the list in _embedded that matches the type, and appends each
 * JSON object as text to _eventsList, from which EventsCollection is rebuilt. IsAddingLogsNeeded
 * loads the next page when given the last row added, and RefreshLogsCommand starts over from the
 * first page. An UnauthorizedAccessException clears the stored Synevel token and opens the Synevel
 * login page.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using MobileFabric.Communication;
using MobileFabric.Communication.Classes;
using MobileFabric.Infrastructure.Classes;
using MobileFabric.Infrastructure.Interfaces;
using Newtonsoft.Json;
using DorveNo.Common.Classes;
using DorveNo.Common.Interfaces;
using DorveNo.ConnnectedCar.Views;
using DorveNo.DataTransferObjects.DTO.Synevel;
using DorveNo.Operations.Synevel;
using Microsoft.Practices.Unity;
using Xamarin.Forms;

namespace DorveNo.ConnnectedCar.ViewModels
{
    public class LogsViewModel : MyViewModel, INavigated
    {
        /// <summary>
        /// App user token read once in the constructor and sent with every logs request.
        /// </summary>
        string _token;
        /// <summary>
        /// Full type name of the log kind, matched against the switch cases in UpdateList and sent
        /// to the service.
        /// </summary>
        string _type;
        // Pagination for the logs
        SynevelPage _actualSynevelPage;
        /// <summary>
        /// Next Id to give a row; since Ids start at 0 and rise by one per row, it also equals the
        /// rows added since the last reset, so after 20 rows it is 20 and the last row's Id is 19.
        /// </summary>
        int _lastId;
        /// <summary>
        /// Read once at construction, so it reflects the IMEI stored before this view model was
        /// created.
        /// </summary>
        string _imei;

        // List of id-Value set
        List<LogObject> _eventsList;

        bool _sListRefreshing;
        public bool IsListRefreshing
        {
            get => _sListRefreshing;
            set => SetField(ref _sListRefreshing, value);
        }
        /// <summary>
        /// Replaced with a new collection after each page instead of being appended to, so bindings
        /// receive a new instance each time.
        /// </summary>
        public ObservableCollection<LogObject> EventsCollection
        {
            get => _eventsCollection;
            set => SetField(ref _eventsCollection, value);
        }
        ObservableCollection<LogObject> _eventsCollection;

        public ICommand RefreshLogsCommand => new Command(RefreshLogsExecute);

        public LogsViewModel(IUnityContainer container, IShellViewModel shellViewModel)
            : base(container, shellViewModel)
        {
            EventsCollection = new ObservableCollection<LogObject>();

            _eventsList = new List<LogObject>();

            _token = ShellViewModel.GetUserToken();
            // Written by LinkDongleSynevelViewModel after linking; the as cast gives null when the
            // property is missing or not a string.
            _imei = ShellViewModel.GetApplicationProperty("DongleImei") as string;
        }

        public void NavigatedFrom()
        {
        }

        /// <summary>
        /// Without a "LogType" key the type from an earlier navigation is kept. Only _lastId is
        /// reset here; _actualSynevelPage and _eventsList keep what earlier loads left.
        /// </summary>
        public void NavigatedTo(NavigationParameters navigationParameters)
        {
            if(navigationParameters.Parameters.ContainsKey("LogType"))
            {
                _type = navigationParameters.Parameters["LogType"] as string;
            }

            if(string.IsNullOrEmpty(_type))
            {
                ShellViewModel.NavigateToPrevious();
                return;
            }

            _lastId = 0;
            UpdateList();
        }

        public void RefreshLogsExecute()
        {
            // A null page restarts paging from a new SynevelPage. The loaded rows and _lastId are
            // cleared, so a refresh replaces what is shown.
            _actualSynevelPage = null;
            _eventsList.Clear();
            _lastId = 0;
            UpdateList();
        }

        /// <summary>
        /// A null page means the first request, which uses a new SynevelPage's default number.
        /// Otherwise the number after the last received page is requested, unless that page was the
        /// last. With totalPages 3, a received number of 1 leads to a request for 2, while number 2
        /// returns without a request.
        /// </summary>
        public void UpdateList()
        {
            // Captured before the null page is replaced, because the request below needs to know
            // which number to send.
            bool isFirstPage = _actualSynevelPage == null;
            if(_actualSynevelPage == null)
            {
                _actualSynevelPage = new SynevelPage();
            }
            else
            {
                if(_actualSynevelPage.number == (_actualSynevelPage.totalPages - 1))
                {
                    return;
                }
            }

            // ManageSynevelError receives exceptions reported by CallAuthorizedService, including
            // authorization failures.
            CallAuthorizedService(async () =>
            {
                IsListRefreshing = true;

                // The page number sent is the one after the last page received, or the default of a
                // new SynevelPage.
                var response = await SynevelOperations.GetDatas(_imei, _token, _type, isFirstPage ? _actualSynevelPage.number : _actualSynevelPage.number + 1);
                SynevelLogs result = null;
                try
                {
                    // A body that is not a logs object is read as a provider error instead. That
                    // parse can throw too, so IsBusy and IsListRefreshing are cleared before
                    // it.
                    result = JsonConvert.DeserializeObject<SynevelLogs>(response);
                }
                catch(Exception e0)
                {
                    IsListRefreshing = false;
                    ShellViewModel.IsBusy = false;
                    var resultError = JsonConvert.DeserializeObject<SynevelError>(response);
                    var warningMessageSyneVel = TranslatorManager.GetTranslationWhiteLabel(((IWhiteLabelSettings)ShellViewModel).WhiteLabelSettings.synevel.ErrorRetrievingData);
                    ShellViewModel.ShowMessage(TranslatorManager.GetTranslation("Information"), warningMessageSyneVel, "Ok");
                    return;
                }

                if(result != null)
                {
                    // The server's page info replaces the local page so the next call can compute
                    // the following number and detect the last page.
                    _actualSynevelPage = result.page;

                    List<Newtonsoft.Json.Linq.JObject> values = new List<Newtonsoft.Json.Linq.JObject>();

                    // Chooses the _embedded list whose name matches the type; an unmatched type or
                    // a missing _embedded leaves values empty, so no rows are added.
                    switch(_type)
                    {
                        case "be.connectedcar.interpreter.data.drivingbehavior.DrivingTired":
                            values = result == null || result._embedded == null ? new List<Newtonsoft.Json.Linq.JObject>() : result._embedded.DrivingTireds;
                            break;
                        case "be.connectedcar.interpreter.data.drivingbehavior.ExceedIdle":
                            values = result == null || result._embedded == null ? new List<Newtonsoft.Json.Linq.JObject>() : result._embedded.ExceedIdles;
                            break;
                        case "be.connectedcar.interpreter.data.drivingbehavior.SharpTurn":
                            values = result == null || result._embedded == null ? new List<Newtonsoft.Json.Linq.JObject>() : result._embedded.SharpTurns;
                            break;
                        case "be.connectedcar.interpreter.data.drivingbehavior.SuddenAcceleration":
                            values = result == null || result._embedded == null ? new List<Newtonsoft.Json.Linq.JObject>() : result._embedded.SuddenAccelerations;
                            break;
                        case "be.connectedcar.interpreter.data.drivingbehavior.SuddenDeceleration":
                            values = result == null || result._embedded == null ? new List<Newtonsoft.Json.Linq.JObject>() : result._embedded.SuddenDecelerations;
                            break;
                        case "be.connectedcar.interpreter.data.gpsdata.GpsData":
                            values = result == null || result._embedded == null ? new List<Newtonsoft.Json.Linq.JObject>() : result._embedded.GpsDatas;
                            break;
                        case "be.connectedcar.interpreter.data.tripdata.IgnitionOff":
                            values = result == null || result._embedded == null ? new List<Newtonsoft.Json.Linq.JObject>() : result._embedded.IgnitionOffs;
                            break;
                        case "be.connectedcar.interpreter.data.tripdata.IgnitionOn":
                            values = result == null || result._embedded == null ? new List<Newtonsoft.Json.Linq.JObject>() : result._embedded.IgnitionOns;
                            break;
                        case "be.connectedcar.interpreter.data.tripdata.TripSummaryData":
                            values = result == null || result._embedded == null ? new List<Newtonsoft.Json.Linq.JObject>() : result._embedded.TripSummaryDatas;
                            break;
                        case "be.connectedcar.interpreter.data.vehicledata.VehicleDataFlow":
                            values = result == null || result._embedded == null ? new List<Newtonsoft.Json.Linq.JObject>() : result._embedded.VehicleDataFlows;
                            break;
                        case "be.connectedcar.interpreter.data.vehicledata.VinCode":
                            values = result == null || result._embedded == null ? new List<Newtonsoft.Json.Linq.JObject>() : result._embedded.VinCodes;
                            break;
                        case "be.connectedcar.interpreter.data.vehiclesecuredata.DeviceDisconnect":
                            values = result == null || result._embedded == null ? new List<Newtonsoft.Json.Linq.JObject>() : result._embedded.DeviceDisconnects;
                            break;
                        case "be.connectedcar.interpreter.data.vehiclesecuredata.DtcData":
                            values = result == null || result._embedded == null ? new List<Newtonsoft.Json.Linq.JObject>() : result._embedded.DtcDatas;
                            break;
                        case "be.connectedcar.interpreter.data.vehiclesecuredata.LowBatteryVoltage":
                            values = result == null || result._embedded == null ? new List<Newtonsoft.Json.Linq.JObject>() : result._embedded.LowBatteryVoltages;
                            break;
                        case "be.connectedcar.interpreter.data.vehiclesecuredata.SuspectedCollision":
                            values = result == null || result._embedded == null ? new List<Newtonsoft.Json.Linq.JObject>() : result._embedded.SuspectedCollisions;
                            break;
                        case "be.connectedcar.interpreter.data.vehiclesecuredata.VibrationAfterIgnitionOff":
                            values = result == null || result._embedded == null ? new List<Newtonsoft.Json.Linq.JObject>() : result._embedded.VibrationAfterIgnitionOffs;
                            break;
                    }

                    var logsToAdd = new List<LogObject>();

                    foreach(var element in values)
                    {
                        // Each object becomes one row holding its JSON text. Ids carry on across
                        // pages, so a first page of 10 gives 0 to 9 and the next page starts at
                        // 10.
                        logsToAdd.Add(new LogObject { Id = _lastId++, Text = element.ToString() });
                    }

                    _eventsList.AddRange(logsToAdd);

                    EventsCollection = new ObservableCollection<LogObject>(_eventsList);
                    IsListRefreshing = false;
                }
                // Cleared after a parsed response, whether or not it produced rows.
                ShellViewModel.IsBusy = false;
            }, true, true, ManageSynevelError);
        }

        /// <summary>
        /// Only the row with the highest Id, the one most recently appended, asks for more.
        /// UpdateList itself stops once the last page has been received.
        /// </summary>
        public void IsAddingLogsNeeded(LogObject log)
        {
            if(log.Id == _lastId - 1)
            {
                UpdateList();
            }
        }

        /// <summary>
        /// Clears the stored Synevel token both persisted and in memory before opening the login
        /// page with the "FromSynevelLogs" flag.
        /// </summary>
        public void GoToSynevelLogin()
        {
            ShellViewModel.SavePersistentPropertyAsync("SynevelToken", null);
            ShellViewModel.SetApplicationProperty("SynevelToken", null);

            NavigationParameters mParams = new NavigationParameters();
            mParams.Parameters.Add("FromSynevelLogs", true);

            ShellViewModel.NavigateToPage(typeof(SYNEVELLoginPage), false, mParams);
        }

        private void ManageSynevelError(Exception e)
        {
            // An authorization failure sends the user to log in again; any other error shows the
            // exception's own message.
            if(e is UnauthorizedAccessException)
            {
                GoToSynevelLogin();
            }
            else
            {
                var t = TranslatorManager.GetTranslation("Information");
                ShellViewModel.ShowMessage(t, e.Message, "Ok");
            }
        }
    }

    /// <summary>
    /// One displayed row: Id is its position in the loaded list and Text is the raw JSON of the log
    /// entry.
    /// </summary>
    public class LogObject
    {
        public int Id { get; set; }

        public string Text { get; set; }
    }

}
