// Stand-in for the applications server of the outside library Engine.Win; nothing calls a member of it.
namespace Engine.Win.ipc.Applications
{
    public interface IApplicationsService
    {
    }

    public class ApplicationsService : IApplicationsService
    {
    }
}
