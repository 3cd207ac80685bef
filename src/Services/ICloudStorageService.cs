/*
 * Declares requesting an upload of named files for a jaw, and building a CloudStorageUploadRequest
 * from a jaw.
 */
using System.Collections.Generic;
using DentalConfig.CloudStorage;
using welnodor.Store;

namespace EvreNor.Services;

public interface ICloudStorageService
{
    void RequestUpload(Jaw jaw, IEnumerable<string> files);
}

public interface ICloudStorageUploadRequestFactory
{
    CloudStorageUploadRequest FromJaw(Jaw jaw);
}
