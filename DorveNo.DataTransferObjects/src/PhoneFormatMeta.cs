/*
 * Country code, number and prefix parts of a parsed phone number.
 */
using System;

namespace DorveNo.DataTransferObjects.DTO
{
    public class PhoneFormatMeta
    {
        public String countryCode{ get; set; }
        public String number{ get; set; }
        public String prefix{ get; set; }

    }
}
