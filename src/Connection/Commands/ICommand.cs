/*
 * Contract for a command handler: the names it answers to and its action.
 */
namespace DearFTP.Connection.Commands
{
    internal interface ICommand
    {
        string[] Aliases { get; }
        void Execute(Session session, FtpStream stream, string alias, string argument);
    }
}
