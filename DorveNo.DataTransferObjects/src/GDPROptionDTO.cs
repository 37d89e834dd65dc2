/*
 * One consent option: its code, whether it was accepted and a preferred channel.
 */
using System;

namespace DorveNo.DataTransferObjects.DTO
{
    public class GDPROptionDTO
    {
        public string Code { get; set; }
        public bool IsAccepted { get; set; }
        public String PreferedChannel { get; set; }
    }
}
