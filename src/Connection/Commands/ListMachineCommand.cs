/*
 * Answers MLST and MLSD with machine-readable fact lines. MLST resolves one path and puts its
 * single fact line inside the control-channel reply. MLSD navigates to a directory and sends one
 * line per entry over the data connection. Both build their lines with GenerateInfo, whose Perm
 * fact depends on whether the share holding the path is writable.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DearFTP.Utils;

namespace DearFTP.Connection.Commands
{
    class ListMachineCommand : ICommand
    {
        public string[] Aliases { get; } = { "MLST", "MLSD" };
        /// <summary>
        /// Modification times are formatted in UTC with this pattern, as fourteen digits from year
        /// to second.
        /// </summary>
        public const string DateFormat = "yyyyMMddHHmmss";

        public void Execute(Session session, FtpStream stream, string alias, string argument)
        {
            // Any other alias falls through and gets no reply.
            switch (alias.ToUpper())
            {
                case "MLST":
                    ListSingleObject(session, stream, argument);
                    break;
                case "MLSD":
                    ListMultipleObject(session, stream, argument);
                    break;
            }
        }

        private void ListSingleObject(Session session, FtpStream stream, string argument)
        {
            var (navigablePath, path, isDir) = session.NavigablePath.GetSystemFilePath(argument);
            if (path == null)
            {
                stream.Send(ResponseCode.FileUnavailable, "Requested file does not exist.");
                return;
            }

            // isDir from the path lookup decides which FileSystemInfo is built, so GenerateInfo
            // picks the matching facts.
            var info = isDir ? (FileSystemInfo)new DirectoryInfo(path) : new FileInfo(path);
            var writeable = session.WritablesShares.Contains(navigablePath.CurrentShare);

            stream.Send(ResponseCode.FileActionOK, "Listing.", new[] { GenerateInfo(info, writeable) });
        }

        private void ListMultipleObject(Session session, FtpStream stream, string argument)
        {
            var dataConnection = session.DataConnection;
            if (!dataConnection.IsAvailable)
            {
                stream.Send(ResponseCode.DataConnectionOpenError, "Passive mode not activated.");
                return;
            }
            
            // NavigateTo is called on a separate NavigablePath built from the session's, not on
            // the session's own.
            var navigablePath = new NavigablePath(session.NavigablePath);
            if (!navigablePath.NavigateTo(argument))
            {
                stream.Send(ResponseCode.FileUnavailable, "Invalid path.");
                return;
            }
            
            var writeable = session.WritablesShares.Contains(navigablePath.CurrentShare);

            // The sequence is lazy, so the directory is read only as lines are sent, after the
            // "Listing coming." reply.
            var lines = GenerateFilesInfo(navigablePath, writeable);

            stream.Send(ResponseCode.FileStatusOK, "Listing coming.");

            var s = new FtpStream(dataConnection.Stream);
            // Each line is sent on its own with the true flag, unlike LIST, which packs lines into
            // chunks.
            foreach (var line in lines)
                s.Send(line, true);

            dataConnection.Close();

            stream.Send(ResponseCode.CloseDataConnection, "Listing complete.");
        }

        private string GenerateInfo(FileSystemInfo fileSystemInfo, bool writeable, string specialType = null)
        {
            var date = fileSystemInfo.LastWriteTimeUtc.ToString(DateFormat);
            switch (fileSystemInfo)
            {
                case DirectoryInfo directoryInfo:
                    var directoryType = specialType ?? "dir";
                    // Directories always get e and l, and a writable share adds d, f, c, m and p.
                    // Files get r, plus d, f, a and w when writable.
                    var directoryRights = $"el{(writeable ? "dfcmp" : "")}";

                    // Gives, for example, "Type=dir;Modify=...;Perm=el; docs", with one space
                    // between the last semicolon and the name.
                    return $"Type={directoryType};Modify={date};Perm={directoryRights}; {directoryInfo.Name}";
                case FileInfo fileInfo:
                    var fileType = specialType ?? "file";
                    var fileRights = $"r{(writeable ? "dfaw" : "")}";

                    return $"Type={fileType};Modify={date};Perm={fileRights};Size={fileInfo.Length}; {fileInfo.Name}";
                default:
                    // Any other kind of FileSystemInfo yields an empty line.
                    return "";
            }
        }

        private IEnumerable<string> GenerateFilesInfo(NavigablePath navigablePath, bool writeable)
        {
            var path = navigablePath.CurrentDirectory;

            // At the root no cdir or pdir entry is produced.
            if (path != "/")
            {
                var pathParent = navigablePath.GetDirectoryPath("");
                yield return GenerateInfo(new DirectoryInfo(pathParent), writeable, "cdir");

                // "/share/sub" has two slashes, so it also gets a pdir entry; "/share" has one and
                // gets only cdir.
                if (path.Count(x => x == '/') > 1)
                    yield return GenerateInfo(new DirectoryInfo(pathParent).Parent, writeable, "pdir");
            }
            
            foreach (var directory in navigablePath.GetDirectories())
            {
                var directoryInfo = new DirectoryInfo(directory);
                yield return GenerateInfo(directoryInfo, writeable, null);
            }

            foreach (var file in navigablePath.GetFiles())
            {
                var fileInfo = new FileInfo(file);

                yield return GenerateInfo(fileInfo, writeable, null);
            }
        }
    }
}
