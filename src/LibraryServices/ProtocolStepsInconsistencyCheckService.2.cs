/*
 * Checks a set of protocol steps for inconsistencies and returns at most one inconsistency object
 * per kind. Check hands the steps to CollectIssues, which walks chronology places from 1 to the
 * highest place and fills one Issues struct, passed by ref through the per-step checks.
 * ConvertIssuesToInconsistencies then runs the static converter table over the filled struct,
 * skipping any type the caller asked to ignore. Kit keywords come from the text before the first
 * colon of a step's first non-blank identifier. Each non-blank tool identifier is looked up
 * through LibraryIdentifierService to find components missing from the library folder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using EvreNor.SurgicalGuide;
using EnumerableExtensions;

namespace EvreNor.LibraryServices
{
    public class ProtocolStepsInconsistencyCheckService : IProtocolStepsInconsistencyCheckService
    {
        /// <summary>
        /// Defaults to a fresh service, and the internal setter lets code in the same assembly swap
        /// it before Check runs. CanBeFoundInLibraryFolder is called once for every non-blank
        /// identifier of every step visited.
        /// </summary>
        internal ILibraryIdentifierService LibraryIdentifierService { get; set; } = new LibraryIdentifierService();

        /// <summary>
        /// If IsNullOrEmpty reports the input, the result is an empty list. This early return also
        /// keeps Max in InitializeIssues from running on an empty sequence, which would throw. The
        /// sequence is enumerated several times during initialization and once per place, so a
        /// lazily computed sequence is re-run each time.
        /// </summary>
        public IEnumerable<IProtocolStepsInconsistency> Check(
            IEnumerable<ProtocolStep> protocolSteps,
            IList<Type>? inconsistencyTypesToIgnore = null)
        {
            if (protocolSteps.IsNullOrEmpty())
                return new List<IProtocolStepsInconsistency>();

            inconsistencyTypesToIgnore ??= new List<Type>();

            Issues issues = CollectIssues(protocolSteps);

            return ConvertIssuesToInconsistencies(issues, inconsistencyTypesToIgnore);
        }

        /// <summary>
        /// Each key is both the inconsistency type that its converter produces and the value
        /// matched against the caller's ignore list. HasDifferentKits fires only at two or more
        /// distinct keywords; the set uses the default case-sensitive string comparer, so "Alpha"
        /// and "alpha" count as two kits.
        /// </summary>
        private static readonly Dictionary<Type, IssueToInconsistencyConverter>
            _issueToInconsistencyConverters = new()
            {
                {
                    typeof(HasStepWithoutAnyPlaceInChronology), new IssueToInconsistencyConverter
                    {
                        IsThereAnIssue = i => i.StepsWithoutPlaceInChronology.Any(),
                        ConvertIssueToInconsistency = i => new HasStepWithoutAnyPlaceInChronology(i.StepsWithoutPlaceInChronology)
                    }
                },
                {
                    typeof(HasStepWithDuplicatePlaceInChronology), new IssueToInconsistencyConverter
                    {
                        IsThereAnIssue = i => i.StepsWithDuplicatePlaceInChronology.Any(),
                        ConvertIssueToInconsistency = i => new HasStepWithDuplicatePlaceInChronology(i.StepsWithDuplicatePlaceInChronology)
                    }
                },
                {
                    typeof(HasHolesInChronology), new IssueToInconsistencyConverter
                    {
                        IsThereAnIssue = i => i.MissingPlaces.Any(),
                        ConvertIssueToInconsistency = i => new HasHolesInChronology(i.MissingPlaces)
                    }
                },
                {
                    typeof(HasDifferentKits), new IssueToInconsistencyConverter
                    {
                        IsThereAnIssue = i => i.FoundKits.Count > 1,
                        ConvertIssueToInconsistency = i => new HasDifferentKits(i.FoundKits.ToList())
                    }
                },
                {
                    typeof(HasStepWithoutTools), new IssueToInconsistencyConverter
                    {
                        IsThereAnIssue = i => i.StepsWithoutAnyTools.Any(),
                        ConvertIssueToInconsistency = i => new HasStepWithoutTools(i.StepsWithoutAnyTools)
                    }
                },
                {
                    typeof(HasStepWithTooManyTools), new IssueToInconsistencyConverter
                    {
                        IsThereAnIssue = i => i.StepsWithTooManyTools.Any(),
                        ConvertIssueToInconsistency = i => new HasStepWithTooManyTools(i.StepsWithTooManyTools)
                    }
                },
                {
                    typeof(HasTissuePunchInAnotherStepThanTheFirstOne), new IssueToInconsistencyConverter
                    {
                        IsThereAnIssue = i => i.StepsThatShouldNotHaveTissuePunch.Any(),
                        ConvertIssueToInconsistency =
                            i => new HasTissuePunchInAnotherStepThanTheFirstOne(i.StepsThatShouldNotHaveTissuePunch)
                    }
                },
                {
                    typeof(HasImplantDriverInAnotherStepThanTheLastOne), new IssueToInconsistencyConverter
                    {
                        IsThereAnIssue = i => i.StepsThatShouldNotHaveImplantDriver.Any(),
                        ConvertIssueToInconsistency =
                            i => new HasImplantDriverInAnotherStepThanTheLastOne(i.StepsThatShouldNotHaveImplantDriver)
                    }
                },
                {
                    typeof(HasKitComponentsThatCouldNotBeFoundInLibraryFolder), new IssueToInconsistencyConverter
                    {
                        IsThereAnIssue = i => i.MissingKitComponents.Any(),
                        ConvertIssueToInconsistency =
                            i => new HasKitComponentsThatCouldNotBeFoundInLibraryFolder(
                                i.MissingKitComponents.ToList())
                    }
                },
            };

        /// <summary>
        /// Pairs a predicate that decides whether the collected issues contain this kind of problem
        /// with a factory that builds the matching inconsistency from them.
        /// </summary>
        private struct IssueToInconsistencyConverter
        {
            public Func<Issues, bool> IsThereAnIssue;
            public Func<Issues, IProtocolStepsInconsistency> ConvertIssueToInconsistency;
        }

        /// <summary>
        /// Returns the trimmed text before the first colon of the first non-blank identifier, taken
        /// in the order of IdentifierProperties. For example, "Alpha : X12" yields "Alpha". Returns
        /// null for a null step or when every identifier is blank.
        /// </summary>
        private static string? FindKitKeyword(ProtocolStep? step)
        {
            if (step == null)
                return null;

            foreach (PropertyInfo propertyInfo in ProtocolStep.IdentifierProperties)
            {
                var identifier = (string?) propertyInfo.GetValue(step);

                if (!(string.IsNullOrWhiteSpace(identifier)))
                {
                    // Split always returns at least one element, so First cannot throw here. An
                    // identifier without a colon yields its whole trimmed text.
                    var keyword = identifier.Split(':').First().Trim();
                    if (keyword != null)
                        return keyword;
                }
            }

            return null;
        }

        /// <summary>
        /// Example: places {1, 1, 3} give maxPlace 3. Both steps at place 1 become duplicates,
        /// place 2 is recorded as missing, and place 3 is checked normally. Steps whose place is 0
        /// are never visited, so their kits and tools are not examined.
        /// </summary>
        private Issues CollectIssues(IEnumerable<ProtocolStep> protocolSteps)
        {
            Issues issues = InitializeIssues(protocolSteps, out uint maxPlace);

            for (uint i = 1; i <= maxPlace; i++)
            {
                // This rescans all steps for each place, so the cost grows with the step count
                // times the highest place.
                List<ProtocolStep> stepsWithOrder_i =
                    protocolSteps.Where(s => s.StepPlaceInChronology == i).ToList();

                // An unused place is recorded as a hole, and the per-step checks are skipped for
                // it.
                if (!stepsWithOrder_i.Any())
                {
                    issues.MissingPlaces.Add(i);
                    continue;
                }

                foreach (ProtocolStep step in stepsWithOrder_i)
                {
                    // A step with no identifiers adds no kit.
                    string? kitKeyword = FindKitKeyword(step);
                    if (kitKeyword != null)
                        issues.FoundKits.Add(kitKeyword);
                    // The current place i and maxPlace decide whether a tissue punch or an implant
                    // driver is allowed in this step.
                    CheckForMisplacedTools(ref issues, maxPlace, i, step);
                    CheckForMissingToolsFromLibraryFolderAndNumberOfUsedTools(ref issues, step);
                }

                // Reaching this point means the list is non-empty, so any count other than 1 means
                // two or more steps share place i.
                if (stepsWithOrder_i.Count != 1)
                {
                    issues.StepsWithDuplicatePlaceInChronology.AddRange(stepsWithOrder_i);
                }
            }

            return issues;
        }

        /// <summary>
        /// Creates every collection that Issues needs, because the struct's fields start out null.
        /// Also reports the highest place through maxPlace.
        /// </summary>
        private Issues InitializeIssues(IEnumerable<ProtocolStep> protocolSteps, out uint maxPlace)
        {
            var issues = new Issues();
            var count = protocolSteps.Count();

            var stepPlacesInChronology = protocolSteps.Select(s => s.StepPlaceInChronology).ToList();
            // This list is filled only here, from the Specified flag, and is not touched during
            // the walk over places.
            issues.StepsWithoutPlaceInChronology = protocolSteps.Where(s => !s.StepPlaceInChronologySpecified).ToList();

            issues.StepsWithDuplicatePlaceInChronology = new List<ProtocolStep>(count);
            maxPlace = stepPlacesInChronology.Max();
            issues.MissingPlaces = new List<uint>((int)maxPlace);

            issues.FoundKits = new HashSet<string>(count);
            issues.StepsWithoutAnyTools = new List<ProtocolStep>(count);
            issues.StepsWithTooManyTools = new List<ProtocolStep>(count);
            // Check guarantees at least one step, so count - 1 is never negative. The same holds
            // for the next line.
            issues.StepsThatShouldNotHaveTissuePunch = new List<ProtocolStep>(count - 1);
            issues.StepsThatShouldNotHaveImplantDriver = new List<ProtocolStep>(count - 1);
            issues.MissingKitComponents = new HashSet<string>(2 * count);

            return issues;
        }

        /// <summary>
        /// Counts the tools in one step and looks up every non-blank identifier, drill handles
        /// included, in the library folder. Example: a step with a drill and a drill handle counts
        /// 1 tool. A step with only a handle counts 0 and is listed as having no tools.
        /// </summary>
        private void CheckForMissingToolsFromLibraryFolderAndNumberOfUsedTools(ref Issues issues, ProtocolStep step)
        {
            short numberOfUsedTools = 0;
            foreach (KeyValuePair<PropertyInfo, Type> identifiers in
                     ProtocolStep.StepPartTypesKeyedToIdentifierProperties)
            {
                PropertyInfo identifierProperty = identifiers.Key;
                Type stepPartType = identifiers.Value;

                var identifier = (string?) identifierProperty.GetValue(step);

                if (!(string.IsNullOrWhiteSpace(identifier)))
                {
                    if (stepPartType != typeof(DrillHandle))
                        numberOfUsedTools++;

                    var foundInLibraryFolder =
                        LibraryIdentifierService.CanBeFoundInLibraryFolder(stepPartType, identifier);
                    // MissingKitComponents is a set, so the same missing identifier found in
                    // several steps is recorded once.
                    if (!foundInLibraryFolder.Success)
                        issues.MissingKitComponents.Add(identifier);
                }
            }

            if (numberOfUsedTools == 0)
                issues.StepsWithoutAnyTools.Add(step);
            if (numberOfUsedTools > 1)
                issues.StepsWithTooManyTools.Add(step);
        }

        /// <summary>
        /// A tissue punch is allowed only at place 1, and an implant driver only at the highest
        /// place. When a single step occupies place 1 and that is also maxPlace, it may have both.
        /// These checks use the Specified flags, not the identifier text.
        /// </summary>
        private void CheckForMisplacedTools(ref Issues issues, uint maxPlace, uint i, ProtocolStep step)
        {
            if (i > 1 && step.TissuePunchIdentifierSpecified)
                issues.StepsThatShouldNotHaveTissuePunch.Add(step);

            if (i < maxPlace && step.ImplantDriverIdentifierSpecified)
                issues.StepsThatShouldNotHaveImplantDriver.Add(step);
        }

        /// <summary>
        /// Ignored types are skipped before their predicate runs. Each table entry adds at most one
        /// inconsistency, built from the same shared Issues value.
        /// </summary>
        private IEnumerable<IProtocolStepsInconsistency> ConvertIssuesToInconsistencies(Issues issues,
            IList<Type> inconsistencyTypesToIgnore)
        {
            var inconsistencies = new List<IProtocolStepsInconsistency>(10);
            foreach (Type inconsistencyType in _issueToInconsistencyConverters.Keys)
            {
                var issueToInconsistencyConverter = _issueToInconsistencyConverters[inconsistencyType];
                Func<Issues, bool> isThereIssue = issueToInconsistencyConverter.IsThereAnIssue;
                Func<Issues, IProtocolStepsInconsistency> convertIssueToInconsistency = issueToInconsistencyConverter.ConvertIssueToInconsistency;

                if (inconsistencyTypesToIgnore.Contains(inconsistencyType))
                    continue;

                if (isThereIssue(issues))
                {
                    inconsistencies.Add(convertIssueToInconsistency(issues));
                }
            }

            return inconsistencies;
        }

        /// <summary>
        /// The fields hold references to collections, so copies of this struct share them. They are
        /// null until InitializeIssues assigns them.
        /// </summary>
        private struct Issues
        {
            public List<ProtocolStep> StepsWithoutPlaceInChronology;
            public List<ProtocolStep> StepsWithDuplicatePlaceInChronology;

            public List<uint> MissingPlaces;

            public HashSet<string> FoundKits;

            public List<ProtocolStep> StepsWithoutAnyTools;
            public List<ProtocolStep> StepsWithTooManyTools;

            public List<ProtocolStep> StepsThatShouldNotHaveTissuePunch;
            public List<ProtocolStep> StepsThatShouldNotHaveImplantDriver;

            public HashSet<string> MissingKitComponents;
        }
    }
}
