/*
 * Answers HELP only when its argument is SITE, in any letter case, replying with a fixed
 * multi-line list of command names. Any other argument, including none at all, gets an
 * argument-not-implemented reply. The list is static text and is not built from the dispatcher's
 * handlers.
 */
namespace DearFTP.Connection.Commands
{
    class HelpCommand : ICommand
    {
        public string[] Aliases { get; } = {"HELP"};

        public void Execute(Session session, FtpStream stream, string alias, string argument)
        {
            // argument is never null when it comes from FtpStream.Receive, which yields an empty
            // string for a line with no space.
            if (argument.ToUpper() == "SITE")
            {
                stream.Send(ResponseCode.HelpMessage, "Commands:", new[]
                {
                    "ABOR",
                    "ALLO",
                    "APPE",
                    "CDUP",
                    "CWD",
                    "DELE",
                    "FEAT",
                    "HELP",
                    "LIST",
                    "MDTM",
                    "MKD",
                    "MLST",
                    "MLSD",
                    "MODE",
                    "NLST",
                    "NOOP",
                    "OPTS",
                    "PASS",
                    "PASV",
                    "PORT",
                    "PWD",
                    "QUIT",
                    "REIN",
                    "REST",
                    "RETR",
                    "RMD",
                    "RNFR",
                    "RNTO",
                    "SITE",
                    "SIZE",
                    "STAT",
                    "STOR",
                    "STOU",
                    "STRU",
                    "SYST",
                    "TYPE",
                    "USER",
                    "XCUP",
                    "XCWD",
                    "XMKD",
                    "XPWD",
                    "XRMD"
                });
            }
            else
            {
                stream.Send(ResponseCode.ArgumentNotImplemented, "Wrong argument");
            }
        }
    }
}
