/*
 * Handles CWD and XCWD by moving the session's position with NavigateTo, which leaves the position
 * untouched when any step fails, then reports success or failure.
 */
namespace DearFTP.Connection.Commands
{
    class CwdCommand : ICommand
    {
        public string[] Aliases { get; } = {"CWD", "XCWD"};

        public void Execute(Session session, FtpStream stream, string alias, string argument)
        {
            if (session.NavigablePath.NavigateTo(argument))
            {
                stream.Send(ResponseCode.FileActionOK, "Directory successfully changed.");
            }
            else
            {
                stream.Send(ResponseCode.FileUnavailable, "Failed to change directory.");
            }
        }
    }
}
