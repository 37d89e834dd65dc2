/*
 * Groups three settable parts, embedded data, links and page, into one object.
 */
using Newtonsoft.Json;

namespace DorveNo.DataTransferObjects.DTO.Synevel
{
    public class SynevelObject
    {
        /// <summary>
        /// Newtonsoft's default settings use these underscore-prefixed names as JSON keys
        /// unchanged.
        /// </summary>
        public SynevelData _embedded { get; set; }
        public SynevelLinks _links { get; set; }
        public SynevelPage page { get; set; }
    }
}
