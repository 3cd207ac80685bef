/*
 * Holds a list of preform scale entries, each a factor tagged with optional size and type IDs
 * stored as XML attributes, written as repeated "Preform" elements. Callers pick the entry whose
 * factor lies closest to a requested scale; ScaleFactors builds a fresh list of factors in stored
 * order, and Default gives a new config holding one factor of 1.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

using DentalConfig.Utils;
namespace EvreNor
{
	[System.Serializable]
	public class PreformScale
	{
		/// <summary>
		/// Size identifier which corresponds to this ScaleFactor value
		/// </summary>
		[System.Xml.Serialization.XmlAttribute]
		public string SizeID;

		/// <summary>
		/// Type identifier which corresponds to this ScaleFactor value
		/// </summary>
		[System.Xml.Serialization.XmlAttribute]
		public string TypeID;

		/// <summary>
		/// Used to scale the preform model
		/// </summary>
		[System.Xml.Serialization.XmlAttribute]
		public double Factor = 1.0;

		public PreformScale()
		{
		}

		public PreformScale(double ScaleFactor)
		{
			Factor = ScaleFactor;
		}

		public PreformScale(double ScaleFactor, string SizeID)
		{
			Factor = ScaleFactor;
			this.SizeID = SizeID;
		}
	}

	[System.Serializable]
	[welnodor.GenerateXmlSerializerIncludeAttribute]
	public class PreformConfig
	{
		List<PreformScale> _PreformScales = new List<PreformScale>();

		[XmlElement("Preform")]
		public List<PreformScale> PreformScales
		{
			get { return _PreformScales; }
			set { _PreformScales = value; }
		}

		/// <summary>
		/// Scale factors of all preform scales
		/// </summary>
		[XmlIgnore]
		public List<double> ScaleFactors
		{
			get
			{
				List<double> ScaleFactors = new List<double>();
				foreach (PreformScale PScale in PreformScales)
				{
					ScaleFactors.Add(PScale.Factor);
				}
				return ScaleFactors;
			}
		}

		/// <summary>
		/// Linear scan with strict less-than, so on a tie the earlier entry wins: factors 1.0 and
		/// 2.0 with request 1.5 are both 0.5 away and index 0 is returned. Returns -1 for a null or
		/// empty list or a NaN request.
		/// </summary>
		public int FindPreformScaleIndexNearest(double scaleFactor)
		{
			if (_PreformScales == null || _PreformScales.Count == 0)
			{
				return -1;
			}
			if (double.IsNaN(scaleFactor))
			{
				return -1;
			}
			int selected = 0;
			double minDist = double.MaxValue;
			for (int i = 0; i < _PreformScales.Count; i++)
			{
				var dist = System.Math.Abs(_PreformScales[i].Factor - scaleFactor);
				if (dist < minDist)
				{
					minDist = dist;
					selected = i;
				}
			}
			return selected;
		}

		/// <summary>
		/// A NaN request on a non-empty list gives index -1, which is clamped to 0, so the first
		/// entry is returned; null comes back only when the list is null or empty.
		/// </summary>
		public PreformScale FindPreformScaleNearest(double scaleFactor)
		{
			var selected = FindPreformScaleIndexNearest(scaleFactor);
			if (_PreformScales == null || _PreformScales.Count == 0)
			{
				return null;
			}
			if (selected < 0)
			{
				selected = 0;
			}
			else if (selected >= _PreformScales.Count)
			{
				selected = _PreformScales.Count - 1;
			}
			return _PreformScales[selected];
		}

		[XmlIgnore]
		public static PreformConfig Default
		{
			get
			{
				// The collection initializer adds to the list already created by the field
				// initializer instead of assigning a new one.
				return new PreformConfig()
				{
					PreformScales =
					{
						new PreformScale(1)
					}
				};
			}
		}
	}
}
