// Stand-in for the maker's DentalConfig assembly, type DentalConfig.IsNonPhysicalPartAttribute.
namespace DentalConfig;

// The mesh named by the member is no physical part (e.g. a support geometry); it needs no part info.
[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
public partial class IsNonPhysicalPartAttribute : Attribute
{
    public static bool IsDefined(Type type, string memberName)
    {
        if (type == null || string.IsNullOrEmpty(memberName))
            return false;
        var member = (System.Reflection.MemberInfo)type.GetProperty(memberName, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance)
            ?? type.GetField(memberName, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
        return member != null && Attribute.IsDefined(member, typeof(IsNonPhysicalPartAttribute), true);
    }
}
