/*
 * Lists the field type codes as static strings in a class rather than as an enum. Member names and
 * values differ in places: AlphaNumber is "alphaNum" and Number is "numeric". Compare against the
 * value, not the member name.
 */
using System;

namespace DorveNo.DataTransferObjects.DTO.Mulesoft.Form.Enum
{
    public static class MuleSoftTypes
    {
        public static string FirstName = "firstName";
        public static string LastName = "lastName";
        public static string Email = "email";
        public static string FixPhone = "fixPhone";
        public static string MobilePhone = "mobilePhone";
        public static string BirthDate = "birthDate";
        public static string PostalNumber = "postalNumber";
        public static string PostalBox = "postalBox";
        public static string PostalStreet = "postalStreet";
        public static string PostalZip = "postalZip";
        public static string PostalCity = "postalCity";
        public static string Vat = "vat";
        public static string Alpha = "alpha";
        public static string AlphaNumber = "alphaNum";
        public static string Number = "numeric";
        public static string Password = "password";
    }
}
