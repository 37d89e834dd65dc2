using System.IO;

namespace DorveNo.Common.Extensions
{
    public static class StreamExtensions
    {
        /// <summary>
        /// All the bytes left in the stream.
        /// </summary>
        public static byte[] ReadToEnd(this Stream stream)
        {
            using (var memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                return memory.ToArray();
            }
        }
    }
}
