/*
 * A 2D image point held as two doubles and marked for XML serializer inclusion.
 */
using welnodor;
using Newtonsoft.Json;

namespace ProjectFileXML
{
	[GenerateXmlSerializerInclude]
	public struct ImagePoint
	{
        public double X;
		public double Y;
	}
}
