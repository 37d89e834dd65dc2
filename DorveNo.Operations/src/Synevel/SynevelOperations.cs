/*
 * Wraps each call to the Synevel service agent in a Task so callers can await it without blocking.
 * Every public method has the same shape. Task.Run queues a lambda that resolves an HttpClient
 * from the MobileFabricApplication container and builds a fresh SynevelServiceAgent around it. The
 * lambda then forwards the method's arguments unchanged and disposes the agent once the call
 * returns. No state is kept between calls, so the caller holds any token and passes it back in on
 * each request.
 */
using Microsoft.Practices.Unity;
using MobileFabric.Infrastructure.Classes;
using System.Collections.Generic;
using DorveNo.Common.Classes;
using DorveNo.DataTransferObjects.DTO.Synevel;
using DorveNo.DataTransferObjects.DTO.Synevel.DtoApp;
using DorveNo.ServiceAgents.Synevel;
using System.Threading.Tasks;

namespace DorveNo.Operations.Synevel
{
    /// <summary>
    /// Static facade over SynevelServiceAgent: every method runs one agent call on a thread-pool
    /// thread and returns it as a Task, so callers can await calls that the agent itself makes
    /// synchronously.
    /// </summary>
    public class SynevelOperations
    {
        /// <summary>
        /// Both timestamps default to 0 and are forwarded as given. Nothing here checks that
        /// timestampAfter is below timestampBefore, so any range rule is left to the agent.
        /// </summary>
        public static Task<List<TripSummaryData>> GetTripSummaryDatas(string deviceId, string token, int timestampAfter = 0, int timestampBefore = 0)
        {
            return Task.Run(() =>
            {
                // The container is resolved inside the lambda, so an unconfigured container or a
                // failed resolve surfaces as a faulted Task when awaited, not as a synchronous
                // throw from this method. The list is fully returned before the using block
                // disposes the agent.
                using (SynevelServiceAgent service = new SynevelServiceAgent(MobileFabricApplication.Container.Resolve<System.Net.Http.HttpClient>()))
                    return service.GetTripSummaryDatas(deviceId, token, timestampAfter, timestampBefore);
            });
        }

        /// <summary>
        /// Unlike GetTripSummaryDatas, this has only a lower time bound with no default, yet it
        /// returns the same TripSummaryData list type.
        /// </summary>
        public static Task<List<TripSummaryData>> GetLocationSummaryDatas(string deviceId, string token, int timestampAfter)
        {
            return Task.Run(() =>
            {
                using (SynevelServiceAgent service = new SynevelServiceAgent(MobileFabricApplication.Container.Resolve<System.Net.Http.HttpClient>()))
                    return service.GetLocationSummaryDatas(deviceId, token, timestampAfter);
            });
        }

        /// <summary>
        /// type is forwarded as a plain string, so an unrecognised value is not caught before the
        /// agent call.
        /// </summary>
        public static Task<List<SharpTurn>> GetSharpTurnsDetails(string deviceId, string token, string type, int timestampAfter = 0, int timestampBefore = 0)
        {
            return Task.Run(() =>
            {
                using (SynevelServiceAgent service = new SynevelServiceAgent(MobileFabricApplication.Container.Resolve<System.Net.Http.HttpClient>()))
                    return service.GetSharpTurnsDetails(deviceId, token, type, timestampAfter, timestampBefore);
            });
        }

        /// <summary>
        /// Same parameter set as GetSharpTurnsDetails, differing only in the agent method called
        /// and the SuddenAcceleration element type.
        /// </summary>
        public static Task<List<SuddenAcceleration>> GetRapidAccelerationDetails(string deviceId, string token, string type, int timestampAfter = 0, int timestampBefore = 0)
        {
            return Task.Run(() =>
            {
                using (SynevelServiceAgent service = new SynevelServiceAgent(MobileFabricApplication.Container.Resolve<System.Net.Http.HttpClient>()))
                    return service.GetRapidAccelerationDetails(deviceId, token, type, timestampAfter, timestampBefore);
            });
        }

        /// <summary>
        /// Mirror of GetRapidAccelerationDetails for SuddenDeceleration, with the same defaults of
        /// 0 for both timestamps.
        /// </summary>
        public static Task<List<SuddenDeceleration>> GetRapidDecelerationDetails(string deviceId, string token, string type, int timestampAfter = 0, int timestampBefore = 0)
        {
            return Task.Run(() =>
            {
                using (SynevelServiceAgent service = new SynevelServiceAgent(MobileFabricApplication.Container.Resolve<System.Net.Http.HttpClient>()))
                    return service.GetRapidDecelerationDetails(deviceId, token, type, timestampAfter, timestampBefore);
            });
        }

