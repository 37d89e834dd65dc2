using Newtonsoft.Json;

namespace DorveNo.DataTransferObjects.DTO.Synevel
{
    public class SynevelObject
    {
        /// <summary>
        /// SynevelData, SynevelLinks and SynevelPage are not defined in these files.
        /// </summary>
        public SynevelData _embedded { get; set; }
        public SynevelLinks _links { get; set; }
        public SynevelPage page { get; set; }
    }
}
