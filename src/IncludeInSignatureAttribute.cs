/*
 * Marks members for signature calculation, tagged with a version type, a set of condition flags
 * and an evaluation mode; because AllowMultiple is set, one member can carry a separate entry for
 * each signature version.
 */
using System;

namespace EvreNor
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true, Inherited = true)]
    public class IncludeInSignatureAttribute : Attribute
    {
        [Flags]
        public enum ConditionFlags
        {
            None = 0,
            IgnoreIfSpecifiedExistsAndReturnsFalse = 1,
            IgnoreIfIsStringNullOrEmpty = 2,
            IgnoreIfNullableTypeIsNull = 4,
            IgnoreIfMinimumThicknessFilenameIsNullOrEmpty_ExceptForV3OrAbove = 8,
            IgnoreTypeAndSubtype_ExceptForV3OrAbove = 16,
            IncludeInSignatureButIgnoreInRequiredInfoSignatureCheck = 32,
            /// <summary>
            /// Bits 1, 2 and 4 combine to the value 7.
            /// </summary>
            Default = IgnoreIfSpecifiedExistsAndReturnsFalse | IgnoreIfIsStringNullOrEmpty | IgnoreIfNullableTypeIsNull,
            /// <summary>
            /// ~0 is -1, which sets every bit, including those with no name.
            /// </summary>
            All = ~None,
        }
        public enum EvaluationMode
        {
            Default = 0,
            AlwaysUseRootValue_ExceptForV3OrAbove = 1,
            UseRootKeywordFromXMLFile = 2,
            /// <summary>
            /// Only an alias of Default (0), not a separate mode.
            /// </summary>
            NormalValue = Default,
        }

        public Type SignatureVersion;

        public ConditionFlags Flags;

        public EvaluationMode Mode;

        public IncludeInSignatureAttribute(Type signatureVersion, ConditionFlags conditions = ConditionFlags.Default, EvaluationMode evaluationMode = EvaluationMode.Default)
        {
            this.SignatureVersion = signatureVersion;
            this.Flags = conditions;
            this.Mode = evaluationMode;
        }
    }
}
