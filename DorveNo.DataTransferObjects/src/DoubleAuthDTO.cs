/*
 * Pairs a verification code with the user id it belongs to.
 */
using System;

namespace DorveNo.DataTransferObjects.DTO
{
    public class DoubleAuthDTO
    {
        public String Code { get; set; }
        public String UserId { get; set; }
    }
}
