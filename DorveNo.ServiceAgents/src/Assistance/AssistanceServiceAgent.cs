/*
 * Wraps the assistance-related HTTP calls the app makes to two base addresses, a mediation API
 * (paths under rest/taa) and the app backend (paths under api/), plus a few fixed external
 * endpoints. Each method builds its own HttpClient, sets a Bearer header only on that client, and
 * blocks on .Result, so every call is synchronous for its caller. Some methods hand the raw
 * response or body to Execute or ExecuteWithoutServiceResult from BaseServiceAgent and return what
 * those give back. The others check status codes and deserialize the JSON themselves with
 * Newtonsoft.Json. Several of these call AppCenter Analytics around the request with a trimmed
 * prospect summary or the request body.
 */
using MobileFabric.Communication.Classes;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using DorveNo.Common.Classes;
using DorveNo.DataTransferObjects.DTO;
using DorveNo.DataTransferObjects.DTO.Mulesoft;
using DorveNo.DataTransferObjects.DTO.Mulesoft.Claim;
using DorveNo.DataTransferObjects.DTO.Mulesoft.Error;
using DorveNo.DataTransferObjects.DTO.TrackAndTrace;
using Action = DorveNo.DataTransferObjects.DTO.TrackAndTrace.Action;

namespace DorveNo.ServiceAgents.Assistance
{
    /// <summary>
    /// Every method is self-contained and no field is written after construction, so calls do not
    /// depend on each other's order or share any request state.
    /// </summary>
    public class AssistanceServiceAgent : BaseServiceAgent
    {
        /// <summary>
        /// Base for mediation endpoints; paths such as "rest/taa/..." are appended directly, so the
        /// trailing slash must stay.
        /// </summary>
        private string _url = @"https://mediation.example/v2/";// MULESOFT

        /// <summary>
        /// Base for backend endpoints; paths such as "api/Assistance/..." are appended with no
        /// separator, so the trailing slash is required here too.
        /// </summary>
        private string _urlBackEnd = @"https://appbackend.example/";

        /// <summary>
        /// The injected client goes only to the base class; the methods below build their own
        /// clients instead.
        /// </summary>
        public AssistanceServiceAgent(HttpClient httpClient) : base(httpClient)
        {
        }

        /// <summary>
        /// The env value becomes the last path segment, so an env of "prod" requests
        /// api/Account/GetMT/prod on the backend. No Authorization header is set on this call.
        /// </summary>
        public MulesoftResponse GetTokenMulesoft(string env)
        {
            // The lambda returns the raw HttpResponseMessage, and the MulesoftResponse returned
            // here is whatever Execute builds from it.
            return Execute<MulesoftResponse>(() =>
            {
                using (var httpClient = new HttpClient())
                {
                    string url = _urlBackEnd + "api/Account/GetMT/" + env;
                    var responseMessage = httpClient.GetAsync(url).Result;
                    return responseMessage;
                }
            });
        }

        /// <summary>
        /// Neither Execute helper is used here, so any exception from the request or from
        /// deserialization reaches the caller directly.
        /// </summary>
        public ClaimsRoot GetInterventionReport(string source, string plate, string vin, string gsm, string lang, string token, string url)
        {
           
            using (var httpClient = new HttpClient())
            {
                // The caller supplies the full endpoint in url; the five values are appended as
                // they are, without URL encoding, so they must already be safe for a query string.
                string requestUrl = url +
                   $"?source={source}" +
                   $"&plate={plate}" +
                   $"&vin={vin}" +
                   $"&gsm={gsm}" +
                   $"&lang={lang}";

                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                var responseMessage = httpClient.GetAsync(requestUrl).Result;
                // Only status 500 is turned into a translated error; any other status, 4xx
                // included, falls through and its body is deserialized as ClaimsRoot.
                if (responseMessage.StatusCode == HttpStatusCode.InternalServerError)
                {
                    throw new Exception(TranslatorManager.GetTranslation("ErrorTryAgain"));
                }
                var contents = responseMessage.Content.ReadAsStringAsync().Result;
                var result = JsonConvert.DeserializeObject<ClaimsRoot>(contents);
                return result;
            }
        }

