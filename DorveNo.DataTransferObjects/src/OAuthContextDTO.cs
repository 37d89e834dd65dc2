/*
 * OAuth error code and description fields, named in snake_case as written.
 */
using System;

namespace DorveNo.DataTransferObjects.DTO
{
    public class OAuthContextDTO
    {
        public String error { get; set; }

        public String error_description { get; set; }
    }
}
