/*
 * A legend marker part: always built with the Marker_Legend type, it records which part type it
 * stands for and disables its own serialization.
 */
using System;
using DentalBaseDotNet;
namespace EvreNor
{
    [Serializable]
    [IgnoreTypeInSerialization]
    public class LegendToothPart : ToothPart
    {
        public ToothPartType AssociatedType { get; set; }



        public LegendToothPart(ToothPartType associatedType, Scene scene) :
            base(ToothPartType.Marker_Legend,scene)
        {
            AssociatedType = associatedType;

            SerializationDisabled = true;
        }


    }
}
