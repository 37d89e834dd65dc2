/*
 * Advices holds the advice screen's configuration: a title, a next-button label and a list of
 * AdviceItem entries, each pairing an Icon with a MultiLangualText and a _lastUpdate string.
 */
using MobileFabric.UI;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using DorveNo.DataTransferObjects.DTO;

namespace DorveNo.Common.Classes
{
	#region Advices

	public class Advices
	{
		public MultiLangualText title { get; set; }
		public MultiLangualText nextButton { get; set; }
		public List<AdviceItem> adviceitem { get; set; }
	}

	public class AdviceItem
	{
		public string _lastUpdate { get; set; }
		public Icon icon { get; set; }
		public MultiLangualText text { get; set; }
	}

	#endregion
}
