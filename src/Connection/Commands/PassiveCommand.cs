/*
 * Opens a passive data listener, tells the client the IP and port as comma-separated numbers, then
 * waits for the client to connect.
 */
using System;
using System.Linq;

namespace DearFTP.Connection.Commands
{
    class PassiveCommand : ICommand
    {
        public string[] Aliases { get; } = { "PASV" };

        public void Execute(Session session, FtpStream stream, string alias, string argument)
        {
            session.DataConnection.Create();

            // GetBytes follows host byte order, so Reverse puts the high byte first on
            // little-endian hosts: port 50000 (0xC350) becomes "195,80".
            var portBytes = BitConverter.GetBytes((ushort)session.DataConnection.Port).Reverse().Select(x => x.ToString());
            var result = string.Join(',', session.IP.Split('.').Concat(portBytes));

            stream.Send(ResponseCode.PassiveMode, $"Entering Passive Mode ({result})");

            // Accepting after the reply lets the client learn the port before it connects.
            session.DataConnection.AcceptClient();
        }
    }
}
