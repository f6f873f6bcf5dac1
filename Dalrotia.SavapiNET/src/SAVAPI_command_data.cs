/*
 * Pairs a signal identifier with an untyped pointer to command-specific data.
 */
namespace Dalrotia.SavapiNET
{
    internal struct SAVAPI_command_data
    {
        public uint signal_id;
        public /*Pointer*/ System.IntPtr command_data;
    }
}
