/*
 * Exposes assistance operations as tasks by running one synchronous AssistanceServiceAgent method
 * per call on the thread pool through Task.Run. Each method takes the same path: inside the task
 * it resolves an HttpClient from MobileFabricApplication.Container, builds a new agent around it,
 * forwards the caller's arguments to one agent method, and disposes the agent when that call
 * returns or throws. The class holds no fields, so no state is shared between calls and the
 * methods have no required call order. A result or exception from the agent reaches the caller
 * only through the returned task.
 */
using MobileFabric.Infrastructure.Classes;
using System.Threading.Tasks;
using DorveNo.DataTransferObjects.DTO;
using DorveNo.ServiceAgents.Assistance;
using Microsoft.Practices.Unity;
using System.Collections.Generic;
using System.Net.Http;
using DorveNo.DataTransferObjects.DTO.TrackAndTrace;

namespace DorveNo.Operations.Assistance
{
    /// <summary>
    /// The class is not declared static, but every member is static, so callers use it without
    /// creating an instance.
    /// </summary>
    public class AssistanceOperations
    {
        /// <summary>
        /// The agent call runs on a pool thread instead of the caller's thread. If the agent
        /// throws, the task faults and the exception is rethrown where the task is awaited.
        /// </summary>
        public static Task<bool> SendDeafMuteEmail(CallProspectGeoLocalized info, string token)
        {
            return Task.Run<bool>(() =>
            {
                // The container lookup and agent construction happen inside the lambda, so each
                // call gets its own agent on the pool thread. The using block disposes that agent
                // on both the normal and the exception path.
                using (AssistanceServiceAgent serviceAgent = new AssistanceServiceAgent(MobileFabricApplication.Container.Resolve<HttpClient>()))
                {
                    return serviceAgent.SendDeafMuteEmail(info, token);
                }
            });
        }

        /// <summary>
        /// The message and token are forwarded unchanged, and the returned bool is whatever the
        /// agent's SendSupportRequest returns.
        /// </summary>
        public static Task<bool> SendSupportRequest(SupportRequestMessage message, string token)
        {
            return Task.Run<bool>(() =>
            {
                using (AssistanceServiceAgent serviceAgent = new AssistanceServiceAgent(MobileFabricApplication.Container.Resolve<HttpClient>()))
                {
                    return serviceAgent.SendSupportRequest(message, token);
                }
            });
        }

        /// <summary>
        /// This method takes the token first and the origin second. The agent call below takes them
        /// in the opposite order.
        /// </summary>
        public static Task<AppointmentSlotInfo> GetTimeSlots(string token, string origin)
        {
            return Task.Run<AppointmentSlotInfo>(() =>
            {
                using (AssistanceServiceAgent serviceAgent = new AssistanceServiceAgent(MobileFabricApplication.Container.Resolve<HttpClient>()))
                {
                    // The arguments are swapped on purpose to match the agent's parameter order.
                    // Any change to either signature must keep origin and token mapped to the
                    // right parameters, because both are strings and a mix-up still compiles.
                    return serviceAgent.GetTimeSlots(origin, token);
                }
            });
        }

        /// <summary>
        /// The result is the string returned by the agent's PostAssistance for a prospect payload.
        /// PostAssistanceCustomer below does the same with a CallCustomerGeoLocalized payload.
        /// </summary>
        public static Task<string> PostAssistance(CallProspectGeoLocalized info, string token)
        {
            return Task.Run<string>(() =>
            {
                using (AssistanceServiceAgent serviceAgent = new AssistanceServiceAgent(MobileFabricApplication.Container.Resolve<HttpClient>()))
                {
                    return serviceAgent.PostAssistance(info, token);
                }
            });
        }

        /// <summary>
        /// The info, token and claimId are forwarded in the order they are received.
        /// </summary>
        public static Task<string> SendEscalation(Callback info, string token, string claimId)
        {
            return Task.Run<string>(() =>
            {
                using (AssistanceServiceAgent serviceAgent = new AssistanceServiceAgent(MobileFabricApplication.Container.Resolve<HttpClient>()))
                {
                    return serviceAgent.SendEscalation(info, token, claimId);
                }
            });
        }

        /// <summary>
        /// This method differs from PostAssistance only in its payload type and the agent method it
        /// calls.
        /// </summary>
        public static Task<string> PostAssistanceCustomer(CallCustomerGeoLocalized info, string token)
        {
            return Task.Run<string>(() =>
            {
                using (AssistanceServiceAgent serviceAgent = new AssistanceServiceAgent(MobileFabricApplication.Container.Resolve<HttpClient>()))
                {
                    return serviceAgent.PostAssistanceCustomer(info, token);
                }
            });
        }

