/*
 * Scans a set of protocol steps for problems with chronology, kits and tools, and reports each
 * kind found as one inconsistency object. Check guards against empty input. CollectIssues then
 * fills an Issues struct in a single pass over places 1 to the highest place.
 * ConvertIssuesToInconsistencies walks a static table that pairs each inconsistency Type with a
 * test and a factory over that struct. The tool checks query LibraryIdentifierService for every
 * non-blank identifier, and callers can drop whole kinds of inconsistency by passing their Types.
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
        internal ILibraryIdentifierService LibraryIdentifierService { get; }

        public ProtocolStepsInconsistencyCheckService(ILibraryIdentifierService libraryIdentifierService)
        {
            LibraryIdentifierService = libraryIdentifierService;
        }

        /// <summary>
        /// Returns an empty list for null or empty input. This also keeps InitializeIssues from
        /// calling Max on an empty sequence and from requesting a capacity of -1. A null ignore
        /// list means nothing is ignored.
        /// </summary>
        public IEnumerable<IProtocolStepsInconsistency> Check(IEnumerable<ProtocolStep> protocolSteps, IList<Type> inconsistencyTypesToIgnore = null) 
        {
            if (protocolSteps.IsNullOrEmpty())
                return new List<IProtocolStepsInconsistency>();

            inconsistencyTypesToIgnore = inconsistencyTypesToIgnore ?? new List<Type>();
            Issues issues = CollectIssues(protocolSteps);

            return ConvertIssuesToInconsistencies(issues, inconsistencyTypesToIgnore);
        }

        /// <summary>
        /// Each key is the inconsistency Type a caller may ignore, and its entry decides from the
        /// collected Issues whether that kind applies and then builds it. Different kits are
        /// reported only when more than one distinct keyword was found, so zero or one kit passes.
        /// A new kind of check needs a field in Issues, code in CollectIssues that fills it, and an
        /// entry here.
        /// </summary>
        private static readonly Dictionary<Type, IssueToInconsistencyConverter> _issueToInconsistencyConverters = new Dictionary<Type, IssueToInconsistencyConverter>
        {
            {
                typeof(HasStepWithoutAnyPlaceInChronology),
                new IssueToInconsistencyConverter
                {
                    IsThereAnIssue = issues => issues.StepsWithoutPlaceInChronology.Any(),
                    ConvertIssueToInconsistency = issues => new HasStepWithoutAnyPlaceInChronology(issues.StepsWithoutPlaceInChronology),
                }
            },
            {
                typeof(HasStepWithDuplicatePlaceInChronology),
                new IssueToInconsistencyConverter
                {
                    IsThereAnIssue = issues => issues.StepsWithDuplicatePlaceInChronology.Any(),
                    ConvertIssueToInconsistency = issues => new HasStepWithDuplicatePlaceInChronology(issues.StepsWithDuplicatePlaceInChronology),
                }
            },
            {
                typeof(HasHolesInChronology),
                new IssueToInconsistencyConverter
                {
                    IsThereAnIssue = issues => issues.MissingPlaces.Any(),
                    ConvertIssueToInconsistency = issues => new HasHolesInChronology(issues.MissingPlaces),
                }
            },
            {
                typeof(HasDifferentKits),
                new IssueToInconsistencyConverter
                {
                    IsThereAnIssue = issues => issues.FoundKits.Count > 1,
                    ConvertIssueToInconsistency = issues => new HasDifferentKits(issues.FoundKits.ToList()),
                }
            },
            {
                typeof(HasStepWithoutTools),
                new IssueToInconsistencyConverter
                {
                    IsThereAnIssue = issues => issues.StepsWithoutAnyTools.Any(),
                    ConvertIssueToInconsistency = issues => new HasStepWithoutTools(issues.StepsWithoutAnyTools),
                }
            },
            {
                typeof(HasStepWithTooManyTools),
                new IssueToInconsistencyConverter
                {
                    IsThereAnIssue = issues => issues.StepsWithTooManyTools.Any(),
                    ConvertIssueToInconsistency = issues => new HasStepWithTooManyTools(issues.StepsWithTooManyTools),
                }
            },
            {
                typeof(HasTissuePunchInAnotherStepThanTheFirstOne),
                new IssueToInconsistencyConverter
                {
                    IsThereAnIssue = issues => issues.StepsThatShouldNotHaveTissuePunch.Any(),
                    ConvertIssueToInconsistency = issues => new HasTissuePunchInAnotherStepThanTheFirstOne(issues.StepsThatShouldNotHaveTissuePunch),
                }
            },
            {
                typeof(HasImplantDriverInAnotherStepThanTheLastOne),
                new IssueToInconsistencyConverter
                {
                    IsThereAnIssue = issues => issues.StepsThatShouldNotHaveImplantDriver.Any(),
                    ConvertIssueToInconsistency = issues => new HasImplantDriverInAnotherStepThanTheLastOne(issues.StepsThatShouldNotHaveImplantDriver),
                }
            },
            {
                typeof(HasKitComponentsThatCouldNotBeFoundInLibraryFolder),
                new IssueToInconsistencyConverter
                {
                    IsThereAnIssue = issues => issues.MissingKitComponents.Any(),
                    ConvertIssueToInconsistency = issues => new HasKitComponentsThatCouldNotBeFoundInLibraryFolder(issues.MissingKitComponents.ToList()),
                }
            },
        };

        /// <summary>
        /// The factory is only called after the test has returned true for the same Issues.
        /// </summary>
        private struct IssueToInconsistencyConverter
        {
            public Func<Issues, bool> IsThereAnIssue;
            public Func<Issues, IProtocolStepsInconsistency> ConvertIssueToInconsistency;
        }

        /// <summary>
        /// Holds one collection per kind of inconsistency. InitializeIssues creates every field, so
        /// none is null while CollectIssues and the checks run. The HashSet fields collapse kit
        /// keywords and missing identifiers that repeat across steps.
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

        /// <summary>
        /// Takes the first non-blank identifier in IdentifierProperties order and returns its text
        /// before the first ':', trimmed, so "KIT1 : D2" gives "KIT1". Returns null when the step
        /// is null or every identifier is blank.
        /// </summary>
        private static string FindKitKeyword(ProtocolStep step)
        {
            if (step == null)
                return null;

            foreach (PropertyInfo propertyInfo in ProtocolStep.IdentifierProperties)
            {
                string identifier = (string)propertyInfo.GetValue(step);

                if (string.IsNullOrWhiteSpace(identifier))
                    continue;

                string keyword = identifier.Split(':').First().Trim();

                if (keyword != null)
                    return keyword;
            }

            return null;
        }

        /// <summary>
        /// Walks places 1 to maxPlace and gathers the steps at each place. For places {1, 1, 3},
        /// maxPlace is 3 and place 1 holds two steps, so both become duplicates. Place 2 is empty
        /// and is recorded as missing, and place 3 holds one step. Steps whose place is 0 are never
        /// visited by this loop, so they add no kit or tool findings.
        /// </summary>
        private Issues CollectIssues(IEnumerable<ProtocolStep> protocolSteps) 
        {
            Issues issues = InitializeIssues(protocolSteps, out var maxPlace);

            for (uint i = 1; i <= maxPlace; i++) 
            {
                var stepsInPlace = protocolSteps.Where(s => s.StepPlaceInChronology == i).ToList();

                if (!stepsInPlace.Any())
                    issues.MissingPlaces.Add(i);
                else 
                {
                    // The assumption is made that one step is present in a place
                    foreach (var step in stepsInPlace) 
                    {
                        // A step without any identifier adds no kit.
                        string kitKeyword = FindKitKeyword(step);
                        if (kitKeyword != null)
                            issues.FoundKits.Add(kitKeyword);
                        CheckForMisplacedTools(ref issues, maxPlace, i, step);
                        CheckForMissingToolsFromLibraryFolderAndNumberOfUsedTools(ref issues, step);
                    }

                    // Every step sharing a place is listed, not only the extra ones, and the tool
                    // checks above have already run for all of them.
                    if (stepsInPlace.Count != 1)
                        issues.StepsWithDuplicatePlaceInChronology.AddRange(stepsInPlace);
                }
            }

            return issues;
        }

        /// <summary>
        /// Needs at least one step, which the guard in Check ensures. maxPlace is the highest place
        /// among all steps, including unspecified ones. It sets the range CollectIssues walks and
        /// the only place where an implant driver is allowed.
        /// </summary>
        private Issues InitializeIssues(IEnumerable<ProtocolStep> protocolSteps, out uint maxPlace)
        {
            Issues issues = new Issues();
            int stepsCount = protocolSteps.Count();
            List<uint> availablePlacesInChronology = protocolSteps.Select(s => s.StepPlaceInChronology).ToList();

            issues.StepsWithoutPlaceInChronology = protocolSteps.Where(s => !s.StepPlaceInChronologySpecified).ToList();
            issues.StepsWithDuplicatePlaceInChronology = new List<ProtocolStep>(stepsCount);

            maxPlace = availablePlacesInChronology.Max();
            issues.MissingPlaces = new List<uint>((int)maxPlace);
            issues.FoundKits = new HashSet<string>(stepsCount);
            
            issues.StepsWithoutAnyTools = new List<ProtocolStep>(stepsCount);
            issues.StepsWithTooManyTools = new List<ProtocolStep>(stepsCount);
            issues.StepsThatShouldNotHaveTissuePunch = new List<ProtocolStep>(stepsCount - 1);
            issues.StepsThatShouldNotHaveImplantDriver = new List<ProtocolStep>(stepsCount - 1);

            issues.MissingKitComponents = new HashSet<string>(2 * stepsCount);
            
            return issues;
        }

        /// <summary>
        /// Checks each non-blank identifier of the step. An identifier the library service cannot
        /// find for its part type is recorded as missing, and each part that is not a drill handle
        /// counts as a tool. A drill handle plus one drill counts 1 and raises nothing. A drill
        /// handle alone counts 0, so the step is listed as having no tools. Two non-handle parts
        /// count 2, so it is listed as having too many.
        /// </summary>
        private void CheckForMissingToolsFromLibraryFolderAndNumberOfUsedTools(ref Issues issues, ProtocolStep step)
        {
            short usedToolsCount = 0;

            // register unusable identifiers and count actually used tools
            foreach (var kvp in ProtocolStep.StepPartTypesKeyedToIdentifierProperties)
            {
                var identifierProperty = kvp.Key;
                var stepPartType = kvp.Value;

                string identifier = (string)identifierProperty.GetValue(step);

                if (string.IsNullOrWhiteSpace(identifier))
                    continue;

                if (stepPartType != typeof(DrillHandle))
                    usedToolsCount++;
                
                if(!LibraryIdentifierService.CanBeFoundInLibraryFolder(stepPartType, identifier).Success)
                    issues.MissingKitComponents.Add(identifier);
            }

            if (usedToolsCount == 0)
                issues.StepsWithoutAnyTools.Add(step);

            if (usedToolsCount > 1)
                issues.StepsWithTooManyTools.Add(step);
        }
        
        /// <summary>
        /// A tissue punch is allowed only at place 1 and an implant driver only at maxPlace, where
        /// i is the place being visited. The test reads the Specified flags rather than the
        /// identifier values. With maxPlace 3, a punch or driver at place 2 is reported, but a
        /// driver at place 3 is not.
        /// </summary>
        private void CheckForMisplacedTools(ref Issues issues, uint maxPlace, uint i, ProtocolStep step)
        {
            if (i > 1 && step.TissuePunchIdentifierSpecified)
                issues.StepsThatShouldNotHaveTissuePunch.Add(step);

            if (i < maxPlace && step.ImplantDriverIdentifierSpecified)
                issues.StepsThatShouldNotHaveImplantDriver.Add(step);
        }

        /// <summary>
        /// Skips every entry whose Type is in the ignore list, matched by exact Type equality. As a
        /// result, at most one inconsistency per Type is returned.
        /// </summary>
        private IEnumerable<IProtocolStepsInconsistency> ConvertIssuesToInconsistencies(Issues issues, IList<Type> inconsistencyTypesToIgnore)
        {
            List<IProtocolStepsInconsistency> inconsistencies = new List<IProtocolStepsInconsistency>(10);

            foreach (Type t in _issueToInconsistencyConverters.Keys)
            {
                IssueToInconsistencyConverter c = _issueToInconsistencyConverters[t];
                var isThereAnIssue = c.IsThereAnIssue;
                var convertIssueToInconsistency = c.ConvertIssueToInconsistency;

                if (!inconsistencyTypesToIgnore.Contains(t) && isThereAnIssue(issues))
                    inconsistencies.Add(convertIssueToInconsistency(issues));
            }

            return inconsistencies;
        }

    }
}
