// Stand-in for the maker's DentalConfig assembly, type DentalConfig.FeatureEnabledCheckDelegate (the licence check the host installs; nothing here answers it).
namespace DentalConfig;

public delegate bool FeatureEnabledCheckDelegate(string featureName, out DateTime? ExpiringDate);
