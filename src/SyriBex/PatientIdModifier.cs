/*
 * Builds patient ids for the backend and writes each one into the shared PatientIdDto, which
 * raises its change event and records history. Both methods produce the settings prefix, a colon
 * and an uppercase hex SHA-256 digest. The random variant replaces the digest's first character
 * with a tag that marks a sample case or a random one.
 */
using DentalConfig.RxForm.JsonSerialization.Model.Interop.Tooth;
using DentalBaseDotNet.MathUtils;
using DentalConfig.Settings;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using DentalConfig.Extensions;

namespace EvreNor.SyriBex;

public class PatientIdModifier
{
    private const String RandomPatientIdTag = "R";
    private const String SampleCasePatientIdTag = "S";

    public readonly PatientIdDto PatientIdDto;

    public PatientIdModifier(PatientIdDto patientIdDto)
    {
        PatientIdDto = patientIdDto;
    }

    public String RandomizePatientId(Boolean isSampleCase)
    {
        var random = new Random();
        using var sha256 = SHA256.Create();
        var seed = new Byte[256];
        random.NextBytes(seed);
        var hashBytes = sha256.ComputeHash(seed);
        var hashString = BitConverter.ToString(hashBytes).Replace("-", "");
        var suffix = isSampleCase ? SampleCasePatientIdTag : RandomPatientIdTag;
        // Removing the first hex character and inserting the one-letter tag keeps all 64
        // characters, e.g. a digest starting "A1B2" becomes "S1B2" for a sample case.
        String trimmedId = hashString
            .Remove(0, 1)
            .Insert(0, suffix);
        String patientId = $"{ApplicationSettings.SyriBexPatientIdForSyriBexBackendPrefix}:{trimmedId}";
        PatientIdDto.CurrentPatientId = patientId;
        return patientId;
    }

    public String GeneratePatientIdFromJaw(Jaw jaw)
    {
        ArgumentNullException.ThrowIfNull(jaw, nameof(jaw));

        var idComponents = new List<string>();
        if (!string.IsNullOrEmpty(jaw.ProjectName))
        {
            idComponents.Add(jaw.ProjectName);
        }

        if (!string.IsNullOrEmpty(jaw.ProjectGUID))
        {
            idComponents.Add(jaw.ProjectGUID);
        }

        idComponents.Add(jaw.PatientId.ToString());

        // Empty project names and GUIDs are left out before the parts are joined with underscores,
        // so a jaw with name P, no GUID and patient id 7 hashes "P_7". The same inputs always give
        // the same id.
        string patientIdWithoutPrefix = string.Join('_', idComponents);
        string patientId = $"{ApplicationSettings.SyriBexPatientIdForSyriBexBackendPrefix}:" +
                           $"{BitConverter.ToString(SHA256.HashData(Encoding.ASCII.GetBytes(patientIdWithoutPrefix))).Replace("-", "")}";
        PatientIdDto.CurrentPatientId = patientId;
        return patientId;
    }
}
