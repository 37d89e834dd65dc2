/*
 * Resizes images from a path, bytes or a stream to a width and height, gets image bytes from cache
 * or web, and reports native memory.
 */
using System.IO;using DorveNo.Common.Classes;
namespace DorveNo.Common.Services
{
	public interface IResizeImage
	{
		byte[] ResizeImageFromPath(string imagepath, float width, float height);
		byte[] ResizeImageByte(byte[] imageData, float width, float height);
		byte[] ResizeImageByte(byte[] imageData, Stream stream, float width, float height);
		byte[] GetImageFromCacheOrWebAsByte(string url);
		void AddImageToCache(string url);
		MemoryInfo GetNativeMemoryInfo();
	}
}
