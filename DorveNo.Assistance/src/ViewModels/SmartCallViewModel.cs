/*
 * View model for a screen that shows the expected callback wait. The constructor reads the
 * callback messages from the shell's white-label settings, shows the entry whose timeLimit is -1
 * as the starting text, and takes the title from the navigation parameters. When NavigatedTo
 * receives a PhoneNumber, UpdateWaitingTime queries the wait once, then again on a repeating
 * Device timer. The timer stops when the user is logged out or after NavigatedFrom clears
 * IsTimerRunning. LoadData only stores its parameters, which the follow command forwards to
 * another module's page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using System.Windows.Input;
using MobileFabric.Communication.Classes;
using MobileFabric.Infrastructure.Interfaces;
using Microsoft.Practices.Unity;
using MobileFabric.Infrastructure.Classes;
using Xamarin.Essentials;
using Xamarin.Forms;
using DorveNo.Common.Classes;
using DorveNo.Common.Helpers;
using DorveNo.Assistance.Views;
using DorveNo.Operations.Profile;
using DorveNo.Common.Interfaces;
using DorveNo.Common.Services;
using DorveNo.DataTransferObjects.DTO;

namespace DorveNo.Assistance.ViewModels
{
    public class SmartCallViewModel : MyViewModel, INavigated
    {
        /// <summary>
        /// Read by the Device timer callback, which returns it; returning false stops the timer, so
        /// clearing it in NavigatedFrom ends the refresh at the next tick, not at once.
        /// </summary>
        public bool IsTimerRunning;
        private string _phoneNumber;
        /// <summary>
        /// Built on the first UpdateWaitingTime call and reused on later ticks, so the phone number
        /// and app GUID in it are the ones from that first call.
        /// </summary>
        private SmartCallOnDemand _smartCallOnDemand;
        /// <summary>
        /// Each message has a timeLimit in seconds that is compared with the parsed wait; the entry
        /// with -1 supplies the constructor's starting text.
        /// </summary>
        private List<CallBackMessage> _cbMessages;

        #region Properties

        private string _assistanceDeclarationTitle;
        public string AssistanceDeclarationTitle
        {
            get => _assistanceDeclarationTitle;
            set => SetField(ref _assistanceDeclarationTitle, value);
        }

        private string _messageTitle;
        public string MessageTitle
        {
            get => _messageTitle;
            set => SetField(ref _messageTitle, value);
        }

        private string _estimatedTime;
        public string EstimatedTime
        {
            get => _estimatedTime;
            set => SetField(ref _estimatedTime, value);
        }

        private bool _isArrivalTimeVisible;
        public bool IsArrivalTimeVisible
        {
            get => _isArrivalTimeVisible;
            set => SetField(ref _isArrivalTimeVisible, value);
        }


        public ICommand BackToMapCommand
        {
            get
            {
                return new Command(BackToMapCommandExecute);
            }
        }

        /// <summary>
        /// Each get returns a new Command; because it wraps a parameterless method, any binding
        /// command parameter is ignored.
        /// </summary>
        public ICommand FollowAssistClickedCommand
        {
            get
            {
                return new Command(FollowAssistClickedCommandExecute);
            }
        }
        #endregion

        public SmartCallViewModel(IUnityContainer container, IShellViewModel shellViewModel, NavigationParameters navigationParameters)
            : base(container, shellViewModel)
        {
            // Set before NavigatedTo starts the timer, so the first tick keeps the timer running.
            IsTimerRunning = true;
            var wlsvm = ShellViewModel as IWhiteLabelSettings;
            _cbMessages = wlsvm.WhiteLabelSettings.assistance.callBackMessages;
            // If no entry has timeLimit -1, the title and time stay null until a refresh finds a
            // matching message.
            var callBackMessage = _cbMessages.FirstOrDefault(o => o.timeLimit == -1);
            if (callBackMessage != null)
            {
                // The arrival-time block is shown only when the message has a title; the time
                // label is set either way.
                if (callBackMessage.title != null)
                {
                    MessageTitle = TranslatorManager.GetTranslationWhiteLabel(callBackMessage.title);
                    IsArrivalTimeVisible = true;
                }
                EstimatedTime = TranslatorManager.GetTranslationWhiteLabel(callBackMessage.timeLabel);
            }

            // The key is removed after it is read, so anything that later reuses this parameter
            // object will not find it.
            if (navigationParameters.Parameters.ContainsKey("AssistanceTitleKey"))
            {
                AssistanceDeclarationTitle = navigationParameters.Parameters.FirstOrDefault(o => o.Key == "AssistanceTitleKey").Value as string;
                navigationParameters.Parameters.Remove("AssistanceTitleKey");
            }
        }

        NavigationParameters _navigationParameters;
        /// <summary>
        /// Only keeps the parameters; FollowAssistClickedCommandExecute passes them to the page
        /// named by its type string.
        /// </summary>
        public override void LoadData(NavigationParameters navigationParameters)
        {
            _navigationParameters = navigationParameters;
        }

        public void NavigatedTo(NavigationParameters navigationParameters)
        {
            // Without a PhoneNumber parameter, nothing is queried and no timer is started.
            if (navigationParameters.Parameters.ContainsKey("PhoneNumber"))
            {
                _phoneNumber = navigationParameters.Parameters["PhoneNumber"].ToString();
                // Runs once right away, because Device.StartTimer first fires only after one full
                // interval.
                UpdateWaitingTime();
                // The period is callBackMessagesRefreshTime seconds; for example, 30 queries every
                // 30 s for as long as the callback returns true.
                Device.StartTimer(TimeSpan.FromSeconds((ShellViewModel as IWhiteLabelSettings).WhiteLabelSettings.assistance.callBackMessagesRefreshTime), () =>
                {
                    // Returning false stops this timer for good; only another NavigatedTo call
                    // starts a new one.
                    if (!ShellViewModel.IsLoggedIn())
                        return false;

                    UpdateWaitingTime();
                    return IsTimerRunning;
                });
            }
        }

        public void NavigatedFrom()
        {
            IsTimerRunning = false;
        }

        /// <summary>
        /// Fetches the current wait through CallAuthorizedService and shows the message whose
        /// timeLimit is the smallest one above that wait in seconds.
        /// </summary>
        private void UpdateWaitingTime()
        {
            CallAuthorizedService(async () =>
            {
                if (_smartCallOnDemand == null)
                {
                    _smartCallOnDemand = new SmartCallOnDemand
                    {
                        AppGUID = (ShellViewModel as IWhiteLabelSettings).WhiteLabelSettings.global.application.appGuid,
                        Phone = _phoneNumber,
                        action = "realtime",
                        function = "queue"
                    };
                }
                var waitingTime = await Operations.Assistance.AssistanceOperations.WaitingTimeOnDemand(_smartCallOnDemand);
                // Both call and callback must be present and contain '-'; only callback is parsed,
                // as minutes-seconds.
                if (waitingTime != null && waitingTime.call != null && waitingTime.callback != null && waitingTime.call.Contains("-") && waitingTime.callback.Contains("-"))
                {
                    var times = waitingTime.callback.Split('-');
                    int minutes = 0;
                    // A part that does not parse as a short, such as an empty or non-numeric one,
                    // counts as 0 and does not stop the update.
                    try
                    {
                        minutes = short.Parse(times[0]);
                    }
                    catch (Exception) { }

                    int secondsCallBack = 0;
                    try
                    {
                        secondsCallBack = short.Parse(times[1]);
                    }
                    catch (Exception) { }

                    // Example: "3-20" gives 3 * 60 + 20 = 200 seconds.
                    secondsCallBack = secondsCallBack + (minutes * 60);
                    // Sorting ascending makes the first match the tightest bracket: with limits
                    // -1, 120, 300 and 600 and a wait of 200, the 300 entry is chosen.
                    var callBackMessage = _cbMessages.OrderBy(o => o.timeLimit).FirstOrDefault(o => o.timeLimit > secondsCallBack);
                    // When the wait is at or above every limit, the texts shown so far stay
                    // unchanged.
                    if (callBackMessage == null)
                        return;
                    // Unlike in the constructor, a message without a title here also hides the
                    // arrival-time block.
                    if (callBackMessage.title != null)
                    {
                        MessageTitle = TranslatorManager.GetTranslationWhiteLabel(callBackMessage.title);
                        IsArrivalTimeVisible = true;
                    }
                    else
                        IsArrivalTimeVisible = false;

                    EstimatedTime = TranslatorManager.GetTranslationWhiteLabel(callBackMessage.timeLabel);
                }
            },
            true);
        }

        private void BackToMapCommandExecute(object obj)
        {
            ShellViewModel.NavigateToHome();
        }
       
        public void FollowAssistClickedCommandExecute()
        {
            ShellViewModel.NavigateToModulePage("DorveNo.TrackAndTrace.Views.MainTabbedPage, DorveNo.TrackAndTrace", false, _navigationParameters);
        }
        /// <summary>
        /// Does the same as BackToMapCommandExecute, but is public and is not exposed through a
        /// command.
        /// </summary>
        public void BackExecute()
        {
            ShellViewModel.NavigateToHome();
        }
        /// <summary>
        /// These three handlers have empty bodies, so this screen shows no message and does not
        /// navigate, while the waiting screen's handlers do both.
        /// </summary>
        public override async void ActionNoConnexionException()
        {
        }
        public override async void ActionServiceException(ServiceException ex)
        {
        }
        public override async void ActionUnHandledException(Exception ex)
        {
        }
    }
}
