/*
 * Contract for an asynchronous scan that yields its result as a string.
 */
using System.Threading.Tasks;
namespace DorveNo.Common.Services
{
	public interface IScan
	{
		Task<string> ScanAsync();
	}
}
