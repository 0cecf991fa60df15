/*
 * Accepts any TYPE argument with an OK reply; the argument is ignored and nothing changes.
 */
namespace DearFTP.Connection.Commands
{
    class TypeCommand : ICommand
    {
        public string[] Aliases { get; } = { "TYPE" };

        public void Execute(Session session, FtpStream stream, string alias, string argument)
        {
            stream.Send(ResponseCode.OK, "Type changed.");
        }
    }
}
