/*
 * Holds one DeepLinkingDTO in a public static field; it is shared process-wide and null until
 * assigned.
 */
using DorveNo.DataTransferObjects.DTO;

namespace DorveNo.Common.Helpers
{
    public static class ContextHelper
    {
        public static DeepLinkingDTO deepLinking;
    }
}
