/*
 * Handles claims, membership and form calls across three hosts: a webform check on the api.example
 * host, a token fetch on the back end, and several calls whose URL the caller passes in. The
 * caller supplies the Bearer token and, for most methods, the endpoint URL. Methods report failure
 * in different ways: some return null, some throw an Exception with translated text from
 * TranslatorManager, and some return the raw body for ExecuteWithoutServiceResult to map.
 * CheckForm is async, and the other requests block.
 */
using MobileFabric.Communication.Classes;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using DorveNo.Common.Classes;
using DorveNo.DataTransferObjects.DTO;
using DorveNo.DataTransferObjects.DTO.Mulesoft;
using DorveNo.DataTransferObjects.DTO.Mulesoft.Claim;
using DorveNo.DataTransferObjects.DTO.Mulesoft.Error;
using DorveNo.DataTransferObjects.DTO.Mulesoft.Form.RequestForm;
using DorveNo.DataTransferObjects.DTO.Mulesoft.Form.ResponseForm;
using DorveNo.DataTransferObjects.DTO.Mulesoft.Member;

namespace DorveNo.ServiceAgents.Mulesoft
{
    public class MulesoftServiceAgent : BaseServiceAgent
    {
        private string _url = "https://mediation.example/v2/";

        private string _urlBackEnd = "https://backend.example/";

        private string _urlMuleSoft = "https://api.example/";
        public MulesoftServiceAgent(HttpClient httpClient) : base(httpClient)
        {

        }

		public async Task<MuleSoftFormsResponseDTO> CheckForm(MuleSoftFormsRequestDTO form, string token)
		{
			using (var client = new HttpClient())
			{
				var data = JsonConvert.SerializeObject(form);
				client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
				var content = new StringContent(data, Encoding.UTF8, "application/json");
				string url = _urlMuleSoft + "webform-experience/v1/dataCheckAndFormat";
				HttpResponseMessage result = await client.PostAsync(url, content);
				// Any non-success status returns null instead of throwing, so callers must test
				// the result for null.
				if (!result.IsSuccessStatusCode)
				{
					return null;
				}
				return JsonConvert.DeserializeObject<MuleSoftFormsResponseDTO>(await result.Content.ReadAsStringAsync());
			}
		}

		public MulesoftResponse GetTokenMulesoft(string env)
        {
            return Execute<MulesoftResponse>(() =>
            {
                using (var httpClient = new HttpClient())
                {
                    // env is appended to the GetMT route as given, and Execute<MulesoftResponse>
                    // maps the response.
                    var url = _urlBackEnd + "api/Account/GetMT/" + env;
                    return httpClient.GetAsync(url).Result;
                }
            });
        }

        /// <summary>
        /// Posts the intervention list to the caller's URL and deserializes the body as ClaimsRoot.
        /// Only a 500 becomes an exception with the translated ErrorTryAgain text. Any other
        /// status, for example 404, still goes on to deserialization.
        /// </summary>
        public ClaimsRoot GetInterventionReport(List<InterventionInput> list, string token, string url)
        {
            using (var httpClient = new HttpClient())
            {
                var data = JsonConvert.SerializeObject(list);
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                var content = new StringContent(data, Encoding.UTF8, "application/json");
                var Response = httpClient.PostAsync(url, content).Result;

                if (Response.StatusCode == HttpStatusCode.InternalServerError)
                {
                    throw new Exception(TranslatorManager.GetTranslation("ErrorTryAgain"));
                }
                return JsonConvert.DeserializeObject<ClaimsRoot>(Response.Content.ReadAsStringAsync().Result);
            }
        }

        /// <summary>
        /// Returns the raw response body. ExecuteWithoutServiceResult then maps that string to
        /// ErrorMuleSoft.
        /// </summary>
        public ErrorMuleSoft CancelMission(CancelMissionDTO cancelMission, string token, string url)
        {
            return ExecuteWithoutServiceResult<ErrorMuleSoft>(() =>
            {
                using (var httpClient = new HttpClient())
                {
                    // Typographic right single quotes in the serialized JSON are replaced with
                    // plain apostrophes before sending.
                    var data = JsonConvert.SerializeObject(cancelMission).Replace("’", "'");
                    httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                    var content = new StringContent(data, Encoding.UTF8, "application/json");

                    var Response = httpClient.PostAsync(url, content).Result;

                    // A 500 and a 422 become translated exceptions (ErrorTryAgain and
                    // CidosMissing). Any other status falls through, and the body is returned.
                    if (Response.StatusCode == HttpStatusCode.InternalServerError)
                    {
                        throw new Exception(TranslatorManager.GetTranslation("ErrorTryAgain"));
                    }
                    else if (Response.StatusCode == (HttpStatusCode)422)//status code 422
                    {
                        throw new Exception(TranslatorManager.GetTranslation("CidosMissing"));
                    }

					var ret = Response.Content.ReadAsStringAsync().Result;
					return ret;
                }
            });
        }

