// Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.RetVal: result codes of the geometry kernel (aliases share a value).
namespace DentalBaseDotNet;

public enum RetVal
{
    OK = 0, Ok = OK, RetVal_OK = OK, SUCCESS = OK, S_OK = OK, Success = OK, NO_ERROR = OK,
    UNDEFINED_ERROR = 1, InternalError = 2, COMMAND_FAILED = 3,
    CANCELLED = 10, Cancelled = CANCELLED, OperationCanceled = CANCELLED, USER_CANCELLED_OPERATION = CANCELLED, UserAborted = CANCELLED, ABORTED_REQUEST = 11,
    INVALID_PARAMS = 20, ERR_INVALID_PARAMETER = INVALID_PARAMS, ILLEGAL_ARGUMENT = INVALID_PARAMS, e_InvalidArgumentValue = INVALID_PARAMS,
    COULDNT_LOAD_FILE = 30, COULD_NOT_WRITE_TO_THAT_PATH = 31, UnableToOpenFileForWriting = COULD_NOT_WRITE_TO_THAT_PATH, PermissionDenied = 32,
    CUSTOMER_DISABLES_SAVING = 33,
    DataIsMissing = 40, NoData = 41, NoJob = 42, NOT_INITIALIZED = 43,
    NotPerformed = 50, PARTIAL_SUCCESS_DID_NOTHING = 51, UNKNOWN_FEATURE = 52,
    LicenseError = 60,
    InvalidTrianglesAndVerticesFromMeshStructure_InputArrayInvalidLengths = 70,
    InvalidTrianglesAndVerticesFromMeshStructure_FinalArrayHasGapsInIndexing = 71,
    MergedMeshNotSLMOptimized = 72,
}
