/*
 * Replies to PWD and XPWD with the session's working directory in double quotes, followed by the
 * fixed message.
 */
namespace DearFTP.Connection.Commands
{
    class PwdCommand : ICommand
    {
        public string[] Aliases { get; } = { "PWD", "XPWD" };

        public void Execute(Session session, FtpStream stream, string alias, string argument)
        {
            // https://tools.ietf.org/html/rfc959#appendix-II
            stream.Send(ResponseCode.PathNameCreated, $"\"{session.CurrentWorkingDirectory}\" is the current working directory");
        }
    }
}
