/*
 * Describes one picture or other media item for assistance. Its raw bytes, path, name and URI go
 * to JSON, while the UI image sources stay out of it.
 */
using MobileFabric.Infrastructure.Classes;
using Newtonsoft.Json;
using System;
using Xamarin.Forms;

namespace DorveNo.DataTransferObjects.DTO
{
    public class AssistanceMedia
    {
        public long Id { get; set; }
        public Boolean IsPicture { get; set; }
        public String Path { get; set; }
        public String Name { get; set; }

        [JsonIgnore]
        public ImageSource SourcePreview { get; set; }

        [JsonIgnore]
        public ImageSource SourcePreviewHD { get; set; }

        [JsonIgnore]
        public ImageSource Source { get; set; }
        public byte[] Data { get; set; }
        public String Uri { get; set; }


        /// <summary>
        /// Ignored by JSON, so it is false after deserialization until code sets it.
        /// </summary>
        [JsonIgnore]
        public Boolean MustCreateImage { get; set; }
    }
}
