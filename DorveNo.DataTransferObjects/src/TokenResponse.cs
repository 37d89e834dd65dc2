/*
 * Access token and its token type from a token endpoint.
 */
using System;

namespace DorveNo.DataTransferObjects.DTO
{
    public class TokenResponse
    {
        public String access_token { get; set; }
        public String token_type { get; set; }//Bearer
    }
}
