/*
 * Brand and model found for a VIN, plus an integer ExceptionNumber.
 */
using MobileFabric.Infrastructure.Classes;
using Newtonsoft.Json;
using System;

namespace DorveNo.DataTransferObjects.DTO
{
    public class VINRequestResult
    {
        public Brand brand { get; set; }
        public Model model { get; set; }
        public Int32 ExceptionNumber { get; set; }
    }
}
