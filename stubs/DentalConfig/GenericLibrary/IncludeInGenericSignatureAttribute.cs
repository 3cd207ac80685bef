// Stand-in for the maker's DentalConfig assembly, type DentalConfig.GenericLibrary.IncludeInGenericSignatureAttribute.
namespace DentalConfig.GenericLibrary;

// Marks a member (or, on a class, the minimum generic signature version of a library type) as part of the generic info signature.
[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Class | AttributeTargets.Struct, AllowMultiple = false, Inherited = true)]
public partial class IncludeInGenericSignatureAttribute : Attribute
{
    public IncludeInGenericSignatureAttribute(uint signatureVersion = 0, ConditionFlags conditions = ConditionFlags.Always, EvaluationMode evaluationMode = EvaluationMode.NormalValue,
        bool generateSignatureForExport = false, bool conditionsAreGeneralizable = false)
    {
        SignatureVersion = signatureVersion;
        Flags = conditions;
        Mode = evaluationMode;
        GenerateSignatureForExport = generateSignatureForExport;
        ConditionsAreGeneralizable = conditionsAreGeneralizable;
        IncludedParts = Includes.All;
    }

    public IncludeInGenericSignatureAttribute(Includes includedParts)
        : this()
    {
        IncludedParts = includedParts;
    }

    // 0 stands for "since the first version".
    public uint SignatureVersion { get; }
    public ConditionFlags Flags { get; }
    public EvaluationMode Mode { get; }
    private bool GenerateSignatureForExport { get; }
    private bool ConditionsAreGeneralizable { get; }
    private Includes IncludedParts { get; }

    // Lowest signature version that takes the member: members marked 0 or 1 belong to every version.
    public uint EffectiveVersion => SignatureVersion == 0 ? 1u : SignatureVersion;

    [Flags]
    public enum Includes
    {
        None = 0,
        Orientation = 1,
        Dimension = 2,
        Other = 4,
        All = Orientation | Dimension | Other,
    }
}
