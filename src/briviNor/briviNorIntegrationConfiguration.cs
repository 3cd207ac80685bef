/*
 * Decides whether Share3DPreview applies to a jaw imported through the ScanImport01 path, and
 * strips the prefix from imported order ids. An order counts as such when its imported id starts
 * with 'ScanImport01@'. IsScanImport01Share3DPreviewEnabled first looks for a .myBrivinorMeta file
 * in the project directory. It then reads the company configuration XML and reports the feature as
 * enabled only when a Share3DPreview element is present. Missing or unreadable files and
 * directories are recorded through ErrorReporting and give false, while blank settings give null.
 */
using System.Diagnostics.CodeAnalysis;
using DentalConfig;
using DentalConfig.Utils;
using EvreNor.briviNor.Model;

namespace EvreNor.briviNor;

public class briviNorIntegrationConfiguration
{
    /// <summary>
    /// Stripped by TryGetiTeroOrderId: 'ScanImport01@12345' gives '12345'.
    /// </summary>
    private const string briviNorCasePrefix = "ScanImport01@";

    public static bool? IsScanImport01Share3DPreviewEnabled(Jaw jaw)
    {
        if (jaw == null || !IsiTeroOrder(jaw.ImportedOrderId))
        {
            return false;
        }

        bool? hasMyBrivinorMetaFileInProjectDirectory = HasMyBrivinorMetaFileInProjectDirectory(jaw.ProjectDir);
        
        // The result is three-valued. A blank project directory (null) or a missing meta file
        // (false) is returned unchanged. The company settings file is read only when a
        // .myBrivinorMeta file is present.
        return hasMyBrivinorMetaFileInProjectDirectory != true ? hasMyBrivinorMetaFileInProjectDirectory : IsShare3DPreviewEnabledInCaseStateConfiguration();
    }

    public static bool TryGetiTeroOrderId(string? importedOrderId, [NotNullWhen(true)] out string? briviNorOrderId)
    {
        briviNorOrderId = null;

        if (!IsiTeroOrder(importedOrderId))
        {
            return false;
        }

        // Slices off the prefix; an id that is the prefix alone gives an empty string and still
        // returns true.
        briviNorOrderId = importedOrderId[briviNorCasePrefix.Length..];
        return true;
    }

    /// <summary>
    /// A null id gives false, and NotNullWhen(true) lets callers use the id without a null check
    /// after a true result.
    /// </summary>
    public static bool IsiTeroOrder([NotNullWhen(true)] string? importedOrderId) => importedOrderId?.StartsWith(briviNorCasePrefix) == true;

    private static bool? IsShare3DPreviewEnabledInCaseStateConfiguration()
    {
        var filePath = Config.ApplicationSettings.ScanImport01CompanyConfigurationFilePath;

        // Null means the path setting is blank, as opposed to false for a configured file that is
        // missing or unusable.
        if (string.IsNullOrEmpty(filePath))
        {
            return null;
        }
        
        if (!File.Exists(filePath))
        {
            ErrorReporting.AddSessionEvent($@"ScanImport01Share3DPreviewEnabledInCaseStateConfigurationNotFound(File=""{filePath}"")");
            return false;
        }

        // Deserialization failures are reported with the first error as inner exception and
        // treated as disabled.
        var opResult = XmlHelper.DeserializeFromXml<CompanyConfiguration>(filePath);

        if (!opResult.Success)
        {
            ErrorReporting.HandleException(
                new Exception($@"ScanImport01Share3DPreviewEnabledCrash(File=""{filePath}"")",
                    opResult.Errors.FirstOrDefault()),
                true
            );

            return false;
        }

        // Share3DPreview being present is enough; its ApplicableForDoctors list is not consulted.
        if (opResult.Result?.Company?.Settings?.Features is null)
        {
            ErrorReporting.AddSessionEvent($@"ScanImport01Share3DPreviewEnabledInCaseStateConfigurationMissingFeaturesSection(File=""{filePath}"")");
            return false;
        }

        if (opResult.Result.Company.Settings.Features.Share3DPreview is null)
        {
            ErrorReporting.AddSessionEvent($@"ScanImport01Share3DPreviewEnabledInCaseStateConfigurationFeatureNotEnabled(File=""{filePath}"",Feature=Share3DPreview)");
            return false;
        }

        return true;
    }
    
    private static bool? HasMyBrivinorMetaFileInProjectDirectory(string projectDir)
    {
        // A blank directory gives null, which IsScanImport01Share3DPreviewEnabled passes through
        // unchanged.
        if (string.IsNullOrWhiteSpace(projectDir))
        {
            return null;
        }

        if (!Directory.Exists(projectDir))
        {
            ErrorReporting.AddSessionEvent($@"ScanImport01Share3DPreviewEnabledInCaseStateConfigurationProjectDirectoryNotFound(Directory=""{projectDir}"")");
            return false;
        }

        try
        {
            // Only the top level is searched, because EnumerateFiles without an option does not
            // descend into subdirectories; any matching file counts.
            return Directory
                .EnumerateFiles(projectDir, "*.myBrivinorMeta")
                .Any();
        }
        catch (Exception ex)
        {
            ErrorReporting.HandleException(
                new Exception($@"ScanImport01Share3DPreviewEnabledEnumeratingProjectDirectoryCrash(Directory=""{projectDir}"")", ex),
                true
            );
            return false;
        }
    }
}
