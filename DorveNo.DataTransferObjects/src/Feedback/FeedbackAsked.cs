/*
 * Records whether the user has been asked for feedback, and at what time.
 */
using System;

namespace DorveNo.DataTransferObjects.DTO.Feedback
{
    public class FeedbackAsked
    {
        public DateTime TimeFeedbackAsked { get; set; }
        public bool IsFeedbackAsked { get; set; }
    }
}
