/*
 * Single flag telling whether two-factor authentication is on.
 */
using System;

namespace DorveNo.DataTransferObjects.DTO
{
    public class TwoFactorAuthDTO
    {
        public Boolean IsTwoFactorAuthEnabled { get; set; }
    }
}
