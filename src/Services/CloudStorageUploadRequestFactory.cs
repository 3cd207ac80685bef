/*
 * Builds a CloudStorageUploadRequest from a jaw's project directory, GUID and name, rejecting a
 * null jaw with ArgumentNullException. Each request gets a fresh random RequestUuid, so two calls
 * for the same jaw yield distinct ids.
 */
using DentalConfig.CloudStorage;
using System;

namespace EvreNor.Services;

public class CloudStorageUploadRequestFactory : ICloudStorageUploadRequestFactory
{

    /// <inheritdoc />
    public CloudStorageUploadRequest FromJaw(Jaw jaw)
    {
        ArgumentNullException.ThrowIfNull(jaw);

        return new()
        {
            ProjectDirectory = jaw.ProjectDir,
            ProjectGuid = jaw.ProjectGUID,
            ProjectName = jaw.ProjectName,
            RequestUuid = Guid.NewGuid()
        };
    }
}
