// Stand-in for Engine.Win.SSApp of the outside library Engine.Win.
namespace Engine.Win
{
    public static class SSApp
    {
        public const string VERSION_STRING = "1.0.0";
    }
}
