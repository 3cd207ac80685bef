using System;
using DentalBaseDotNet;

namespace EvreNor
{
    /// <summary> A tooth part shown in tooth chart only used as legend in right top corner. Can not be serialized. </summary>
    [Serializable]
	[IgnoreTypeInSerialization]
	public class LegendToothPart : ToothPart
	{
		/// <summary> Type this legend is associated with </summary>
        public ToothPartType AssociatedType { get; set; }

        /// <summary> Constructor </summary>
		/// <param name="associatedType"></param>
		public LegendToothPart(ToothPartType associatedType, Scene scene) : 
            base(ToothPartType.Marker_Legend, scene)
		{
            // The legend's own part type is always Marker_Legend; the type it stands for in the
            // chart is kept here instead.
            AssociatedType = associatedType;
			// Set on every instance so legend parts are never written out with the scene.
			SerializationDisabled = true;
		}
	}
}
