// Stand-in for the Standalone File Browser package (SFB): the OS folder dialog is a console prompt that takes
// the next typed line; an empty line or the end of input cancels it, as closing the dialog does.
namespace SFB
{
    public static class StandaloneFileBrowser
    {
        public static string[] OpenFolderPanel(string title, string directory, bool multiselect)
        {
            UnityEngine.Engine.screen.WriteLine(title + ":");
            string line = UnityEngine.ConsoleDevice.ReadLine();
            return string.IsNullOrWhiteSpace(line) ? new string[0] : new[] { line.Trim() };
        }
    }
}
