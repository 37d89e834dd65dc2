using System.Collections.Generic;

namespace DorveNo.DataTransferObjects.DTO
{
    /// <summary>
    /// The parts of a Google geocoding answer that are read: the address components of each result.
    /// </summary>
    public class GoogleResults
    {
        public List<GoogleResult> results { get; set; }
    }

    public class GoogleResult
    {
        public List<AddressComponent> address_components { get; set; }
    }

    public class AddressComponent
    {
        public string short_name { get; set; }
    }
}
