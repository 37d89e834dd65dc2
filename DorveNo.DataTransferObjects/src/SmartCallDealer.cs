/*
 * Dealer name with a postal address split into street, number, box, zip code and city, all
 * strings.
 */
using System;

namespace DorveNo.DataTransferObjects.DTO
{
    public class SmartCallDealer
    {
        public String name { get; set; }
        public PostalAddress address { get; set; }

    }

    public class PostalAddress
    {
        public String id { get; set; }
        public String street { get; set; }
        public String number { get; set; }
        public String box { get; set; }
        public String zipCode { get; set; }
        public String city { get; set; }

    }
}
