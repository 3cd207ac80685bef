/*
 * Holds a list of strategy selection rules in a single container class.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using welnodor;

namespace EvreNor
{
  [GenerateXmlSerializerIncludeAttribute]
  public class StrategySelectionRuleset
  {
    /// <summary>
    /// Starts as an empty list; callers can replace it, since the field is public.
    /// </summary>
    public List<StrategySelectionRule> Rules=new List<StrategySelectionRule>();
  }
}
