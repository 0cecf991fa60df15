/*
 * Serves MDTM in two forms. Given a path alone, it reports the entry's last write time in UTC;
 * given a leading timestamp and then a path, it sets that time, but only if the path's share is
 * writable. Both forms resolve the path through NavigablePath.GetSystemFilePath and treat files
 * and directories alike through FileSystemInfo.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;

namespace DearFTP.Connection.Commands
{
    class FileModificationTimeCommand : ICommand
    {
        public const string DateFormat = "yyyyMMddHHmmss";

        public string[] Aliases { get; } = { "MDTM" };

        public void Execute(Session session, FtpStream stream, string alias, string argument)
        {
            if (string.IsNullOrWhiteSpace(argument))
            {
                stream.Send(ResponseCode.ArgumentsError, "Path can't be empty.");
                return;
            }

            var args = argument.Split(' ');

            // Example: a 14-digit timestamp followed by "my file.txt" splits into the timestamp
            // plus "my" and "file.txt", which are joined back into "my file.txt". If the first
            // word doesn't parse as a timestamp, or there is no second word, the whole argument is
            // read as a path, so a file name containing spaces still works.
            if (args.Length > 1 
                && DateTime.TryParseExact(args[0], DateFormat, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var newDate))
            {
                ModifyTime(session, stream, newDate, string.Join(' ', args.Skip(1)));
            }
            else
            {
                SendTime(session, stream, argument);
            }
        }

        private static void SendTime(Session session, FtpStream stream, string argument)
        {
            // Only the system path is used here. It is null both for a missing entry and for one
            // at the share-listing root, so both cases get the same not-found reply.
            var (_, path, isFolder) = session.NavigablePath.GetSystemFilePath(argument);

            if (path == null)
            {
                stream.Send(ResponseCode.FileUnavailable, "Requested file does not exist.");
                return;
            }

            FileSystemInfo fileSystemInfo;
            if (!isFolder)
            {
                fileSystemInfo = new FileInfo(path);
            }
            else
            {
                fileSystemInfo = new DirectoryInfo(path);
            }
            
            // The time is formatted with the same pattern that parsing accepts, so a value read
            // here can be sent back unchanged to set it.
            stream.Send(ResponseCode.FileStatus, fileSystemInfo.LastWriteTimeUtc.ToString(DateFormat));
        }

        private void ModifyTime(Session session, FtpStream stream, DateTime date, string path)
        {
            var (navigablePath, fullPath, isFolder) = session.NavigablePath.GetSystemFilePath(path);

            if (fullPath == null)
            {
                stream.Send(ResponseCode.FileUnavailable, "Requested file does not exist.");
                return;
            }

            // navigablePath is non-null here, because GetSystemFilePath sets fullPath only
            // together with it.
            if (!session.WritablesShares.Contains(navigablePath.CurrentShare))
            {
                stream.Send(ResponseCode.FileUnavailable, "You don't have write access to this file.");
                return;
            }

            FileSystemInfo fileSystemInfo;
            if (!isFolder)
            {
                fileSystemInfo = new FileInfo(fullPath);
            }
            else
            {
                fileSystemInfo = new DirectoryInfo(fullPath);
            }

            fileSystemInfo.LastWriteTimeUtc = date;

            stream.Send(ResponseCode.OK, "Modification date successfully changed.");
        }
    }
}
