/*
 * Decides whether a recall entry applies to the running software. The BuildSystemStringRegEx
 * setter compiles the pattern through a static cache shared by all instances and stores whether it
 * matches BuildInfo.BuildSystemString. IsMatchIgnoringApplicationModeAndApplicationSettings
 * combines that stored result with the optional engine build interval, and IsMatch adds the
 * implant planning and chairside mode flags from Config.ApplicationSettings. A failing IsMatch
 * leaves a translation key in a static field, which IsMatchFailedReason turns into text.
 * ObjectToStringForSignature and CloneDeep serve the signature and deep-copy interfaces.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text.RegularExpressions;
using welnodor.Maintenance;
using DentalConfig;
using DentalConfig.TypeExtensions;
using DentalConfig.GenericLibrary;
using System.Xml.Serialization;

namespace EvreNor
{
  [Serializable]
  [welnodor.GenerateXmlSerializerInclude]
  public class EvreNorSoftwareVersionConstraint : ICloneableDeep, IObjectToStringForSignature, IEvaluateClassMembersByGenericInfoSignature
  {
    /// <summary>
    /// Starts as false rather than null, so a new instance already counts as set in HasValue and
    /// prints OnlyImplantPlanning=False in the signature string unless it is cleared to null.
    /// </summary>
    public bool? OnlyForImplantPlanning = false;
    public bool? OnlyForChairsideCAD;
    /// <summary>
    /// Follows XmlSerializer's Specified pattern: the element is written only when the nullable
    /// holds a value.
    /// </summary>
    public bool OnlyForChairsideCADSpecified => this.OnlyForChairsideCAD.HasValue;
    public bool? ForbiddenInChairsideCAD;
    public bool ForbiddenInChairsideCADSpecified => this.ForbiddenInChairsideCAD.HasValue;
    /// <summary>
    /// Cached pattern result: null means not yet evaluated or no pattern. It is skipped by binary
    /// and XML serialization and is filled again on demand.
    /// </summary>
    [NonSerialized]
    [XmlIgnore]
    private bool? _BuildSystemStringRegExMatches;
    private string _BuildSystemStringRegEx;

    public string BuildSystemStringRegEx
    {
      get => this._BuildSystemStringRegEx;
      set
      {
        this._BuildSystemStringRegEx = value;
        // Clearing the result first means an empty pattern leaves it null, which the match checks
        // treat as a pass.
        this._BuildSystemStringRegExMatches = new bool?();
        if (string.IsNullOrEmpty(this._BuildSystemStringRegEx))
          return;
        lock (EvreNorSoftwareVersionConstraint._BuildSystemStringRegExCache)
        {
          try
          {
            Regex regex = (Regex) null;
            if (!EvreNorSoftwareVersionConstraint._BuildSystemStringRegExCache.TryGetValue(this._BuildSystemStringRegEx, out regex))
            {
              EvreNorSoftwareVersionConstraint._BuildSystemStringRegExCache[this._BuildSystemStringRegEx] = (Regex) null;
              regex = new Regex(this.BuildSystemStringRegEx, RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
              EvreNorSoftwareVersionConstraint._BuildSystemStringRegExCache[this._BuildSystemStringRegEx] = regex;
            }
            // No regex gives true, a match gives true and anything else gives false; for example,
            // a pattern that does not match the build string stores false.
            this._BuildSystemStringRegExMatches = regex != null ? !regex.IsMatch(BuildInfo.BuildSystemString) ? new bool?(false) : new bool?(true) : new bool?(true);
          }
          catch (Exception ex)
          {
            // An invalid pattern is treated as matching and is only traced.
            this._BuildSystemStringRegExMatches = new bool?(true);
            Trace.WriteLine("Error: EvreNorSoftwareVersionConstraint got invalid RegEx: " + this.BuildSystemStringRegEx + " : " + (object) ex);
          }
        }
      }
    }

    [XmlIgnore]
    public bool HasValue => this.OnlyForImplantPlanning.HasValue || this.OnlyForChairsideCAD.HasValue || this.ForbiddenInChairsideCAD.HasValue || !string.IsNullOrWhiteSpace(this._BuildSystemStringRegEx) || this.EngineBuildInterval.HasValue && this.EngineBuildInterval.HasValue && (this.EngineBuildInterval.Value.HasMin || this.EngineBuildInterval.Value.HasMax);

    public EngineBuildInterval? EngineBuildInterval;

    [XmlIgnore]
    public bool EngineBuildIntervalSpecified => this.EngineBuildInterval.HasValue;

    public bool IsMatchIgnoringApplicationModeAndApplicationSettings
    {
      get
      {
        // A null answer from IsEngineBuild defaults to true, so only a definite
        // outside-the-interval result rejects.
        if (this.EngineBuildInterval.HasValue && !this.EngineBuildInterval.Value.IsEngineBuild(Config.ApplicationSettings.EngineBuild).GetValueOrDefault(true))
          return false;
        // Reassigning the property reruns the setter when the pattern is set but the result is
        // missing, for example after binary deserialization skipped the NonSerialized field.
        if (!this._BuildSystemStringRegExMatches.HasValue && !string.IsNullOrEmpty(this.BuildSystemStringRegEx))
          this.BuildSystemStringRegEx = this.BuildSystemStringRegEx;
        return !this._BuildSystemStringRegExMatches.HasValue || this._BuildSystemStringRegExMatches.Value;
      }
    }

    /// <summary>
    /// Static, so every instance shares it. It holds the key written by the most recent failing
    /// IsMatch.
    /// </summary>
    [NonSerialized]
    private static string _IsMatchFailedReason = (string) null;

    public bool IsMatch
    {
      get
      {
        // Build checks come first; if they fail, the mode checks do not run and no reason key is
        // written.
        if (!this.IsMatchIgnoringApplicationModeAndApplicationSettings)
          return false;
        if (this.OnlyForImplantPlanning.GetValueOrDefault(false) && !Config.ApplicationSettings.ImplantPlanningMode)
        {
          EvreNorSoftwareVersionConstraint._IsMatchFailedReason = "SoftwareVersionConstraint.ImplantPlanningRequired";
          return false;
        }
        if (this.OnlyForChairsideCAD.GetValueOrDefault(false) && !Config.ApplicationSettings.ChairsideMode)
        {
          EvreNorSoftwareVersionConstraint._IsMatchFailedReason = "SoftwareVersionConstraint.ChairsideCADRequired";
          return false;
        }
        // Passes unless the entry is forbidden in chairside and chairside mode is on.
        if (!this.ForbiddenInChairsideCAD.GetValueOrDefault(false) || !Config.ApplicationSettings.ChairsideMode)
          return true;
        EvreNorSoftwareVersionConstraint._IsMatchFailedReason = "SoftwareVersionConstraint.ChairsideCADForbidden";
        return false;
      }
    }

    public string IsMatchFailedReason
    {
      get
      {
        if (this.IsMatch)
          return (string) null;
        // With no stored key, an interval can supply its own reason through the ref argument. That
        // text is returned as IsEngineBuild wrote it, not looked up in Translation.
        if (string.IsNullOrWhiteSpace(EvreNorSoftwareVersionConstraint._IsMatchFailedReason))
        {
          if (this.EngineBuildInterval.HasValue)
          {
            if (!this.EngineBuildInterval.Value.IsEngineBuild(Config.ApplicationSettings.EngineBuild, ref EvreNorSoftwareVersionConstraint._IsMatchFailedReason).GetValueOrDefault(true) && !string.IsNullOrWhiteSpace(EvreNorSoftwareVersionConstraint._IsMatchFailedReason))
              return EvreNorSoftwareVersionConstraint._IsMatchFailedReason;
          }
        }
        else
          return ConfigBase.Translation[EvreNorSoftwareVersionConstraint._IsMatchFailedReason];
        // Covers failures that leave no key, such as a non-matching pattern.
        return ConfigBase.Translation["SoftwareVersionConstraint.InternalReason"];
      }
    }

    /// <summary>
    /// Compares what two constraints mean for this build: the build-level match result and the
    /// three mode flags. Pattern text and interval bounds count only through that result.
    /// </summary>
    public bool IsSameConstraintForThisRunningSoftware(
      EvreNorSoftwareVersionConstraint otherConstraint)
    {
      // Null is never considered the same constraint.
      if (otherConstraint == null)
        return false;
      if (this.IsMatchIgnoringApplicationModeAndApplicationSettings != otherConstraint.IsMatchIgnoringApplicationModeAndApplicationSettings)
        return false;
      bool? nullable1 = this.OnlyForImplantPlanning;
      bool? nullable2 = otherConstraint.OnlyForImplantPlanning;
      // Nullable equality: equal only when both values and HasValue agree, so null versus false is
      // a difference.
      if ((nullable1.GetValueOrDefault() == nullable2.GetValueOrDefault() ? (nullable1.HasValue == nullable2.HasValue ? 1 : 0) : 0) == 0)
        return false;
      nullable2 = this.OnlyForChairsideCAD;
      nullable1 = otherConstraint.OnlyForChairsideCAD;
      if ((nullable2.GetValueOrDefault() == nullable1.GetValueOrDefault() ? (nullable2.HasValue == nullable1.HasValue ? 1 : 0) : 0) == 0)
        return false;
      nullable1 = this.ForbiddenInChairsideCAD;
      nullable2 = otherConstraint.ForbiddenInChairsideCAD;
      return nullable1.GetValueOrDefault() == nullable2.GetValueOrDefault() && nullable1.HasValue == nullable2.HasValue;
    }

    public override string ToString() => this.ObjectToStringForSignature();

    public string ObjectToStringForSignature()
    {
      // A null pattern formats as empty, for example "RegEx=, Interval=[null],
      // OnlyImplantPlanning=False". The chairside parts are appended only when they are set.
      string forSignature = string.Format("RegEx={0}, Interval=[{1}], OnlyImplantPlanning={2}", (object) this.BuildSystemStringRegEx, !this.EngineBuildInterval.HasValue ? (object) "null" : (object) this.EngineBuildInterval.Value.ToString(), !this.OnlyForImplantPlanning.HasValue ? (object) "null" : (object) this.OnlyForImplantPlanning.Value.ToString());
      if (this.OnlyForChairsideCAD.HasValue)
        forSignature = forSignature + ", OnlyForChairsideCAD=" + this.OnlyForChairsideCAD.Value.ToString();
      if (this.ForbiddenInChairsideCAD.HasValue)
        forSignature = forSignature + ", ForbiddenInChairsideCAD=" + this.ForbiddenInChairsideCAD.Value.ToString();
      return forSignature;
    }

    /// <summary>
    /// Keyed by pattern text and locked on itself in the setter. A null value marks a pattern whose
    /// compile failed.
    /// </summary>
    private static Dictionary<string, Regex> _BuildSystemStringRegExCache = new Dictionary<string, Regex>();

    public object CloneDeep(ReflectionCache rcache = null)
    {
      // MemberwiseClone copies every field, including the cached pattern result. Only the interval
      // is replaced below with its own deep copy, and null stays null.
      EvreNorSoftwareVersionConstraint versionConstraint = this.MemberwiseClone() as EvreNorSoftwareVersionConstraint;
      EvreNorSoftwareVersionConstraint versionConstraint1 = versionConstraint;
      EngineBuildInterval? nullable;
      if (!this.EngineBuildInterval.HasValue)
      {
        nullable = new EngineBuildInterval?();
      }
      else
      {
        EngineBuildInterval? engineBuildInterval = new EngineBuildInterval?((EngineBuildInterval) this.EngineBuildInterval.Value.CloneDeep((ReflectionCache) null));
        nullable = engineBuildInterval;
      }
      versionConstraint1.EngineBuildInterval = nullable;
      return (object) versionConstraint;
    }
  }
}