        /// <summary>
        /// Posts the cancel request and returns the raw response body as a string; turning it into
        /// ErrorMuleSoft is left to ExecuteWithoutServiceResult.
        /// </summary>
        public ErrorMuleSoft CancelMission(CancelMissionDTO cancelMission, string token, string url)
        {
            return ExecuteWithoutServiceResult<ErrorMuleSoft>(() =>
            {
                
                using (var httpClient = new HttpClient())
                {
                    string requestUrl = $"{url}";

                    // Typographic right single quotes in the serialized JSON are swapped for plain
                    // apostrophes before sending, so a reason text with ’ reaches the server as '.
                    var body = JsonConvert.SerializeObject(cancelMission).Replace("’", "'");

                    httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);

                    var requestMessage = new StringContent(body, Encoding.UTF8, "application/json");

                    var responseMessage = httpClient.PostAsync(requestUrl, requestMessage).Result;
                    // The 500 check comes before the 422 check. A 422 gets the CidosMissing
                    // message; every other status, including other 4xx, returns its body as the
                    // result.
                    if (responseMessage.StatusCode == HttpStatusCode.InternalServerError)
                    {
                        throw new Exception(TranslatorManager.GetTranslation("ErrorTryAgain"));
                    }
                    if (responseMessage.StatusCode == (HttpStatusCode)422)
                    {
                        throw new Exception(TranslatorManager.GetTranslation("CidosMissing"));
                    }
                    var contents = responseMessage.Content.ReadAsStringAsync().Result;
                    return contents;
                }
            });

           
        }

        /// <summary>
        /// Posts the wizard answers to the caller-supplied url and returns the raw body, which
        /// ExecuteWithoutServiceResult turns into WizardValidationDTO.
        /// </summary>
        public WizardValidationDTO ValidateWizardAnswer(CallProspectGeoLocalized info, string token, string url)
        {
            
            return ExecuteWithoutServiceResult<WizardValidationDTO>(() =>
            {
                using (var httpClient = new HttpClient())
                {
                    string requestUrl = $"{url}";

                    var body = JsonConvert.SerializeObject(info);
                    httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                    var requestMessage = new StringContent(body, Encoding.UTF8, "application/json");
                    // Only cause fields, origin, plate and phone go into the analytics payload,
                    // not the whole serialized info. vehicle may be null because of ?., but
                    // phoneNumber must not be null since .number is read directly.
                    var infoProspectLight = JsonConvert.SerializeObject(new CallProspectGeoLocalizedLight()
                    {
                         cause = info.cause,
                         causeDescription = info.causeDescription,
                         causeType = info.causeType,
                         origin = info.origin,
                         licencePlate = info.vehicle?.licencePlate,
                         phone = info.phoneNumber.number
                    });
                    // The BEFORE event is sent before the POST, so a request that hangs or throws
                    // still leaves a trace in analytics.
                    Microsoft.AppCenter.Analytics.Analytics.TrackEvent(DateTime.UtcNow.ToString("yyyy-MM-dd hh:mm:ss") + " web-claims/cases-notifications BEFORE", new Dictionary<string, string>()
                        {
                        { "_infoProspect", infoProspectLight }
                        });
                    var responseMessage = httpClient.PostAsync(requestUrl, requestMessage).Result;
                    // The body is read before the status check so that the EXCEPTION event can
                    // include the server's reply.
                    var contents = responseMessage.Content.ReadAsStringAsync().Result;
                    // Accepted statuses are 200, 201, 202, 204, 205 and 206, plus 422, which is
                    // let through here only so the next check can give it its own message. Any
                    // other status, 500 or 404 for example, logs EXCEPTION with the body and
                    // status and throws ErrorTryAgain.
                    if (responseMessage.StatusCode == HttpStatusCode.InternalServerError
                        || (responseMessage.StatusCode != HttpStatusCode.OK
                            && responseMessage.StatusCode != HttpStatusCode.Accepted
                            && responseMessage.StatusCode != HttpStatusCode.Created
                            && responseMessage.StatusCode != HttpStatusCode.NoContent
                            && responseMessage.StatusCode != HttpStatusCode.PartialContent
                            && responseMessage.StatusCode != HttpStatusCode.ResetContent
                             && responseMessage.StatusCode != (HttpStatusCode)422))
                    {
                        Microsoft.AppCenter.Analytics.Analytics.TrackEvent(DateTime.UtcNow.ToString("yyyy-MM-dd hh:mm:ss") + " web-claims/cases-notifications EXCEPTION", new Dictionary<string, string>()
						{
						{ "_infoProspect", infoProspectLight },
						{  "Res", contents },
						{ "HttpStatusCode", "" + responseMessage.StatusCode.ToString()  }
                        });
                        throw new Exception(TranslatorManager.GetTranslation("ErrorTryAgain"));
                    }
                    // A 422 means the case lacks its dossier reference, shown to the user as the
                    // CidosMissing message, and no SUCCESS event is logged for it.
                    if (responseMessage.StatusCode == (HttpStatusCode)422)
                    {
                        throw new Exception(TranslatorManager.GetTranslation("CidosMissing"));
                    }
                    // Reached only for the listed 2xx statuses; the body is logged in full next to
                    // the prospect summary.
                    Microsoft.AppCenter.Analytics.Analytics.TrackEvent(DateTime.UtcNow.ToString("yyyy-MM-dd hh:mm:ss") + " web-claims/cases-notifications SUCCESS", new Dictionary<string, string>()
						{
						 { "_infoProspect", infoProspectLight },
						 {  "Res", contents }
                        });

                    return contents;
                }
            });
        }

