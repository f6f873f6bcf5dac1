// Stand-in for the junk shredder server of the outside library Engine.Win; nothing calls a member of it.
namespace Engine.Win.ipc.JunkShredder
{
    public interface IJunkShredderService
    {
    }

    public class JunkShredderService : IJunkShredderService
    {
    }
}