        /// <summary>
        /// Posts a geolocated call request to the caller's URL and logs App Center events before
        /// the call and on failure or success. It returns the raw body for
        /// ExecuteWithoutServiceResult to map to WizardValidationDTO.
        /// </summary>
        public WizardValidationDTO ValidateWizardAnswer(CallProspectGeoLocalized info, string token, string url)
        {
            return ExecuteWithoutServiceResult<WizardValidationDTO>(() =>
            {
				

				using (var httpClient = new HttpClient())
                {
                    var data = JsonConvert.SerializeObject(info);
                    httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                    var content = new StringContent(data, Encoding.UTF8, "application/json");
                    

					// A reduced copy is serialized for the analytics events, holding only the
					// cause fields, origin, licence plate and phone number. info.vehicle and
					// info.phoneNumber must be non-null, or this line throws.
					var infoProspect = JsonConvert.SerializeObject(new CallProspectGeoLocalizedLight { cause = info.cause, causeDescription = info.causeDescription, causeType = info.causeType, origin = info.origin, licencePlate = info.vehicle.licencePlate, phone = info.phoneNumber.number });

					Microsoft.AppCenter.Analytics.Analytics.TrackEvent(DateTime.UtcNow.ToString("yyyy-MM-dd hh:mm:ss") + " web-claims/cases-notifications BEFORE", new Dictionary<string, string> { { "_infoProspect", infoProspect } });
					var Response = httpClient.PostAsync(url, content).Result;

					string res = Response.Content.ReadAsStringAsync().Result;

					// statusOk is true when the status is none of 200, 201, 202, 204, 205, 206 or
					// 422. For example, 404 makes it true and leads to the exception branch, 422
					// makes it false and reaches the CidosMissing branch, and 200 reaches the
					// success event.
					var statusOk = Response.StatusCode != HttpStatusCode.OK
												&& Response.StatusCode != HttpStatusCode.Accepted
												&& Response.StatusCode != HttpStatusCode.Created
												&& Response.StatusCode != HttpStatusCode.NoContent
												&& Response.StatusCode != HttpStatusCode.PartialContent
												&& Response.StatusCode != HttpStatusCode.ResetContent
												&& Response.StatusCode != (HttpStatusCode)422;
					// A 500 also makes statusOk true, so either test sends it here. The failure
					// event records the body and the status before the translated ErrorTryAgain
					// exception is thrown.
					if (Response.StatusCode == HttpStatusCode.InternalServerError || statusOk )
					{
						Microsoft.AppCenter.Analytics.Analytics.TrackEvent(DateTime.UtcNow.ToString("yyyy-MM-dd hh:mm:ss") + " web-claims/cases-notifications EXCEPTION", new Dictionary<string, string> { { "_infoProspect", infoProspect }, { "Res", res }, { "HttpStatusCode", "" + Response.StatusCode } });
						throw new Exception(TranslatorManager.GetTranslation("ErrorTryAgain"));
                    }
                    else if (Response.StatusCode == (HttpStatusCode)422)//status code 422
                    {
                        throw new Exception(TranslatorManager.GetTranslation("CidosMissing"));
                    }

					Microsoft.AppCenter.Analytics.Analytics.TrackEvent(DateTime.UtcNow.ToString("yyyy-MM-dd hh:mm:ss") + " web-claims/cases-notifications SUCCESS", new Dictionary<string, string> { { "_infoProspect", infoProspect }, { "Res", res } });
					// Only the listed success statuses reach this point, after the SUCCESS event
					// has been logged.
					return res;
				}
            });
        }

		public MemberInfo GetMemberContractInfos(string memberId, string promoId, string token, string url)
		{
			using (var httpClient = new HttpClient())
			{
				// For example, url "…/contracts/", promoId "P1" and memberId "42" give
				// "…/contracts/P1?BPNumber=42", because the parts are joined with no separator
				// added. Only a 500 throws, and other statuses are deserialized.
				var getUrl = url + promoId + "?BPNumber=" + memberId;
				httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
				var Response = httpClient.GetAsync(getUrl).Result;
				if (Response.StatusCode == HttpStatusCode.InternalServerError)
				{
					throw new Exception(TranslatorManager.GetTranslation("ErrorTryAgain"));
				}
				return JsonConvert.DeserializeObject<MemberInfo>(Response.Content.ReadAsStringAsync().Result);

			}
		}

		/// <summary>
		/// Sends memberInfo by PUT to a URL with the same shape as in GetMemberContractInfos, built
		/// from memberInfo.BPNumber. It returns the raw body for ExecuteWithoutServiceResult to map
		/// back to MemberInfo, and only a 500 throws.
		/// </summary>
		public MemberInfo SaveMemberContractInfos(MemberInfo memberInfo, string promoId, string token, string url)
		{
			return ExecuteWithoutServiceResult<MemberInfo>(() =>
			{
				var getUrl = url + promoId + "?BPNumber=" + memberInfo.BPNumber;

				using (var httpClient = new HttpClient())
				{
					var data = JsonConvert.SerializeObject(memberInfo);
					httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
					var content = new StringContent(data, Encoding.UTF8, "application/json");
					var Response = httpClient.PutAsync(getUrl, content).Result;

					if (Response.StatusCode == HttpStatusCode.InternalServerError)
					{
						throw new Exception(TranslatorManager.GetTranslation("ErrorTryAgain"));
					}
					return Response.Content.ReadAsStringAsync().Result;
				}
			});
		}
	}
}
