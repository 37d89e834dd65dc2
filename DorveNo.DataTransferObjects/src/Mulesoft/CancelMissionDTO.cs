/*
 * Describes the cancellation of a mission for one cid_dos, with a list of messages that each have
 * a title, text and codeFollowup.
 */
using System.Collections.Generic;

namespace DorveNo.DataTransferObjects.DTO.Mulesoft
{
    public class CancelMissionDTO
    {
        public string cid_dos { get; set; }
        public List<MessageCancelMission> messages { get; set; }
    }

    public class MessageCancelMission
    {
        public string title { get; set; }
        public string text { get; set; }
        public string codeFollowup { get; set; }
    }
}
