using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using DentalBaseDotNet;
using DentalConfig;

namespace EvreNor
{
    /// <summary>
    /// Provides a dictionary of the default construction params with the support
    /// for the two states before load and after load.
    /// </summary>
    [Serializable]
    public class DefaultParamProvider
    {
        private Dictionary<ConstructionParam, double> m_DefaultConstructionParams =
            new Dictionary<ConstructionParam, double>();

        private Dictionary<ConstructionParam, double> m_DefaultConstructionParamMinima =
            new Dictionary<ConstructionParam, double>();

        private Dictionary<ConstructionParam, double> m_DefaultConstructionParamMaxima =
            new Dictionary<ConstructionParam, double>();

        private Dictionary<ConstructionParam, double> m_DefaultConstructionParamStepSize =
                new Dictionary<ConstructionParam, double>();

        /// <summary>
        /// Gets the defaults construction parm of a <see cref="ConstructionParam"/> according to the index.
        /// </summary>
        public double this[ConstructionParam index]
        {
            get
            {
                System.Threading.Monitor.Enter(m_DefaultConstructionParams);
                try
                {
                    // The null test never succeeds here, because Monitor.Enter above already
                    // throws on a null dictionary; a missing key is the case that matters.
                    if (m_DefaultConstructionParams == null || !m_DefaultConstructionParams.ContainsKey(index))
                    {
                        // An index outside the enum yields NaN, while a defined parameter absent
                        // from the file is treated as a configuration error and throws.
                        if (!Enum.IsDefined(typeof(ConstructionParam), index))
                            return double.NaN;
                        throw new Exception("Default construction parameter for " + index.ToString() +
                                            " is missing in config file.");
                    }
                    return m_DefaultConstructionParams[index];
                }
                finally
                {
                    System.Threading.Monitor.Exit(m_DefaultConstructionParams);
                }
            }
        }

        /// <summary>
        /// Gets the defaults construction parm of a <see cref="ConstructionParam"/> according to the index.
        /// Returns null if value does not exist.
        /// </summary>
        public double? GetIfExists(ConstructionParam index)
        {
            lock (m_DefaultConstructionParams)
            {
                return
                    m_DefaultConstructionParams == null || !m_DefaultConstructionParams.ContainsKey(index)
                        ? (double?)null
                        : m_DefaultConstructionParams[index];
            }
        }

        /// <summary>
        /// Gets the maximum allowed value of a <see cref="ConstructionParam"/>.
        /// Returns NaN, if there is no such limit.
        /// </summary>
        public double GetMaximumOrNaN(ConstructionParam p)
        {
            // A missing entry returns NaN, so callers must test with double.IsNaN, since NaN never
            // compares equal to itself.
            lock (m_DefaultConstructionParamMaxima)
            {
                return m_DefaultConstructionParamMaxima == null
                           ? double.NaN
                           : (m_DefaultConstructionParamMaxima.ContainsKey(p)
                                  ? (double)m_DefaultConstructionParamMaxima[p]
                                  : double.NaN);
            }
        }

        /// <summary>
        /// Gets the minimum allowed value of a <see cref="ConstructionParam"/>.
        /// Returns NaN, if there is no such limit.
        /// </summary>
        public double GetMinimumOrNaN(ConstructionParam p)
        {
            lock (m_DefaultConstructionParamMinima)
            {
                return m_DefaultConstructionParamMinima == null
                           ? double.NaN
                           : (m_DefaultConstructionParamMinima.ContainsKey(p)
                                  ? (double)m_DefaultConstructionParamMinima[p]
                                  : double.NaN);
            }
        }

        /// <summary>
        /// Gets the step size of a <see cref="ConstructionParam"/>.
        /// Returns NaN, if there is none.
        /// </summary>
        public double GetStepSizeOrNaN(ConstructionParam p)
        {
            lock (m_DefaultConstructionParamStepSize)
            {
                return m_DefaultConstructionParamStepSize == null
                           ? double.NaN
                           : (m_DefaultConstructionParamStepSize.ContainsKey(p)
                                  ? (double)m_DefaultConstructionParamStepSize[p]
                                  : double.NaN);
            }
        }

        /// <summary>
        /// Load the defaults construction params from an xml file.
        /// </summary>
        public void Load(string filename)
        {
            // Load default values from xml file.
            List<ProjectFileXML.Parameter> param = new List<ProjectFileXML.Parameter>();
            // The file is deserialized completely before any dictionary is touched, so an
            // unreadable file changes nothing.
            using (FileStream fs = File.OpenRead(filename))
            {
                param =
                    (List<ProjectFileXML.Parameter>)
                        ConfigBase.GetXmlSerializer(typeof(ProjectFileXML.ParameterList)).Deserialize(fs);
            }

            // Only the defaults dictionary is locked, yet minima, maxima and step sizes are filled
            // inside this block too; readers of those three lock their own dictionaries and can
            // see them mid-load.
            lock (m_DefaultConstructionParams)
            {
                // Add the values from the xml file to the dictionary.
                foreach (ProjectFileXML.Parameter p in param)
                {
                    // Unknown parameters only abort loading when the application setting asks for
                    // it; otherwise they are added under whatever Type the parameter object
                    // reports.
                    if (p.IsUnkownParameter && Config.ApplicationSettings.DefaultParamsUnknownConstructionParamsIsError)
                    {
                        throw new UnknownConstructionParamException("Unknown ConstructionParam " +
                                                                    p.GetOriginalUnknownParameterName + " found in " + Path.GetFileName(filename));
                    }
                    // Add throws on a duplicate key, so a parameter listed twice in the file, or a
                    // second call to Load on the same instance, fails partway and leaves the
                    // dictionaries partly filled.
                    m_DefaultConstructionParams.Add(p.Type, p.Value);
                    // NaN in the file means no lower limit, so no entry is stored and
                    // GetMinimumOrNaN returns NaN for that parameter.
                    if (!double.IsNaN(p.MinValue))
                    {
                        m_DefaultConstructionParamMinima.Add(p.Type, p.MinValue);
                    }
                    if (!double.IsNaN(p.MaxValue))
                    {
                        m_DefaultConstructionParamMaxima.Add(p.Type, p.MaxValue);
                    }
                    // Step size uses a specified flag rather than NaN, so only explicitly given
                    // step sizes are stored.
                    if (p.StepSizeSpecified)
                    {
                        m_DefaultConstructionParamStepSize.Add(p.Type, p.StepSize.Value);
                    }
                }
            }
        }
    }
}
