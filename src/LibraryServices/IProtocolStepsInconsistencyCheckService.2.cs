using System;
using System.Collections.Generic;
using EvreNor.SurgicalGuide;

namespace EvreNor.LibraryServices
{
	/// <summary>
	/// Service which can be used to validate if the config file referenced protocol steps contain any inconsistencies.
	/// </summary>
	public interface IProtocolStepsInconsistencyCheckService
	{
		/// <summary>
		/// Check protocols steps for inconsistencies.
		/// </summary>
		/// <param name="protocolSteps">Protocol steps bo check for inconsistencies.</param>
		/// <param name="inconsistencyTypesToIgnore">Inconsistency types that should be ignored.</param>
		/// <returns>Retuns protocols steps inconsistency for found inconsistencies.</returns>
		IEnumerable<IProtocolStepsInconsistency> Check(IEnumerable<ProtocolStep> protocolSteps, IList<Type> inconsistencyTypesToIgnore = null);
	}
}
