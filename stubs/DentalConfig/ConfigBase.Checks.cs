// Stand-in for the maker's DentalConfig assembly: ConfigBase's licence feature and access checks. They only hand on to the
// delegates the host installs; with none installed every feature counts as not enabled and the access check fails.
namespace DentalConfig;

public partial class ConfigBase
{
    public static FeatureEnabledCheckDelegate FeatureEnabledCheckDelegate = null;

    // Periodic access check of the host; null when the user cancelled it.
    public static Func<bool?> DAccessCheckTimerTriggerDelegate = null;

    public static bool IsFeatureEnabled(string featureName) => IsFeatureEnabled(featureName, out _);

    public static bool IsFeatureEnabled(string featureName, out DateTime? expiringDate)
    {
        expiringDate = null;
        var check = FeatureEnabledCheckDelegate;
        return check != null && check(featureName, out expiringDate);
    }

    public static bool? DAccessCheckTimerTrigger()
    {
        var check = DAccessCheckTimerTriggerDelegate;
        if (check == null)
            throw new InvalidProgramException("DAccessCheckTimerTriggerDelegate missing");
        return check();
    }
}
