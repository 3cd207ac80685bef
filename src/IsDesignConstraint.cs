/*
 * Marks fields and properties of the implant library entry, type and subtype classes as design
 * constraints and applies those marks to XML. A static constructor collects, per class, the names
 * of public instance members carrying the attribute. GetXslTransformForAddingAttributeToXml builds
 * and caches an XSLT that copies a document and adds IsDesignConstraint="true" to the matching
 * elements. CheckXmlForInvalidAttributeValue rejects a document where such an element carries the
 * attribute with another value. Both rely on element paths nesting ImplantLibraryEntry,
 * TypeConfig/ImplantTypeConfig and SubtypeConfig/ImplantSubtypeConfig.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Xsl;

namespace EvreNor
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property,AllowMultiple =false,Inherited =true)]
    public class IsDesignConstraint : Attribute
    {
        /// <summary>
        /// Keyed by exactly the three classes listed in the static constructor, so looking up any
        /// other type throws KeyNotFoundException.
        /// </summary>
        public static readonly Dictionary<Type, List<string>> AllMemberNamesWithDesignConstrain;

        static IsDesignConstraint()
        {
            AllMemberNamesWithDesignConstrain = new Dictionary<Type, List<string>>();
            List<Type> types = new List<Type>();
            types.Add(typeof(ImplantLibraryEntry));
            types.Add(typeof(ImplantTypeConfig));
            types.Add(typeof(ImplantSubtypeConfig));
            foreach (Type t in types)
            {
                // The attribute is looked up including inheritance, and Distinct keeps a name once
                // even when several members share it.
                AllMemberNamesWithDesignConstrain[t] =
                     t.GetMembers(System.Reflection.BindingFlags.Public |
                        System.Reflection.BindingFlags.Instance |
                        System.Reflection.BindingFlags.GetField |
                        System.Reflection.BindingFlags.FlattenHierarchy |
                        System.Reflection.BindingFlags.GetProperty)
                    .Where(memInfo => memInfo.IsDefined(typeof(IsDesignConstraint), true))
                     .Select(memInfo => memInfo.Name)
                         .Distinct()
                         .ToList();
            }
        }
        static XslCompiledTransform _XslTransform;
        public static XslCompiledTransform GetXslTransformForAddingAttributeToXml()
        {
            // The transform is built on the first call, and the same instance is returned
            // afterwards.
            if (_XslTransform != null)
                return _XslTransform;

            string attributeName = nameof(IsDesignConstraint);

            List<Type> types = new List<Type>();
            types.Add(typeof(ImplantLibraryEntry));
            types.Add(typeof(ImplantTypeConfig));
            types.Add(typeof(ImplantSubtypeConfig));

            // The first template copies every node and attribute unchanged. Each later template
            // matches the marked member elements at one nesting level, for example
            // /ImplantLibraryEntry/X for a marked member X. It copies them with the extra
            // attribute written after their existing attributes and before their content.
            string xslContent = @"<?xml version='1.0' encoding='utf-8'?>
<xsl:stylesheet xmlns:xsl='http://www.w3.org/1999/XSL/Transform' version='1.0'>
    <xsl:template match='@*|node()'>
        <xsl:copy>
            <xsl:apply-templates select='@*|node()'/>
        </xsl:copy>
    </xsl:template>
    <xsl:template match='" +
 String.Join(" | ", AllMemberNamesWithDesignConstrain[typeof(ImplantLibraryEntry)].Select(t => "/ImplantLibraryEntry/" + t )) + @"'>
        <xsl:copy>
            <xsl:apply-templates select='@*'/>
            <xsl:attribute name='" + attributeName + @"'>true</xsl:attribute>
            <xsl:apply-templates select='node()'/>
        </xsl:copy>
    </xsl:template>
    <xsl:template match='" +
 String.Join(" | ", AllMemberNamesWithDesignConstrain[typeof(ImplantTypeConfig)].Select(t => "/ImplantLibraryEntry/TypeConfig/ImplantTypeConfig/" + t)) + @"'>
        <xsl:copy>
            <xsl:apply-templates select='@*'/>
            <xsl:attribute name='" + attributeName + @"'>true</xsl:attribute>
            <xsl:apply-templates select='node()'/>
        </xsl:copy>
    </xsl:template>
    <xsl:template match='" +
     String.Join(" | ", AllMemberNamesWithDesignConstrain[typeof(ImplantSubtypeConfig)].Select(t => "/ImplantLibraryEntry/TypeConfig/ImplantTypeConfig/SubtypeConfig/ImplantSubtypeConfig/" + t)) + @"'>
        <xsl:copy>
            <xsl:apply-templates select='@*'/>
            <xsl:attribute name='" + attributeName + @"'>true</xsl:attribute>
            <xsl:apply-templates select='node()'/>
        </xsl:copy>
    </xsl:template>
</xsl:stylesheet>";

            XmlDocument xslt = new XmlDocument();
            xslt.LoadXml(xslContent);
            _XslTransform = new XslCompiledTransform();
            _XslTransform.Load(xslt);
            return _XslTransform;
        }


        public static void CheckXmlForInvalidAttributeValue(System.IO.Stream xmlInputStream)
        {
            string attributeName = nameof(IsDesignConstraint);
            XmlDocument xDoc = new XmlDocument();
            xDoc.Load(xmlInputStream);
            List<string> selectionList = new List<string>();

            // Each path selects a marked member element whose IsDesignConstraint attribute exists
            // and differs from true; in XPath 1.0 an element without the attribute does not match.
            selectionList.AddRange(AllMemberNamesWithDesignConstrain[typeof(ImplantLibraryEntry)].Select(t => "/ImplantLibraryEntry/" + t +"[@"+ attributeName+"!=\"true\"]"));
            selectionList.AddRange(AllMemberNamesWithDesignConstrain[typeof(ImplantTypeConfig)].Select(t => "/ImplantLibraryEntry/TypeConfig/ImplantTypeConfig/" + t + "[@" + attributeName + "!=\"true\"]"));
            selectionList.AddRange(AllMemberNamesWithDesignConstrain[typeof(ImplantSubtypeConfig)].Select(t => "/ImplantLibraryEntry/TypeConfig/ImplantTypeConfig/SubtypeConfig/ImplantSubtypeConfig/"  + t + "[@" + attributeName + "!=\"true\"]"));

            XmlNodeList nodesWithAttmib = xDoc.SelectNodes(String.Join(" | ",selectionList));
            // Only the first offending element is named in the exception, and a document with none
            // passes without error.
            if(nodesWithAttmib.Count > 0)
            {
                throw new System.IO.InvalidDataException("Invalid attribute value for " + attributeName + " in " + nodesWithAttmib.Item(0).OuterXml);
            }
            
        }


    }
}
