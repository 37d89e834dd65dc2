/*
 * A track-and-trace action for one cidDos, with its incident location, patrol count, event history
 * and a patrol.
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
    public class Action
    {
        public string cidDos { get; set; }
        public string cidSeqAction { get; set; }
        public string cidGar { get; set; }
        public string cidMoyen { get; set; }
        public string codStatutMtrAct { get; set; }
        public Location locationSinistre { get; set; }
        public int countPatrol { get; set; }
        public List<Event> events { get; set; }
        public Patrol patrol { get; set; }
    }
}
