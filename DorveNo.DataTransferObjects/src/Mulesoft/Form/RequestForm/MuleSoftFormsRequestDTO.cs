/*
 * Top-level request body that holds the list of forms.
 */
using System.Collections.Generic;

namespace DorveNo.DataTransferObjects.DTO.Mulesoft.Form.RequestForm
{
    public class MuleSoftFormsRequestDTO
    {
        public List<MuleSoftFormRequest> forms { get; set; }
    }
}
