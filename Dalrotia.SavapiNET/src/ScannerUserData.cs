namespace Dalrotia.SavapiNET
{
    // 0.9.1
    //  TScannerUserData = record
    //    MalwareFound: ByteBool;
    //    MalwareName: PChar16;
    //    FileStatusData: Pointer;
    //  end;
    public struct ScannerUserData
    {
        /// <summary>
        /// The native record declares MalwareFound as a ByteBool and MalwareName as a PChar16; this
        /// managed version isn't laid out for direct marshaling.
        /// </summary>
        public bool malwareFound;
        public string malwareName;
        public FileStatusData fileStatusData;
    }
}
