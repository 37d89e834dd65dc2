/*
 * Plain holder of three settable native-heap size values, each stored as a long.
 */
namespace DorveNo.Common.Classes
{
    public class MemoryInfo
    {
        public long NativeHeapSize { get; set; }

        public long NativeHeapAllocatedSize { get; set; }

        public long NativeHeapFreeSize { get; set; }
    }
}
