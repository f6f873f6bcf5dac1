using System;
using System.Runtime.InteropServices;

namespace Dalrotia.SavapiNET
{
	/// <summary>
	/// Return Type: int
    /// data: CallbackData*
	/// </summary>
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	internal delegate int Callback(ref CallbackData data);

	/// Return Type: int
	///savapi_fd: SAVAPI_fd
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	internal delegate int OnAccessInstanceCallback(IntPtr savapi_fd);

	/// Return Type: void
	///log_level: SAVAPI_log_level
	///message: PWSTR->WCHAR*
	///user_data: PVOID->void*
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	internal delegate void LogCallback(LoggingLevel logLevel, [In] [MarshalAs(UnmanagedType.LPWStr)] string message, IntPtr userData); 
}
