/*
 * Fetches country lists and per-country travel details from the back end's infosCountry endpoints.
 * Each method builds a URL from _url plus a route and a language, then issues a blocking GET on
 * its own HttpClient. The response goes to Execute, whose type argument sets the collection or
 * object that is returned.
 */
using MobileFabric.Communication.Classes;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Net.Http.Headers;
using DorveNo.DataTransferObjects.DTO.Travel;
using DorveNo.DataTransferObjects.DTO.Travel.Hozint;
using DorveNo.Common.Settings;

namespace DorveNo.ServiceAgents.CountryInfoPage
{
    public class CountryInfoPageAgent : BaseServiceAgent
    {
        private string _url = "https://backend.example/api/infosCountry/";

        public CountryInfoPageAgent(HttpClient httpClient) : base(httpClient)
        {
        }

        public ObservableCollection<Country> GetCountries(int lang)
        {
            return Execute<ObservableCollection<Country>>(() =>
            {
                using (var httpClient = new HttpClient())
                {
                    // Any lang outside 0 to 2 is reset to 0, so lang 7 becomes 0 here. Any value
                    // that matches neither Languages.nl nor Languages.fr keeps the default "en".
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

                    // This is 35 minutes, because TimeSpan's three arguments are hours, minutes
                    // and seconds.
                    httpClient.Timeout = new System.TimeSpan(0, 35, 0);
                    var url = _url + "getCountries/" + language;
                    return httpClient.GetAsync(url).Result;
                }
            });
        }

        public ObservableCollection<TravelDetail> GetAllDetails(int lang)
        {
            return Execute<ObservableCollection<TravelDetail>>(() =>
            {
                using (var httpClient = new HttpClient())
                {
                httpClient.Timeout = new System.TimeSpan(0, 35, 0);
                    // Unlike GetCountries, lang goes into the path as its number without a range
                    // check, giving for example GetAllCountriesInfo/1.
                    var url = _url + "GetAllCountriesInfo/" + lang;
                    return httpClient.GetAsync(url).Result;
                }
            });
        }

        public TravelDetail GetDetails(string country, int lang)
        {
            return Execute<TravelDetail>(() =>
            {
                using (var httpClient = new HttpClient())
                {

                    // No timeout is set here, so the client's default applies. country is inserted
                    // as given, producing GetCountriesInfo/{country}/{lang}.
                    var url = _url + "GetCountriesInfo/" + country+"/"+lang;
                    return httpClient.GetAsync(url).Result;
                }
            });
        }
    }
}
