/*
 * Tags a property with the tooth part type it represents, and passes an optional filename-property
 * name to the base attribute.
 */
using System;

using DentalConfig.GenericLibrary;

namespace EvreNor.SurgicalGuide
{
    [AttributeUsage(AttributeTargets.Property)]
    public class ToothPartTypeAttribute : ViewerObjectAttribute
    {
        public ToothPartTypeAttribute(ToothPartType tpt, string propertyWithFilename = null) : base (propertyWithFilename)
        {
            PartType = tpt;
        }

        public ToothPartType PartType { get; private set; }
    }
}
