/*
 * Result of parsing a phone string. It holds the input and cleaned text, the number in several
 * output formats, a structured PhoneFormatMeta, a validation result and mobile or fixed-line
 * flags.
 */
using System;

namespace DorveNo.DataTransferObjects.DTO
{
    public class PhoneParsing
    {
        public String phoneOriginalString { get; set; }
        public String phoneString { get; set; }
        public String formatInternationnal { get; set; }
        public String formatE164 { get; set; }
        public String formatNational { get; set; }
        public String formatRFC3966 { get; set; }
        public String formatOSI { get; set; }
        /// <summary>
        /// String form, kept beside the structured phoneFormatMeta object.
        /// </summary>
        public String formatMeta { get; set; }
        public PhoneFormatMeta phoneFormatMeta { get; set; }
        public String formatOpera { get; set; }
        public String formatCtiToolBar { get; set; }
        public String phoneParserValidationEnum { get; set; }
        public Boolean mobile { get; set; }
        public Boolean fixedLine { get; set; }
        public String countryCode { get; set; }
    }
}
