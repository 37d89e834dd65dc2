/*
 * Top-level response body that holds the list of form responses.
 */
using System.Collections.Generic;

namespace DorveNo.DataTransferObjects.DTO.Mulesoft.Form.ResponseForm
{
    public class MuleSoftFormsResponseDTO
    {
        public List<MuleSoftFormResponse>  forms { get; set; }
    }
}
