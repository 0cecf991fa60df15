/*
 * Handles QUIT and EXIT by sending only the goodbye reply; nothing here closes the session.
 */
namespace DearFTP.Connection.Commands
{
    class QuitCommand : ICommand
    {
        public string[] Aliases { get; } = { "QUIT", "EXIT" };

        public void Execute(Session session, FtpStream stream, string alias, string argument)
        {
            stream.Send(ResponseCode.ServiceClosingConnection, "Goodbye.");
        }
    }
}
