// Stand-in for the firewall server of the outside library Engine.Win; nothing calls a member of it.
namespace Engine.Win.ipc.Firewall
{
    public interface IFirewallService
    {
    }

    public class FirewallService : IFirewallService
    {
    }
}
