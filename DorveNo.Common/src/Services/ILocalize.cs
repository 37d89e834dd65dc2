/*
 * Platform hook that returns the current CultureInfo used for localization.
 */
using System.Globalization;
namespace DorveNo.Common.Services
{
	public interface ILocalize
  {
    CultureInfo GetCurrentCultureInfo();
  }
}
