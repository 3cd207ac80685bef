// Stand-in for the maker's DentalConfig assembly, type DentalConfig.TypeExtensions.RequirementsWitExtraValidationAttribute.
using System.Reflection;
using DentalConfig.GenericLibrary;

namespace DentalConfig.TypeExtensions;

// Requirements with an extra check. The check is a public static method returning a ValidateResult, named by
// extraValidationFullyQualifiedClassName: "Namespace.Class.Method", or only "Method" of the validator type the validation passes.
// Its parameters are filled by type: a PropertyInfo gets the annotated property, a parameter the member value fits gets the
// value, any other gets the annotated object.
public partial class RequirementsWitExtraValidationAttribute : RequirementsAttribute
{
    public RequirementsWitExtraValidationAttribute(bool mandatory = true, string extraValidationFullyQualifiedClassName = null, bool extraValidationIsGeneralizable = false)
        : base(mandatory)
    {
        ExtraValidationFullyQualifiedClassName = extraValidationFullyQualifiedClassName;
        ExtraValidationIsGeneralizable = extraValidationIsGeneralizable;
    }

    private string ExtraValidationFullyQualifiedClassName { get; }
    private bool ExtraValidationIsGeneralizable { get; }

    public virtual void ValidateAnnotatedProperty(PropertyInfo property, object source, Type validatorType, ReflectionCache rcache, ref ValidateResult result)
    {
        var method = FindMethod(validatorType, rcache ?? new ReflectionCache());
        if (method == null)
            throw new MissingMethodException(validatorType?.FullName, ExtraValidationFullyQualifiedClassName);
        var value = property?.GetValue(source);
        var arguments = method.GetParameters().Select(p =>
            p.ParameterType == typeof(PropertyInfo) ? property
            : value != null && p.ParameterType.IsInstanceOfType(value) ? value
            : (object)source).ToArray();
        if (method.Invoke(null, arguments) is ValidateResult extra)
            result = (result ?? new ValidateResult()) + extra;
    }

    private MethodInfo FindMethod(Type validatorType, ReflectionCache rcache)
    {
        var name = ExtraValidationFullyQualifiedClassName;
        if (string.IsNullOrEmpty(name))
            return null;
        var dot = name.LastIndexOf('.');
        if (dot < 0)
            return rcache.GetMethod(validatorType, name, BindingFlags.Public | BindingFlags.Static);
        var typeName = name.Substring(0, dot);
        var type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(typeName, false)).FirstOrDefault(t => t != null);
        return type == null ? null : rcache.GetMethod(type, name.Substring(dot + 1), BindingFlags.Public | BindingFlags.Static);
    }
}
