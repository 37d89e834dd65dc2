/*
 * Holds a document's id, title and URL. ParentViewModel is JsonIgnore, so only those three are
 * serialized.
 */
using MobileFabric.Infrastructure.Classes;

namespace DorveNo.DataTransferObjects.DTO.Travel
{
    public class DocumentDTO
    {
        public long Id { get; set; }
        public string Title { get; set; }
        public string Url { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public BaseViewModel ParentViewModel { get; set; }
    }
}
