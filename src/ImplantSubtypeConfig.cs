/*
 * Leaf node of the implant library hierarchy. It reports no children, returns a new empty list for
 * Childs so changes to that list have no effect, and Add ignores its argument.
 */
#define NEW_MESH_CODE

#region Using Directives

using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Forms;
using System.Xml.Serialization;
using DentalBase;
using DentalBaseDotNet;
using DentalBaseDotNet.DataStructs;
using System.Security.Cryptography;

#endregion

namespace EvreNor
{
	[Serializable()]
    public class ImplantSubtypeConfig : IImplantLibraryEntry
    {
		[XmlIgnore]
		public override bool HasChilds
		{
			get
			{
				return false;
			}
		}

		[XmlIgnore]
		public override List<IImplantLibraryEntry> Childs
		{
			get
			{
				return new List<IImplantLibraryEntry>();
			}
		}

		public override void Add(IImplantLibraryEntry e)
		{
		}
	}
}
