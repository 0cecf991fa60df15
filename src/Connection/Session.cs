/*
 * Runs one client's control connection. The constructor borrows the configuration, dispatcher and
 * logger from the running FtpServer. Start sends the greeting, then reads, logs and dispatches
 * commands one at a time until Stop clears the loop flag. User, Shares, WritablesShares and
 * NavigablePath are not set by the constructor, so they stay null until something assigns them.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using DearFTP.Configurations;
using DearFTP.Connection.Commands;
using DearFTP.Utils;

namespace DearFTP.Connection
{
    class Session : IDisposable
    {
        public Configuration Configuration { get; }
        public CommandsDispatcher CommandsDispatcher { get; }
        public Logger Logger { get; }

        public User User { get; set; }
        public Share[] Shares { get; set; }
        public Share[] WritablesShares { get; set; }
        public FtpStream FtpStream { get; }
        public NavigablePath NavigablePath { get; set; }

        public string CurrentWorkingDirectory => NavigablePath.CurrentDirectory;
        /// <summary>
        /// This reads the local endpoint, so it gives the server's own address on the interface the
        /// client reached, not the client's address.
        /// </summary>
        public string IP => ((IPEndPoint)_client.Client.LocalEndPoint).Address.ToString();

        public DataConnection DataConnection { get; set; }

        private TcpClient _client;
        private NetworkStream _networkStream;
        private bool _isRunning = true;

        public Session(TcpClient client)
        {
            _client = client;
            _networkStream = client.GetStream();
            FtpStream = new FtpStream(_networkStream);

            // FtpServer.Instance must already have been started, because Configuration and Logger
            // are assigned only in FtpServer.Start.
            Configuration = FtpServer.Instance.Configuration;
            CommandsDispatcher = FtpServer.Instance.CommandsDispatcher;
            Logger = FtpServer.Instance.Logger;
            DataConnection = new DataConnection();
        }

        public void Start()
        {
            FtpStream.Send(ResponseCode.ServiceReady, Configuration.Server.MOTD);

            while (_isRunning)
            {
                var (command, argument) = FtpStream.Receive();
                Logger.Log($"[{_client.Client.RemoteEndPoint}]: {command} {argument}");
                CommandsDispatcher.Dispatch(this, command, argument);
            }
        }

        public void Stop()
        {
            _isRunning = false;
            Dispose();
        }

        public string GetRealPath(string path)
        {
            // Example: in "/music" with path "a/b.mp3", fullPath is "/music/a/b.mp3"; the first
            // segment "music" selects the share by name, and the rest is combined under that
            // share's Path. An absolute path replaces the working directory, because Path.Combine
            // drops its first argument when the second is rooted.
            var fullPath = Path.Combine(CurrentWorkingDirectory, path);

            var split = fullPath.Substring(1).Split('/');
            if (split.Length == 0)
            {
                return null;
            }

            var share = Shares.FirstOrDefault(x => x.Name == split[0]);
            // A first segment that matches no share name, including an empty one, gives null.
            if (share == null)
            {
                return null;
            }

            return Path.Combine(split.Skip(1).Prepend(share.Path).ToArray());
        }

        public void Dispose()
        {
            _networkStream.Close();
            _client.Close();
        }
    }
}
