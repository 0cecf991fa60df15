/*
 * Handles CDUP and XCUP by navigating the session's path to "..". The reply depends on whether
 * NavigateTo succeeded.
 */
namespace DearFTP.Connection.Commands
{
    class ParentDirectoryCommand : ICommand
    {
        public string[] Aliases { get; } = { "CDUP", "XCUP" };

        public void Execute(Session session, FtpStream stream, string alias, string argument)
        {
            if (session.NavigablePath.NavigateTo(".."))
                stream.Send(ResponseCode.FileActionOK, "Directory successfully changed.");
            else
                stream.Send(ResponseCode.FileUnavailable, "Failed to change directory.");
        }
    }
}
