/*
 * Frames the control connection. Receive assembles UTF-8 text into CRLF-terminated lines and
 * splits each one into a command and its argument, while the Send overloads write single-line or
 * multi-line replies. Leftover text and a stateful decoder are kept between calls, so one instance
 * must handle every read on its connection.
 */
using System;
using System.Linq;
using System.Net.Sockets;
using System.Text;

namespace DearFTP.Connection
{
    class FtpStream
    {
        public const int BUFFER_SIZE = 4096;

        public NetworkStream NetworkStream { get; }

        /// <summary>
        /// Unlike Encoding.GetString, a Decoder holds back a multi-byte character that is cut off
        /// at the end of one read and completes it with the next.
        /// </summary>
        private readonly Decoder _decoder = Encoding.UTF8.GetDecoder();
        private string _received = "";

        public FtpStream(NetworkStream networkStream)
        {
            NetworkStream = networkStream;
        }

        public (string Command, string Argument) Receive()
        {
            byte[] buffer = new byte[BUFFER_SIZE];

            // A command line may come in several reads, and one read may hold several lines, so
            // what follows the first line is kept for the next call.
            while (!_received.Contains("\r\n"))
            {
                var result = NetworkStream.Read(buffer, 0, buffer.Length);

                // A zero-byte read means the peer closed the connection; returning END makes the
                // dispatcher stop the session.
                if (result == 0)
                {
                    return ("END", "");
                }

                var chars = new char[_decoder.GetCharCount(buffer, 0, result)];
                _decoder.GetChars(buffer, 0, result, chars, 0);
                _received += new string(chars);
            }

            // Example: with "USER bob\r\nPASS x\r\n" buffered, data is "USER bob", and "PASS
            // x\r\n" is kept so the next call returns without reading.
            var data = _received.Remove(_received.IndexOf("\r\n"));
            _received = _received.Substring(data.Length + 2);

            // Only the first space separates command from argument: "RETR my file.txt" gives
            // "RETR" and "my file.txt", and a line with no space gives an empty argument.
            var split = data.Split(' ');
            var command = split[0];
            var argument = string.Join(' ', split.Skip(1));

            return (command, argument);
        }

        public void Send(string message, bool end = true)
        {
            byte[] buffer = Encoding.UTF8.GetBytes(message + (end ? "\r\n" : ""));
            NetworkStream.Write(buffer, 0, buffer.Length);
        }

        public void Send(ResponseCode code, string argument)
        {
            byte[] buffer = Encoding.UTF8.GetBytes($"{(uint) code} {argument}\r\n");
            NetworkStream.Write(buffer, 0, buffer.Length);
        }

        /// <summary>
        /// The output is "&lt;code&gt;-&lt;message&gt;", then each argument on its own line after
        /// one space, then "&lt;code&gt; End".
        /// </summary>
        public void Send(ResponseCode code, string message, params string[] arguments)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append($"{(uint) code}-{message}\r\n");

            foreach (string argument in arguments)
            {
                sb.Append(" " + argument + "\r\n");
            }
            sb.Append($"{(uint) code} End\r\n");

            byte[] buffer = Encoding.UTF8.GetBytes(sb.ToString());
            NetworkStream.Write(buffer, 0, buffer.Length);
        }
    }
}
