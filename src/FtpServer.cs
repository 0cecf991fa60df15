/*
 * Hosts the server. The constructor publishes the instance and builds the shared dispatcher, and
 * Start loads and checks the configuration, creates the logger, then blocks in the accept loop.
 * Each accepted client gets its own Session on a thread-pool task, and that Session is disposed
 * when its Start returns. Sessions read Configuration and Logger through Instance, so both must be
 * set before the first client is accepted, which the order of steps in Start ensures.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using DearFTP.Configurations;
using DearFTP.Connection.Commands;
using YamlDotNet.Serialization;
using YamlDotNet.Serialization.NamingConventions;

namespace DearFTP
{
    class FtpServer
    {
        private TcpListener _listener;
        private bool _isRunning = true;

        /// <summary>
        /// Static and set by the most recently constructed server; sessions reach shared state only
        /// through it.
        /// </summary>
        public static FtpServer Instance { get; private set; }
        public Configuration Configuration { get; private set; }
        public Logger Logger { get; private set; }
        public CommandsDispatcher CommandsDispatcher { get; }

        public FtpServer()
        {
            Instance = this;
            CommandsDispatcher = new CommandsDispatcher();
        }

        public void Start()
        {
            Console.WriteLine("Starting DearFTP");

            LoadConfig();
            Logger = new Logger(Configuration);

            Logger.Log("DearFTP started");
            Logger.Log();

            TcpLoop();
        }

        public void Stop()
        {
            _isRunning = false;
            _listener.Stop();
        }

        private void TcpLoop()
        {
            _listener = new TcpListener(IPAddress.Any, Configuration.Server.Port);
            // Allows a backlog of 5 connections waiting to be accepted.
            _listener.Start(5);

            Logger.Log($"Listening on: {_listener.LocalEndpoint}");

            while (_isRunning)
            {
                var client = _listener.AcceptTcpClient();
                // Runs off the accept thread, so one session blocked on a read doesn't hold up new
                // clients.
                Task.Run(() => CreateSession(client));
            }
        }

        private void CreateSession(TcpClient client)
        {
            Logger.Log($"Client connected: {client.Client.RemoteEndPoint}");

            using (var s = new Connection.Session(client))
            {
                s.Start();
            }
        }

        private void LoadConfig()
        {
            Console.WriteLine("Loading config...");
            Configuration = Configuration.Load();
            // A failed check ends the process with exit code 1 before anything starts listening.
            if (!Configuration.Check())
            {
                Console.WriteLine("Error while loading configuration, exiting...");
                Environment.Exit(1);
            }

            Console.WriteLine("Config loaded");
        }
    }
}
