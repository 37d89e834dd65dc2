/*
 * Result of saving an opt-in: its uuid, the linked application and car uuids, and its creation
 * time.
 */
using System;

namespace DorveNo.DataTransferObjects.DTO.Synevel
{
    public class SynevelSaveOptinOutput
    {
        public string uuid { get; set; }
        public string applicationUuid { get; set; }
        public string carUuid { get; set; }
        public DateTime creationDate { get; set; }
    }
}
