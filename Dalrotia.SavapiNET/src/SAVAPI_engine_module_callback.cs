using System;
using System.Runtime.InteropServices;

namespace Dalrotia.SavapiNET
{
    // 0x80 (128)=SAVAPI_ERROR_CONTINUE
    // 0x00 (  0)=SAVAPI_ERROR_ABORT
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate Int32 SAVAPI_ENGINE_MODULE_CALLBACK(
        [MarshalAs(UnmanagedType.LPWStr), In] string /*Char16*/ name,
        SAVAPI_engine_module_type type,
        IntPtr user_data
    );
}
