/*
 * Renames for RNFR in one exchange. It checks the source, replies that it is waiting for a
 * destination, then reads the next command directly from the control stream. That command must be
 * RNTO, and its path is checked for validity, absence and write access before the file or
 * directory is moved. Each failed check ends the exchange with its own reply.
 */
using System.IO;
using System.Linq;

namespace DearFTP.Connection.Commands
{
    class RenameCommand : ICommand
    {
        public string[] Aliases { get; } = { "RNFR" };

        public void Execute(Session session, FtpStream stream, string alias, string argument)
        {
            var (navigablePath, path, isDir) = session.NavigablePath.GetSystemFilePath(argument);

            if (navigablePath == null)
            {
                stream.Send(ResponseCode.FileUnavailable, "File does not exist.");
                return;
            }

            // Entries resolved at the root are shares, so they cannot be renamed.
            if (navigablePath.CurrentDirectory == "/")
            {
                stream.Send(ResponseCode.FileUnavailable, "Operation not allowed: can't remove a share.");
                return;
            }

            if (!session.WritablesShares.Contains(navigablePath.CurrentShare))
            {
                stream.Send(ResponseCode.FileUnavailable, "You don't have write access to this file.");
                return;
            }

            stream.Send(ResponseCode.PendingFurtherInformation, "Waiting destination.");
            // Blocks until the client sends its next command. Any command other than RNTO gets a
            // bad-sequence reply and is not executed.
            var (command, filePath) = stream.Receive();

            if (command.ToUpper() != "RNTO")
            {
                stream.Send(ResponseCode.BadSequence, "Expected a RNTO command.");
                return;
            }

            // The destination is resolved from the session's current path, apart from the source.
            // It may lie in another share if that share is writable.
            var (destinationNavPath, destinationPath) = session.NavigablePath.GetNewSystemFilePath(filePath);

            if (destinationPath == null)
            {
                stream.Send(ResponseCode.FileUnavailable, "Invalid destination path.");
                return;
            }

            if (File.Exists(destinationPath) || Directory.Exists(destinationPath))
            {
                stream.Send(ResponseCode.FileUnavailable, "Destination path already exists.");
                return;
            }

            if (!session.WritablesShares.Contains(destinationNavPath.CurrentShare))
            {
                stream.Send(ResponseCode.FileUnavailable, "You don't have write access to this file.");
                return;
            }

            // isDir from the source lookup chooses between Directory.Move and File.Move.
            if (isDir)
                Directory.Move(path, destinationPath);
            else
                File.Move(path, destinationPath);

            stream.Send(ResponseCode.FileActionOK, "File successfully renamed.");
        }
    }
}
