using System.IO;

namespace Dalrotia.SavapiNET
{
    /// <summary>
    /// This class holds all the properties you can set when you create or
    /// recreate a Savapi object. In most cases the default properties where
    /// you have to set the path where the engine lies will be sufficient
    /// </summary>
    public class SavapiGlobalInitProperties
    {
        /// <summary>
        /// The product ID, per product that wants to use savapi
        /// </summary>
        public uint ProductId { get; set; }
    
        // private attributes
        private uint apiMajorVersion = 5;
        private uint apiMinorVersion = 3;
        /// <summary>
        /// Paths are copied from SavapiSdkBinPath when the object is constructed; changing the bin
        /// path afterwards does not update existing instances.
        /// </summary>
        private string engineDirectoryPath = Savapi.SavapiSdkBinPath;
        private string vdfsDirectoryPath = Savapi.SavapiSdkBinPath;
        private string avllDirectoryPath = Savapi.SavapiSdkBinPath;
        /// <summary>
        /// The key file defaults to a fixed name in the bin folder.
        /// </summary>
        private string keyFile = Path.Combine(Savapi.SavapiSdkBinPath, "HBEDV.KEY");
    
        /// <summary>
        /// Specifies which key file is to be used
        /// </summary>
        public string KeyFileName
        {
            get { return keyFile; }
            set { keyFile = value; }
        }
    
        /// <summary>
        /// The major version that savapi should support
        /// </summary>
        public uint ApiMajorVersion
        {
            get { return apiMajorVersion; }
            set { apiMajorVersion = value; }
        }
    
        /// <summary>
        /// The minor version that savapi should support
        /// </summary>
        public uint ApiMinorVersion
        {
            get { return apiMinorVersion; }
            set { apiMinorVersion = value; }
        }
    
        /// <summary>
        /// The path to the engine files, this must be specified
        /// </summary>
        public string EngineDirectoryPath
        {
            get { return engineDirectoryPath; }
            set { engineDirectoryPath = value; }
        }
    
        /// <summary>
        /// The path to the vdfs, this must be specified if not explicitly
        /// requested otherwise
        /// </summary>
        public string VdfsDirectoryPath
        {
            get { return vdfsDirectoryPath; }
            set { vdfsDirectoryPath = value; }
        }

        /// <summary>
        /// The path to the avllproxy and avcert_000.crt, this must be specified if not explicitly
        /// requested otherwise
        /// </summary>
        public string AvDllDirectoryPath
        {
            get { return avllDirectoryPath; }
            set { avllDirectoryPath = value; }
        }

        /// <summary>
        /// Clones this object, which is a shallow copy
        /// </summary>
        /// <returns>
        /// The cloned instace of this objects
        /// </returns>
        public SavapiGlobalInitProperties Clone()
        {
            // MemberwiseClone copies fields; since they are strings and uints, setting a property
            // on the clone leaves the original unchanged.
            return (SavapiGlobalInitProperties)this.MemberwiseClone();
        }

    }
}
