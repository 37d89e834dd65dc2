/*
 * Runs each travel-document request to DocumentsAgent inside Task.Run, so the HTTP work happens on
 * a thread-pool thread. Every call resolves an HttpClient from the Unity container, builds a new
 * agent and disposes it after the call. A failure in the agent faults the returned task.
 */
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Threading.Tasks;
using  Microsoft.Practices.Unity;
using MobileFabric.Infrastructure.Classes;
using DorveNo.DataTransferObjects.DTO.Travel;
using DorveNo.ServiceAgents.TravelDocuments;

namespace DorveNo.Operations.TravelDocuments
{
    public class DocumentsOperations
    {

        public static Task<ObservableCollection<DocumentDTO>> GetDocuments(string token)
        {
            return Task.Run(() =>
            {
                using (DocumentsAgent travelAgent = new DocumentsAgent(MobileFabricApplication.Container.Resolve<HttpClient>()))
                {
                    return travelAgent.GetDocuments(token);
                }
            });
        }

        public static Task<DocumentDTO> AddOrEditDocument(string token, DocumentDTO document)        
        {
            return Task.Run(() =>
            {
                using (DocumentsAgent travelAgent = new DocumentsAgent(MobileFabricApplication.Container.Resolve<HttpClient>()))
                {
                    // The agent takes the document before the token, which is the reverse of this
                    // method's parameter order.
                    return travelAgent.AddOrEditDocument(document, token);
                }
            });

        }

        public static Task<bool> DeleteDocument(int id, string token)
        {
            return Task.Run(() =>
            {
                using (DocumentsAgent travelAgent = new DocumentsAgent(MobileFabricApplication.Container.Resolve<HttpClient>()))
                {
                    // Here the token goes first and the id second, which is the reverse of this
                    // method's (id, token) order.
                    return travelAgent.DeleteDocument(token, id);
                }
            });
        }







    }
}
