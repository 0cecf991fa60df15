/*
 * Describes one shared directory and the group that grants access to it. Its name is derived from
 * the path by Configuration.Check and never stored.
 */
using YamlDotNet.Serialization;

namespace DearFTP.Configurations
{
    internal class Share
    {
        [YamlIgnore]
        public string Name { get; set; }
        public string Path { get; set; }
        public string Group { get; set; }

        public Share()
        {

        }

        public Share(string name, string path, string group)
        {
            Name = name;
            Path = path;
            Group = group;
        }
    }
}
