/*
 * Fetches country survival guides from a remote API in one of three languages. Each public method
 * clamps the language number, maps it to a two-letter code, builds a GET URL from _url and sends
 * it through a new HttpClient inside a lambda given to the base class's Execute. The injected
 * HttpClient is only passed on to the base.
 */
using MobileFabric.Communication.Classes;
using System;
using System.Collections.ObjectModel;
using System.Net.Http;
using DorveNo.DataTransferObjects.DTO.Travel.Hozint;
using DorveNo.Common.Settings;

namespace DorveNo.ServiceAgents.SurvivalGuides
{
    /// <summary>
    /// Agent for country survival guides; these calls send no bearer token.
    /// </summary>
    public class SurvivalGuidesAgent : BaseServiceAgent
    {
        /// <summary>
        /// Ends in a slash, so each method appends its path segment directly.
        /// </summary>
        private string _url = "https://api-server.example/api/SurvivalGuides/";
        public SurvivalGuidesAgent(HttpClient httpClient) : base(httpClient)
        {
        }
        /// <summary>
        /// lang selects the guide language: 0 English, 1 Dutch, 2 French.
        /// </summary>
        public ObservableCollection<SurvivalGuide> GetSurvivalGuides(string country, int lang)
        {
            // The lambda returns the raw response; whatever Execute returns is this method's
            // result.
            return Execute(() =>
            {
                // A new client per call keeps the default 100-second timeout and is disposed when
                // the lambda returns.
                using (HttpClient client = new HttpClient())
                {
                    // Any other value falls back to English, e.g. lang 5 gives "en".
                    if (lang < 0 || lang > 2)
                    {
                        lang = 0;
                    }
                    // Any value not equal to Languages.nl or Languages.fr keeps "en".
                    string language = "en";
                    switch (lang)
                    {
                        case (int)Languages.nl:
                            language = "nl";
                            break;
                        case (int)Languages.fr:
                            language = "fr";
                            break;
                    }

                    // Country "BE" with French selected gives _url + "getSurvivalGuides/BE/fr";
                    // country is inserted as given.
                    var url = _url + "getSurvivalGuides/" + country + "/" + language;
                    // .Result blocks the calling thread until the reply arrives.
                    var response = client.GetAsync(url).Result;
                    return response;
                }
            });
        }
        /// <summary>
        /// Same language mapping as GetSurvivalGuides, for every country at once; 35-minute timeout
        /// for the larger reply.
        /// </summary>
        public ObservableCollection<SurvivalGuide> GetAllSurvivalGuides(int lang)
        {
            return Execute(() =>
            {
                using (HttpClient client = new HttpClient())
                {
                    // Set before any request, since HttpClient refuses timeout changes after its
                    // first send.
                    client.Timeout = new TimeSpan(0, 35, 0);
                    if (lang < 0 || lang > 2)
                    {
                        lang = 0;
                    }
                    string language = "en";
                    switch (lang)
                    {
                        case (int)Languages.nl:
                            language = "nl";
                            break;
                        case (int)Languages.fr:
                            language = "fr";
                            break;
                    }

                    // No country segment here; Dutch gives _url + "getAllSurvivalGuides/nl".
                    var url = _url + "getAllSurvivalGuides/" + language;
                    var response = client.GetAsync(url).Result;
                    return response;
                }
            });
        }
    }
}
