/*
 * Update outcomes: -1 means error, 0 success, and 1 nothing to update.
 */
namespace Dalrotia.SavapiNET
{
    public enum UpdateResult
    {
        Error = -1,
        Success = 0,
        NothingToUpdate = 1
    }
}
