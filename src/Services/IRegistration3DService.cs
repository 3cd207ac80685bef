/*
 * Declares best-fit registration of a moving object onto a static one, returning a double.
 */
using DentalBaseDotNet;

namespace EvreNor.Services;

public interface IRegistration3DService
{
    /// <summary>
    /// matrixInOut is passed by ref, so the caller's matrix is both input and output.
    /// </summary>
    double BestFitRegistration(ViewerObject staticObject, ViewerObject movingObject, ref Matrix4 matrixInOut, Registration3DSettings rs, AsyncOperationWatchDog watchDog);
}
