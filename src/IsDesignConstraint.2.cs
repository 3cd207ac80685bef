/*
 * Marks properties or fields of the three implant config classes as design constraints and uses
 * those marks on library XML. On first use, a static constructor collects the marked member names
 * per class by reflection. Both static methods read that shared table. One builds a cached XSLT
 * that tags the matching XML elements with an IsDesignConstraint="true" attribute. The other
 * rejects a document in which such an element carries that attribute with any other value.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Xsl;

namespace EvreNor
{
  [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
  public class IsDesignConstraint : Attribute
  {
    /// <summary>
    /// Filled only by the static constructor, with one list for each of the three classes. Looking
    /// up any other type throws KeyNotFoundException.
    /// </summary>
    public static readonly Dictionary<Type, List<string>> AllMemberNamesWithDesignConstrain = new();
    private static XslCompiledTransform? _XslTransform;

    static IsDesignConstraint()
    {
      List<Type> classAttributeTypesWithDesignConstrain = new()
      {
        typeof(ImplantLibraryEntry),
        typeof(ImplantTypeConfig),
        typeof(ImplantSubtypeConfig)
      };

      foreach (var type in classAttributeTypesWithDesignConstrain)
      {
        // Distinct drops repeated names, such as a member that reflection returns more than once
        // across the hierarchy.
        AllMemberNamesWithDesignConstrain[type] = type.GetMembers(BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetField | BindingFlags.GetProperty | BindingFlags.FlattenHierarchy)
            .Where(memInfo => memInfo.IsDefined(typeof(IsDesignConstraint), inherit: true))
            .Select(memInfo => memInfo.Name).Distinct().ToList();
      }
    }

    public static XslCompiledTransform GetXslTransformForAddingAttributeToXml()
    {
      // The stylesheet is built once and then reused for every later call.
      if (_XslTransform != null)
        return _XslTransform;

      // Resolves to "IsDesignConstraint", the element attribute that both methods use.
      string attributeName = typeof(IsDesignConstraint).Name;

      List<Type> mainClassTypes = new()
      {
        typeof(ImplantLibraryEntry),
        typeof(ImplantTypeConfig),
        typeof(ImplantSubtypeConfig)
      };

      // The first template copies every node unchanged. Each later template matches the marked
      // member elements at one nesting depth. For example, a marked ImplantTypeConfig member X
      // matches /ImplantLibraryEntry/TypeConfig/ImplantTypeConfig/X. Multi-step path patterns have
      // a higher default priority than '@*|node()', so they override the plain copy. Inside each
      // copy, existing attributes are applied before the new attribute and child nodes after it,
      // because XSLT allows attributes to be added only before any child content.
      var xsltString =
      $"<?xml version='1.0' encoding='utf-8'?>\n" +
      $"<xsl:stylesheet xmlns:xsl='http://www.w3.org/1999/XSL/Transform' version='1.0'>\n" +
      $"    <xsl:template match='@*|node()'>\n" +
      $"        <xsl:copy>\n" +
      $"            <xsl:apply-templates select='@*|node()'/>\n" +
      $"        </xsl:copy>\n" +
      $"    </xsl:template>\n" +
      $"    <xsl:template match='{string.Join(" | ", AllMemberNamesWithDesignConstrain[typeof(ImplantLibraryEntry)].Select(t => $"/ImplantLibraryEntry/{t}"))}'>\n" +
      $"        <xsl:copy>\n" +
      $"            <xsl:apply-templates select='@*'/>\n" +
      $"            <xsl:attribute name='{attributeName}'>true</xsl:attribute>\n" +
      $"            <xsl:apply-templates select='node()'/>\n" +
      $"        </xsl:copy>\n" +
      $"    </xsl:template>\n" +
      $"    <xsl:template match='{string.Join(" | ", AllMemberNamesWithDesignConstrain[typeof(ImplantTypeConfig)].Select(t => $"/ImplantLibraryEntry/TypeConfig/ImplantTypeConfig/{t}"))}'>\n" +
      $"        <xsl:copy>\n" +
      $"            <xsl:apply-templates select='@*'/>\n" +
      $"            <xsl:attribute name='{attributeName}'>true</xsl:attribute>\n" +
      $"            <xsl:apply-templates select='node()'/>\n" +
      $"        </xsl:copy>\n" +
      $"    </xsl:template>\n" +
      $"    <xsl:template match='{string.Join(" | ", AllMemberNamesWithDesignConstrain[typeof(ImplantSubtypeConfig)].Select(t => $"/ImplantLibraryEntry/TypeConfig/ImplantTypeConfig/SubtypeConfig/ImplantSubtypeConfig/{t}"))}'>\n" +
      $"        <xsl:copy>\n" +
      $"            <xsl:apply-templates select='@*'/>\n" +
      $"            <xsl:attribute name='{attributeName}'>true</xsl:attribute>\n" +
      $"            <xsl:apply-templates select='node()'/>\n" +
      $"        </xsl:copy>\n" +
      $"    </xsl:template>\n" +
      $"</xsl:stylesheet>";
      var xslDoc = new XmlDocument();
      xslDoc.LoadXml(xsltString);
      _XslTransform = new XslCompiledTransform();
      _XslTransform.Load(xslDoc);
      return _XslTransform;
    }


    public static void CheckXmlForInvalidAttributeValue(Stream xmlInputStream)
    {
      string attributeName = typeof(IsDesignConstraint).Name;

      var xmlDoc = new XmlDocument();
      xmlDoc.Load(xmlInputStream);

      List<string> paths = new();

      // The predicate selects only elements that already carry the attribute with a value other
      // than "true", such as "false". An element without the attribute compares an empty node-set,
      // which is false, so that element passes.
      paths.AddRange(AllMemberNamesWithDesignConstrain[typeof(ImplantLibraryEntry)].Select(t => $"/ImplantLibraryEntry/{t}[@{attributeName}!=\"true\"]"));
      paths.AddRange(AllMemberNamesWithDesignConstrain[typeof(ImplantTypeConfig)].Select(t => $"/ImplantLibraryEntry/TypeConfig/ImplantTypeConfig/{t}[@{attributeName}!=\"true\"]"));
      paths.AddRange(AllMemberNamesWithDesignConstrain[typeof(ImplantSubtypeConfig)].Select(t => $"/ImplantLibraryEntry/TypeConfig/ImplantTypeConfig/SubtypeConfig/ImplantSubtypeConfig/{t}[@{attributeName}!=\"true\"]"));

      // All three depths are checked in one XPath union query.
      var faultyNodes = xmlDoc.SelectNodes(string.Join(" | ", paths));

      // Only the first faulty node in document order is reported, with its outer XML included in
      // the message.
      if (faultyNodes.Count > 0)
        throw new InvalidDataException($"Invalid attribute value for {attributeName} in {faultyNodes.Item(0).OuterXml}");
    }
  }
}
