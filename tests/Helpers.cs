/*
 * Starts the built server as a child process and talks to it over FTP, for the test classes to
 * use. ProgramRun launches the program's assembly through dotnet in a chosen folder, merges stdout
 * and stderr into one buffer, and polls that buffer to learn when the server is ready. Serve
 * writes the config first, so the program reads it on startup, and returns only after the server
 * reports it is listening. FtpClient must call Pasv before each Download or Upload, because both
 * use the data connection that Pasv opens.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace DearFTP.Tests
{
    /// <summary>
    /// The built program, started with dotnet in its own folder as a user starts it.
    /// </summary>
    class ProgramRun : IDisposable
    {
        private readonly Process _process;
        /// <summary>
        /// Holds stdout and stderr lines in arrival order; every access locks it because the output
        /// events fire on other threads.
        /// </summary>
        private readonly StringBuilder _output = new StringBuilder();

        public ProgramRun(string folder, params string[] args)
        {
            var info = new ProcessStartInfo("dotnet")
            {
                WorkingDirectory = folder,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            // Runs the program's assembly itself, the dll holding FtpServer, rather than a
            // project, so no build happens at test time.
            info.ArgumentList.Add(typeof(FtpServer).Assembly.Location);
            foreach (var arg in args)
                info.ArgumentList.Add(arg);

            _process = Process.Start(info);
            _process.OutputDataReceived += (_, e) => { lock (_output) _output.AppendLine(e.Data); };
            _process.ErrorDataReceived += (_, e) => { lock (_output) _output.AppendLine(e.Data); };
            _process.BeginOutputReadLine();
            _process.BeginErrorReadLine();
        }

        public string Output
        {
            get { lock (_output) return _output.ToString(); }
        }

        /// <summary>
        /// Writes config.yml into the folder and starts the server there.
        /// </summary>
        public static ProgramRun Serve(string folder, string config)
        {
            File.WriteAllText(Path.Combine(folder, "config.yml"), config);
            var run = new ProgramRun(folder);
            // Returning only after this text appears ensures that clients connect once the port is
            // open.
            run.WaitFor("Listening on");
            return run;
        }

        public static string Config(int port, string guest, string shares, string users = "[]", bool logFile = false) =>
            $"Server:\n  Port: {port}\n  MOTD: Hi\n  LoginMessage: Welcome %user%\n" +
            $"  LogFileEnabled: {(logFile ? "true" : "false")}\n  LogFilePath: server.log\n  Guest: '{guest}'\n" +
            $"Shares: {shares}\nUsers: {users}\n";

        /// <summary>
        /// Binding to port 0 makes the OS choose a free port; the listener is stopped at once so
        /// the server can bind that port itself.
        /// </summary>
        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint) listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Polls up to 300 times at 50 ms, about 15 seconds, and stops early once the text shows or
        /// the process exits; the assertion then fails with the full output.
        /// </summary>
        public void WaitFor(string text)
        {
            for (var i = 0; i < 300 && !Output.Contains(text) && !_process.HasExited; i++)
                Thread.Sleep(50);
            Assert.Contains(text, Output);
        }

        public int Exit()
        {
            Assert.True(_process.WaitForExit(15000));
            // The parameterless WaitForExit also waits for the asynchronous output handlers to
            // finish, so Output is complete by the time the exit code is read.
            _process.WaitForExit();
            return _process.ExitCode;
        }

        public int Stop()
        {
            // The program stops on a "stop" line on its standard input.
            _process.StandardInput.WriteLine("stop");
            return Exit();
        }

        public void Dispose()
        {
            // With its input closed the program would never stop by itself.
            if (!_process.HasExited)
                _process.Kill(true);
        }
    }

    /// <summary>
    /// A plain FTP client: the control connection and one passive data connection at a time.
    /// </summary>
    class FtpClient : IDisposable
    {
        private readonly TcpClient _control;
        private readonly StreamReader _reader;
        private TcpClient _data;

        public string Greeting { get; }

        public FtpClient(int port)
        {
            // The 15 s receive timeout makes a read that gets no reply throw instead of blocking
            // the test.
            _control = new TcpClient("127.0.0.1", port) { ReceiveTimeout = 15000 };
            _reader = new StreamReader(_control.GetStream(), Encoding.UTF8);
            Greeting = Reply();
        }

        /// <summary>
        /// One reply, its lines joined by "\n"; null once the server has closed the connection.
        /// </summary>
        public string Reply()
        {
            var reply = _reader.ReadLine();
            // A hyphen after the three-digit code marks a multi-line reply; lines are read until
            // one starts with the same code and a space, as in "211-Features:" … "211 End". A null
            // first line stays null.
            if (reply?.Length > 3 && reply[3] == '-')
            {
                string line;
                do
                    reply += "\n" + (line = _reader.ReadLine());
                while (!line.StartsWith(reply.Substring(0, 3) + " "));
            }

            return reply;
        }

        public void Write(string text) => _control.GetStream().Write(Encoding.UTF8.GetBytes(text));

        public string Send(string command)
        {
            Write(command + "\r\n");
            return Reply();
        }

        public void Pasv()
        {
            var reply = Send("PASV");
            Assert.StartsWith("227 Entering Passive Mode (127,0,0,1,", reply);
            var numbers = reply.Split('(', ')')[1].Split(',');
            // The fifth and sixth numbers give the port as high and low bytes, e.g.
            // (127,0,0,1,195,80) gives 195*256+80 = 50000.
            _data = new TcpClient("127.0.0.1", int.Parse(numbers[4]) * 256 + int.Parse(numbers[5])) { ReceiveTimeout = 15000 };
        }

        /// <summary>
        /// Sends a command after PASV and reads the data connection to its end.
        /// </summary>
        public (string Start, byte[] Data, string End) Download(string command)
        {
            var start = Send(command);
            var data = new MemoryStream();
            // Reads until the server closes the data connection, which marks the end of the
            // transfer; only then is the closing reply read.
            _data.GetStream().CopyTo(data);
            return (start, data.ToArray(), Reply());
        }

        public (string Start, string End) Upload(string command, byte[] bytes)
        {
            var start = Send(command);
            _data.GetStream().Write(bytes);
            // Closing the data connection tells the server the upload is complete, so the final
            // reply can arrive only after this.
            _data.Close();
            return (start, Reply());
        }

        public void Dispose()
        {
            // _data is null when Pasv was never called.
            _data?.Close();
            _control.Close();
        }
    }
}
