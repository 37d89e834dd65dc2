/*
 * Contact section of WhiteLabelSettings: a title, a list of phone contacts and the call-page icon.
 */
using System.Collections.Generic;

namespace DorveNo.Common.Classes
{
    public class ContactPage
    {
        public MultiLangualText title { get; set; }

        public List<Contact> phones { get; set; }

        public Icon callPageIcon { get; set; }
    }
}
