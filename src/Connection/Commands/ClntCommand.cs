/*
 * Answers the CLNT command with a fixed OK reply and ignores whatever name the client sends.
 */
namespace DearFTP.Connection.Commands
{
    class ClntCommand : ICommand
    {
        public string[] Aliases { get; } = {"CLNT"};

        public void Execute(Session session, FtpStream stream, string alias, string argument)
        {
            stream.Send(ResponseCode.OK, "OK");
        }
    }
}
