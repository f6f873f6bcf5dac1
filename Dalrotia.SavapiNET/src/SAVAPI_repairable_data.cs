namespace Dalrotia.SavapiNET
{
    // TRepairableData = record
    //   FileInfo: TFileDetails;
    //   MalwareInfo: TMalwareInfo;
    // end;
    // PRepairableData = ^TRepairableData;
    internal struct SAVAPI_repairable_data
    {
        /// <summary>
        /// The native record holds both structures inline, not through pointers.
        /// </summary>
        public FileDetails file_info;
        public MalwareInfo malware_info;
    }
}
