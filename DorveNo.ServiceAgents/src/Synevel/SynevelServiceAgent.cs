/*
 * Wraps the HTTP calls an app makes to a connected-car platform. Two methods talk to the
 * platform's own authentication endpoints, and the rest post JSON to an application backend under
 * one api/ConnectMyCar path. Every method builds a new HttpClient, serializes a request body with
 * Newtonsoft.Json, attaches a bearer token where one is passed, and blocks on the request with
 * .Result. That work runs inside a lambda handed to Execute or ExecuteWithoutServiceResult from
 * BaseServiceAgent, which turns the lambda's return value into the method's typed result.
 * Telemetry calls build a query string and send it inside the JSON body rather than on the request
 * address.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using MobileFabric.Communication.Classes;
using Newtonsoft.Json;
using DorveNo.DataTransferObjects.DTO.Synevel;
using Microsoft.AppCenter.Analytics;
using DorveNo.Common.Classes;
using DorveNo.DataTransferObjects.DTO.Synevel.DtoApp;

namespace DorveNo.ServiceAgents.Synevel
{
    /// <summary>
    /// Keeps no per-call state beyond the two base-address fields. Each backend call gets its token
    /// as an argument instead of reading a stored one.
    /// </summary>
    public class SynevelServiceAgent : BaseServiceAgent
    {
        /// <summary>
        /// Base address for the application backend. Each backend method appends a relative path
        /// such as "api/ConnectMyCar/..." by plain string concatenation, so the value must end with
        /// a slash.
        /// </summary>
        public string _urlBackEnd = "https://app-backend.example/";
        /// <summary>
        /// Base address for the platform's authentication endpoints, read only by GetToken and
        /// RefreshToken. "auth/auth" and "auth/refreshToken" are appended directly, so the same
        /// trailing-slash rule holds.
        /// </summary>
        public string _urlSynevel = "https://api.connectmy.car/";

        /// <summary>
        /// The injected client goes to BaseServiceAgent; the methods below send their requests
        /// through HttpClient instances they create inside each call.
        /// </summary>
        public SynevelServiceAgent(HttpClient httpClient) : base(httpClient)
        {

        }

        /// <summary>
        /// Signs in with a login and password and returns the platform token. The lambda returns
        /// the success body string, and ExecuteWithoutServiceResult converts that string into the
        /// SynevelToken.
        /// </summary>
        public SynevelToken GetToken(string login, string password)
        {
            return base.ExecuteWithoutServiceResult<SynevelToken>(() =>
            {
                // The using block disposes this client when the lambda returns, which here is
                // after the response body has been read into a string.
                using (var client = new HttpClient())
                {
                    var url = _urlSynevel + "auth/auth";
                    // Anonymous-object property names become the JSON keys, so the body is
                    // {"login":...,"password":...}. Renaming either parameter changes the keys the
                    // server receives.
                    var content = new StringContent(JsonConvert.SerializeObject(new { login, password }));
                    content.Headers.ContentType =
                        new MediaTypeWithQualityHeaderValue("application/json");

                    // .Result blocks the calling thread until the response arrives; a failure
                    // inside the send surfaces wrapped in an AggregateException.
                    var result = client.PostAsync(url, content).Result;
                    if (!result.IsSuccessStatusCode)
                    {
                        // Error bodies are assumed to be JSON shaped like SynevelError. A body that
                        // deserializes to null makes the next line throw NullReferenceException
                        // instead of a readable error.
                        var returnError = JsonConvert.DeserializeObject<SynevelError>(result.Content.ReadAsStringAsync().Result);
                        // A bad-credentials exception type from the server is the one failure
                        // turned into a localized message, looked up through TranslatorManager by
                        // the key WrongUserPassMesage.
                        if (returnError.exceptionType == "org.springframework.security.authentication.BadCredentialsException")
                        {
                            throw new Exception(TranslatorManager.GetTranslation("WrongUserPassMesage"));
                        }
                        else
                        {
                            // Any other failure is rethrown with the server's own message text.
                            throw new Exception(returnError.message);
                        }
                    }
                    // The raw response string is returned as a SynevelToken, so the base Execute
                    // helpers must turn a string into a token. Changing the return shape here
                    // means changing that conversion too.
                    return result.Content.ReadAsStringAsync().Result;
                }            
            });
        }

        /// <summary>
        /// Trades the current token for a fresh one by sending it as the bearer credential on a GET
        /// with no body.
        /// </summary>
        public SynevelToken RefreshToken(string token)
        {
            return base.ExecuteWithoutServiceResult<SynevelToken>(() =>
            {
                using (var client = new HttpClient())
                {
                    var url = _urlSynevel + "auth/refreshToken";
                    client.DefaultRequestHeaders.Authorization =
                        new AuthenticationHeaderValue("Bearer", token
                        );
                    var result = client.GetAsync(url).Result;
                    if (!result.IsSuccessStatusCode)
                    {
                        var returnError = JsonConvert.DeserializeObject<SynevelError>(result.Content.ReadAsStringAsync().Result);
                        // When the platform answers with its access-denied exception type, the
                        // method returns an empty string instead of throwing. An expired or
                        // rejected token therefore comes back through the same string-to-token
                        // conversion as a real one, with an empty value.
                        if (returnError.exceptionType == "be.connectedcar.zuul.exception.AccessDeniedException")
                        {
                            return string.Empty;
                        }
                        // Every failure other than access denied throws with the server message.
                        throw new Exception(returnError.message);
                    }
                    return result.Content.ReadAsStringAsync().Result;
                }    
            });
        }
        /// <summary>
        /// Looks up a user with car data by email. The body is {"email":...,"appIdentifier":...},
        /// and the raw response goes to Execute, which produces the SynevelUserData.
        /// </summary>
        public SynevelUserData GetUserWithCarDataFromEmail(string token, string email, int appIdentifier)
        {
            return base.Execute<SynevelUserData>(() =>
            {
                using (var client = new HttpClient())
                {
                    var url = _urlBackEnd + "api/ConnectMyCar/GetUserDataFromEmail";
                    var content = new StringContent(JsonConvert.SerializeObject(new { email, appIdentifier }));
                    content.Headers.ContentType =
                        new MediaTypeWithQualityHeaderValue("application/json");
                        // The Authorization header is set on this call's own client, so it applies
                        // to this one request only.
                        client.DefaultRequestHeaders.Authorization =
                        new AuthenticationHeaderValue("Bearer", token);
                    return client.PostAsync(url, content).Result;
                }
            });
        }

        /// <summary>
        /// The three car-data lookups share one shape and differ only in endpoint and in the key
        /// the identifier is sent under: vin, tagNumber or userUuid, each next to appIdentifier.
        /// </summary>
        public SynevelCarData GetCarDataFromVin(string token, string vin, int appIdentifier)
        {
            return base.Execute<SynevelCarData>(() =>
            {
                using (var client = new HttpClient())
                {
                    var url = _urlBackEnd + "api/ConnectMyCar/GetCarDataFromVin";
                    var content = new StringContent(JsonConvert.SerializeObject(new
                    {
                        vin = vin,
                        appIdentifier = appIdentifier
                    }));
                    content.Headers.ContentType =
                        new MediaTypeWithQualityHeaderValue("application/json");
                    client.DefaultRequestHeaders.Authorization =
                        new AuthenticationHeaderValue("Bearer", token);
                    return client.PostAsync(url, content).Result;
                }
            });
        }

        public SynevelCarData GetCarDataFromPlate(string token, string plate, int appIdentifier)
        {
            return base.Execute<SynevelCarData>(() =>
            {
                using (var client = new HttpClient())
                {
                    var url = _urlBackEnd + "api/ConnectMyCar/GetCarDataFromPlate";
                    // The plate is sent under the key tagNumber, not plate. The property name here
                    // is the JSON key, so renaming it changes the request the backend receives.
                    var content = new StringContent(JsonConvert.SerializeObject(new
                    {
                        tagNumber = plate,
                        appIdentifier = appIdentifier
                    }));
                    content.Headers.ContentType =
                        new MediaTypeWithQualityHeaderValue("application/json");
                    client.DefaultRequestHeaders.Authorization =
                        new AuthenticationHeaderValue("Bearer", token);
                    return client.PostAsync(url, content).Result;
                }
            });
        }

        /// <summary>
        /// Same request shape as GetCarDataFromVin, with the identifier sent as userUuid.
        /// </summary>
        public SynevelCarData GetCarDataFromUserUUID(string token, string userUuid, int appIdentifier)
        {
            return base.Execute<SynevelCarData>(() =>
            {
                using (var client = new HttpClient())
                {
                    var url = _urlBackEnd + "api/ConnectMyCar/GetCarDataFromUserUUID";
                    var content = new StringContent(JsonConvert.SerializeObject(new
                    {
                        userUuid = userUuid,
                        appIdentifier = appIdentifier
                    }));
                    content.Headers.ContentType =
                        new MediaTypeWithQualityHeaderValue("application/json");
                    client.DefaultRequestHeaders.Authorization =
                        new AuthenticationHeaderValue("Bearer", token);
                    return client.PostAsync(url, content).Result;
                }
            });
        }

        /// <summary>
        /// Serializes the whole SynevelPostLinkDongle with default settings, so its public property
        /// names define the JSON keys. Execute&lt;bool&gt; turns the response into the result.
        /// </summary>
        public bool LinkDongle(SynevelPostLinkDongle synevelPostLinkDongle, string token)
        {
            return base.Execute<bool>(() =>
            {
                using (var client = new HttpClient())
                {
                    var url = _urlBackEnd + "api/ConnectMyCar/LinkDongle";
                    var content = new StringContent(JsonConvert.SerializeObject(synevelPostLinkDongle));
                    content.Headers.ContentType =
                        new MediaTypeWithQualityHeaderValue("application/json");
                    client.DefaultRequestHeaders.Authorization =
                        new AuthenticationHeaderValue("Bearer", token
                        );
                    var result = client.PostAsync(url, content).Result;
                    var returnMessage = result.Content.ReadAsStringAsync().Result;
                    return result;
                }
            });
        }

        /// <summary>
        /// Sends the opt-in container whole and lets Execute build the per-application result list
        /// from the response.
        /// </summary>
        public List<SynevelSaveOptinOutput> SaveApplicationsOptInDetails(string token, SynevelOptinInputContainer synevelOptinInputContainer)
        {
            return base.Execute<List<SynevelSaveOptinOutput>>(() =>
            {
                using (var client = new HttpClient())
                {
                    var url = _urlBackEnd + "api/ConnectMyCar/SaveApplicationsOptInDetails";
                    var content = new StringContent(JsonConvert.SerializeObject(synevelOptinInputContainer));
                    content.Headers.ContentType =
                        new MediaTypeWithQualityHeaderValue("application/json");
                    client.DefaultRequestHeaders.Authorization =
                        new AuthenticationHeaderValue("Bearer", token
                        );
                    var result = client.PostAsync(url, content).Result;
                    var returnMessage = result.Content.ReadAsStringAsync().Result;
                    return result;
                }
            });
        }

        /// <summary>
        /// Creates an account from a SynevelPostUser. GetUserToken reuses the same DTO with only
        /// email and password filled in.
        /// </summary>
        public SynevelAccount CreateSynevelAccount(string token, SynevelPostUser synevelPostUser)
        {
            return base.Execute<SynevelAccount>(() =>
            {
                using (var client = new HttpClient())
                {
                    var url = _urlBackEnd + "api/ConnectMyCar/CreateAccount";
                    var content = new StringContent(JsonConvert.SerializeObject(synevelPostUser));
                    content.Headers.ContentType =
                        new MediaTypeWithQualityHeaderValue("application/json");
                    client.DefaultRequestHeaders.Authorization =
                        new AuthenticationHeaderValue("Bearer", token
                        );
                    var result = client.PostAsync(url, content).Result;
                    var returnMessage = result.Content.ReadAsStringAsync().Result;
                    return result;
                }
            });
        }

        /// <summary>
        /// Two credentials are involved here. The token argument authorizes the backend call, while
        /// login and password go in the body as the email and password of a SynevelPostUser.
        /// </summary>
        public string GetUserToken(string login, string password, string token)
        {
            return base.Execute<string>(() =>
            {
                using (var client = new HttpClient())
                {
                    var url = _urlBackEnd + "api/ConnectMyCar/GetUsertoken";
                    var content = new StringContent(JsonConvert.SerializeObject(new SynevelPostUser()
                    {
                        email = login,
                        password = password
                    }));
                    content.Headers.ContentType =
                        new MediaTypeWithQualityHeaderValue("application/json");
                    client.DefaultRequestHeaders.Authorization =
                        new AuthenticationHeaderValue("Bearer", token
                        );
                    var result = client.PostAsync(url, content).Result;
                    var returnMessage = result.Content.ReadAsStringAsync().Result;
                    return result;
                }
            });
        }

        /// <summary>
        /// Reads opt-in details for the apps listed in the container. The container is serialized
        /// whole, so its property names are the JSON keys.
        /// </summary>
        public List<SynevelOptInDetail> GetApplicationsOptInDetails(string token, SYNEVELAppContainer syneVelAppContainer)
        {
            return base.Execute<List<SynevelOptInDetail>>(() =>
            {
                using (var client = new HttpClient())
                {
                    var url = _urlBackEnd + "api/ConnectMyCar/GetApplicationsOptInDetails";
                    var content = new StringContent(JsonConvert.SerializeObject(syneVelAppContainer));
                    content.Headers.ContentType =
                        new MediaTypeWithQualityHeaderValue("application/json");
                    client.DefaultRequestHeaders.Authorization =
                        new AuthenticationHeaderValue("Bearer", token
                        );
                    var result = client.PostAsync(url, content).Result;
                    var returnMessage = result.Content.ReadAsStringAsync().Result;
                    return result;
                }
            });
        }

        /// <summary>
        /// Fetches trip summaries in a time window by sending a query for the TripSummaryData type
        /// to the telemetry endpoint that applies treatment, asking for at most 500 items.
        /// </summary>
        public List<TripSummaryData> GetTripSummaryDatas(string deviceId, string token, int timestampAfter, int timestampBefore)
        {
            return base.Execute<List<TripSummaryData>>(() =>
            {
                using (var client = new HttpClient())
                {
                    var url = _urlBackEnd + "api/ConnectMyCar/GetTelemetricsWithTreatment";

                    string parameter = string.Empty;
                    // A timestampBefore of 0 means no upper bound, so the before filter is left
                    // out. timestampAfter has no such switch and is always sent, 0 included.
                    // Example: deviceId D1, after 1000, before 0 gives
                    // "deviceId=D1&type=...TripSummaryData&after=1000&size=500". With before 2000
                    // it gives "...&after=1000&before=2000&size=500".
                    if (timestampBefore == 0)
                    {
                        parameter = "deviceId=" + deviceId + "&type=be.connectedcar.interpreter.data.tripdata.TripSummaryData&after=" + timestampAfter + "&size=500";
                    }
                    else
                    {
                        parameter = "deviceId=" + deviceId + "&type=be.connectedcar.interpreter.data.tripdata.TripSummaryData&after=" + timestampAfter + "&before=" + timestampBefore + "&size=500";
                    }

                    // The query string travels as the value of a url property, for example
                    // {"url":"deviceId=D1&..."}, rather than being appended to the request
                    // address.
                    var content = new StringContent(JsonConvert.SerializeObject(new
                    {
                        url = parameter
                    }));
                    content.Headers.ContentType =
                        new MediaTypeWithQualityHeaderValue("application/json");
                    client.DefaultRequestHeaders.Authorization =
                        new AuthenticationHeaderValue("Bearer", token
                        );
                    return client.PostAsync(url, content).Result;
                }
            });
        }

        /// <summary>
        /// Uses the same endpoint and type as GetTripSummaryDatas but with no upper bound and a
        /// size of 100.
        /// </summary>
        public List<TripSummaryData> GetLocationSummaryDatas(string deviceId, string token, int timestampAfter)
        {
            return base.Execute<List<TripSummaryData>>(() =>
            {
                using (var client = new HttpClient())
                {
                    var url = _urlBackEnd + "api/ConnectMyCar/GetTelemetricsWithTreatment";

                    string parameter = "deviceId=" + deviceId + "&type=be.connectedcar.interpreter.data.tripdata.TripSummaryData&after=" + timestampAfter + "&size=100";

                    var data = JsonConvert.SerializeObject(new
                    {
                        url = parameter
                    });

                    // Setting the header before building the content has no effect on the request.
                    // Both are only sent when PostAsync runs.
                    client.DefaultRequestHeaders.Authorization =
                        new AuthenticationHeaderValue("Bearer", token
                        );
                    var content = new StringContent(data);
                    content.Headers.ContentType =
                        new MediaTypeWithQualityHeaderValue("application/json");

                    return client.PostAsync(url, content).Result;
                }
            });
        }

        /// <summary>
        /// Fetches sharp-turn events. Unlike the trip queries, the type filter comes from the
        /// caller and is concatenated into the query exactly as given, with no escaping.
        /// </summary>
        public List<SharpTurn> GetSharpTurnsDetails(string deviceId, string token, string type, int timestampAfter, int timestampBefore)
        {
            return base.Execute<List<SharpTurn>>(() =>
            {
                using (var client = new HttpClient())
                {
                    var url = _urlBackEnd + "api/ConnectMyCar/GetSharpTurnsDetails";

                    string parameter = string.Empty;
                    // Follows the same zero-means-no-upper-bound rule as the trip query. Example:
                    // type T, after 50, before 0 gives "deviceId=D1&type=T&after=50&size=500".
                    if (timestampBefore == 0)
                    {
                        parameter = "deviceId=" + deviceId + "&type=" + type + "&after=" + timestampAfter + "&size=500";
                    }
                    else
                    {
                        parameter = "deviceId=" + deviceId + "&type=" + type + "&after=" + timestampAfter + "&before=" + timestampBefore + "&size=500";
                    }

                    var content = new StringContent(JsonConvert.SerializeObject(new
                    {
                        url = parameter
                    }));
                    content.Headers.ContentType =
                        new MediaTypeWithQualityHeaderValue("application/json");
                    client.DefaultRequestHeaders.Authorization =
                        new AuthenticationHeaderValue("Bearer", token
                        );
                    return client.PostAsync(url, content).Result;
                }
            });
        }

        /// <summary>
        /// Same query-building rules as GetSharpTurnsDetails: a timestampBefore of 0 drops the
        /// "before" filter, and the page size is 500.
        /// </summary>
        public List<SuddenAcceleration> GetRapidAccelerationDetails(string deviceId, string token, string type, int timestampAfter, int timestampBefore)
        {
            return base.Execute<List<SuddenAcceleration>>(() =>
            {
                using (var client = new HttpClient())
                {
                    // Only the endpoint and the element type of the result differ from
                    // GetSharpTurnsDetails. The body is built identically.
                    var url = _urlBackEnd + "api/ConnectMyCar/GetRapidAccelerationDetails";

                    string parameter = string.Empty;
                    if (timestampBefore == 0)
                    {
                        parameter = "deviceId=" + deviceId + "&type=" + type + "&after=" + timestampAfter + "&size=500";
                    }
                    else
                    {
                        parameter = "deviceId=" + deviceId + "&type=" + type + "&after=" + timestampAfter + "&before=" + timestampBefore + "&size=500";
                    }

                    var content = new StringContent(JsonConvert.SerializeObject(new
                    {
                        url = parameter
                    }));
                    content.Headers.ContentType =
                        new MediaTypeWithQualityHeaderValue("application/json");
                    client.DefaultRequestHeaders.Authorization =
                        new AuthenticationHeaderValue("Bearer", token
                        );
                    return client.PostAsync(url, content).Result;
                }
            });
        }

        /// <summary>
        /// Same query-building rules as GetSharpTurnsDetails: a timestampBefore of 0 drops the
        /// "before" filter, and the page size is 500.
        /// </summary>
        public List<SuddenDeceleration> GetRapidDecelerationDetails(string deviceId, string token, string type, int timestampAfter, int timestampBefore)
        {
            return base.Execute<List<SuddenDeceleration>>(() =>
            {
                using (var client = new HttpClient())
                {
                    // The deceleration endpoint gets the same url body as the acceleration call,
                    // and the response becomes a list of SuddenDeceleration.
                    var url = _urlBackEnd + "api/ConnectMyCar/GetRapidDecelerationDetails";

                    string parameter = string.Empty;
                    if (timestampBefore == 0)
                    {
                        parameter = "deviceId=" + deviceId + "&type=" + type + "&after=" + timestampAfter + "&size=500";
                    }
                    else
                    {
                        parameter = "deviceId=" + deviceId + "&type=" + type + "&after=" + timestampAfter + "&before=" + timestampBefore + "&size=500";
                    }

                    var content = new StringContent(JsonConvert.SerializeObject(new
                    {
                        url = parameter
                    }));
                    content.Headers.ContentType =
                        new MediaTypeWithQualityHeaderValue("application/json");
                    client.DefaultRequestHeaders.Authorization =
                        new AuthenticationHeaderValue("Bearer", token
                        );
                    return client.PostAsync(url, content).Result;
                }
            });
        }
        /// <summary>
        /// Fetches one page of raw telemetry of any type from the plain telemetry endpoint, not the
        /// one with treatment. Paging is by page number instead of timestamps, and no size is sent.
        /// </summary>
        public string GetDatas(string deviceId, string token, string type, int page)
        {
            return base.Execute<string>(() =>
            {
                using (var client = new HttpClient())
                {
                    var url = _urlBackEnd + "api/ConnectMyCar/GetTelemetrics";
                    // The trailing + "" adds nothing to the query. Page 2 of type T for device D1
                    // gives "deviceId=D1&type=T&page=2".
                    var content = new StringContent(JsonConvert.SerializeObject(new
                    {
                        url = "deviceId=" + deviceId + "&type=" + type + "&page=" + page + ""
                    }));
                    content.Headers.ContentType =
                        new MediaTypeWithQualityHeaderValue("application/json");
                    client.DefaultRequestHeaders.Authorization =
                        new AuthenticationHeaderValue("Bearer", token
                        );
                    return client.PostAsync(url, content).Result;
                }
            });
        }

        /// <summary>
        /// Reads vehicle data-flow records for the device named by imei, sent under the deviceId
        /// key. It asks for up to 400 records after dateAfter.
        /// </summary>
        public string GetVehicleDataFlow(string token, string imei, int dateAfter)
        {
            return base.Execute<string>(() =>
            {
                using (var client = new HttpClient())
                {
                    var url = _urlBackEnd + "api/ConnectMyCar/GetTelemetrics";
                    var content = new StringContent(JsonConvert.SerializeObject(new
                    {
                        url = "deviceId=" + imei + "&type=be.connectedcar.interpreter.data.vehicledata.VehicleDataFlow&size=400&after=" + dateAfter + ""
                    }));
                    content.Headers.ContentType =
                        new MediaTypeWithQualityHeaderValue("application/json");
                    client.DefaultRequestHeaders.Authorization =
                        new AuthenticationHeaderValue("Bearer", token
                        );
                    return client.PostAsync(url, content).Result;
                }
            });
        }

        /// <summary>
        /// Asks the backend for the car tied to a platform token. synevelToken goes in the body,
        /// while token authorizes the backend call, so swapping the two arguments sends the wrong
        /// credential in each place.
        /// </summary>
        public string GetCarDatas(string synevelToken, string token)
        {
            return base.Execute<string>(() =>
            {
                using (var client = new HttpClient())
                {
                    var url = _urlBackEnd + "api/ConnectMyCar/GetCarFromUUID";
                    var content = new StringContent(JsonConvert.SerializeObject(new
                    {
                        synevelToken = synevelToken
                    }));
                    content.Headers.ContentType =
                        new MediaTypeWithQualityHeaderValue("application/json");
                    client.DefaultRequestHeaders.Authorization =
                        new AuthenticationHeaderValue("Bearer", token
                        );
                    return client.PostAsync(url, content).Result;
                }
            });
        }

        /// <summary>
        /// Stores a platform uuid on the backend. The trailing comma in the anonymous object is
        /// legal C# and adds no property, so the body is {"uuid":...}.
        /// </summary>
        public bool SaveSynevelUuid(string uuid, string token)
        {
            return base.Execute<bool>(() =>
            {
                using (var client = new HttpClient())
                {
                    var url = _urlBackEnd + "api/ConnectMyCar/SaveUuid";
                    var content = new StringContent(JsonConvert.SerializeObject(new
                    {
                        uuid = uuid,
                    }));
                    content.Headers.ContentType =
                        new MediaTypeWithQualityHeaderValue("application/json");
                    client.DefaultRequestHeaders.Authorization =
                        new AuthenticationHeaderValue("Bearer", token
                        );
                    return client.PostAsync(url, content).Result;
                }
            });
        }

        /// <summary>
        /// Reads up to 100 GPS points for a device after timestampAfter from the plain telemetry
        /// endpoint. Execute receives the response object itself.
        /// </summary>
        public string GetGpsDatas(string deviceId, string token, int timestampAfter)
        {
            return base.Execute<string>(() =>
            {
                using (var client = new HttpClient())
                {
                    var url = _urlBackEnd + "api/ConnectMyCar/GetTelemetrics";

                    string parameter = "deviceId=" + deviceId + "&type=be.connectedcar.interpreter.data.gpsdata.GpsData&after=" + timestampAfter + "&size=100";

                    var data = JsonConvert.SerializeObject(new
                    {
                        url = parameter
                    });

                    client.DefaultRequestHeaders.Authorization =
                        new AuthenticationHeaderValue("Bearer", token
                        );
                    var content = new StringContent(data);
                    content.Headers.ContentType =
                        new MediaTypeWithQualityHeaderValue("application/json");

                    var resultRequest = client.PostAsync(url, content).Result;
                    var returnContent = resultRequest.Content.ReadAsStringAsync().Result;
                    return resultRequest;
                }
            });
        }

        /// <summary>
        /// Turns a failed response into an exception and returns without reading the body when the
        /// status is a success. Error bodies are expected to be JSON shaped like SynevelError.
        /// </summary>
        public void ManageError(HttpResponseMessage response)    
        {
            if (!response.IsSuccessStatusCode)
            {
                // Like the sign-in path, this assumes the error body is a JSON SynevelError. A
                // non-JSON or empty body fails during deserialization or on the null check.
                var returnError = JsonConvert.DeserializeObject<SynevelError>(response.Content.ReadAsStringAsync().Result);
                // The access-denied exception type becomes UnauthorizedAccessException, so callers
                // can catch it apart from other failures.
                if (returnError.exceptionType == "be.connectedcar.zuul.exception.AccessDeniedException")
                {
                    throw new UnauthorizedAccessException();
                }

                // Any other failure becomes a plain Exception carrying the server's message.
                throw new Exception(returnError.message);
            }


        }




    }


}
