/*
 * One form in a response, with an overall int result next to the per-field results.
 */
using System.Collections.Generic;

namespace DorveNo.DataTransferObjects.DTO.Mulesoft.Form.ResponseForm
{
    public class MuleSoftFormResponse
    {
        public int formId { get; set; }
        public int result { get; set; }
        public List<MuleSoftFieldsResponse> fields { get; set; }
    }
}
