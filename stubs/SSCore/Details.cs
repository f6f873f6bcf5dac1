// Stand-in for SSCore.User.Details of the outside library SSCore (sign-in): always signed out.
namespace SSCore.User
{
    public class Details
    {
        public static readonly Details Instance = new Details();

        public string EmailAddress { get; private set; }

        public string Name { get; private set; }
    }
}
