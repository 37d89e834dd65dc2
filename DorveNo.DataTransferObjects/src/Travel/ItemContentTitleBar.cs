/*
 * Holds a title bar item's selected state, its Number, and a move-translation flag as plain
 * auto-properties.
 */
using System;

namespace DorveNo.DataTransferObjects.DTO.Travel
{
   public class ItemContentTitleBar
    {
        public Boolean IsSelected { get; set; }
        public int Number { get; set; }

        public Boolean IsMoveTranslation { get; set; }
        
    }
}
