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

        public FtpStream(NetworkStream networkStream)
        {
            NetworkStream = networkStream;
        }

        public (string Command, string Argument) Receive()
        {
            byte[] buffer = new byte[BUFFER_SIZE];

            var result = NetworkStream.Read(buffer, 0, buffer.Length);

            if (result == 0)
            {
                return ("END", "");
            }

            var data = Encoding.UTF8.GetString(buffer, 0, result);

            if (!data.EndsWith("\r\n"))
            {
                throw new Exception("Ftp packet is in wrong format");
            }

            var split = data.Remove(data.Length - 2).Split(' ');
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
