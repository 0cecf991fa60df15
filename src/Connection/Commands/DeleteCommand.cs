/*
 * Deletes a file (DELE) or a whole directory tree (RMD, XRMD) named relative to the session's
 * current directory. The path is resolved through NavigablePath and then checked in order: it must
 * exist, it must not lie at the share-listing root, and its share must be among the session's
 * writable shares. Only after these checks is the alias matched against the kind of entry found.
 */
using System.IO;
using System.Linq;

namespace DearFTP.Connection.Commands
{
    class DeleteCommand : ICommand
    {
        public string[] Aliases { get; } = { "DELE", "RMD", "XRMD" };

        public void Execute(Session session, FtpStream stream, string alias, string argument)
        {
            // path is null when the name or its directory part can't be found. path is set but
            // fullPath is null when the target sits at the virtual root, which the next check
            // catches.
            var (path, fullPath, isFolder) = session.NavigablePath.GetSystemFilePath(argument);

            if (path == null)
            {
                stream.Send(ResponseCode.FileUnavailable, "File does not exist.");
                return;
            }

            if (path.CurrentDirectory == "/")
            {
                stream.Send(ResponseCode.FileUnavailable, "Operation not allowed: can't remove a share.");
                return;
            }

            if (!session.WritablesShares.Contains(path.CurrentShare))
            {
                stream.Send(ResponseCode.FileUnavailable, "You don't have write access to this file.");
                return;
            }

            if (isFolder)
            {
                // This is a recursive delete, so a non-empty directory is removed together with
                // everything inside it.
                if (alias.ToUpper() == "RMD" || alias.ToUpper() == "XRMD")
                {
                    Directory.Delete(fullPath, true);
                    stream.Send(ResponseCode.FileActionOK, "Directory successfully deleted.");
                    
                }
                else
                {
                    stream.Send(ResponseCode.ArgumentsError, "Path is a directory and not a file.");
                }
            }
            else
            {
                if (alias.ToUpper() == "DELE")
                {
                    File.Delete(fullPath);
                    stream.Send(ResponseCode.FileActionOK, "File successfully deleted");
                }
                else
                {
                    stream.Send(ResponseCode.ArgumentsError, "Path is a file and not a directory.");
                }
            }
        }
    }
}
