/*
 * Holds an account's name, stored password hash and groups; a blank password means login needs no
 * password.
 */
namespace DearFTP.Configurations
{
    internal class User
    {
        public string Name { get; set; }
        public string Password { get; set; }
        public string[] Groups { get; set; }

        public User()
        {

        }

        public User(string name, string password, string[] groups)
        {
            Name = name;
            Password = password;
            Groups = groups;
        }
    }
}
