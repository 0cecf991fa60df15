/*
 * Reports a path's size for SIZE, refusing blank arguments and paths that do not resolve.
 */
using System.IO;

namespace DearFTP.Connection.Commands
{
    class SizeCommand : ICommand
    {
        public string[] Aliases { get; } = { "SIZE" };

        public void Execute(Session session, FtpStream stream, string alias, string argument)
        {
            if (string.IsNullOrWhiteSpace(argument))
            {
                stream.Send(ResponseCode.ArgumentsError, "Path can't be empty.");
                return;
            }

            var (navigablePath, path, isDir) = session.NavigablePath.GetSystemFilePath(argument);

            if (path == null)
            {
                stream.Send(ResponseCode.FileUnavailable, "Requested file does not exist.");
                return;
            }

            // Directories report a fixed 4096 instead of a measured size; files report their
            // length in bytes.
            var length = isDir ? 4096L : new FileInfo(path).Length;

            stream.Send(ResponseCode.FileStatus, length.ToString());
        }
    }
}
