/*
 * Handles the login command. It finds the named account, or falls back to the configured guest
 * when no account matches, and asks for a password only when one is stored. On success it fills
 * the session with the user, its shares and a navigable root. Any failure sends an error reply and
 * stops the session.
 */
using System.Linq;

namespace DearFTP.Connection.Commands
{
    internal class UserCommand : ICommand
    {
        public string[] Aliases { get; } = { "USER" };

        public void Execute(Session session, FtpStream stream, string alias, string argument)
        {
            var config = FtpServer.Instance.Configuration;
            var user = config.Users.FirstOrDefault(x => x.Name == argument);

            if (user is null)
            {
                var guest = config.Server.Guest;

                if (string.IsNullOrWhiteSpace(guest))
                {
                    stream.Send(ResponseCode.InvalidCreditentials, "Invalid username.");
                    session.Stop();
                    return;
                }

                // First throws when no user has the guest name; Configuration.Check rejects that
                // case at load time.
                user = config.Users.First(x => x.Name == guest);
            }

            // A blank stored password skips the password exchange entirely.
            if (!string.IsNullOrWhiteSpace(user.Password))
            {
                stream.Send(ResponseCode.NeedPassword, "Please specify the password.");
                var response = stream.Receive();

                // The stored password is a hash, so the received text is hashed before comparing.
                if (user.Password != Utils.PasswordHash.GetHash(response.Argument))
                {
                    stream.Send(ResponseCode.InvalidCreditentials, "Invalid password.");
                    session.Stop();
                    return;
                }
            }

            session.User = user;
            // A "+" before a group name grants write access. For groups {"+music", "docs"}, the
            // writable shares are [music] and all shares are [music, docs].
            session.WritablesShares = config.Shares.Where(s => user.Groups.Contains("+" + s.Group)).ToArray();
            session.Shares = session.WritablesShares.Concat(config.Shares.Where(s => user.Groups.Contains(s.Group))).ToArray();
            session.NavigablePath = new Utils.NavigablePath(session.Shares);

            session.Logger.Log("Logged in as " + user.Name + ".");
            stream.Send(ResponseCode.LoggedIn, config.Server.LoginMessage.Replace("%user%", user.Name));
        }
    }
}