        /// <summary>
        /// Sends the whole info object to the backend and lets Execute produce the bool from the
        /// raw response; only a 500 throws here.
        /// </summary>
        public bool SendDeafMuteEmail(CallProspectGeoLocalized info, string token)
        {
            
            return Execute<bool>(() =>
            {
                using (var httpClient = new HttpClient())
                {

                    string requestUrl = $"{_urlBackEnd}api/Assistance/SendDeafMuteEmail";

                    var body = JsonConvert.SerializeObject(info);
                    httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);

                    // The content type is set after construction so the header is exactly
                    // application/json. The StringContent constructor without a media type would
                    // default to text/plain.
                    var requestMessage = new StringContent(body);
                    requestMessage.Headers.ContentType = new MediaTypeWithQualityHeaderValue("application/json");

                    var responseMessage = httpClient.PostAsync(requestUrl, requestMessage).Result;
                    if (responseMessage.StatusCode == HttpStatusCode.InternalServerError)
                    {
                        throw new Exception(TranslatorManager.GetTranslation("ErrorTryAgain"));
                    }

                    return responseMessage;
                }
            });
        }

        /// <summary>
        /// Returns appointment slots for the given origin, asking for availability as of the
        /// device's local time.
        /// </summary>
        public AppointmentSlotInfo GetTimeSlots(string origin,  string token)
        {
            using (var httpClient = new HttpClient())
            {
                // The time uses local DateTime.Now with five fractional digits and is URL-encoded,
                // so each ':' is sent as %3A. The origin value is appended without encoding.
                string url =  _url + "rest/taa/callcenter/appointment?origin=" + origin + "&time="+ WebUtility.UrlEncode(DateTime.Now.ToString("yyyy-MM-dd'T'HH:mm:ss.fffff"));
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                var responseMessage = httpClient.GetAsync(url).Result;
                // As in GetInterventionReport, only 500 throws; other error bodies are still
                // deserialized as AppointmentSlotInfo.
                if (responseMessage.StatusCode == HttpStatusCode.InternalServerError)
                {
                    throw new Exception(TranslatorManager.GetTranslation("ErrorTryAgain"));
                }
                var contents = responseMessage.Content.ReadAsStringAsync().Result;
                var result = JsonConvert.DeserializeObject<AppointmentSlotInfo>(contents);
                return result;
            }
        }

        /// <summary>
        /// Picks the endpoint from the token. A null or empty token goes to
        /// SendSupportRequestAnonymous with no Authorization header, and any other token goes to
        /// SendSupportRequest with a Bearer header.
        /// </summary>
        public bool SendSupportRequest(SupportRequestMessage message, string token)
        {
            return Execute<bool>(() =>
            {
                using (var httpClient = new HttpClient())
                {
                  
                        string url = string.IsNullOrEmpty(token) ? _urlBackEnd + "api/Assistance/SendSupportRequestAnonymous" : _urlBackEnd + "api/Assistance/SendSupportRequest";

                        var body = JsonConvert.SerializeObject(message);

                        if (!string.IsNullOrEmpty(token))
                        {
                            httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                        }
                        var requestMessage = new StringContent(body);
                    requestMessage.Headers.ContentType = new MediaTypeWithQualityHeaderValue("application/json");

                    var responseMessage = httpClient.PostAsync(url, requestMessage).Result;
                        if (responseMessage.StatusCode == HttpStatusCode.InternalServerError)
                        {
                            throw new Exception(TranslatorManager.GetTranslation("ErrorTryAgain"));
                        }
                        // The body is read but unused; Execute receives the response message, not
                        // this string.
                        var contents = responseMessage.Content.ReadAsStringAsync().Result;

                        return responseMessage;
                    
                }
            });
        }

        /// <summary>
        /// Creates a prospect call on the mediation API and returns the id of the created call. The
        /// same precondition as in ValidateWizardAnswer applies: info.phoneNumber must be non-null
        /// for the analytics summary.
        /// </summary>
        public string PostAssistance(CallProspectGeoLocalized info, string token)
        {
            using (var httpClient = new HttpClient())
            {
                string url = _url + "rest/taa/callcenter/prospect/geolocalized";

                var body = JsonConvert.SerializeObject(info);
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);

                var requestMessage = new StringContent(body);
                requestMessage.Headers.ContentType = new MediaTypeWithQualityHeaderValue("application/json");

                var infoProspectLight = JsonConvert.SerializeObject(new CallProspectGeoLocalizedLight()
                {
                    cause = info.cause,
                    causeDescription = info.causeDescription,
                    causeType = info.causeType,
                    origin = info.origin,
                    licencePlate = info.vehicle?.licencePlate,
                    phone = info.phoneNumber.number
                });
                Microsoft.AppCenter.Analytics.Analytics.TrackEvent(DateTime.UtcNow.ToString("yyyy-MM-dd hh:mm:ss") + " prospect/geolocalized BEFORE", new Dictionary<string, string>()
                {
                { "_infoProspect", infoProspectLight }
                });
                // There is no status check. A non-JSON or error body yields either a null result,
                // which makes the analytics line below throw on result.id, or an object whose id
                // may be empty.
                var responseMessage = httpClient.PostAsync(url, requestMessage).Result;
                var contents = responseMessage.Content.ReadAsStringAsync().Result;
                var result = JsonConvert.DeserializeObject<CallProspectGeoLocalized>(contents);
                // The SUCCESS event adds the returned call id, so BEFORE and SUCCESS entries can
                // be matched in analytics.
                Microsoft.AppCenter.Analytics.Analytics.TrackEvent(DateTime.UtcNow.ToString("yyyy-MM-dd hh:mm:ss") + " prospect/geolocalized SUCCESS", new Dictionary<string, string>()
                {
                { "_infoProspect", infoProspectLight }
                , { "call.id", result.id }
                });
                return result.id;
            }
        }

        /// <summary>
        /// claimId becomes a path segment, so a claimId of 123 posts to
        /// rest/taa/claim/123/callback. Only the id of the echoed Callback is returned, and there
        /// is no status check.
        /// </summary>
        public string SendEscalation(Callback info, string token, string claimId)
        {
            using (var httpClient = new HttpClient())
            {
                string url = _url + "rest/taa/claim/" + claimId + "/callback";

                var body = JsonConvert.SerializeObject(info);
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                var requestMessage = new StringContent(body);
                requestMessage.Headers.ContentType = new MediaTypeWithQualityHeaderValue("application/json");

                var responseMessage = httpClient.PostAsync(url, requestMessage).Result;
                var contents = responseMessage.Content.ReadAsStringAsync().Result;
                var result = JsonConvert.DeserializeObject<Callback>(contents);
                return result.id;
            }
        }

        /// <summary>
        /// This method creates new call in Smart call.
        /// </summary>
        /// <returns>The new call identifier.</returns>
        public string PostAssistanceCustomer(CallCustomerGeoLocalized info, string token)
        {
            // The phone-number check runs before any request is built, so a customer with no
            // number gets this message and nothing is sent.
            using (var httpClient = new HttpClient())
            {
                string url = _url + "rest/taa/callcenter/customer/geolocalized";

                if (info.phoneNumber == null)
                {
                    throw new Exception("Please enter a phone number in your profile");
                }

                var body = JsonConvert.SerializeObject(info);
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                var requestMessage = new StringContent(body);
                requestMessage.Headers.ContentType = new MediaTypeWithQualityHeaderValue("application/json");

                var responseMessage = httpClient.PostAsync(url, requestMessage).Result;
                var contents = responseMessage.Content.ReadAsStringAsync().Result;
                // The reply is read into CallProspectGeoLocalized, not a customer type; only its
                // id is used.
                var result = JsonConvert.DeserializeObject<CallProspectGeoLocalized>(contents);
                return result.id;
            }
        }

        /// <summary>
        /// Posts to a fixed external save endpoint without a token and reports true for any 2xx
        /// status, false otherwise. The body of the response is ignored.
        /// </summary>
        public bool SaveForWaitingTimeOnDemand(SmartCallSaving sms)
        {
            using (var httpClient = new HttpClient())
            {
                string url = "https://dev.smartcall.cc/api/json/save";
                var requestMessage = new StringContent(JsonConvert.SerializeObject(sms));
                requestMessage.Headers.ContentType = new MediaTypeWithQualityHeaderValue("application/json");
                var responseMessage = httpClient.PostAsync(url, requestMessage).Result;
                if (responseMessage.IsSuccessStatusCode)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Asks the fixed on-demand endpoint for waiting-time data, again without a token, and
        /// returns only the first queue entry.
        /// </summary>
        public WaitingTimeCall WaitingTimeOnDemand(SmartCallOnDemand scod)
        {
            using (var httpClient = new HttpClient())
            {
                string url = "https://dev.smartcall.cc/api/json/ondemand";
                var requestMessage = new StringContent(JsonConvert.SerializeObject(scod));
                requestMessage.Headers.ContentType = new MediaTypeWithQualityHeaderValue("application/json");
                var responseMessage = httpClient.PostAsync(url, requestMessage).Result;
                var responseContents = responseMessage.Content.ReadAsStringAsync().Result;
                var result = JsonConvert.DeserializeObject<WaitingTimeResponse>(responseContents);
                // A null result or null Queue gives null, and an empty Queue also gives null
                // through FirstOrDefault, so callers must handle null in all three cases.
                if (result != null && result.Queue != null)
                {
                    return result.Queue.FirstOrDefault();
                }
                return null;
            }
        }

        //This method check track and trace state in backoffice : Is the client allowed to see patrol or not ?
        public bool IsTTAvailable()
        {
            // The GET carries no Authorization header; Execute builds the bool from the raw
            // response.
            return Execute<bool>(() =>
            {
                using (var httpClient = new HttpClient())
                {
                    var responseMessage = httpClient.GetAsync(_urlBackEnd + "api/AppUsers/IsTrackandTraceActive").Result;
                    return responseMessage;
                }
            });
        }

        /// <summary>
        /// Fetches only the events newer than eventId, sent as lastIdEventReceive. A poller passes
        /// the id of the last event it holds, for example 41, to get events after it.
        /// ServiceVersion is fixed at 2.0.
        /// </summary>
        public List<Action> GetNextEvents(string token, string cidDos, int eventId)
        {
            using (var httpClient = new HttpClient())
            {
                string url = _url + "rest/taa/eventTrackAndtrace/eventNext" + "?cidDos=" + cidDos + "&lastIdEventReceive=" + eventId + "&ServiceVersion=" + "2.0";
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                var responseMessage = httpClient.GetAsync(url).Result;
                // No status check here; an error body either deserializes to null or throws from
                // JsonConvert.
                var contents = responseMessage.Content.ReadAsStringAsync().Result;
                var result = JsonConvert.DeserializeObject<List<Action>>(contents);
                return result;
            }
        }

        /// <summary>
        /// Returns null for any status other than 200, so callers must tell "no access or failure"
        /// (null) apart from "no events" (an empty list).
        /// </summary>
        public List<Action> GetAllEvents(string token, string cidDos, string origin)
        {
            using (var httpClient = new HttpClient())
            {
                string url = _url + "rest/taa/eventTrackAndtrace/eventAll" + "?origin=" + origin + "&cidDos=" + cidDos + "&ServiceVersion=" + "2.0";
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                var responseMessage = httpClient.GetAsync(url).Result;
                if (responseMessage.StatusCode != HttpStatusCode.OK)
                {
                    return null;
                }
                var contents = responseMessage.Content.ReadAsStringAsync().Result;
                var result = JsonConvert.DeserializeObject<List<Action>>(contents);
                return result;
            }
        }
        
        /// <summary>
        /// Same event list as GetAllEvents, but fetched through the backend with the model posted
        /// as JSON; Execute converts the raw response to the list.
        /// </summary>
        public List<Action>GetAllEventsForCidDos(TTEventBindingModel model, string token)
        {
            return Execute<List<Action>>(() =>
            {
                using (var httpClient = new HttpClient())
                {
                    var requestMessage = new StringContent(JsonConvert.SerializeObject(model));
                    requestMessage.Headers.ContentType = new MediaTypeWithQualityHeaderValue("application/json");
                    httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                    return httpClient.PostAsync(_urlBackEnd + "api/trackntrace/GetAllEventsForCidDos", requestMessage).Result;
                }
            });
        }

        /// <summary>
        /// idPatrol is appended without encoding, and the body is deserialized as Patrol whatever
        /// the status.
        /// </summary>
        public Patrol GetPatrolPosition(string token, string patrolId)
        {
            
            using (var httpClient = new HttpClient())
            {
                string url = _url + "rest/taa/eventTrackAndtrace/patrol?idPatrol=" + patrolId + "&ServiceVersion=" + "2.0";
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                var responseMessage = httpClient.GetAsync(url).Result;
                var contents = responseMessage.Content.ReadAsStringAsync().Result;
                var result = JsonConvert.DeserializeObject<Patrol>(contents);
                return result;
            }
        }

        /// <summary>
        /// Loads the label definitions (eventParam) used to describe event types; no status check
        /// is made before deserializing.
        /// </summary>
        public List<EventLabels> GetAllEventLabels(string token)
        {
            using (var httpClient = new HttpClient())
            {
                string url = _url + "rest/taa/eventTrackAndtrace/eventParam" + "?ServiceVersion=" + "2.0";
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                var responseMessage = httpClient.GetAsync(url).Result;
                var contents = responseMessage.Content.ReadAsStringAsync().Result;
                var result = JsonConvert.DeserializeObject<List<EventLabels>>(contents);
                return result;
            }
        }

        /// <summary>
        /// Reads the same synthese list as GetLatestCiddos but keeps only the cidDos of its last
        /// element; an empty or null list gives string.Empty.
        /// </summary>
        public string GetCiddosTest(string token)
        {
            using (var httpClient = new HttpClient())
            {
                string url = _url + "rest/taa/eventTrackAndtrace/synthese" + "?ServiceVersion=" + "2.0";
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                var responseMessage = httpClient.GetAsync(url).Result;
                var contents = responseMessage.Content.ReadAsStringAsync().Result;
                var result = JsonConvert.DeserializeObject<List<Action>>(contents);
                if (result != null && result.Count > 0)
                {
                    // LastOrDefault cannot be null here because Count > 0 was checked, unless the
                    // JSON array itself holds a null entry.
                    return result.LastOrDefault().cidDos;
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Get latest cid dossier for a customer
        /// </summary>
        public List<Action> GetLatestCiddos(string token)
        {
            using (var httpClient = new HttpClient())
            {
              
                string url = _url + "rest/taa/eventTrackAndtrace/synthese" + "?ServiceVersion=" + "2.0";
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                var responseMessage = httpClient.GetAsync(url).Result;
                var contents = responseMessage.Content.ReadAsStringAsync().Result;
                var result = JsonConvert.DeserializeObject<List<Action>>(contents);
                if (result != null && result.Count > 0)
                {
                    return result;
                }
                return new List<Action>();
            }
        }

        /// <summary>
        /// Looks up the dossier by phone number and smart call id. The phone number is URL-encoded,
        /// so a leading '+' is sent as %2B instead of being read as a space. Any non-200 status
        /// gives string.Empty.
        /// </summary>
        public string GetCiddos(string token, string phoneNumber, string smartCallId)
        {
            using (var httpClient = new HttpClient())
            {
                string url = _url + "rest/taa/dossier/get" + "?phoneNumber=" + WebUtility.UrlEncode(phoneNumber)+ "&smartCallId="+ smartCallId;
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                var responseMessage = httpClient.GetAsync(url).Result;
                if (responseMessage.StatusCode != HttpStatusCode.OK)
                {
                    return string.Empty;
                }
                var contents = responseMessage.Content.ReadAsStringAsync().Result;
                var result = JsonConvert.DeserializeObject<Action>(contents);
                return result.cidDos;
            }
        }

        /// <summary>
        /// Same lookup keyed by origin, but it separates an expired or rejected token from other
        /// failures. 401 returns the literal string "401", any other non-200 returns string.Empty,
        /// and 200 returns the dossier id. Callers must compare against "401" before treating the
        /// value as an id.
        /// </summary>
        public string GetCiddosWith401Case(string token, string phoneNumber, string origin = "")
        {
            using (var httpClient = new HttpClient())
            {
                string url = _url + "rest/taa/dossier/get" + "?phoneNumber=" + WebUtility.UrlEncode(phoneNumber)+ "&origin=" + origin;
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                var responseMessage = httpClient.GetAsync(url).Result;
                if(responseMessage.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return "401";
                }
                if (responseMessage.StatusCode != HttpStatusCode.OK)
                {
                    return string.Empty;
                }
                var contents = responseMessage.Content.ReadAsStringAsync().Result;
                var result = JsonConvert.DeserializeObject<Action>(contents);
                return result.cidDos;
            }
        }

        /// <summary>
        /// The dossier id is sent as claimId together with the encoded phone number; any non-200
        /// status returns null.
        /// </summary>
        public TouringClaims GetTouringCustomerDetails(string token, string phoneNumber, string ciddos)
        {
            using (var httpClient = new HttpClient())
            {
                string url = _url + "rest/taa/claim?" + "claimId=" + ciddos + "&phoneNumber=" + WebUtility.UrlEncode(phoneNumber);
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                var responseMessage = httpClient.GetAsync(url).Result;
                if (responseMessage.StatusCode != HttpStatusCode.OK)
                {
                    return null;
                }
                var contents = responseMessage.Content.ReadAsStringAsync().Result;
                var result = JsonConvert.DeserializeObject<TouringClaims>(contents);
                return result;
            }
        }

        /// <summary>
        /// Returns the number of patrols in the last twenty-four hours, or the fixed value 208 when
        /// the status is not 200.
        /// </summary>
        public int GetPatrolNumber(string token)
        {
           
            using (var httpClient = new HttpClient())
            {
                string url = _url + "rest/taa/eventTrackAndtrace/networkCoverage/get" + "?ServiceVersion=" + "2.0";
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                var responseMessage = httpClient.GetAsync(url).Result;
                if (responseMessage.StatusCode != HttpStatusCode.OK)
                {
                    return 208;
                }

                var contents = responseMessage.Content.ReadAsStringAsync().Result;
                var result = JsonConvert.DeserializeObject<NetworkCoverage>(contents);
                // The count is the sum of the external and internal totals; for example, 3
                // external and 5 internal give 8.
                return result.totalExterneInLastTwentyFourHour + result.totalInterneInLastTwentyFourHour;
            }
        }

        /// <summary>
        /// Reverse-geocodes the coordinates with the Google Geocoding API restricted to country
        /// results and returns true only when the country code is BE.
        /// </summary>
        public bool GetCountry(string lat, string lng)
        {
            using (var httpClient = new HttpClient())
            {
                var apiKey = "YOUR_GOOGLE_MAPS_API_KEY";

               
                // Decimal commas are turned into dots so coordinates formatted in a comma culture,
                // such as "50,85", become "50.85". The comma between lat and lng in the URL then
                // stays the only separator.
                lat = lat.Replace(",", ".");
                lng = lng.Replace(",", ".");
                string urlp1 = "https://maps.googleapis.com/maps/api/geocode/json?latlng=";
                string urlp2 = "&result_type=country&key="+ apiKey;
                var url = urlp1 + lat + "," + lng + urlp2;

                var responseMessage = httpClient.GetAsync(url).Result;

                var contents = responseMessage.Content.ReadAsStringAsync().Result;
                var result = JsonConvert.DeserializeObject<GoogleResults>(contents);

                // this will check first if the response contain a list of address components becuase the response has list of dictionaries if address components
                if (result != null && result.results!=null && result.results.Count > 0)
                {
                    // Only the first result and its first address component are read; with
                    // result_type=country that component holds the country, whose short_name is
                    // the ISO code.
                    GoogleResult res = result.results.FirstOrDefault();
                    if(res!=null && res.address_components!=null && res.address_components.Count > 0)
                    {
                        AddressComponent add = res.address_components.FirstOrDefault();
                        if(add!=null&& !string.IsNullOrEmpty(add.short_name))
                        {
                            // The comparison is case-insensitive through ToUpper, so "be" also
                            // counts. Any missing level, whether results, components or
                            // short_name, falls through to false.
                            return add.short_name.ToUpper() == "BE";
                        }
                    }
                
                   
                }
                return false;
            }
        }

        /// <summary>
        /// Posts one media item as JSON to the backend; the returned AssistanceMedia is built by
        /// Execute from the raw response.
        /// </summary>
        public AssistanceMedia PostImage(AssistanceMedia picture, string token)
        {
            return Execute<AssistanceMedia>(() =>
            {
                using (var httpClient = new HttpClient())
                {
                    var requestMessage = new StringContent(JsonConvert.SerializeObject(picture));
                    requestMessage.Headers.ContentType = new MediaTypeWithQualityHeaderValue("application/json");

                    httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                    var responseMessage = httpClient.PostAsync(_urlBackEnd + "api/Assistance/PostImage", requestMessage).Result;
                    return responseMessage;
                }
            });
        }

        /// <summary>
        /// Forwards the upload info to the backend and logs the full serialized request under
        /// BEFORE and SUCCESS. SUCCESS only means the POST returned a response, since no status is
        /// checked before it is logged.
        /// </summary>
        public bool SendImages(SmartCallMediaUploadInfo info, string token)
        {
            return Execute<bool>(() =>
            {
                using (var httpClient = new HttpClient())
                {
                    var input = JsonConvert.SerializeObject(info);
                    var requestMessage = new StringContent(input);
                    requestMessage.Headers.ContentType = new MediaTypeWithQualityHeaderValue("application/json");

                    httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                    Microsoft.AppCenter.Analytics.Analytics.TrackEvent(DateTime.UtcNow.ToString("yyyy-MM-dd hh:mm:ss") + " api/Assistance/SendImages BEFORE", new Dictionary<string, string>()
                    {
                        {"requestBody", input }
                    });

                    var responseMessage = httpClient.PostAsync(_urlBackEnd + "api/Assistance/SendImages", requestMessage).Result;

                    Microsoft.AppCenter.Analytics.Analytics.TrackEvent(DateTime.UtcNow.ToString("yyyy-MM-dd hh:mm:ss") + " api/Assistance/SendImages SUCCESS", new Dictionary<string, string>()
                    {
                        {"requestBody", input }
                    });
                    return responseMessage;
                }
            });
        }

        /// <summary>
        /// Sends the list of media ids as a JSON array body, for example [12,15], to the backend
        /// delete endpoint; the bool comes from Execute.
        /// </summary>
        public bool DeleteImages(List<long> ids, string token)
        {
            return Execute<bool>(() =>
            {
                using (var httpClient = new HttpClient())
                {
                    var requestMessage = new StringContent(JsonConvert.SerializeObject(ids));
                    requestMessage.Headers.ContentType = new MediaTypeWithQualityHeaderValue("application/json");

                    httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                    var responseMessage = httpClient.PostAsync(_urlBackEnd + "api/Assistance/DeleteImages", requestMessage).Result;
                    return responseMessage;
                }
            });
        }
    }
}
