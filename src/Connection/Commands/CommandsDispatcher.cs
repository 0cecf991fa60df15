/*
 * Routes each received command line to the handler whose aliases include the command name, matched
 * without regard to case. The pseudo-command END, which FtpStream returns when the client closes
 * its connection, stops the session instead. An unknown name gets a not-implemented reply and the
 * session keeps running.
 */
using System;
using System.Linq;

namespace DearFTP.Connection.Commands
{
    class CommandsDispatcher
    {
        /// <summary>
        /// One instance, created by FtpServer, serves every session, so handlers must keep no
        /// per-session state of their own. When two handlers list the same alias, the first in this
        /// array wins.
        /// </summary>
        public ICommand[] Commands { get; } =
        {
            new ClntCommand(),
            new CwdCommand(),
            new DeleteCommand(),
            new HelpCommand(),
            new FeaturesCommand(),
            new FileModificationTimeCommand(),
            new ListCommand(),
            new ListMachineCommand(),
            new MakeDirectoryCommand(),
            new ParentDirectoryCommand(),
            new PassiveCommand(),
            new PwdCommand(),
            new QuitCommand(),
            new RenameCommand(),
            new RetrieveCommand(),
            new SiteCommand(),
            new SizeCommand(),
            new StoreCommand(),
            new SystemCommand(),
            new TypeCommand(),
            new UserCommand()

        };

        public void Dispatch(Session session, string command, string argument)
        {
            // This is an exact, case-sensitive comparison, unlike the alias lookup below.
            if (command == "END")
            {
                session.Stop();
                return;
            }
            
            var executingCommand = Commands.FirstOrDefault(x => x.Aliases.Contains(command, StringComparer.OrdinalIgnoreCase));

            if (executingCommand == null)
            {
                session.FtpStream.Send(ResponseCode.NotImplemented, "Command '" + command + "' not implemented or invalid");
                return;
            }

            executingCommand.Execute(session, session.FtpStream, command, argument);
        }
    }
}