        /// <summary>
        /// No token is passed here. The agent receives only the SmartCallSaving object.
        /// </summary>
        public static Task<bool> SaveForWaitingTimeOnDemand(SmartCallSaving sms)
        {
            return Task.Run<bool>(() =>
            {
                using (AssistanceServiceAgent serviceAgent = new AssistanceServiceAgent(MobileFabricApplication.Container.Resolve<HttpClient>()))
                {
                    return serviceAgent.SaveForWaitingTimeOnDemand(sms);
                }
            });
        }

        /// <summary>
        /// This method takes no token either and returns the WaitingTimeCall object produced by the
        /// agent.
        /// </summary>
        public static Task<WaitingTimeCall> WaitingTimeOnDemand(SmartCallOnDemand scod)
        {
            return Task.Run<WaitingTimeCall>(() =>
            {
                using (AssistanceServiceAgent serviceAgent = new AssistanceServiceAgent(MobileFabricApplication.Container.Resolve<HttpClient>()))
                {
                    return serviceAgent.WaitingTimeOnDemand(scod);
                }
            });
        }

        /// <summary>
        /// This method takes no arguments, so the only per-call input is the HttpClient resolved
        /// from the container.
        /// </summary>
        public static Task<bool> IsTTAvailable()
        {
            return Task.Run<bool>(() =>
            {
                using (AssistanceServiceAgent serviceAgent = new AssistanceServiceAgent(MobileFabricApplication.Container.Resolve<HttpClient>()))
                {
                    return serviceAgent.IsTTAvailable();
                }
            });
        }

        /// <summary>
        /// The token is forwarded alone, and the agent's string result is returned unchanged.
        /// </summary>
        public static Task<string> GetCiddosTest(string token)
        {
            return Task.Run<string>(() =>
            {
                using (AssistanceServiceAgent serviceAgent = new AssistanceServiceAgent(MobileFabricApplication.Container.Resolve<HttpClient>()))
                {
                    return serviceAgent.GetCiddosTest(token);
                }
            });
        }

        /// <summary>
        /// The list comes straight from the agent's GetLatestCiddos with the same token.
        /// </summary>
        public static Task<List<Action>> GetLatestCiddos(string token)
        {
            return Task.Run<List<Action>>(() =>
            {
                using (AssistanceServiceAgent serviceAgent = new AssistanceServiceAgent(MobileFabricApplication.Container.Resolve<HttpClient>()))
                {
                    return serviceAgent.GetLatestCiddos(token);
                }
            });
        }

        /// <summary>
        /// The token, phone number and smart call id are forwarded in the same order they are
        /// received.
        /// </summary>
        public static Task<string> GetCiddos(string token, string phoneNumber, string smartCallId)
        {
            return Task.Run<string>(() =>
            {
                using (AssistanceServiceAgent serviceAgent = new AssistanceServiceAgent(MobileFabricApplication.Container.Resolve<HttpClient>()))
                {
                    return serviceAgent.GetCiddos(token, phoneNumber, smartCallId);
                }
            });
        }

        /// <summary>
        /// A caller may omit origin. In that case the default value is passed to the agent
        /// unchanged, with no check or substitution here.
        /// </summary>
        public static Task<string> GetCiddosWith401Case(string token, string phoneNumber, string origin = "")
        {
            return Task.Run<string>(() =>
            {
                using (AssistanceServiceAgent serviceAgent = new AssistanceServiceAgent(MobileFabricApplication.Container.Resolve<HttpClient>()))
                {
                    return serviceAgent.GetCiddosWith401Case(token, phoneNumber, origin);
                }
            });
        }

        /// <summary>
        /// The token, phone number and ciddos are forwarded in declaration order, and the agent's
        /// TouringClaims result is returned.
        /// </summary>
        public static Task<TouringClaims> GetTouringCustomerDetails(string token, string phoneNumber, string ciddos)
        {
            return Task.Run<TouringClaims>(() =>
            {
                using (AssistanceServiceAgent serviceAgent = new AssistanceServiceAgent(MobileFabricApplication.Container.Resolve<HttpClient>()))
                {
                    return serviceAgent.GetTouringCustomerDetails(token, phoneNumber, ciddos);
                }
            });
        }

        /// <summary>
        /// The int result is taken directly from the agent's GetPatrolNumber.
        /// </summary>
        public static Task<int> GetPatrolNumber(string token)
        {
            return Task.Run<int>(() =>
            {
                using (AssistanceServiceAgent serviceAgent = new AssistanceServiceAgent(MobileFabricApplication.Container.Resolve<HttpClient>()))
                {
                    return serviceAgent.GetPatrolNumber(token);
                }
            });
        }

