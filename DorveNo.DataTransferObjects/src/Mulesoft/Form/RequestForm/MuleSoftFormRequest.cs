/*
 * One form in a request, with its numeric id, a language and its list of fields.
 */
using System.Collections.Generic;

namespace DorveNo.DataTransferObjects.DTO.Mulesoft.Form.RequestForm
{
    public class MuleSoftFormRequest
    {
        public int formId { get; set; }
        public string language { get; set; }
        public List<MuleSoftFieldsRequest> fields { get; set; }
    }
}
