/*
 * Exposes the Mulesoft service agent's operations as static task-returning methods: token
 * retrieval, form checks, mission cancellation, intervention reports, wizard answer validation,
 * and member contract reads and writes. Every method runs a lambda through Task.Run that builds a
 * MulesoftServiceAgent around a container-resolved HttpClient, forwards its arguments unchanged
 * and disposes the agent when the lambda returns. GetTokenMulesoft takes neither a token nor a
 * url, and CheckForm takes only a token. The other methods get both from the caller, so the class
 * itself keeps no endpoint or credential state.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.Practices.Unity;
using MobileFabric.Infrastructure.Classes;
using DorveNo.DataTransferObjects.DTO;
using DorveNo.DataTransferObjects.DTO.Mulesoft;
using DorveNo.DataTransferObjects.DTO.Mulesoft.Claim;
using DorveNo.DataTransferObjects.DTO.Mulesoft.Error;
using DorveNo.DataTransferObjects.DTO.Mulesoft.Form.RequestForm;
using DorveNo.DataTransferObjects.DTO.Mulesoft.Form.ResponseForm;
using DorveNo.DataTransferObjects.DTO.Mulesoft.Member;
using DorveNo.ServiceAgents.Mulesoft;

namespace DorveNo.Operations.Mulesoft
{
    public class MulesoftOperations
    {
        /// <summary>
        /// There is no url parameter here, unlike most methods below, so the endpoint is not chosen
        /// by the caller.
        /// </summary>
        public static Task<MuleSoftFormsResponseDTO> CheckForm(MuleSoftFormsRequestDTO form, string token)
        {
           return Task.Run(() =>
            {
                using (MulesoftServiceAgent agent = new MulesoftServiceAgent(MobileFabricApplication.Container.Resolve<HttpClient>()))
                {
                    return agent.CheckForm(form, token);
                }
            });
        }

        /// <summary>
        /// Called without an argument, env is the literal default shown, and it is passed to the
        /// agent unchanged. Another environment is used only if the caller passes its own value.
        /// </summary>
        public static Task<MulesoftResponse> GetTokenMulesoft(string env = "_p_")
        {
            return Task.Run(() =>
            {
                using (MulesoftServiceAgent agent = new MulesoftServiceAgent(MobileFabricApplication.Container.Resolve<HttpClient>()))
                {
                    return agent.GetTokenMulesoft(env);
                }
            });
        }

        /// <summary>
        /// Returns an ErrorMuleSoft object rather than a success flag. Callers inspect that object
        /// to learn the outcome.
        /// </summary>
        public static Task<ErrorMuleSoft> CancelMission(CancelMissionDTO cancelMission, string token,string url)
        {
            return Task.Run(() =>
            {
                // The agent is built inside the lambda, so both its construction and the cancel
                // request run off the caller's thread.
                using (MulesoftServiceAgent agent = new MulesoftServiceAgent(MobileFabricApplication.Container.Resolve<HttpClient>()))
                {
                    return agent.CancelMission(cancelMission, token,url);
                }
            });
        }

        /// <summary>
        /// The whole list goes to the agent in one call, with no filtering, batching or empty-list
        /// check at this level.
        /// </summary>
        public static Task<ClaimsRoot> GetInterventionReport(List<InterventionInput> list, string token, string url)
        {
           return Task.Run(() =>
            {
                using (MulesoftServiceAgent agent = new MulesoftServiceAgent(MobileFabricApplication.Container.Resolve<HttpClient>()))
                {
                    return agent.GetInterventionReport(list, token,url);
                }
            });
        }

        public static Task<WizardValidationDTO> ValidateWizardAnswer(CallProspectGeoLocalized info, string token, string url)
        {
            return Task.Run(() =>
             {
                 using (MulesoftServiceAgent agent = new MulesoftServiceAgent(MobileFabricApplication.Container.Resolve<HttpClient>()))
                 {
                     return agent.ValidateWizardAnswer(info, token, url);
                 }
             });
        }

        /// <summary>
        /// memberId and promoId are not validated here, so null or empty values reach the agent as
        /// given.
        /// </summary>
        public static Task<MemberInfo> GetMemberContractInfos(string memberId, string promoId, string token, string url)
        {
            return Task.Run(() =>
            {
                using (MulesoftServiceAgent agent = new MulesoftServiceAgent(MobileFabricApplication.Container.Resolve<HttpClient>()))
                {
                    return agent.GetMemberContractInfos(memberId, promoId, token, url);
                }
            });
        }

        /// <summary>
        /// The result is whatever MemberInfo the agent returns, not the memberInfo argument itself.
        /// </summary>
        public static Task<MemberInfo> SaveMemberContractInfos(MemberInfo memberInfo, string promoId, string token, string url)
        {
            return Task.Run(() =>
            {
                using (MulesoftServiceAgent agent = new MulesoftServiceAgent(MobileFabricApplication.Container.Resolve<HttpClient>()))
                {
                    return agent.SaveMemberContractInfos(memberInfo, promoId, token, url);
                }
            });
        }
    }
}
