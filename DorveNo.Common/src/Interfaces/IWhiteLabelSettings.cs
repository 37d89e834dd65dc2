/*
 * White-label skin contract: the current identifier and settings, ChangeSkin to swap them, a
 * ResourcesReady event with its flag, and a biometric-result event with its raiser.
 */
using System;using DorveNo.Common.Classes;using DorveNo.Common.Enums;

namespace DorveNo.Common.Interfaces
{
	public interface IWhiteLabelSettings
	{
		event EventHandler ResourcesReady;
		bool AreResourcesReady { get; set; }
		WhiteLabelIdentifiers WhiteLabelIdentifier { get; set; }
		WhiteLabelSettings WhiteLabelSettings { get; set; }
		void ChangeSkin(WhiteLabelSettings settings);

		event EventHandler BioMetricAnalyseDone;

		void RaiseBioMetricAnalyseDone(bool result);

	}
}
