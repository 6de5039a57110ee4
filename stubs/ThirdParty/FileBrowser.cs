// Stand-in for the Crosstales "File Browser" asset (namespace Crosstales.FB): the native file dialogs.
// Headless, a dialog prints its title and reads one line from standard input: the chosen path, or an
// empty line to cancel (then it returns an empty string, as the asset does). As a save dialog does, a
// name goes into the given folder, a folder gets the default name, and a name without an extension
// gets the first filter's.
using System;
using System.IO;

namespace Crosstales.FB
{
    public struct ExtensionFilter
    {
        public string Name;
        public string[] Extensions;

        public ExtensionFilter(string name, params string[] extensions)
        {
            Name = name;
            Extensions = extensions;
        }
    }

    public class FileBrowser
    {
        public static FileBrowser Instance { get; } = new FileBrowser();

        public string SaveFile(string title, string directory, string defaultName, params ExtensionFilter[] extensions)
        {
            return SaveFile(title, directory, defaultName, extensions.Length > 0 ? extensions[0].Extensions : new string[0]);
        }

        public string SaveFile(string title, string directory, string defaultName, params string[] extensions)
        {
            string path = AskPath(title);
            if (path.Length == 0)
                return path;
            path = Path.Combine(directory ?? "", path);
            if (Directory.Exists(path))
                path = Path.Combine(path, defaultName);
            if (!Path.HasExtension(path) && extensions.Length > 0)
                path += "." + extensions[0];
            return path;
        }

        public string OpenSingleFile(string title, string directory, string defaultName, params ExtensionFilter[] extensions)
        {
            return AskPath(title);
        }

        public string OpenSingleFolder(string title, string directory)
        {
            return AskPath(title);
        }

        private static string AskPath(string title)
        {
            Console.WriteLine(title);
            return Console.ReadLine()?.Trim() ?? string.Empty;
        }
    }
}
