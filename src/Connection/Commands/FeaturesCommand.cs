/*
 * Replies to FEAT with a fixed multi-line list of extensions, sent in the code-message,
 * indented-lines, code End form that FtpStream builds.
 */
namespace DearFTP.Connection.Commands
{
    class FeaturesCommand : ICommand
    {
        public string[] Aliases { get; } = {"FEAT", "FEATURES"};

        public void Execute(Session session, FtpStream stream, string alias, string argument)
        {
            stream.Send(ResponseCode.SystemStatusOrHelpReply, "Features:", new[]
            {
                "MDTM",
                "MLST",
                "PASV",
                "REST STREAM",
                "SIZE",
                "TVFS",
                "UTF8"
            });
        }
    }
}
