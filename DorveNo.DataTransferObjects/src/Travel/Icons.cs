/*
 * Pairs an icon Type string with a count, Nb. Dashboard.IconsTransport holds a collection of
 * these.
 */
using System;

namespace DorveNo.DataTransferObjects.DTO.Travel
{
    public class Icons
    {
        public string Type { get; set; }
        public int Nb { get; set; }
    }
}
