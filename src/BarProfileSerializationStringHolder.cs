/*
 * Wraps one BarProfile as the XML root element BarProfileFile for XML serialization.
 */
using System;
using System.Xml.Serialization;
using DentalBaseDotNet;
using DentalConfig;

namespace EvreNor;

[Serializable]
[XmlRoot("BarProfileFile")]
public class BarProfileSerializationStringHolder
{
	public BarProfile Profile { get; set; }

	public BarProfileSerializationStringHolder()
	{
	}
}
