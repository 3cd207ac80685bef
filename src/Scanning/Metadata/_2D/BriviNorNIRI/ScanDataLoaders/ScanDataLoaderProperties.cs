/*
 * Holds the inputs one scan-data loader needs: the raw JSON root, the mesh-to-JSON coordinate
 * transform, a function that opens files by name, version information and whether images load
 * lazily.
 */
using DentalBaseDotNet;
using Newtonsoft.Json.Linq;
using System.IO;

namespace EvreNor.Scanning.Metadata._2D.BriviNorNIRI.ScanDataLoaders;

public record struct ScanDataLoaderProperties(
    JObject MetadataRoot, 
    Matrix4 MeshCoordinatesToJsonCoordinates, 
    Func<string, Stream> FileLoader,
    NiriFileVersion FileVersion,
    ScannerProgramVersion ScannerProgramVersion,
    bool LazyLoadImages);
