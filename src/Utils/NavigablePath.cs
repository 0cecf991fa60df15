/*
 * Tracks a position in a virtual tree whose root lists the shares it is given and whose lower
 * levels map onto each share's folder on disk. The position is a stack of names with the share
 * name at the bottom, and NavigateTo moves it all-or-nothing. The lookup helpers copy the
 * instance, navigate the copy and resolve a name to a real system path, refusing names that would
 * lead outside the folder being searched.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DearFTP.Configurations;

namespace DearFTP.Utils
{
    class NavigablePath
    {
        public Share[] Shares { get; }
        /// <summary>
        /// Null at the root; set when a share is entered, and cleared when ".." returns to the
        /// root.
        /// </summary>
        public Share CurrentShare { get; set; }
        /// <summary>
        /// A virtual path such as "/music/a", rebuilt only after a successful NavigateTo(string).
        /// </summary>
        public string CurrentDirectory { get; private set; }

        /// <summary>
        /// The top of the stack is the deepest folder; an empty stack means the share-listing root.
        /// </summary>
        private Stack<string> _path;

        public NavigablePath(Share[] shares)
        {
            Shares = shares;
            CurrentDirectory = "/";

            _path = new Stack<string>();
        }

        public NavigablePath(NavigablePath navigablePath)
        {
            Shares = navigablePath.Shares;
            CurrentShare = navigablePath.CurrentShare;
            CurrentDirectory = navigablePath.CurrentDirectory;

            // Enumerating a stack yields the top first, so reversing before passing it to the
            // constructor pushes bottom first and rebuilds the same order.
            _path = new Stack<string>(navigablePath._path.Reverse());
        }

        public string GetFilePath(string fileName)
        {
            // Expects a share to have been entered, since GetRealPath returns null at the root.
            var result = Path.Combine(GetRealPath(), fileName);
            if (File.Exists(result) && IsInRealPath(result))
            {
                return result;
            }

            return null;
        }

        public string GetFilePath(string path, string fileName)
        {
            // Works on a copy, so the caller's own position is unchanged whether or not navigation
            // succeeds.
            var navigablePath = new NavigablePath(this);

            if (navigablePath.NavigateTo(path))
            {
                return navigablePath.GetFilePath(fileName);
            }
            return null;
        }

        public string GetDirectoryPath(string directoryName)
        {
            var result = Path.Combine(GetRealPath(), directoryName);
            if (Directory.Exists(result) && IsInRealPath(result))
            {
                return result;
            }

            return null;
        }

        public string GetDirectoryPath(string path, string directoryName)
        {
            var navigablePath = new NavigablePath(this);

            if (navigablePath.NavigateTo(path))
            {
                return navigablePath.GetDirectoryPath(directoryName);
            }
            return null;
        }

        public (NavigablePath Path, string FilePath, bool IsDirectory) GetSystemFilePath(string path)
        {
            var navigablePath = new NavigablePath(this);
            // Example: "music/a/song.mp3" navigates the copy to "music/a/" and looks up "song.mp3"
            // there; a name with no slash is looked up in the current directory.
            var parts = path.Split('/');

            if (parts.Length > 1)
            {
                var pathDirectories = string.Join('/', parts.SkipLast(1)) + "/";
                if (!navigablePath.NavigateTo(pathDirectories))
                {
                    return (null, null, false);
                }
            }

            var fileName = parts.Last();

            // At the root there is no real folder, so the copy comes back with a null path;
            // callers tell this case from a missing entry because the first item is non-null.
            if (navigablePath._path.Count < 1)
            {
                return (navigablePath, null, false);
            }

            // Directories are tried before files, and the third item records which kind was found.
            var directory = navigablePath.GetDirectoryPath(fileName);
            if (directory != null)
            {
                return (navigablePath, directory, true);
            }

            var file = navigablePath.GetFilePath(fileName);
            if (file != null)
            {
                return (navigablePath, file, false);
            }

            return (null, null, false);
        }

        public (NavigablePath Path, string FilePath) GetNewSystemFilePath(string path)
        {
            var navigablePath = new NavigablePath(this);
            var parts = path.Split('/');

            if (parts.Length > 1)
            {
                var pathDirectories = string.Join('/', parts.SkipLast(1)) + "/";
                if (!navigablePath.NavigateTo(pathDirectories))
                {
                    return (null, null);
                }
            }

            var fileName = parts.Last();

            if (navigablePath._path.Count < 1)
            {
                return (navigablePath, null);
            }

            // The name need not exist yet, since it may be about to be created, but it must stay
            // inside the target folder.
            var newPath = Path.Combine(navigablePath.GetRealPath(), fileName);
            return (navigablePath, navigablePath.IsInRealPath(newPath) ? newPath : null);
        }

        public IEnumerable<string> GetDirectories()
        {
            if (_path.Count < 1)
            {
                // At the root each share appears as its real folder path, and NavigateTo compares
                // only the last segment of each.
                return Shares.Select(x => x.Path);
            }

            return Directory.EnumerateDirectories(GetRealPath());
        }

        public IEnumerable<string> GetDirectories(string path)
        {
            var navigablePath = new NavigablePath(this);

            if (navigablePath.NavigateTo(path))
            {
                return navigablePath.GetDirectories();
            }

            return Enumerable.Empty<string>();
        }

        public IEnumerable<string> GetFiles()
        {
            if (_path.Count < 1)
            {
                // Shares are folders, so the root holds no files.
                return Enumerable.Empty<string>();
            }

            return Directory.EnumerateFiles(GetRealPath());
        }

        public IEnumerable<string> GetFiles(string path)
        {
            var navigablePath = new NavigablePath(this);
            if (navigablePath.NavigateTo(path))
            {
                return navigablePath.GetFiles();
            }

            return Enumerable.Empty<string>();
        }

        public bool NavigateTo(string path)
        {
            var backup = new Stack<string>(_path.Reverse());
            var backupShare = CurrentShare;
            // Splitting "/music/a" gives "", "music" and "a"; for an absolute path the leading
            // empty part is dropped and the stack cleared, so navigation starts from the root.
            var paths = new Queue<string>(path.Split('/'));
            if (path.StartsWith("/"))
            {
                paths.Dequeue();
                _path.Clear();
            }
            // Example: at "/music/a", "../b" pops "a" and then pushes "b" if it exists under the
            // music share, giving "/music/b".
            if(NavigateTo(paths))
            {
                CurrentDirectory = "/" + string.Join('/', _path.Reverse());

                return true;
            }
            // Any missing step restores the saved stack and share, so a failed move leaves the
            // position exactly as it was.
            _path = backup;
            CurrentShare = backupShare;

            return false;
        }

        private bool NavigateTo(Queue<string> paths)
        {
            // end
            if (!paths.TryDequeue(out var directory))
            {
                return true;
            }

            // '.' "directory"
            if (directory == "." || directory == "")
            {
                // Empty parts come from doubled or trailing slashes, so "a//b/" moves the same way
                // as "a/b".
                return NavigateTo(paths);
            }

            // '..' directory
            if (directory == "..")
            {
                // At the root there is nothing to pop, so ".." stays at the root.
                _path.TryPop(out _);

                if (_path.Count == 0)
                {
                    CurrentShare = null;
                }

                return NavigateTo(paths);
            }

            // normal directory
            if (GetDirectories().Select(x => Path.GetFileName(x)).Contains(directory))
            {
                if (_path.Count == 0)
                {
                    // At the root, the name just matched is the last segment of a share's folder
                    // path; the share entered is the first one whose Name equals it.
                    CurrentShare = Shares.First(x => x.Name == directory);
                }

                _path.Push(directory);

                return NavigateTo(paths);
            }

            return false;
        }

        // A name such as "..", "..\x" or "C:\x" would lead out of the folder it is looked up in.
        private bool IsInRealPath(string path)
        {
            // Example: with real folder "/srv/m", "/srv/m/../x" gives "../x" and is refused, while
            // "/srv/m/a" gives "a" and passes.
            var relative = Path.GetRelativePath(GetRealPath(), path);
            return relative != ".." && !relative.StartsWith(".." + Path.DirectorySeparatorChar) && !Path.IsPathRooted(relative);
        }

        private string GetRealPath()
        {
            if (_path.Count < 1)
            {
                return null;
            }

            // Example: a stack holding "music", "a" and "b" from the bottom gives the share's Path
            // combined with "a" and "b"; the share name itself is replaced by that Path.
            return Path.Combine(_path.Reverse().Skip(1)
                .Prepend(CurrentShare.Path)
                .ToArray());
        }
    }
}
