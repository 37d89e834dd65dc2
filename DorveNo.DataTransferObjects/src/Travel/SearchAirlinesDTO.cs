/*
 * Pairs the searched text in ElementSearch with a list of AirlineDTO in Result.
 */
using System.Collections.Generic;

namespace DorveNo.DataTransferObjects.DTO.Travel
{
    public class SearchAirlinesDTO
    {
        public string ElementSearch { get; set; }
        public List<AirlineDTO> Result { get; set; }
    }
}
