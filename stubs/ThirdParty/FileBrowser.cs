// Stand-in for the Crosstales "File Browser" asset (namespace Crosstales.FB): the native file dialogs.
// Headless, a dialog prints its title and reads one line from standard input: the chosen path, or an
// empty line to cancel (then it returns an empty string, as the asset does).
using System;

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
            return AskPath(title);
        }

        public string SaveFile(string title, string directory, string defaultName, params string[] extensions)
        {
            return AskPath(title);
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
