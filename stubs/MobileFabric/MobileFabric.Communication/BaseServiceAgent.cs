// Stands in for the framework's service-agent base: runs a request and unwraps the backend's result envelope
// {ServiceResultData, ServiceResultMessage, ServiceResultCode}; a 401 becomes UnauthorizedAccessException, other
// failures ServiceException.
using System;
using System.Dynamic;
using System.Net;
using System.Net.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MobileFabric.Communication.Classes
{
    public abstract class BaseServiceAgent : IDisposable
    {
        private readonly HttpClient _httpClient;

        // The shared client is kept but never disposed here; the agents' requests use their own clients.
        protected BaseServiceAgent(HttpClient httpClient)
        {
            _httpClient = httpClient;
        }

        // The result converts to whatever type the caller returns it as.
        protected dynamic Execute(Func<HttpResponseMessage> request)
        {
            return new ServiceResultValue(ReadPayload(request()));
        }

        protected T Execute<T>(Func<HttpResponseMessage> request)
        {
            return ToObject<T>(ReadPayload(request()));
        }

        // The request gives the raw body, read as T without an envelope; an empty body gives default(T).
        protected T ExecuteWithoutServiceResult<T>(Func<string> request)
        {
            string body = request();
            if (string.IsNullOrEmpty(body))
                return default(T);
            if (typeof(T) == typeof(string) && !LooksLikeJson(body))
                return (T)(object)body;
            return JsonConvert.DeserializeObject<T>(body);
        }

        public void Dispose()
        {
        }

        private static bool LooksLikeJson(string s)
        {
            s = s.TrimStart();
            return s.StartsWith("{") || s.StartsWith("[") || s.StartsWith("\"");
        }

        private static JToken ReadPayload(HttpResponseMessage response)
        {
            string body = response.Content == null ? null : response.Content.ReadAsStringAsync().Result;
            JObject envelope = null;
            JToken parsed = null;
            if (!string.IsNullOrWhiteSpace(body))
            {
                try
                {
                    parsed = JToken.Parse(body);
                    envelope = parsed as JObject;
                    if (envelope != null && envelope.Property("ServiceResultData") == null && envelope.Property("ServiceResultCode") == null)
                        envelope = null;
                }
                catch (JsonException)
                {
                    parsed = new JValue(body);
                }
            }

            if (response.StatusCode == HttpStatusCode.Unauthorized)
                throw new UnauthorizedAccessException((string)envelope?["ServiceResultMessage"] ?? "Unauthorized");
            if (!response.IsSuccessStatusCode)
            {
                if (envelope != null)
                    throw new ServiceException((string)envelope["ServiceResultMessage"], (string)envelope["ServiceResultCode"], null);
                string code = ((int)response.StatusCode).ToString();
                throw new ServiceException(response.ReasonPhrase, code, null);
            }

            return envelope != null ? envelope["ServiceResultData"] : parsed;
        }

        internal static T ToObject<T>(JToken token)
        {
            return token == null || token.Type == JTokenType.Null ? default(T) : token.ToObject<T>();
        }

        private sealed class ServiceResultValue : DynamicObject
        {
            private readonly JToken _token;

            public ServiceResultValue(JToken token)
            {
                _token = token;
            }

            public override bool TryConvert(ConvertBinder binder, out object result)
            {
                if (_token == null || _token.Type == JTokenType.Null)
                    result = binder.Type.IsValueType ? Activator.CreateInstance(binder.Type) : null;
                else
                    result = _token.ToObject(binder.Type);
                return true;
            }
        }
    }
}
