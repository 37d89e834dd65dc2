/*
 * Exposes trip, transport and accommodation requests as tasks, each running one TripsServiceAgent
 * call on a thread-pool thread through Task.Run. Every method resolves an HttpClient from the
 * Unity container, wraps it in a new agent and disposes that agent as soon as the call returns, so
 * agents are never shared between calls. The token is passed through untouched. Any exception
 * thrown by the agent is stored in the returned task and surfaces when the task is awaited.
 */
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Threading.Tasks;
using MobileFabric.Infrastructure.Classes;
using Microsoft.Practices.Unity;
using DorveNo.DataTransferObjects.DTO.Travel;
using DorveNo.ServiceAgents.Trips;

namespace DorveNo.Operations.Trips
{
    public class TripsOperations
    {

        public static Task<ObservableCollection<Trip>> GetTrips(string token)
        {
            return Task.Run(() =>
            {
                using (TripsServiceAgent tripsAgent = new TripsServiceAgent(MobileFabricApplication.Container.Resolve<HttpClient>()))
                {
                    return tripsAgent.GetTrips(token);
                }
            });
        }

        /// <summary>
        /// Although the lookup is for a single tripId, the agent's result is passed back as a
        /// collection of trips, so callers get a collection rather than one Trip.
        /// </summary>
        public static Task<ObservableCollection<Trip>> GetTrip(string token, int tripId)
        {
            return Task.Run(() =>
            {
                using (TripsServiceAgent tripsAgent = new TripsServiceAgent(MobileFabricApplication.Container.Resolve<HttpClient>()))
                {
                    return tripsAgent.GetTrip(token, tripId);
                }

            });
        }

        /// <summary>
        /// Unlike the other trip calls, the agent's result here is an int rather than trip data,
        /// and it is returned unchanged.
        /// </summary>
        public static Task<int> AddTrip(Trip trip, string token)
        {
            return Task.Run(() =>
            {
                using (TripsServiceAgent tripsAgent = new TripsServiceAgent(MobileFabricApplication.Container.Resolve<HttpClient>()))
                {
                    return tripsAgent.AddTrip(trip, token);
                }
            });

        }

        /// <summary>
        /// Editing returns the agent's collection of trips, not only the edited Trip.
        /// </summary>
        public static Task<ObservableCollection<Trip>> EditTrip(Trip trip, string token)
        {
            return Task.Run(() =>
            {
                using (TripsServiceAgent tripsAgent = new TripsServiceAgent(MobileFabricApplication.Container.Resolve<HttpClient>()))
                {
                    return tripsAgent.EditTrip(trip, token);
                }
            });
        }

        public static Task<bool> DeleteTrip(int id, string token)
        {

            return Task.Run(() =>
            {
                using (TripsServiceAgent tripsAgent = new TripsServiceAgent(MobileFabricApplication.Container.Resolve<HttpClient>()))
                {
                    return tripsAgent.DeleteTrip(id, token);
                }
            });
        }

        //TRANSPORT

        public static Task<ObservableCollection<TransportDTO>> AddOrEditTransport(TransportDTO transport, string token)
        {
            // Adding and editing a transport share one agent call, and the collection of
            // TransportDTO comes straight from the agent.
            return Task.Run(() =>
            {
                using (TripsServiceAgent tripsAgent = new TripsServiceAgent(MobileFabricApplication.Container.Resolve<HttpClient>()))
                {
                    return tripsAgent.AddOrEditTransport(transport, token);
                }
            });

        }
        /// <summary>
        /// The transport and accommodation deletes return the agent's string as is, whereas
        /// DeleteTrip returns a bool.
        /// </summary>
        public static Task<string> DeleteTransport(int id, string token)
        {
            return Task.Run(() =>
            {
                using (TripsServiceAgent tripsAgent = new TripsServiceAgent(MobileFabricApplication.Container.Resolve<HttpClient>()))
                {
                    return tripsAgent.DeleteTransport(id, token);
                }
            });
        }



        //ACCOMODATION

        public static Task<ObservableCollection<AccomodationDTO>> AddOrEditAccomodation(AccomodationDTO accomodation, string token)
        {
            // Uses the same single add-or-edit call as for transport and returns the agent's
            // AccomodationDTO collection.
            return Task.Run(() =>
            {
                using (TripsServiceAgent tripsAgent = new TripsServiceAgent(MobileFabricApplication.Container.Resolve<HttpClient>()))
                {
                    return tripsAgent.AddOrEditAccomodation(accomodation, token);
                }
            });
        }
        public static Task<string> DeleteAccomodation(int id, string token)
        {
            return Task.Run(() =>
            {
                using (TripsServiceAgent tripsAgent = new TripsServiceAgent(MobileFabricApplication.Container.Resolve<HttpClient>()))
                {
                    return tripsAgent.DeleteAccomodation(id, token);
                }
            });

        }








    }
}
