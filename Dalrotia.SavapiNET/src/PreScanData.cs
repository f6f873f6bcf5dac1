/*
 * Groups flag bits with the details of one file in a value struct.
 */
using System;

namespace Dalrotia.SavapiNET
{
	public struct PreScanData
	{
		public Flags Flags;

		public FileDetails FileDetails;
	}
}
