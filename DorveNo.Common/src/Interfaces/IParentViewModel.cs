/*
 * Lets a view model hold a settable reference to its parent BaseViewModel.
 */
using MobileFabric.Infrastructure.Classes;
namespace DorveNo.Common.Interfaces
{
	public interface IParentViewModel
	{
		BaseViewModel ParentViewModel { get; set; }
	}

}
