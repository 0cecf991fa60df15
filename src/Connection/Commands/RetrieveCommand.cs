/*
 * Sends a file for RETR over the passive data connection. It first checks that the data connection
 * is available and that the path names an existing file, not a directory. The finally block closes
 * the data connection even if sending throws, but the completion reply follows only a successful
 * send.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;

namespace DearFTP.Connection.Commands
{
    class RetrieveCommand : ICommand
    {
        public string[] Aliases { get; } = { "RETR" };

        public const int BufferSize = 4096;

        public void Execute(Session session, FtpStream stream, string alias, string argument)
        {
            var dataConnection = session.DataConnection;
            if (!dataConnection.IsAvailable)
            {
                stream.Send(ResponseCode.DataConnectionOpenError, "Passive mode not activated.");
                return;
            }

            var (navigablePath, path, isDir) = session.NavigablePath.GetSystemFilePath(argument);

            if (path == null)
            {
                stream.Send(ResponseCode.FileUnavailable, "Requested file does not exist.");
                return;
            }

            if (isDir)
            {
                stream.Send(ResponseCode.FileUnavailable, "Requested file is a directory.");
                return;
            }

            stream.Send(ResponseCode.FileStatusOK, "File coming.");
            try
            {
                SendFile(dataConnection.Stream, path);
            }
            finally
            {
                dataConnection.Close();
            }

            stream.Send(ResponseCode.CloseDataConnection, "File sent.");
        }

        private void SendFile(Stream stream, string path)
        {
            using (var fs = File.OpenRead(path))
            {
                Span<byte> buffer = stackalloc byte[BufferSize];
                // length holds the bytes left in the file, capped at BufferSize, and is computed
                // before each read.
                var length = Math.Min(fs.Length - fs.Position, BufferSize);
                while (fs.Read(buffer) > 0)
                {
                    // A remainder under BufferSize marks the last block, so a 10000-byte file goes
                    // out as 4096, 4096, then 1808 bytes. An 8192-byte file writes two full
                    // blocks, then Read returns 0 and the loop ends.
                    if (length < BufferSize)
                    {
                        stream.Write(buffer.Slice(0, (int)length));
                        return;
                    }

                    stream.Write(buffer);
                    length = Math.Min(fs.Length - fs.Position, BufferSize);
                }
            }
        }
    }
}
