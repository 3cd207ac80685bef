/*
 * Named colors for smile design: each entry pairs a keyword with a color string, and the list is
 * written as a SmileDesignColors element containing SmileDesignColor items.
 */
using System;
using System.Collections.Generic;

namespace ProjectFileXML
{
    [Serializable]
    public class ColorWithKeyword
    {
        public string Keyword;
        public string Color;
    }

    [Serializable]
    public class SmileDesignColorDefinition
    {
        [System.Xml.Serialization.XmlArray("SmileDesignColors")]
        [System.Xml.Serialization.XmlArrayItem("SmileDesignColor")]
        public List<ColorWithKeyword> SmileDesignColors;
    }
}
