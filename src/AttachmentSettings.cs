using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Media.Media3D;
using DentalBaseDotNet;
using DColor = System.Drawing.Color;


namespace EvreNor
{
	/// <summary>
	/// All state lives in public fields, so serialization via [Serializable] picks up every field,
	/// including the peer object.
	/// </summary>
	[Serializable]
	public class AttachmentSettings
	{
		// could be null to indicate it was never serialized, and the attachment instance must be 'alone'
		public string library_keyword;

		// peer is null to be the left side (and peer indeed indicates the right side), other way around
		public AttachmentSettings peer;

		// the default
		public ModelType.Attachment model_type_attachment_def;

		// the adjusted parameters (can be null to indicate all parameters have been deserialized)
		public Dictionary<string, double> parameters;


		// "The serialized shape and matrix info has not yet been processed/deserialized"
		public byte[] serialized_data;
	}
}
