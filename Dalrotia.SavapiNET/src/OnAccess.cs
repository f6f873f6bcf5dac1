namespace Dalrotia.SavapiNET
{
    /// <summary>
    /// The on-access functionality of the initialized Savapi interface.
    /// </summary>
    public class OnAccess
    {
    }
}
