/*
 * Object model for the XML company configuration file that briviNorIntegrationConfiguration reads.
 * A CompanyConfiguration holds a Company whose Id is an XML attribute and whose Settings.Features
 * may hold Share3DPreview and CaseFlowManagement elements.
 */
using System.Xml.Serialization;

namespace EvreNor.briviNor.Model;

public class CompanyConfiguration
{
    public string? ConnectorMode { get; set; }
    public Company? Company { get; set; }
}

public class Company
{
    [XmlAttribute(AttributeName = "Id")]
    public string? CompanyId { get; set; }
    public CompanySettings? Settings { get; set; }
}

public class CompanySettings
{
    public Features? Features { get; set; }
}

public class Features
{
    public Share3DPreviewFeature? Share3DPreview { get; set; }
    /// <summary>
    /// XmlSerializer finds this method by naming convention and leaves out a null feature when
    /// writing.
    /// </summary>
    public bool ShouldSerializeShare3DPreview() => Share3DPreview != null;

    public CaseFlowManagementFeature? CaseFlowManagement { get; set; }
    public bool ShouldSerializeCaseFlowManagement() => CaseFlowManagement != null;
}

public class Share3DPreviewFeature
{
    public List<string>? ApplicableForDoctors { get; set; }
}

public class CaseFlowManagementFeature
{
}
