/*
 * Loads the server settings from a YAML file in the working directory, or builds defaults and
 * writes them to that file when it is missing. After Load, Check must run before share names are
 * used: Name is not read from YAML, and Check fills it in for each share while it confirms that
 * the directories and the guest account exist. Save writes every property back.
 */
using System;
using System.IO;
using System.Linq;
using YamlDotNet.Serialization;

namespace DearFTP.Configurations
{
    internal class Configuration
    {
        public const string ConfigurationPath = "config.yml";

        public static Configuration Load()
        {
            Configuration config;

            if (File.Exists(ConfigurationPath))
            {
                var deserializer = new DeserializerBuilder().Build();
                config = deserializer.Deserialize<Configuration>(File.ReadAllText(ConfigurationPath));
            }
            else
            {
                config = new Configuration();
                // Writing the defaults at once leaves an editable file for the next start.
                config.Save();
            }

            return config;
        }

        public ServerConfiguration Server { get; set; } = new ServerConfiguration();

        public Share[] Shares { get; set; } = Array.Empty<Share>();

        public User[] Users { get; set; } = Array.Empty<User>();

        public bool Check()
        {
            foreach (var share in Shares)
            {
                // The share name is the last part of its path, for example "/srv/music" gives
                // "music", and so does "/srv/music/".
                share.Path = Path.TrimEndingDirectorySeparator(share.Path);
                share.Name = Path.GetFileName(share.Path);

                if (!Directory.Exists(share.Path))
                {
                    Console.WriteLine($"Path does not exist for '{share.Name}' share!");
                    // The first missing directory stops the loop, so later shares keep their raw
                    // path and have no name.
                    return false;
                }
            }

            // An empty guest turns guest login off; otherwise exactly one user must match, so zero
            // or two users named the same fail.
            if (!string.IsNullOrWhiteSpace(Server.Guest) && Users.Count(x => x.Name == Server.Guest) != 1)
            {
                Console.WriteLine($"Guest user does not exist: {Server.Guest}");
                return false;
            }

            return true;
        }

        public void Save()
        {
            // EmitDefaults keeps default values such as a false LogFileEnabled in the file.
            var serializer = new SerializerBuilder().EmitDefaults().Build();
            File.WriteAllText(ConfigurationPath, serializer.Serialize(this));
        }
    }
}
