/*
 * Declares a check that yields inconsistencies for a sequence of protocol steps; the list of types
 * to ignore defaults to null.
 */
using EvreNor.SurgicalGuide;
using System;
using System.Collections.Generic;

namespace EvreNor.LibraryServices;

public interface IProtocolStepsInconsistencyCheckService
{
    IEnumerable<IProtocolStepsInconsistency> Check(IEnumerable<ProtocolStep> protocolSteps, IList<Type> inconsistencyTypesToIgnore = null);
}
