/*
 * Declares four read-write string properties: x1, x15, x2 and x3.
 */
namespace DorveNo.Common.Classes
{
    public interface IWhiteLabelMultiResolution
    {
        string x1 { get; set; }
        string x15 { get; set; }
        string x2 { get; set; }
        string x3 { get; set; }
    }
}
