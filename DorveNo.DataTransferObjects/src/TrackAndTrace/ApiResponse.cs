/*
 * Top-level track-and-trace response that holds the list of actions.
 */
using System;
using System.Collections.Generic;

namespace DorveNo.DataTransferObjects.DTO.TrackAndTrace
{
    /*
     * 
     * From TNT WS
     * 
     * */
    public class ApiResponse
    {
        public List<Action> Actions { get; set; }
    }
}
