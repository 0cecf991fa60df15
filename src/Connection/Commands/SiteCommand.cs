/*
 * Answers every SITE request with a not-implemented reply, ignoring the alias and argument.
 */
namespace DearFTP.Connection.Commands
{
    class SiteCommand : ICommand
    {
        public string[] Aliases { get; } = { "SITE" };

        public void Execute(Session session, FtpStream stream, string alias, string argument)
        {
            stream.Send( ResponseCode.NotImplemented, "SITE command not implemented.");
        }
    }
}
