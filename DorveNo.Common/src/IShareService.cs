/*
 * Contract for handing a text message to the platform's share feature.
 */
using System;using System.Collections.Generic;using System.Text;namespace DorveNo.Common.Services
{
	public interface IShareService
	{
		void ShareText(string message);
	}
}