        /// <summary>
        /// Returns the agent's string unparsed, so interpreting its content is up to the caller.
        /// </summary>
        public static Task<string> GetGpsDatas(string deviceId, string token, int timestampAfter)
        {
            return Task.Run(() =>
            {
                using (SynevelServiceAgent service = new SynevelServiceAgent(MobileFabricApplication.Container.Resolve<System.Net.Http.HttpClient>()))
                    return service.GetGpsDatas(deviceId, token, timestampAfter);
            });
        }

        /// <summary>
        /// Credentials go straight to the agent. Nothing here caches the resulting SynevelToken, so
        /// each call makes a fresh request.
        /// </summary>
        public static Task<SynevelToken> GetToken(string login, string password)
        {
            return Task.Run(() =>
            {
                using (SynevelServiceAgent service = new SynevelServiceAgent(MobileFabricApplication.Container.Resolve<System.Net.Http.HttpClient>()))
                    return service.GetToken(login, password);
            });
        }

        /// <summary>
        /// Takes an existing token in addition to the credentials and yields a plain string rather
        /// than a SynevelToken.
        /// </summary>
        public static Task<string> GetUserToken(string login, string password, string token)
        {
            return Task.Run(() =>
            {
                using (SynevelServiceAgent service = new SynevelServiceAgent(MobileFabricApplication.Container.Resolve<System.Net.Http.HttpClient>()))
                    return service.GetUserToken(login, password, token);
            });
        }

        /// <summary>
        /// Only the current token is passed in; the SynevelToken it returns is the value callers
        /// should keep for later calls.
        /// </summary>
        public static Task<SynevelToken> RefreshToken(string token)
        {
            // An exception from the agent, such as a failed refresh, is captured in the returned
            // Task. A caller that never awaits it will not see the failure.
            return Task.Run(() =>
            {
                using (SynevelServiceAgent service = new SynevelServiceAgent(MobileFabricApplication.Container.Resolve<System.Net.Http.HttpClient>()))
                    return service.RefreshToken(token);
            });
        }

        /// <summary>
        /// appIdentifier is forwarded untouched. The three car-data lookups below take the same
        /// parameter in the same position.
        /// </summary>
        public static Task<SynevelUserData> GetUserWithCarDataFromEmail(string token, string email, int appIdentifier)
        {
            return Task.Run(() =>
            {
                using (SynevelServiceAgent service = new SynevelServiceAgent(MobileFabricApplication.Container.Resolve<System.Net.Http.HttpClient>()))
                    return service.GetUserWithCarDataFromEmail(token, email, appIdentifier);
            });
        }

        /// <summary>
        /// The VIN, plate and user UUID lookups differ only in the key passed and the agent method
        /// called. All three return SynevelCarData.
        /// </summary>
        public static Task<SynevelCarData> GetCarDataFromVin(string token, string vin, int appIdentifier)
        {
            return Task.Run(() =>
            {
                using (SynevelServiceAgent service = new SynevelServiceAgent(MobileFabricApplication.Container.Resolve<System.Net.Http.HttpClient>()))
                    return service.GetCarDataFromVin(token, vin, appIdentifier);
            });
        }

        public static Task<SynevelCarData> GetCarDataFromPlate(string token, string plate, int appIdentifier)
        {
            return Task.Run(() =>
            {
                using (SynevelServiceAgent service = new SynevelServiceAgent(MobileFabricApplication.Container.Resolve<System.Net.Http.HttpClient>()))
                    return service.GetCarDataFromPlate(token, plate, appIdentifier);
            });
        }

        public static Task<SynevelCarData> GetCarDataFromUserUUID(string token, string userUuid, int appIdentifier)
        {
            return Task.Run(() =>
            {
                using (SynevelServiceAgent service = new SynevelServiceAgent(MobileFabricApplication.Container.Resolve<System.Net.Http.HttpClient>()))
                    return service.GetCarDataFromUserUUID(token, userUuid, appIdentifier);
            });
        }

