/*
 * Exception for invalid denture placement coordinates, thrown by
 * DenturePlacementCoordinatesMetaDataService.Save when the planes aren't orthogonal or the incisal
 * point isn't on both. Offers the three standard constructors.
 */
using System;

namespace EvreNor.Services
{
    public class DenturePlacementCoordinatesMetaDataInvalidException : Exception
    {
        public DenturePlacementCoordinatesMetaDataInvalidException()
        {
        }

        public DenturePlacementCoordinatesMetaDataInvalidException(string message) : base(message)
        {
        }

        public DenturePlacementCoordinatesMetaDataInvalidException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
