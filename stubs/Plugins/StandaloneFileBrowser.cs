// Stand-in of the StandaloneFileBrowser plug-in: a modal file dialog on the headless screen. It prints its
// title and filters and takes the chosen path from the next typed line (a blank line cancels).
using System.IO;
using System.Linq;
using UnityEngine;

namespace SFB
{
    public struct ExtensionFilter
    {
        public string Name;
        public string[] Extensions;

        public ExtensionFilter(string filterName, params string[] filterExtensions)
        {
            Name = filterName;
            Extensions = filterExtensions;
        }
    }

    public static class StandaloneFileBrowser
    {
        public static string[] OpenFilePanel(string title, string directory, ExtensionFilter[] extensions, bool multiselect)
        {
            string path = Ask("Open", title, extensions);
            if (path == "") return new string[0];
            if (File.Exists(path)) return new[] { path };
            Headless.Out.WriteLine("No such file: " + path);
            return new string[0];
        }

        public static string SaveFilePanel(string title, string directory, string defaultName, ExtensionFilter[] extensions) =>
            Ask("Save", title, extensions);

        private static string Ask(string kind, string title, ExtensionFilter[] extensions)
        {
            string filters = string.Join("; ", (extensions ?? new ExtensionFilter[0]).Select(f => f.Name + " (" + string.Join(" ", f.Extensions.Select(e => "." + e)) + ")"));
            Headless.Out.WriteLine("[" + kind + " file] " + title + " - " + filters + ": type a path, or a blank line to cancel");
            return (Headless.ReadLine() ?? "").Trim();
        }
    }
}