        /// <summary>
        /// Takes two tokens, synevelToken and token, and passes both to the agent in that order;
        /// swapping them is not caught here.
        /// </summary>
        public static Task<string> GetCarDatas(string synevelToken, string token)
        {
            return Task.Run(() =>
            {
                using (SynevelServiceAgent service = new SynevelServiceAgent(MobileFabricApplication.Container.Resolve<System.Net.Http.HttpClient>()))
                    return service.GetCarDatas(synevelToken, token);
            });
        }

        /// <summary>
        /// page defaults to 0 and is forwarded as given, so stepping through further pages is left
        /// to the caller.
        /// </summary>
        public static Task<string> GetDatas(string deviceId, string token, string type, int page = 0)
        {
            return Task.Run(() =>
            {
                using (SynevelServiceAgent service = new SynevelServiceAgent(MobileFabricApplication.Container.Resolve<System.Net.Http.HttpClient>()))
                    return service.GetDatas(deviceId, token, type, page);
            });
        }

        /// <summary>
        /// dateAfter is an int like the timestamp parameters elsewhere, and it is passed through
        /// without conversion.
        /// </summary>
        public static Task<string> GetVehicleDataFlow(string token, string imei, int dateAfter)
        {
            return Task.Run(() =>
            {
                using (SynevelServiceAgent service = new SynevelServiceAgent(MobileFabricApplication.Container.Resolve<System.Net.Http.HttpClient>()))
                    return service.GetVehicleDataFlow(token, imei, dateAfter);
            });
        }

        /// <summary>
        /// This is the read side of the opt-in pair. SaveApplicationsOptInDetails writes opt-ins
        /// but takes an identity token instead of this token.
        /// </summary>
        public static Task<List<SynevelOptInDetail>> GetApplicationsOptInDetails(string token, SYNEVELAppContainer syneVelAppContainer)
        {
            return Task.Run(() =>
            {
                using (SynevelServiceAgent service = new SynevelServiceAgent(MobileFabricApplication.Container.Resolve<System.Net.Http.HttpClient>()))
                    return service.GetApplicationsOptInDetails(token, syneVelAppContainer);
            });
        }

        /// <summary>
        /// The bool is whatever the agent reports. A false result and a faulted Task are separate
        /// failure paths for the caller to handle.
        /// </summary>
        public static Task<bool> SaveSynevelUuid(string uuid, string token)
        {
            return Task.Run(() =>
            {
                using (SynevelServiceAgent service = new SynevelServiceAgent(MobileFabricApplication.Container.Resolve<System.Net.Http.HttpClient>()))
                    return service.SaveSynevelUuid(uuid, token);
            });
        }

        /// <summary>
        /// The link request object and token are passed to the agent in that order. As with
        /// SaveSynevelUuid, success comes back as the agent's bool.
        /// </summary>
        public static Task<bool> LinkDongle(SynevelPostLinkDongle synevelPostLinkDongle, string token)
        {
            return Task.Run(() =>
            {
                using (SynevelServiceAgent service = new SynevelServiceAgent(MobileFabricApplication.Container.Resolve<System.Net.Http.HttpClient>()))
                    return service.LinkDongle(synevelPostLinkDongle, token);
            });
        }

        /// <summary>
        /// Uses identityToken rather than the service token taken by most other methods;
        /// CreateSynevelAccount does the same.
        /// </summary>
        public static Task<List<SynevelSaveOptinOutput>> SaveApplicationsOptInDetails(string identityToken, SynevelOptinInputContainer synevelOptinInputContainer)
        {
            return Task.Run(() =>
            {
                using (SynevelServiceAgent service = new SynevelServiceAgent(MobileFabricApplication.Container.Resolve<System.Net.Http.HttpClient>()))
                    return service.SaveApplicationsOptInDetails(identityToken, synevelOptinInputContainer);
            });
        }

        /// <summary>
        /// Duplicate or invalid user data is handled entirely by the agent and service. This
        /// wrapper only forwards the request and disposes the agent.
        /// </summary>
        public static Task<SynevelAccount> CreateSynevelAccount(string identityToken, SynevelPostUser synevelPostUser)
        {
            return Task.Run(() =>
            {
                using (SynevelServiceAgent service = new SynevelServiceAgent(MobileFabricApplication.Container.Resolve<System.Net.Http.HttpClient>()))
                    return service.CreateSynevelAccount(identityToken, synevelPostUser);
            });
        }
    }
}
