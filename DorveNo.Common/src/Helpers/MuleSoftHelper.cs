using System.Collections.Generic;
using DorveNo.DataTransferObjects.DTO.Mulesoft.Form.RequestForm;
using DorveNo.DataTransferObjects.DTO.Mulesoft.Form.ResponseForm;

namespace DorveNo.Common.Helpers
{
    /// <summary>
    /// Builds the form-check requests and reads their responses.
    /// </summary>
    public static class MuleSoftHelper
    {
        /// <summary>
        /// The environment marker of the form service's token.
        /// </summary>
        public static string formTenant = "_p_";

        public static MuleSoftFormsRequestDTO CreateForm()
        {
            return new MuleSoftFormsRequestDTO { forms = new List<MuleSoftFormRequest>() };
        }

        public static MuleSoftFormRequest CreateRequest(int formId, string language)
        {
            return new MuleSoftFormRequest { formId = formId, language = language, fields = new List<MuleSoftFieldsRequest>() };
        }

        public static MuleSoftFieldsRequest AddField(string fieldId, string type, string value, bool mandatory)
        {
            return new MuleSoftFieldsRequest { fieldId = fieldId, type = type, value = value, mandatory = mandatory ? 1 : 0 };
        }

        /// <summary>
        /// Writes the value the service returned (corrected or formatted) into each key of
        /// values that names one of its fields; a null response or value changes nothing.
        /// </summary>
        public static void PutCorrectValue(Dictionary<string, string> values, MuleSoftFormsResponseDTO response)
        {
            foreach (var field in Fields(response))
            {
                if (field.fieldId != null && field.value != null && values.ContainsKey(field.fieldId))
                    values[field.fieldId] = field.value;
            }
        }

        /// <summary>
        /// The error text (message, else messageError) of every field that has one, by field id;
        /// empty when all fields passed or the response is null.
        /// </summary>
        public static Dictionary<string, string> ConvertResponse(MuleSoftFormsResponseDTO response)
        {
            var errors = new Dictionary<string, string>();
            foreach (var field in Fields(response))
            {
                var text = string.IsNullOrEmpty(field.message) ? field.messageError : field.message;
                if (!string.IsNullOrEmpty(text))
                    errors[field.fieldId ?? string.Empty] = text;
            }
            return errors;
        }

        private static IEnumerable<MuleSoftFieldsResponse> Fields(MuleSoftFormsResponseDTO response)
        {
            if (response?.forms == null)
                yield break;
            foreach (var form in response.forms)
            {
                if (form?.fields == null)
                    continue;
                foreach (var field in form.fields)
                    yield return field;
            }
        }
    }

    /// <summary>
    /// Form ids of the form-check service.
    /// </summary>
    public enum MuleSoftModuleId
    {
        Profile = 1
    }
}
