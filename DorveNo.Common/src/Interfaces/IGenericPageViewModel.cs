/*
 * Contract for view models that expose a settable DisplayDorveNosCommand command.
 */
using System.Windows.Input;

namespace DorveNo.Common.Interfaces
{
	public interface IGenericPageViewModel
	{
		ICommand DisplayDorveNosCommand { get; set; }
	}
}
