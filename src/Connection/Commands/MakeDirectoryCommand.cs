/*
 * Creates a directory for MKD and XMKD after a chain of checks, each of which ends the command
 * with its own reply. The argument must not already resolve, must not land at the root, must map
 * to a free file system path, and must lie in a writable share.
 */
using System;
using System.IO;
using System.Linq;

namespace DearFTP.Connection.Commands
{
    class MakeDirectoryCommand : ICommand
    {
        public string[] Aliases { get; } = { "MKD", "XMKD" };

        public void Execute(Session session, FtpStream stream, string alias, string argument)
        {
            // Any existing file or directory the argument resolves to blocks creation.
            if (session.NavigablePath.GetSystemFilePath(argument).Path != null)
            {
                stream.Send(ResponseCode.FileUnavailable, "Directory already exists.");
                return;
            }

            var (navigablePath, path) = session.NavigablePath.GetNewSystemFilePath(argument);

            // A new path located at the root "/" is refused.
            if (navigablePath?.CurrentDirectory == "/")
            {
                stream.Send(ResponseCode.FileUnavailable, "Can't modify the root.");
                return;
            }

            if (path == null)
            {
                stream.Send(ResponseCode.FileUnavailable, "Invalid destination path.");
                return;
            }

            if (File.Exists(path) || Directory.Exists(path))
            {
                stream.Send(ResponseCode.FileUnavailable, "Destination path already exists.");
                return;
            }

            if (!session.WritablesShares.Contains(navigablePath.CurrentShare))
            {
                stream.Send(ResponseCode.FileUnavailable, "You don't have write access to this file.");
                return;
            }

            // CreateDirectory also creates any missing intermediate directories.
            Directory.CreateDirectory(path);
            stream.Send(ResponseCode.FileActionOK, "Directory successfully created.");
        }
    }
}
