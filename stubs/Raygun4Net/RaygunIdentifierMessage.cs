// Stand-in for Mindscape.Raygun4Net.Messages.RaygunIdentifierMessage: the user of a crash report.
namespace Mindscape.Raygun4Net.Messages
{
    public class RaygunIdentifierMessage
    {
        public RaygunIdentifierMessage(string identifier)
        {
            Identifier = identifier;
        }

        public string Identifier { get; set; }

        public bool IsAnonymous { get; set; }

        public string FullName { get; set; }

        public string UUID { get; set; }
    }
}