        /// <summary>
        /// This overload calls the agent's GetAllEvents, not its GetAllEventsForCidDos. It forwards
        /// token, cidDos and origin in that order.
        /// </summary>
        public static Task<List<Action>> GetAllEventsForCidDos(string token, string cidDos, string origin)
        {
            return Task.Run<List<Action>>(() =>
            {
                using (AssistanceServiceAgent serviceAgent = new AssistanceServiceAgent(MobileFabricApplication.Container.Resolve<HttpClient>()))
                {
                    return serviceAgent.GetAllEvents(token, cidDos, origin);
                }
            });
        }

        /// <summary>
        /// This overload calls the agent method with the same name. Here the binding model comes
        /// before the token, and the overload is chosen by argument types.
        /// </summary>
        public static Task<List<Action>> GetAllEventsForCidDos(TTEventBindingModel model, string token)
        {
            return Task.Run<List<Action>>(() =>
            {
                using (AssistanceServiceAgent serviceAgent = new AssistanceServiceAgent(MobileFabricApplication.Container.Resolve<HttpClient>()))
                {
                    return serviceAgent.GetAllEventsForCidDos(model, token);
                }
            });
        }

        /// <summary>
        /// The token and patrolId are forwarded as received, and the agent's Patrol result is
        /// returned.
        /// </summary>
        public static Task<Patrol> GetPatrolPosition(string token, string patrolId)
        {
            return Task.Run<Patrol>(() =>
            {
                using (AssistanceServiceAgent serviceAgent = new AssistanceServiceAgent(MobileFabricApplication.Container.Resolve<HttpClient>()))
                {
                    return serviceAgent.GetPatrolPosition(token, patrolId);
                }
            });
        }

        /// <summary>
        /// The eventId is forwarded with the token and cidDos, and the agent's list is returned as
        /// is.
        /// </summary>
        public static Task<List<Action>> GetNextEvents(string token, string cidDos, int eventId)
        {
            return Task.Run<List<Action>>(() =>
            {
                using (AssistanceServiceAgent serviceAgent = new AssistanceServiceAgent(MobileFabricApplication.Container.Resolve<HttpClient>()))
                {
                    return serviceAgent.GetNextEvents(token, cidDos, eventId);
                }
            });
        }

        /// <summary>
        /// Latitude and longitude arrive as strings and are forwarded without parsing or
        /// validation. No token is sent with them.
        /// </summary>
        public static Task<bool> GetCountry(string lat, string lng)
        {
            return Task.Run<bool>(() =>
            {
                using (AssistanceServiceAgent serviceAgent = new AssistanceServiceAgent(MobileFabricApplication.Container.Resolve<HttpClient>()))
                {
                    return serviceAgent.GetCountry(lat, lng);
                }
            });
        }

        /// <summary>
        /// This public name differs from the agent method it calls, GetAllEventLabels, which
        /// matters when searching for callers.
        /// </summary>
        public static Task<List<EventLabels>> GetPotentialAllEventLabels(string token)
        {
            return Task.Run<List<EventLabels>>(() =>
            {
                using (AssistanceServiceAgent serviceAgent = new AssistanceServiceAgent(MobileFabricApplication.Container.Resolve<HttpClient>()))
                {
                    return serviceAgent.GetAllEventLabels(token);
                }
            });
        }

        /// <summary>
        /// The task result is the AssistanceMedia object returned by the agent's PostImage for the
        /// given picture.
        /// </summary>
        public static Task<AssistanceMedia> PostImage(AssistanceMedia picture, string token)
        {
            return Task.Run<AssistanceMedia>(() =>
            {
                using (AssistanceServiceAgent serviceAgent = new AssistanceServiceAgent(MobileFabricApplication.Container.Resolve<HttpClient>()))
                {
                    return serviceAgent.PostImage(picture, token);
                }
            });
        }

        /// <summary>
        /// The upload info and token are forwarded, and the agent's bool result becomes the task
        /// result.
        /// </summary>
        public static Task<bool> SendImages(SmartCallMediaUploadInfo info, string token)
        {
            return Task.Run<bool>(() =>
            {
                using (AssistanceServiceAgent serviceAgent = new AssistanceServiceAgent(MobileFabricApplication.Container.Resolve<HttpClient>()))
                {
                    return serviceAgent.SendImages(info, token);
                }
            });
        }

        /// <summary>
        /// The whole id list goes to the agent in a single call, and the task result is the agent's
        /// bool.
        /// </summary>
        public static Task<bool> DeleteImages(List<long> ids, string token)
        {
            return Task.Run<bool>(() =>
            {
                using (AssistanceServiceAgent serviceAgent = new AssistanceServiceAgent(MobileFabricApplication.Container.Resolve<HttpClient>()))
                {
                    return serviceAgent.DeleteImages(ids, token);
                }
            });
        }
    }
}
