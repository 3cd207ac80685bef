/*
 * Type level of the implant library hierarchy. It holds subtype configurations in SubtypeConfig,
 * which is serialized. SubtypeEntries and Childs expose the same items without being serialized,
 * and Add is the route that sets each subtype's Parent.
 */
#define NEW_MESH_CODE

#region Using Directives

using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Forms;
using System.Xml.Serialization;
using DentalBase;
using DentalBaseDotNet;
using DentalBaseDotNet.DataStructs;
using System.Security.Cryptography;
using System.Linq;

#endregion

namespace EvreNor
{
    /// <summary>
    /// Type configuration, type can be premolar, molar etc.
    /// </summary>
    [Serializable()]
    public class ImplantTypeConfig : IImplantLibraryEntry
    {
        /// <summary>
        /// Subconfigurations for each subtype.
        /// </summary>
        public List<ImplantSubtypeConfig> SubtypeConfig = new List<ImplantSubtypeConfig>();

		[XmlIgnore]
		public List<ImplantSubtypeConfig> SubtypeEntries
		{
			get
			{				
				return this.SubtypeConfig;
			}
		}

		/// <summary>
		/// Retrieves a ImplantSubtypeConfig by its keyword
		/// </summary>
        public ImplantSubtypeConfig GetByKeyword(string keyword)
        {
            // Returns the first subtype whose keyword matches by ordinal string equality, or null
            // when none matches.
            foreach(ImplantSubtypeConfig isc in this.SubtypeConfig)
            {
                if(isc.Keyword==keyword)
                {
                    return isc;
                }
            }
            return null;
        }

		[XmlIgnore]
		public override bool HasChilds
		{
			get
			{
				return SubtypeConfig != null && SubtypeConfig.Any();
			}
		}

		[XmlIgnore]
		public override List<IImplantLibraryEntry> Childs
		{
			get
			{
				// Builds a new list on each call that holds the same subtype objects, so adding to
				// or removing from it leaves SubtypeConfig unchanged.
				return this.SubtypeConfig.Select(tc => tc).ToList<IImplantLibraryEntry>();
			}
		}

		public override void Add(IImplantLibraryEntry e)
		{
			// Only subtypes are accepted. Anything else, including null, throws ArgumentException
			// before the parent link is set.
			if(!(e is ImplantSubtypeConfig))
			{
				throw new ArgumentException("can only add ImplantSubtypeConfigs to ImplantTypeConfig");
			}

			e.Parent = this;
			this.SubtypeConfig.Add(e as ImplantSubtypeConfig);
		}
	}
}
