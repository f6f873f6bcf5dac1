namespace Dalrotia.SavapiNET
{
    //! Used to enable or disable protection cloud
    public enum ProtectionCloud
    {
        /// <summary>
        /// Numeric values are passed to the native side as they are.
        /// </summary>
        Disabled = 0x0,
        Enabled =  0x1
    }
}
