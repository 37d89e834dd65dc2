/*
 * Contract to request biometric authentication, with a settable Initialized flag.
 */
using System;using System.Threading.Tasks;
namespace DorveNo.Common.Services
{
	public interface IBiometricServices
	{
		bool Initialized { get; set; }
		void AskBiometric();
	}
}
