/*
 * Supported language codes plus SystemDefault; Dutch and French share the values of nl and fr.
 */
namespace DorveNo.Common.Settings
{
	public enum Languages
	{
		en,
		nl,
		fr,
		SystemDefault,
		Dutch = nl,
		French = fr
	}
}
