namespace DearFTP.Configurations
{
    internal class ServerConfiguration
    {
        public ushort Port { get; set; } = 21;
        /// <summary>
        /// Greeting text sent to each client when it connects.
        /// </summary>
        public string MOTD { get; set; } = "DearFTP v0.1";
        public string LoginMessage { get; set; } = "Logged in as %user%";
        public bool LogFileEnabled { get; set; }
        public string LogFilePath { get; set; } = "log.txt";
        /// <summary>
        /// The name of the user to fall back on for unknown names; blank disables this.
        /// </summary>
        public string Guest { get; set; } = "";
    }
}
