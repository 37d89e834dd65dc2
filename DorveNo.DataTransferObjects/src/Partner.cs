/*
 * Pairs a record Id with a separate PartnerId, both 32-bit integers.
 */
using MobileFabric.Infrastructure.Classes;
using Newtonsoft.Json;
using System;

namespace DorveNo.DataTransferObjects.DTO
{
    public class Partner
    {
        public Int32 Id { get; set; }
        public Int32 PartnerId { get; set; }
    }
}
