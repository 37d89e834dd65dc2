/*
 * Declares one string per language, under the keys fr, nl and en.
 */
namespace DorveNo.Common.Classes
{
    public interface IWhiteLabelMultiLanguage{
        string fr { get; set; }
        string nl { get; set; }
        string en { get; set; }
    }
}
