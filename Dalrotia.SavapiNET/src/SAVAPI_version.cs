/*
 * Holds a version as four unsigned parts: major, minor, and two build numbers.
 */
namespace Dalrotia.SavapiNET
{
    internal struct SAVAPI_version
    {
        public uint major;
        public uint minor;
        public uint build_major;
        public uint build_minor;
    }
}
