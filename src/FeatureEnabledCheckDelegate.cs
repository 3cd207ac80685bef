/*
 * Defines a callback shape that takes a feature name string, returns a bool and outputs a nullable
 * DateTime.
 */
using System;

namespace EvreNor
{
    public delegate bool FeatureEnabledCheckDelegate(string featureName, out DateTime? ExpiringDate);
}
