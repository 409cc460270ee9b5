/*
 * Stand-in for the WScript.Shell COM object of Windows, for running ZenlaRel under Mono, which has
 * no COM. Interaction.CreateObject("WScript.Shell") finds this class by its ProgId. It holds only
 * what Program.CreateShortcut uses. Save writes the four values as plain text lines, not the
 * binary .lnk format of Windows.
 */
using System.IO;
using System.Runtime.InteropServices;

namespace WScriptShell
{
    [ProgId("WScript.Shell")]
    public class Shell
    {
        public Shortcut CreateShortcut(string path)
        {
            return new Shortcut(path);
        }
    }

    public class Shortcut
    {
        private readonly string _path;

        public Shortcut(string path) { _path = path; }

        public string TargetPath { get; set; }
        public string Arguments { get; set; }
        public string Description { get; set; }
        public string IconLocation { get; set; }

        /// <summary>
        /// Creates or overwrites the file; throws DirectoryNotFoundException when its folder
        /// does not exist, as Windows fails there too.
        /// </summary>
        public void Save()
        {
            File.WriteAllLines(_path, new[]
            {
                "TargetPath=" + TargetPath,
                "Arguments=" + Arguments,
                "Description=" + Description,
                "IconLocation=" + IconLocation
            });
        }
    }
}
