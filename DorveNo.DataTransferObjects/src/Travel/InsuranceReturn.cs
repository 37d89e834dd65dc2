/*
 * Wraps a list of Insurance offers in TopInsurance together with one FreeText string.
 */
using System.Collections.Generic;

namespace DorveNo.DataTransferObjects.DTO.Travel
{
    public class InsuranceReturn
    {
        public List<Insurance> TopInsurance { get; set; }
        public string FreeText { get; set; }
    }
}
