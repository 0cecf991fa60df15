/*
 * Answers LIST and NLST with a Unix-style long listing of a directory, sent over the passive data
 * connection. Execute checks the data connection, sends the "Listing coming." reply, and reads the
 * options and path. SendList then takes lines from GenerateFilesInfo, which formats each entry
 * through GenerateFileInfo and, for human-readable sizes, GenerateSize. Lines are grouped into
 * chunks under BufferSize characters before they are written. The data connection is closed before
 * the closing reply goes out on the control stream.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace DearFTP.Connection.Commands
{
    class ListCommand : ICommand
    {
        public string[] Aliases { get; } = { "LIST", "NLST" };
        /// <summary>
        /// Unit suffixes in steps of 1000, indexed by how many times GenerateSize has divided the
        /// size.
        /// </summary>
        public string[] SizeModifiers { get; } = { "", "K", "M", "G", "T", "P" };

        public const int BufferSize = 4096;

        public void Execute(Session session, FtpStream stream, string alias, string argument)
        {
            var dataConnection = session.DataConnection;
            // Without an available data connection nothing can be sent, so the command stops
            // before announcing a listing.
            if (!dataConnection.IsAvailable)
            {
                stream.Send(ResponseCode.DataConnectionOpenError, "Passive mode not activated.");
                return;
            }

            stream.Send(ResponseCode.FileStatusOK, "Listing coming.");

            // Extract the directory path and the options
            string specifiedDirectory = null;
            // For the argument "-lh my dir" this becomes true and the directory is "my dir"; "-la"
            // leaves it false.
            var humanReadable = false;
            // Any dash option containing an h switches on human-readable sizes; the other words,
            // joined by their spaces, are the directory.
            foreach (var arg in argument.Split(' '))
                if (arg.StartsWith('-') && arg.ToLower().Contains('h'))
                    humanReadable = true;
                else if (!arg.StartsWith('-'))
                    specifiedDirectory = specifiedDirectory == null ? arg : specifiedDirectory + " " + arg;

            // Generate the content of the requested directory and send it
            SendList(session, specifiedDirectory ?? ".", humanReadable);

            // Closing the data connection marks the end of the listing, and it comes before the
            // completion reply.
            dataConnection.Close();

            stream.Send(ResponseCode.CloseDataConnection, "Listing complete.");
        }

        private void SendList(Session session, string path, bool humanReadable)
        {
            // The files are sorted, so I need to reverse the collection for using a stack.
            var files = new Stack<string>(GenerateFilesInfo(session, path, humanReadable).Reverse());
            var stream = new FtpStream(session.DataConnection.Stream);

            // List files per chunk
            var chunk = new StringBuilder(BufferSize);
            // A popped line is appended only while the chunk stays under BufferSize. Otherwise the
            // line is pushed back and the chunk is flushed, so that line is tried again against an
            // empty chunk and the line order is kept.
            while (files.Count > 0)
            {
                var line = files.Pop();

                if (chunk.Length + line.Length < BufferSize)
                {
                    chunk.Append(line);
                }
                else
                {
                    files.Push(line);

                    stream.Send(chunk.ToString(), false);
                    chunk = new StringBuilder(BufferSize);
                }
            }

            // Sends the last partial chunk; an empty chunk is not sent.
            if (chunk.Length > 0)
                stream.Send(chunk.ToString(), false);
        }

        private IEnumerable<string> GenerateFilesInfo(Session session, string path, bool humanReadable)
        {
            // The write bit shown on every entry comes from the session's current share, not from
            // the listed path.
            var writeable = session.WritablesShares.Contains(session.NavigablePath.CurrentShare);

            // Made-up "." and ".." entries come first, with size 0 and the current time;
            // directories follow, then files.
            yield return GenerateFileInfo(true, writeable, "DearFTP", "DearFTP", 0, DateTime.Now, ".", humanReadable);
            yield return GenerateFileInfo(true, writeable, "DearFTP","DearFTP", 0, DateTime.Now, "..", humanReadable);

            foreach (var directory in session.NavigablePath.GetDirectories(path))
            {
                var directoryInfo = new DirectoryInfo(directory);
                yield return GenerateFileInfo(true, writeable, "DearFTP", "DearFTP", 0, directoryInfo.LastWriteTime, directoryInfo.Name, humanReadable);
            }

            foreach (var file in session.NavigablePath.GetFiles(path))
            {
         
                var fileInfo = new FileInfo(file);

                yield return GenerateFileInfo(false, writeable, "DearFTP", "DearFTP", fileInfo.Length, fileInfo.LastWriteTime, fileInfo.Name, humanReadable);
            }
        }

        private string GenerateFileInfo(bool isDirectory, bool isWritable, string owner, string group, long size, DateTime lastModification, string name, bool humanReadableSize)
        {
            var rights = isDirectory
                    ? isWritable ? "drwxr-xr-x" : "dr-xr-xr-x"
                    : isWritable ? "-rw-r--r--" : "-r--r--r--";

            // Entries more than 365 days old show the year in place of the time, using
            // invariant-culture month names.
            var lastModStr = (DateTime.Now - lastModification).TotalDays > 365
                ? lastModification.ToString("MMM dd  yyyy", CultureInfo.InvariantCulture)
                : lastModification.ToString("MMM dd HH:mm", CultureInfo.InvariantCulture);

            // The size is right-aligned in 13 columns straight after the group, so the padding is
            // the only separator. The date is padded to 13 columns, which leaves one space after
            // the 12-character date forms. Each line ends with CRLF.
            return $"{rights} 1 {owner} {group}{(humanReadableSize ? GenerateSize(size) : size.ToString()),13} {lastModStr,-13}{name}\r\n";
        }

        private string GenerateSize(long size)
        {
            // Example: 1536000 divided twice reaches 1.536 at "M" and, being under 10, keeps one
            // decimal as "1.5M". 45000 stops at "K" as "45K". Sizes of 10^18 and above pass every
            // suffix and throw.
            var result = (double)size;

            foreach (var modifier in SizeModifiers)
            {
                if (result < 1000)
                    return result < 10 ? $"{result:0.#}{modifier}" : $"{(int)result}{modifier}";
                result /= 1000;
            }

            throw new ArgumentOutOfRangeException(nameof(size), "Can't format 'size', it is too big.");
        }
    }
}
