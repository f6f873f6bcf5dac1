/*
 * Five scan result actions with fixed integer values 0 to 4, ranging from allow to wipe.
 */
namespace Dalrotia.SavapiNET
{
    public enum SAVAPI_OA_SCAN_RESULT
    {
        SAVAPI_OA_RESULT_ALLOW = 0,
        SAVAPI_OA_RESULT_DENY = 1,
        SAVAPI_OA_RESULT_DELETE = 2,
        SAVAPI_OA_RESULT_RENAME = 3,
        SAVAPI_OA_RESULT_WIPE = 4
    }
}
