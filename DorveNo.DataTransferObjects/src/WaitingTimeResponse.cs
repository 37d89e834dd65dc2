/*
 * Waiting queue for an app GUID; each queue entry holds call and callback as strings.
 */
using System.Collections.Generic;

namespace DorveNo.DataTransferObjects.DTO
{
    public class WaitingTimeResponse
    {
        public string AppGUID { get; set; }

        public List<WaitingTimeCall> Queue { get; set; }

    }

    public class WaitingTimeCall
    {
        public string call { get; set; }
        public string callback { get; set; }
    }
}
