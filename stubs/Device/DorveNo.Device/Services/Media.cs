// Stands in for the phone's image, video and share services (IResizeImage, IVideoUtils, IShareService). There is no
// image codec here: a picture is handed on at its size. A video lasts DORVENO_VIDEO_MS milliseconds (default 10000)
// and is its own thumbnail. Shared texts are recorded.
using System;
using System.IO;
using DorveNo.Common.Classes;
using DorveNo.Common.Services;

namespace DorveNo.Phone.Services
{
    public sealed class Media : IResizeImage, IVideoUtils, IShareService
    {
        public byte[] ResizeImageFromPath(string imagepath, float width, float height) => File.ReadAllBytes(imagepath);

        public byte[] ResizeImageByte(byte[] imageData, float width, float height)
        {
            Asked.Record($"resize image of {imageData?.Length ?? 0} bytes to {width}x{height}");
            return imageData;
        }

        public byte[] ResizeImageByte(byte[] imageData, Stream stream, float width, float height) => ResizeImageByte(imageData, width, height);

        public byte[] GetImageFromCacheOrWebAsByte(string url) => throw new NotSupportedException();

        public void AddImageToCache(string url) => throw new NotSupportedException();

        public MemoryInfo GetNativeMemoryInfo() => new MemoryInfo { NativeHeapSize = GC.GetTotalMemory(false) };

        public double GetVideoDuration(string videoPath) => double.Parse(Asked.Setting("DORVENO_VIDEO_MS", "10000"));

        public string GetVideoThumbnail(string videoPath) => videoPath;

        public void ShareText(string message) => Asked.Record("share " + message);
    }
}
