/*
 * Holds a position either as nullable x and y or as a type string with a coordinates list.
 */
namespace DorveNo.DataTransferObjects.DTO.Synevel
{
    using System.Collections.Generic;

    public class SynevelPosition
    {
        public double? x { get; set; }

        public double? y { get; set; }

        public string type { get; set; }

        public List<double> coordinates { get; set; }
    }
}
