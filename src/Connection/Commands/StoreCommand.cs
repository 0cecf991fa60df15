/*
 * Receives an uploaded file for STOR through the passive data connection. Several checks run
 * before the "Waiting file." reply: the data connection is available, the destination path is
 * valid, no directory has that name, and the share is writable. The finally block closes the data
 * connection, and the completion reply follows only a successful receive.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;

namespace DearFTP.Connection.Commands
{
    class StoreCommand : ICommand
    {
        public string[] Aliases { get; } = { "STOR" };

        public const int BufferSize = 4096;

        public void Execute(Session session, FtpStream stream, string alias, string argument)
        {
            var dataConnection = session.DataConnection;
            if (!dataConnection.IsAvailable)
            {
                stream.Send(ResponseCode.DataConnectionOpenError, "Passive mode not activated.");
                return;
            }

            var (navigablePath, path) = session.NavigablePath.GetNewSystemFilePath(argument);
            if (path == null)
            {
                stream.Send(ResponseCode.FileUnavailable, "Invalid destination path.");
                return;
            }

            // Only a directory blocks the upload; an existing regular file is truncated by
            // FileMode.Create below.
            if (Directory.Exists(path))
            {
                stream.Send(ResponseCode.FileUnavailable, "A directory with this name already exists.");
                return;
            }

            if (!session.WritablesShares.Contains(navigablePath.CurrentShare))
            {
                stream.Send(ResponseCode.FileUnavailable, "You don't have write access to this file.");
                return;
            }

            stream.Send(ResponseCode.FileStatusOK, "Waiting file.");
            try
            {
                ReceiveFile(dataConnection.Stream, path);
            }
            finally
            {
                dataConnection.Close();
            }

            stream.Send(ResponseCode.CloseDataConnection, "File received.");
        }

        private void ReceiveFile(NetworkStream stream, string path)
        {
            // FileMode.Create makes a new file or truncates an existing one.
            using (var fs = File.Open(path, FileMode.Create))
            {
                Span<byte> buffer = stackalloc byte[BufferSize];
                int count;
                // Reads until Read returns 0, which means the client closed its side; that is how
                // the end of the upload is detected.
                while ((count = stream.Read(buffer)) > 0)
                {
                    // Read may return fewer bytes than the buffer holds at any point, so only the
                    // first count bytes are written.
                    if (count < BufferSize)
                    {
                        fs.Write(buffer.Slice(0, count));
                    }
                    else
                    {
                        fs.Write(buffer);
                    }
                }
            }
        }
    }
}
