// Stand-in for the startup programs server of the outside library Engine.Win; nothing calls a member of it.
namespace Engine.Win.ipc.StartupPrograms
{
    public interface IStartupProgramService
    {
    }

    public class StartupProgramsService : IStartupProgramService
    {
    }
}
