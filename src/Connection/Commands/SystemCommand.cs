/*
 * Answers SYST with a fixed Unix type string, whatever the host system.
 */
namespace DearFTP.Connection.Commands
{
    class SystemCommand : ICommand
    {
        public string[] Aliases { get; } = { "SYST" };

        public void Execute(Session session, FtpStream stream, string alias, string argument)
        {
            stream.Send(ResponseCode.NameSystemType, "UNIX Type: L8");
        }
    }
}
