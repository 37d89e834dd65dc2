/*
 * Links uploaded media file ids to a call, identified by device, app GUID, call id and Ciddos.
 */
using System;
using System.Collections.Generic;

namespace DorveNo.DataTransferObjects.DTO
{
    public class SmartCallMediaUploadInfo
    {
        public String DeviceId { get; set; }
        public String AppGuid { get; set; }
        public String SmartCallId { get; set; }
        public List<long> FileIds { get; set; }
        public String Ciddos { get; set; }
    }
}
