/*
 * Saved call request. Its snake_case names such as deaf_mute are the property names as written,
 * and deaf_mute defaults to false.
 */
using System;

namespace DorveNo.DataTransferObjects.DTO
{
    public class SmartCallSaving
    {
        public string AppGUID { get; set; }
        public string Phone { get; set; }
        public String reason { get; set; }
        public String business_id { get; set; }
        public String language { get; set; }
        public String call_context { get; set; }
        public bool deaf_mute { get; set; } = false;
    }
}
