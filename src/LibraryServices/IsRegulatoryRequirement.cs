/*
 * Marks a field with an implant library type and market, and optionally a condition naming a
 * public parameterless bool method of ImplantConfig; the constructor checks that name by
 * reflection when the attribute is instantiated, throwing ArgumentOutOfRangeException for any
 * other name. Several marks may sit on one field.
 */
using System;

namespace EvreNor.LibraryServices
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true, Inherited = true)]
    public class IsRegulatoryRequirement : Attribute
    {
        public IsRegulatoryRequirement(ImplantLibraryType libraryType, string market, string condition = null)
        {
            LibraryType = libraryType;
            Market      = market;
            // With no condition, validation is skipped and Condition stays null.
            if (condition is null)
                return;
            if (!MatchesConditionNameValidMethod(condition))
                throw new ArgumentOutOfRangeException(nameof(condition));
            Condition = condition;
        }

        public          ImplantLibraryType LibraryType { get; }
        public          string             Market      { get; }
        public          string?            Condition   { get; }

        private bool MatchesConditionNameValidMethod(string conditionName)
        {
            var methodInfo = typeof(ImplantConfig).GetMethod(conditionName);
            // Only public methods are found by this name lookup, so a private one fails the check.
            return methodInfo != null && methodInfo.ReturnType == typeof(bool) && methodInfo.GetParameters().Length == 0;
        }
    }
}
