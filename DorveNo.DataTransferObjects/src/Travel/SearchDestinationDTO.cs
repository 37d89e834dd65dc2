/*
 * Pairs the searched text in ElementSearch with a list of DestinationIso in Resutl.
 */
using System.Collections.Generic;

namespace DorveNo.DataTransferObjects.DTO.Travel
{
   public class SearchDestinationDTO
    {
        public string ElementSearch { get; set; }
        public List<DestinationIso> Resutl { get; set; }
    }
}
