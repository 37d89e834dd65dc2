/*
 * Wraps the synchronous VehiclesServiceAgent calls for tokens, brands, models, touring coverage,
 * VIN lookup and stored-vehicle changes in tasks, so callers can await them. Each static method
 * resolves an HttpClient from the MobileFabricApplication container, builds an agent around it,
 * makes one agent call and returns its result. Apart from GetToken, every method takes a token
 * string and passes it to the agent unchanged. The class keeps no state between calls.
 */
using MobileFabric.Infrastructure.Classes;
using Microsoft.Practices.Unity;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using DorveNo.DataTransferObjects;
using DorveNo.DataTransferObjects.DTO;
using DorveNo.ServiceAgents.Vehicles;


namespace DorveNo.Operations.Vehicles
{
    /// <summary>
    /// The class has no fields, so concurrent calls share nothing here beyond what the container
    /// hands out for HttpClient.
    /// </summary>
    public class VehiclesOperations
    {

        /// <summary>
        /// With no arguments, the default client value and an empty secret are sent to the agent as
        /// they stand.
        /// </summary>
        public static Task<string> GetToken(string client = "_p_", string client_secret = "")
        {
            // Every vehicle call builds and disposes a fresh agent on a thread-pool task; a
            // failure in the agent faults the returned task.
            return Task.Run(() =>
            {
                // The agent is disposed inside the task as soon as its call returns, so it never
                // outlives a single request.
                using (VehiclesServiceAgent vehicleAgent = new VehiclesServiceAgent(MobileFabricApplication.Container.Resolve<HttpClient>()))
                {
                    // Only access_token is returned; a null token response throws inside the task
                    // and faults it.
                    return vehicleAgent.GetToken(client, client_secret).access_token;
                }
            });
        }

        /// <summary>
        /// Nothing is cached, so every call builds a new agent and returns the agent's list as is.
        /// </summary>
        public static Task<List<Brand>> GetBrands(string token)
        {
            return Task.Run(() =>
            {
                using (VehiclesServiceAgent vehicleAgent = new VehiclesServiceAgent(MobileFabricApplication.Container.Resolve<HttpClient>()))
                {
                    return vehicleAgent.GetBrands(token);
                }
            });
        }



        /// <summary>
        /// The brand id is kept as a string and is not parsed or checked before it reaches the
        /// agent.
        /// </summary>
        public static Task<List<Model>> GetModels(string token, string brandId)
        {
            return Task.Run(() =>
            {
                using (VehiclesServiceAgent vehicleAgent = new VehiclesServiceAgent(MobileFabricApplication.Container.Resolve<HttpClient>()))
                {
                    return vehicleAgent.GetModels(token, brandId);
                }
            });
        }


        /// <summary>
        /// VIN, licence plate and origin are passed through unchanged; this layer does no
        /// validation of them.
        /// </summary>
        public static Task<List<TouringVehicleEntitlement>> GetTouringCoverage(string token, string vin, string licencePlate, string origin)
        {
            return Task.Run(() =>
            {
                using (VehiclesServiceAgent vehicleAgent = new VehiclesServiceAgent(MobileFabricApplication.Container.Resolve<HttpClient>()))
                {
                    return vehicleAgent.GetTouringCoverage(token, vin, licencePlate, origin);
                }
            });
        }

        /// <summary>
        /// The VIN code goes to the agent untouched, and the agent's result object is returned
        /// without inspection.
        /// </summary>
        public static Task<VINRequestResult> GetVINResult(string token, string VINCode)
        {
            return Task.Run(() =>
            {
                using (VehiclesServiceAgent vehicleAgent = new VehiclesServiceAgent(MobileFabricApplication.Container.Resolve<HttpClient>()))
                {
                    return vehicleAgent.GetVINResult(token, VINCode);
                }
            });

        }

        /// <summary>
        /// Resolves to the int returned by the agent for the stored vehicle.
        /// </summary>
        public static Task<int> AddVehicle(VehicleToStore vehicle, string token)
        {
            return Task.Run(() =>
            {
                using (VehiclesServiceAgent vehicleAgent = new VehiclesServiceAgent(MobileFabricApplication.Container.Resolve<HttpClient>()))
                {
                    return vehicleAgent.AddVehicle(vehicle, token);
                }
            });
        }

        /// <summary>
        /// Resolves to the agent's string reply for the edit, unlike AddVehicle, which yields an
        /// int.
        /// </summary>
        public static Task<string> EditVehicle(VehicleToStore vehicle, string token)
        {
            return Task.Run(() =>
            {
                using (VehiclesServiceAgent vehicleAgent = new VehiclesServiceAgent(MobileFabricApplication.Container.Resolve<HttpClient>()))
                {
                    return vehicleAgent.EditVehicle(vehicle, token);
                }
            });
        }

        /// <summary>
        /// Only the int id identifies the vehicle here, whereas EditVehicle sends the whole
        /// VehicleToStore.
        /// </summary>
        public static Task<string> DeleteVehicle(int id, string token)
        {
            return Task.Run(() =>
            {
                using (VehiclesServiceAgent vehicleAgent = new VehiclesServiceAgent(MobileFabricApplication.Container.Resolve<HttpClient>()))
                {
                    return vehicleAgent.DeleteVehicle(id, token);
                }
            });
        }






    }

}
