/*
 * Three-state switch for the hard direct cut: Prohibited (-1), Default (0) or Enabled (1).
 */
namespace EvreNor;

public enum AdaptToGingivaHardDirectCutMode
{
    Prohibited = -1,
    Default = 0,
    Enabled = 1,
}
